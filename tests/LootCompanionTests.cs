/*
 * Drives LootCompanion through the example's Host and the stub player loop: following, fetching,
 * being held, petting, task objects, owner choice under H3MP and which loot gets picked. Each test
 * rebuilds the scene, loads the plugin and advances the shared static Time.time with RunUntil or
 * Run. It then reads only what the host can see: state, agent, rigidbody, animator and mouth slot.
 */
using System;
using System.Linq;
using FistVR;
using H3MP;
using Packer;
using Packer.LootCompanion;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using State = Packer.LootCompanion.LootCompanion.CompanionStateEnum;

// The companion runs through the example's host and the stand-in's player loop, and is observed only
// through what the host sees.
public class LootCompanionTests
{
    /// <summary>
    /// Host.Level clears every GameObject, the navmesh, the layer names and Time.time, so no
    /// companion or loot from an earlier test or an earlier scene remains.
    /// </summary>
    public LootCompanionTests() => Host.Level();

    static Transform player => GM.CurrentPlayerBody.transform;

    /// <summary>The plugin and the companion, with the player 7 units from it, so it follows.</summary>
    LootCompanion Start(bool h3mp = false)
    {
        Host.LoadPlugin(h3mp);
        // The companion is built at the origin, so the player starts 8 units straight behind it.
        player.position = new(0, 0, -8);
        return Host.Companion();
    }

    /// <summary>Runs frames until done (checked after each) or the seconds have passed.</summary>
    static bool RunUntil(Func<bool> done, float seconds = 20)
    {
        // The end is fixed before the loop, so with 0.02 s frames a 20 s limit is about 1000
        // frames; returning right after the first frame that meets done leaves Time.time at that
        // moment.
        for (float end = Time.time + seconds; Time.time < end;)
        {
            PlayerLoop.RunFrame();
            if (done()) return true;
        }
        return false;
    }

    static void Run(float seconds) => RunUntil(() => false, seconds);

    static FVRPhysicalObject Fetched(LootCompanion companion) =>
        RunUntil(() => companion.mouthSlot.HeldObject != null) ? companion.mouthSlot.HeldObject : null;

    [Fact]
    public void PluginNotesWhetherH3mpIsLoaded()
    {
        Host.LoadPlugin(false);
        Assert.False(LootCompanionPlugin.h3mpEnabled);
        Host.LoadPlugin(true);
        Assert.True(LootCompanionPlugin.h3mpEnabled);
    }

    [Fact]
    public void FollowWaitsWalksAndTeleports()
    {
        var companion = Start();
        var played = companion.animator.played;
        player.position = new(0, 0, -2);
        Run(4);
        Assert.Equal(("Wait", State.PhysicsIdle), (played.Last(), companion.state));

        player.position = new(10, 0, 0);
        Run(1.1f);
        Assert.Equal(("Run", State.Follower), (played.Last(), companion.state));
        Assert.Equal(new Vector3(10, 0, 1), companion.GetComponent<NavMeshAgent>().destination);

        player.position = new(50, 0, 0);
        Run(1.1f);
        // At 3.5 units per second, 1.1 s covers about 3.9 units, so reaching (50, 0, 1) means the
        // companion was placed there, not walked.
        Assert.Equal(new Vector3(50, 0, 1), companion.transform.position);

        player.position = new(200, 0, 0);
        Run(2);
        // Two seconds of walking would move it 7 units, so an unchanged position expects it
        // neither to teleport nor to walk toward a player this far off the floor, which ends at x
        // = 100.
        Assert.Equal(new Vector3(50, 0, 1), companion.transform.position);
    }

    [Fact]
    public void FetchPutsTheItemIntoTheMouthAndScansNoMoreWhileItIsFull()
    {
        var companion = Start();
        var rifle = Host.Loot<FVRFireArm>("Rifle", new(0, 0, 6));
        Assert.True(RunUntil(() => companion.state == State.GettingItem));
        Assert.Equal(rifle.transform.position, companion.GetComponent<NavMeshAgent>().destination);

        Assert.Same(rifle, Fetched(companion));
        // Vector2 compares only x and z, so the companion must stand within pickupDistance of the
        // rifle's spot (0, 6), whatever the height.
        Assert.InRange(Vector2.Distance(new(0, 6), new(companion.transform.position.x, companion.transform.position.z)), 0, companion.pickupDistance);
        Assert.Equal((State.Follower, companion.mouthSlot), (companion.state, rifle.QuickbeltSlot));

        // The grenade lies at the companion's own position, inside the scan volume, so it is in
        // reach while the mouth is full.
        Host.Loot<FVRGrenade>("Grenade", companion.transform.position);
        Assert.False(RunUntil(() => companion.state == State.GettingItem, 15));
    }

    [Fact]
    public void HeldItGoesLimpAndAfterReleaseFetchesAgain()
    {
        var companion = Start();
        var self = companion.GetComponent<FVRPhysicalObject>();
        var agent = companion.GetComponent<NavMeshAgent>();
        var body = companion.GetComponent<Rigidbody>();
        var rifle = Host.Loot<FVRFireArm>("Rifle", new(0, 0, 12));
        Assert.True(RunUntil(() => companion.state == State.GettingItem));
        Assert.True(agent.enabled && body.isKinematic);

        self.IsHeld = true;
        Run(0.1f);
        Assert.Equal((State.PhysicsIdle, false, false), (companion.state, agent.enabled, body.isKinematic));
        self.IsHeld = false;
        self.SetQuickBeltSlot(new GameObject("Belt").AddComponent<FVRQuickBeltSlot>());
        Run(1);
        self.SetQuickBeltSlot(null);
        // After leaving the belt, the agent is still off at 2.9 s and must be back within 0.2 s,
        // which pins the wait to between 2.9 and 3.1 s.
        Run(2.9f);
        Assert.False(agent.enabled);
        Assert.True(RunUntil(() => agent.enabled, 0.2f));
        Assert.False(body.isKinematic);

        Assert.True(RunUntil(() => companion.state == State.Follower));
        Run(0.05f);
        Assert.True(body.isKinematic);
        Assert.Same(rifle, Fetched(companion));
    }

    [Fact]
    public void PettingMakesItHappyAndRunningTired()
    {
        var companion = Start();
        player.position = new(0, 0, -2);
        var layers = companion.animator;
        Run(1);
        // This collider stays on layer 0, not the HandTrigger layer, so the happy layer must stay
        // at zero.
        companion.gameObject.SendMessage("OnTriggerEnter", new GameObject("Leg").AddComponent<Collider>());
        Run(2);
        Assert.Equal(0, layers.GetLayerWeight(1));

        var hand = new GameObject("Hand") { layer = Host.HandLayer }.AddComponent<Collider>();
        companion.gameObject.SendMessage("OnTriggerEnter", hand);
        Run(5);
        float happy = layers.GetLayerWeight(1);
        Assert.InRange(happy, 0.45f, 0.55f);
        companion.gameObject.SendMessage("OnTriggerExit", hand);
        Run(5);
        // Five seconds of petting give about 0.5, and five seconds after release take only about
        // 0.1 off, so happiness is expected to rise about five times as fast as it fades.
        Assert.InRange(layers.GetLayerWeight(1), happy - 0.11f, happy - 0.09f);
        Assert.Equal(0, layers.GetLayerWeight(2));

        player.position = new(0, 0, -20);
        Run(5);
        Assert.True(layers.GetLayerWeight(2) > 0.2f);
    }

    [Fact]
    public void TaskObjectAnimationAndLookFollowTheState()
    {
        var companion = Start();
        var animator = companion.animator;
        var rifle = Host.Loot<FVRFireArm>("Rifle", new(0, 0, 6));
        bool fetching = false;
        while (companion.mouthSlot.HeldObject == null && Time.time < 20)
        {
            var before = companion.state;
            PlayerLoop.RunFrame();
            // Exactly one task object is active after each frame, the one at the index of the
            // state held when that frame began, so the order of taskObjects has to match the state
            // enum.
            Assert.Equal([companion.taskObjects[(int)before]], companion.taskObjects.Where(o => o.activeSelf));
            fetching |= companion.state == State.GettingItem;
            // Expected look target: the rifle while fetching, otherwise one unit ahead of the
            // player along the stub's fixed forward.
            var target = companion.state == State.GettingItem ? rifle.transform.position : player.position + player.forward;
            Assert.Equal(target, animator.lookAtPosition);
        }
        Assert.True(fetching);
        // Only Idle, then Run: each animation is expected to be played once when its state begins,
        // not on every frame.
        Assert.Equal(["Idle", "Run"], animator.played);
    }

    [Fact]
    public void WithH3mpTheOwnerIsTheClosestPlayerElseTheLocalOne()
    {
        var companion = Start(h3mp: true);
        // Player 1 is 30 units off, player 2 is 20 and the local player 8; expecting player 2
        // means the local body is not a candidate while remote players exist.
        GameManager.players[1].playerBody.transform.position = new(30, 0, 0);
        var closest = GameManager.players[2].playerBody.transform;
        Run(1);
        Assert.Equal(closest.position + closest.forward, companion.animator.lookAtPosition);

        Host.Level();
        companion = Start(h3mp: true);
        GameManager.players.Clear();
        Run(1);
        Assert.Equal(player.position + player.forward, companion.animator.lookAtPosition);
    }

    [Fact]
    public void FetchPrefersListedItemsAndSkipsEmptyMagazinesAndItemsOffTheNavMesh()
    {
        var companion = Start();
        var medKit = Host.Loot<FVRPhysicalObject>("MedKit", new(0, 0, 4));
        Host.Loot<FVRFireArm>("Rifle", new(2, 0, 4));
        Assert.Same(medKit, Fetched(companion));

        Host.Level();
        companion = Start();
        // The floor is at y = 0, so this rifle's nearest navmesh point is 4 units below it, and
        // the empty magazine's HasARound is false.
        Host.Loot<FVRFireArm>("Rifle", new(0, 4, 4));
        Host.Loot<FVRFireArmMagazine>("EmptyMagazine", new(1, 0, 4));
        var loaded = Host.Loot<FVRFireArmMagazine>("LoadedMagazine", new(2, 0, 4));
        loaded.RoundCount = 1;
        Assert.Same(loaded, Fetched(companion));
    }

    [Fact]
    public void HeldAndSlottedItemsAreLeftUnlessInTrollMode()
    {
        var companion = Start();
        var belt = new GameObject("Belt").AddComponent<FVRQuickBeltSlot>();
        var grenade = Host.Loot<FVRGrenade>("Grenade", new(0, 0, 4));
        grenade.SetQuickBeltSlot(belt);
        // The grenade sits in a belt slot and the rifle is held, so passing both over for 12 s is
        // expected.
        Host.Loot<FVRFireArm>("Rifle", new(2, 0, 4)).IsHeld = true;
        Assert.False(RunUntil(() => companion.state == State.GettingItem, 12));

        companion.trollMode = true;
        Assert.Same(grenade, Fetched(companion));
        Assert.Null(belt.HeldObject);
    }

    [Fact]
    public void ItGivesUpWhenSomeoneGrabsTheTarget()
    {
        var companion = Start();
        var rifle = Host.Loot<FVRFireArm>("Rifle", new(0, 0, 12));
        Assert.True(RunUntil(() => companion.state == State.GettingItem));
        rifle.IsHeld = true;
        // The grab is expected to end the fetch within 1.1 s without the rifle reaching the mouth.
        Assert.True(RunUntil(() => companion.state == State.Follower, 1.1f));
        Assert.Null(companion.mouthSlot.HeldObject);
    }

    [Fact]
    public void NoNewScanBeforeThePickupCooldown()
    {
        var companion = Start();
        var rifle = Host.Loot<FVRFireArm>("Rifle", new(0, 0, 4));
        Host.Loot<FVRGrenade>("Grenade", new(2, 0, 4));
        Assert.Same(rifle, Fetched(companion));
        float pickedUp = Time.time;
        rifle.SetQuickBeltSlot(null);
        rifle.IsHeld = true;
        Assert.True(RunUntil(() => companion.state == State.GettingItem));
        // The grenade is still in range, so the next GettingItem, counted from the pickup, must
        // start no sooner than pickupCooldown and at most 1.1 s after it.
        Assert.InRange(Time.time - pickedUp, companion.pickupCooldown, companion.pickupCooldown + 1.1f);
    }
}
