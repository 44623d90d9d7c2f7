// Stand-in for the game's own assembly (namespace FistVR), which no registry serves: only the members
// that the plugin calls. The host sets IsHeld when a hand holds an object.
using UnityEngine;

namespace FistVR
{
    public class FVRObject
    {
        public string ItemID;
    }

    public class FVRPhysicalObject : MonoBehaviour
    {
        public bool IsHeld;
        public FVRQuickBeltSlot QuickbeltSlot { get; private set; }
        public FVRObject ObjectWrapper;

        /// <summary>Puts the object into the slot, where it rides along, and empties the slot it left; null takes it out.</summary>
        public void SetQuickBeltSlot(FVRQuickBeltSlot slot)
        {
            if (QuickbeltSlot != null) QuickbeltSlot.HeldObject = null;
            QuickbeltSlot = slot;
            transform.parent = slot?.transform;
            if (slot == null) return;
            slot.HeldObject = this;
            transform.position = slot.transform.position;
        }
    }

    public class FVRQuickBeltSlot : MonoBehaviour
    {
        public FVRPhysicalObject HeldObject { get; internal set; }
    }

    public class FVRFireArm : FVRPhysicalObject { }

    public class FVRFireArmMagazine : FVRPhysicalObject
    {
        public int RoundCount;
        public bool HasARound() => RoundCount > 0;
    }

    public class Speedloader : FVRPhysicalObject { }

    public class FVRGrenade : FVRPhysicalObject { }

    public static class GM
    {
        /// <summary>The local player's body.</summary>
        public static GameObject CurrentPlayerBody;
    }
}
