/*
 * A pet-like physical object that, when no one holds it and a NavMesh is nearby, walks after its
 * owner and fetches items into its mouth slot. Every frame Update refreshes the task object and
 * the happy and exhausted animator layers, checks whether it is held, and switches between
 * NavMeshAgent control and a non-kinematic Rigidbody. At random intervals it then makes one
 * decision. In GettingItem it chases targetObject until PickupItem belts it; in Follower it scans
 * for items after a cooldown and otherwise follows or teleports to the owner. The owner is the
 * closest H3MP player when that plugin is loaded, else the local player body.
 */
using FistVR;
using UnityEngine;
using UnityEngine.AI;

namespace Packer.LootCompanion
{
    [RequireComponent(typeof(NavMeshAgent), typeof(Rigidbody), typeof(FVRPhysicalObject))]
    public class LootCompanion : MonoBehaviour
    {
        FVRPhysicalObject selfObject;
        Rigidbody rb;
        NavMeshAgent agent;
        /// <summary>
        /// Set only in Held, once a NavMesh lies within 100 units after release, and never cleared
        /// again.
        /// </summary>
        bool hasNavMesh = false;

        [Header("Brain")]
        [Tooltip("How often the companion will decide to do something")]
        public float updateTick = 1f;
        /// <summary>
        /// Time of the next decision. Update adds a random 0 to updateTick seconds, so with
        /// updateTick 1 decisions come at most one second apart.
        /// </summary>
        private float nextUpdate = 0;
        [Header("Distance from player")]
        public float playerDistanceMin = 3;
        public float playerDistanceMax = 30;
        /// <summary>
        /// Grace period in seconds. Held keeps returning true for this long after release, so the
        /// agent stays off and physics keeps acting until the timer runs out.
        /// </summary>
        float heldTimer = 3;

        [Tooltip("Time from last item pickup until the companion will try to look for an item")]
        public float pickupCooldown = 10;
        [Tooltip("How far the companion can reach an item from its root position, default 3 units")]
        public float pickupDistance = 3;
        /// <summary>
        /// Earliest time a scan may run again. It is pushed forward after a pickup attempt and
        /// after a scan that picks nothing.
        /// </summary>
        private float pickupTimeNext = 0;
        [Header("Item Pickup")]
        public Transform scanVolume;
        /// <summary>
        /// Start swaps in a 200-entry buffer. OverlapBoxNonAlloc fills at most the buffer length
        /// and drops any further hits.
        /// </summary>
        private Collider[] colbuffer = new Collider[150];
        public LayerMask ScanningLM;
        /// <summary>
        /// The item being fetched. It is cleared on pickup, on giving up and whenever the companion
        /// is picked up.
        /// </summary>
        FVRPhysicalObject targetObject;

        [Header("Slots")]
        public FVRQuickBeltSlot mouthSlot;
        public FVRQuickBeltSlot[] backpack;
        /// <summary>
        /// ItemIDs that ScanForItem prefers over every other item it finds.
        /// </summary>
        public string[] specialPickup;


        [Header("Animation")]
        public GameObject[] taskObjects;
        public Animator animator;
        public string animIdle = "Idle";
        public string animWait = "Wait";
        public string animRun = "Run";
        bool isHeld = false;
        /// <summary>
        /// Ranges from 0 to 1 and is used as the weight of animator layer 1.
        /// </summary>
        float happy = 0;

        [Header("Meme")]
        [Tooltip("Ignores if objects are being held or in a quick slot")]
        public bool trollMode = false;
        [Tooltip("If holding a grenade, pull the pin in player range")]
        public bool pullPin = false;
        /// <summary>
        /// The last name passed to Animator.Play. SetAnimation compares against it to avoid
        /// replaying a state, and UpdateExhaustion reads it.
        /// </summary>
        private string currentAnimation = "";

        [Header("Network")]
        private bool pickupChecked = false;
        /// <summary>
        /// Cached owner. In multiplayer it is reset to whichever player is closest when the
        /// companion is held.
        /// </summary>
        private Transform ownerTransform;
        /// <summary>
        /// Ranges from 0 to 1 and is used as the weight of animator layer 2.
        /// </summary>
        private float exhausted = 0f;
        private float lookWeight = 0f;
        private bool petted = false;

        public CompanionStateEnum state = CompanionStateEnum.PhysicsIdle;



        /// <summary>
        /// Begins as a plain physics object, with the agent off and the body non-kinematic; Update
        /// enables the agent once Held finds a NavMesh.
        /// </summary>
        void Start()
        {
            // NameToLayer returns -1 for an unknown layer name, and then no collider matches, so
            // petted never turns on.
            handLayer = LayerMask.NameToLayer("HandTrigger");
            colbuffer = new Collider[200];

            if (agent == null) agent = GetComponent<NavMeshAgent>();
            if (rb == null) rb = GetComponent<Rigidbody>();
            if (selfObject == null) selfObject = GetComponent<FVRPhysicalObject>();

            agent.enabled = false;
            rb.isKinematic = false;

            SetAnimation(animIdle);
        }

        void Update()
        {
            SetTaskObject();
            UpdateHappy();
            UpdateExhaustion();

            // Held updates isHeld and hasNavMesh, which the two calls after it read, so this order
            // matters.
            isHeld = Held();
            UpdateAgentState();
            UpdatePhysicsState();

            // While held, in the grace period or with no NavMesh, no decisions are made. In
            // multiplayer the owner is picked again once per such period.
            if (isHeld || !hasNavMesh)
            {
                if (LootCompanionPlugin.h3mpEnabled && !pickupChecked)
                {
                    ownerTransform = LootNetwork.GetClosestPlayer(transform.position);
                    pickupChecked = true;
                }
                return;
            }

            if (pickupChecked)
                pickupChecked = false;

            if (Time.time < nextUpdate)
                return;

            // A random interval spreads out decisions, so several companions do not act on the
            // same frame.
            nextUpdate = Time.time + Random.Range(0f, updateTick);

            //if taking item to player
            if (state == CompanionStateEnum.GettingItem)
            {
                if (targetObject != null)
                {
                    // Assumes the current destination is still reachable when the item has not
                    // moved.
                    bool foundPos = true; 
                    //update pos only required for moving object
                    //if player is holding the object, pickup not required
                    if (targetObject.transform.position != agent.destination)
                        foundPos = SetDestination(targetObject.transform.position);

                    // Gives up when the item has no NavMesh point within pickupDistance or someone
                    // has taken hold of it.
                    if (!foundPos || targetObject.IsHeld)
                    {
                        SetAnimation(animRun);
                        SetState(CompanionStateEnum.Follower);
                        targetObject = null;
                        return;
                    }

                    // Height is ignored, so an item straight above or below the companion within
                    // pickupDistance counts as in reach.
                    float distance = Distance2D(transform.position, targetObject.transform.position);

                    //if in range of item, try to pickup, and look for destintion again
                    if (distance <= pickupDistance)
                    {
                        // PickupItem clears targetObject and switches to Follower, so after this
                        // call the tick falls through to the follow logic below.
                        PickupItem(); 
                        pickupTimeNext = Time.time + pickupCooldown;
                        if (targetObject != null)
                            SetDestination(targetObject.transform.position);
                    }
                    
                    //check if state actually changed
                    if (state == CompanionStateEnum.GettingItem)
                        return;

                    //if no targetObject
                }
                else if (targetObject == null || targetObject.IsHeld)
                {
                    // A GettingItem state with no target falls back to following.
                    SetAnimation(animRun);
                    SetState(CompanionStateEnum.Follower);
                }
            }

            //if hand is ready and found nothing
            if (mouthSlot != null && mouthSlot.HeldObject == null && targetObject == null)
            {
                // The enclosing check requires an empty mouthSlot and no target, so a companion
                // that is carrying something never scans.
                if (state == CompanionStateEnum.Follower && Time.time >= pickupTimeNext)
                {
                    ScanForItem();

                    //if found something
                    if (targetObject != null)
                        SetDestination(targetObject.transform.position);
                    
                    // A successful scan takes up the rest of this tick, so the follow logic below
                    // does not override the new destination.
                    if (state == CompanionStateEnum.GettingItem)
                        return;
                }
            }

            // Measures to a point one unit in front of the owner. With min 3 and max 30, a
            // distance of 35 teleports, 10 walks and 2 waits.
            float distanceToPlayer = Distance2D(transform.position, GetOwnerPosition());

            if (distanceToPlayer >= playerDistanceMax)
            {
                // Teleport only moves the companion if a NavMesh point lies within 50 units of the
                // owner.
                Teleport(GetOwnerPosition());
                SetAnimation(animRun);
                SetState(CompanionStateEnum.Follower);
            }
            else if (distanceToPlayer >= playerDistanceMin)
            {
                SetDestination(GetOwnerPosition());
                SetAnimation(animRun);
                SetState(CompanionStateEnum.Follower);
            }

            //stop movement and turn towards player
            else
            {
                SetAnimation(animWait);
            }
        }

        /// <summary>
        /// Returns true while the companion is held or belted, and for 3 seconds after release. On
        /// the first frame it is held it drops to PhysicsIdle, turns the agent off and drops its
        /// target.
        /// </summary>
        private bool Held()
        {
            if (selfObject.IsHeld || selfObject.QuickbeltSlot != null)
            {
                heldTimer = 3;
                // Runs the state reset only once per pickup rather than every held frame.
                if (state != CompanionStateEnum.PhysicsIdle)
                {
                    SetState(CompanionStateEnum.PhysicsIdle);
                    agent.enabled = false;
                    targetObject = null;
                }

                return true;
            }
            else
            {
                if (heldTimer > 0)
                {
                    heldTimer -= Time.deltaTime;
                    return true;
                }
            }
            
            // The NavMesh search runs only after the grace period, and only until it first
            // succeeds.
            if (!hasNavMesh && HasNavMesh()) hasNavMesh = true;
            return false;  
        }

        /// <summary>
        /// Returns a point one unit ahead of the owner, since forward is a unit vector. A destroyed
        /// owner Transform compares equal to null in Unity, so the lookup then runs again.
        /// </summary>
        private Vector3 GetOwnerPosition()
        {
            if (LootCompanionPlugin.h3mpEnabled && ownerTransform == null)
            {
                ownerTransform = LootNetwork.GetClosestPlayer(transform.position);
            }

            if (ownerTransform == null)
                ownerTransform = GM.CurrentPlayerBody.transform;

            return ownerTransform.position + ownerTransform.forward;
        }

        /// <summary>
        /// Returns false when no NavMesh point lies within pickupDistance. The agent is given the
        /// original position, not the sampled point.
        /// </summary>
        private bool SetDestination(Vector3 position)
        {
            // Check if there's a valid position on the NavMesh close-by
            if (NavMesh.SamplePosition(position, out NavMeshHit hit, pickupDistance, NavMesh.AllAreas))
            {
                agent.SetDestination(position);
                return true;
            }
            return false;
        }

        //look for an item to take
        private void ScanForItem()
        {
            //custom overlapbox so layer masks can work 
            int size = Physics.OverlapBoxNonAlloc(scanVolume.position, scanVolume.localScale * 0.5f, colbuffer, transform.rotation, ScanningLM, QueryTriggerInteraction.Collide);

            FVRPhysicalObject destination = null;

            // First pass: destination keeps the first collider whose ItemID is in specialPickup.
            for (int i = 0; i < size; i++)
            {
                // Colliders with no attached Rigidbody are skipped in both passes.
                if (colbuffer[i].attachedRigidbody != null)
                {
                    destination = colbuffer[i].attachedRigidbody.gameObject.GetComponent<FVRPhysicalObject>();

                    //check if it's an item we want, and give it a priority
                    if (destination != null)
                    {
                        bool notListed = true;
                        for (int j = 0; j < specialPickup.Length; j++)
                        {
                            // Objects without an ObjectWrapper never match a special ID.
                            if (destination.ObjectWrapper != null && destination.ObjectWrapper.ItemID == specialPickup[j])
                            {
                                notListed = false;
                                break;
                            }
                        }
                        // A non-matching object resets destination so the search goes on; a match
                        // stops the pass with destination still set.
                        if (notListed) destination = null;
                        else break;
                    }
                }
            }

            // A special item from the first pass is tested at the first collider that has a
            // Rigidbody. Otherwise each collider, in buffer order, is tried as a firearm, then a
            // loaded magazine, a speedloader and a grenade. The order is per collider, so a
            // magazine at index 0 wins over a firearm at index 5.
            for (int j = 0; j < size; j++)
            {
                if (colbuffer[j].attachedRigidbody != null)
                {
                    if (destination == null)
                        destination = colbuffer[j].attachedRigidbody.gameObject.GetComponent<FVRFireArm>();

                    FVRFireArmMagazine magazine = colbuffer[j].attachedRigidbody.gameObject.GetComponent<FVRFireArmMagazine>();
                    Speedloader speedloader = colbuffer[j].attachedRigidbody.gameObject.GetComponent<Speedloader>();

                    // Empty magazines are passed over.
                    if (destination == null && magazine != null && magazine.HasARound())
                        destination = magazine;

                    if (destination == null && speedloader != null)
                        destination = speedloader;


                    //make sure its there too lol
                    if (destination == null)
                        destination = colbuffer[j].attachedRigidbody.gameObject.GetComponent<FVRGrenade>();

                    //if it found an item to take
                    if (destination != null)
                    {
                        //try find nav mesh
                        bool onNavMesh = NavMesh.SamplePosition(destination.transform.position, out NavMeshHit hit, pickupDistance, NavMesh.AllAreas);
                        // An item with no NavMesh within pickupDistance is dropped from
                        // consideration, and the search moves to the next collider.
                        if (!onNavMesh) { destination = null; continue; }
                        
                        if (trollMode && destination.QuickbeltSlot != mouthSlot)
                        {
                            targetObject = destination;
                            SetState(CompanionStateEnum.GettingItem); 
                            return;
                        }

                        // Outside troll mode, only loose items that are neither held nor belted
                        // are taken.
                        if (!destination.IsHeld && destination.QuickbeltSlot == null)
                        {
                            targetObject = destination;
                            SetState(CompanionStateEnum.GettingItem);
                            return;
                        }
                    }

                    //set to null if value is still a component, cus dumb
                    destination = null;
                }
            }

            // Nothing usable was found, so with pickupCooldown 10 the next scan waits 10 seconds.
            pickupTimeNext = Time.time + pickupCooldown;
        }

        //take target item and put in mouth
        private void PickupItem()
        {
            // Someone else grabbed the item first, so nothing is taken.
            if (targetObject == null || targetObject.IsHeld)
            {
                targetObject = null;
                return;
            }

            // With no mouthSlot the target is still cleared and the state returns to Follower, but
            // nothing is moved.
            if (mouthSlot != null)
                targetObject.SetQuickBeltSlot(mouthSlot);

            targetObject = null;
            SetAnimation(animRun);
            SetState(CompanionStateEnum.Follower);
        }

        //what did u think it did
        private void Teleport(Vector3 position)
        {
            // Warps to the nearest NavMesh point within 50 units and points the agent there, so it
            // does not walk back toward its old destination. If no point is found, nothing
            // changes.
            if (NavMesh.SamplePosition(position, out NavMeshHit hit, 50, NavMesh.AllAreas))
            {
                agent.Warp(hit.position);
                SetDestination(hit.position);
            }
        }

        /// <summary>
        /// Uses only x and z. For example, (0,5,0) and (3,0,4) are 5 apart.
        /// </summary>
        private float Distance2D(Vector3 a, Vector3 b)
        {
            Vector2 a2d = new(a.x, a.z);
            Vector2 b2d = new(b.x, b.z);

            return Vector2.Distance(a2d, b2d);
        }

        private bool HasNavMesh()
        {
            if (NavMesh.SamplePosition(transform.position, out NavMeshHit hit, 100f, NavMesh.AllAreas))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs every frame; null entries and states past the array's end are skipped.
        /// </summary>
        public void SetTaskObject()
        {           
            for (int i = 0; i < taskObjects.Length; i++)
            {
                if (taskObjects[i] != null)
                    taskObjects[i].SetActive(false);
            }

            if ((int)state < taskObjects.Length && taskObjects[(int)state] != null)
                taskObjects[(int)state].SetActive(true);           
        }

        /// <summary>
        /// Flips agent.enabled only when its value has to change.
        /// </summary>
        private void UpdateAgentState()
        {
            if (hasNavMesh && !isHeld && !selfObject.IsHeld)
            {
                if (agent.enabled == false)
                {
                    agent.enabled = true;
                }
            }    

            else if (agent.enabled == true) agent.enabled = false;
        }

        /// <summary>
        /// The body is kinematic only while the agent drives it outside PhysicsIdle. After a
        /// release the state stays PhysicsIdle, and the body stays non-kinematic, until Update's
        /// follow branches set Follower.
        /// </summary>
        private void UpdatePhysicsState()
        {
            if (agent.enabled && hasNavMesh && state != CompanionStateEnum.PhysicsIdle)
            {
                if (rb.isKinematic == false)
                    rb.isKinematic = true;
            }
            else if (rb.isKinematic == true)
                rb.isKinematic = false;
        }

        //thats set
        private void SetState(CompanionStateEnum newState)
        {
            state = newState;

            switch (newState)
            {
                case CompanionStateEnum.PhysicsIdle:
                    SetAnimation(animIdle);
                    break;

                case CompanionStateEnum.GettingItem:
                    SetAnimation(animRun);
                    break;
            }
        }

        //used to move looksdfasaser
        void OnAnimatorIK()
        {
            if (animator)
            {
                lookWeight = 1f;
                animator.SetLookAtWeight(lookWeight, 0.0f, 1f, 1f, 1f);
                
                switch (state)
                {
                    case CompanionStateEnum.PhysicsIdle:
                    case CompanionStateEnum.Follower:
                        animator.SetLookAtPosition(GetOwnerPosition());
                        break;

                    case CompanionStateEnum.GettingItem:
                        {
                            if (targetObject != null)
                                animator.SetLookAtPosition(targetObject.transform.position);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rises at 0.1 per second while petted and falls at 0.02 per second otherwise, so it fills
        /// in 10 seconds and empties in 50.
        /// </summary>
        private void UpdateHappy()
        {
            if (petted && happy < 1)
            {
                happy = Mathf.Clamp01(happy + Time.deltaTime * 0.1f);
            }
            else if (happy > 0)
            {
                happy = Mathf.Clamp01(happy - Time.deltaTime * 0.02f);
            }

            animator.SetLayerWeight(1, happy);
        }

        /// <summary>
        /// Uses the same rates as happy, but rises while the run animation is the last one played.
        /// </summary>
        private void UpdateExhaustion()
        {
            if (currentAnimation == animRun && exhausted < 1)
            {
                exhausted = Mathf.Clamp01(exhausted + Time.deltaTime * 0.1f);
            }
            else if (exhausted > 0)
            {
                exhausted = Mathf.Clamp01(exhausted - Time.deltaTime * 0.02f);
            }

            animator.SetLayerWeight(2, exhausted);
        }

        //self explanatory
        private void SetAnimation(string newAnimation)
        {
            if (animator != null && newAnimation != "")
            {
                if (newAnimation != currentAnimation)
                {
                    animator.Play(newAnimation);
                    currentAnimation = newAnimation;
                }
            }
        }

        /// <summary>
        /// Draws the full localScale box, matching the half extents that ScanForItem passes to
        /// OverlapBoxNonAlloc.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (scanVolume != null)
            {
                Gizmos.color = Color.yellow;
                // Draw box bounds
                Gizmos.DrawWireCube(scanVolume.position, scanVolume.localScale);
            }
        }

        private int handLayer;

        /// <summary>
        /// Any collider on the hand layer entering the trigger starts the happy increase, and one
        /// leaving it stops the increase.
        /// </summary>
        private void OnTriggerEnter(Collider collider) 
        {
            if (collider.gameObject.layer == handLayer)
            {
                petted = true;
            }
        }

        private void OnTriggerExit(Collider collider) 
        {
            if (collider.gameObject.layer == handLayer)
            {
                petted = false;
            }
        }

        void Awake()
        {
        }

        private void OnDestroy()
        {
        }

        /// <summary>
        /// The values 0, 1 and 2 also index taskObjects.
        /// </summary>
        public enum CompanionStateEnum
        {
            PhysicsIdle,
            Follower,
            GettingItem,
        }
    }
}
