// The host's part, as BepInEx in h3vr.exe and the game would do it: loads the plugin, builds a level and
// the companion from its prefab's parts, and runs about a minute of frames in which the player walks off,
// takes each fetched item out of the mouth, pets the companion, picks it up, drops it and moves far away.
// Start with --h3mp to load it beside H3MP and two other players.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using FistVR;
using H3MP;
using H3MP.Networking;
using H3MP.Scripts;
using Packer;
using Packer.LootCompanion;
using UnityEngine;
using UnityEngine.AI;

Host.Level();
Host.LoadPlugin(args.Contains("--h3mp"));
Console.WriteLine($"{LootCompanionPlugin.Id} {LootCompanionPlugin.Version} h3mpEnabled={LootCompanionPlugin.h3mpEnabled}");

var companion = Host.Companion();
Host.Loot<FVRFireArmMagazine>("EmptyMagazine", new(-4, 0, 5));
Host.Loot<FVRFireArm>("Rifle", new(5, 0, 6));
Host.Loot<FVRFireArmMagazine>("LoadedMagazine", new(-6, 0, 3)).RoundCount = 30;
Host.Loot<Speedloader>("Speedloader", new(7, 0, -3));
Host.Loot<FVRGrenade>("Grenade", new(-5, 0, -6));
Host.Loot<FVRPhysicalObject>("MedKit", new(3, 0, 9));
var player = GM.CurrentPlayerBody.transform;
var hand = new GameObject("Hand") { layer = Host.HandLayer }.AddComponent<Collider>();
var self = companion.GetComponent<FVRPhysicalObject>();
var animator = companion.animator;
string last = "";
while (Time.time < 75)
{
    float t = Time.time;
    if (t is > 4 and < 8) player.position += new Vector3(1.5f * Time.deltaTime, 0, 0);
    if (companion.mouthSlot.HeldObject is FVRPhysicalObject item && Vector3.Distance(companion.transform.position, player.position) < 4)
    {
        item.SetQuickBeltSlot(null);
        item.IsHeld = true;
    }
    if (Math.Abs(t - 20) < 0.01f) companion.gameObject.SendMessage("OnTriggerEnter", hand);
    if (Math.Abs(t - 30) < 0.01f) companion.gameObject.SendMessage("OnTriggerExit", hand);
    if (t is > 58 and < 60) self.IsHeld = true;
    if (Math.Abs(t - 60) < 0.01f) self.IsHeld = false;
    if (Math.Abs(t - 66) < 0.01f) player.position = new(6, 0, 60);
    PlayerLoop.RunFrame();

    var p = companion.transform.position;
    string line = $"state={companion.state} anim={animator.played.LastOrDefault()} pos=({(int)MathF.Round(p.x)}, {(int)MathF.Round(p.z)}) mouth={companion.mouthSlot.HeldObject?.gameObject.name ?? "-"}"
        + $" happy={animator.GetLayerWeight(1):F1} tired={animator.GetLayerWeight(2):F1} task={companion.taskObjects.FirstOrDefault(o => o.activeSelf)?.name}";
    if (line != last) Console.WriteLine($"t={Time.time,5:F2} {line}");
    last = line;
}

public static class Host
{
    public const int LootLayer = 8, HandLayer = 9;

    /// <summary>A walkable floor, the local player's body two units behind the origin, and the hand layer.</summary>
    public static void Level()
    {
        PlayerLoop.Reset();
        NavMesh.areas.Add((new(-100, 0, -100), new(100, 0, 100)));
        LayerMask.layerNames[HandLayer] = "HandTrigger";
        GM.CurrentPlayerBody = new GameObject("Player");
        GM.CurrentPlayerBody.transform.position = new(0, 0, -2);
    }

    /// <summary>As the chainloader does: with H3MP loaded, two other players are in the game.</summary>
    public static void LoadPlugin(bool h3mp)
    {
        Chainloader.PluginInfos.Clear();
        GameManager.players.Clear();
        if (h3mp)
        {
            Chainloader.PluginInfos["VIP.TommySoucy.H3MP"] = new();
            GameManager.players[1] = new() { playerBody = Body("Player 1", new(4, 0, 8)) };
            GameManager.players[2] = new() { playerBody = Body("Player 2", new(-20, 0, 0)) };
        }
        new GameObject("BepInEx_Manager").AddComponent<LootCompanionPlugin>();
    }

    static PlayerBody Body(string name, Vector3 position)
    {
        var body = new GameObject(name).AddComponent<PlayerBody>();
        body.transform.position = position;
        return body;
    }

    /// <summary>The companion as its prefab is: an Animator, LootCompanion and what it requires, a scan
    /// volume, a mouth slot, one special item ID and a task object per state.</summary>
    public static LootCompanion Companion()
    {
        var go = new GameObject("Companion");
        var animator = go.AddComponent<Animator>();
        var companion = go.AddComponent<LootCompanion>();
        companion.animator = animator;
        companion.scanVolume = Child(go, "ScanVolume", new(0, 0, 0)).transform;
        companion.scanVolume.localScale = new(30, 10, 30);
        companion.ScanningLM = 1 << LootLayer;
        companion.mouthSlot = Child(go, "Mouth", new(0, 0.5f, 0.4f)).AddComponent<FVRQuickBeltSlot>();
        companion.specialPickup = ["MedKit"];
        companion.taskObjects = [Child(go, "Resting", default), Child(go, "Following", default), Child(go, "Fetching", default)];
        return companion;
    }

    static GameObject Child(GameObject parent, string name, Vector3 position)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.position = parent.transform.position + position;
        return child;
    }

    /// <summary>An item on the scanned layer, with a collider and a rigidbody.</summary>
    public static T Loot<T>(string itemID, Vector3 position) where T : FVRPhysicalObject
    {
        var go = new GameObject(itemID) { layer = LootLayer };
        go.transform.position = position;
        go.AddComponent<Rigidbody>();
        go.AddComponent<Collider>();
        var item = go.AddComponent<T>();
        item.ObjectWrapper = new() { ItemID = itemID };
        return item;
    }
}
