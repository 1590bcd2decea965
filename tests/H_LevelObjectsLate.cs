/*
 * Builds level objects (trigger volumes, traps, props, a map-revealing beacon, a gauntlet, physics
 * helpers) the way a scene holds them, drives the engine loop frame by frame, and checks their
 * state, flags, events and files. The helpers build each object inactive, set its serialized
 * fields through SceneLoader.Set, and activate it last, so its startup code sees the fields. The
 * Beacon and Gauntlet tests quit and call World again with the same folder, then rebuild the
 * object with the same Syncer ID. This checks that flags saved in the first run restore its
 * finished state. Each test ends with NoErrors.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using Xunit;
using static H_LevelObjects;

/// <summary>
/// Each test starts its own world with World and moves the player with Walk. Walk's first argument
/// is the target x, and a volume reacts when that x falls inside its trigger box.
/// </summary>
public class H_LevelObjectsLate
{
    // An object as a scene holds it: built inactive at x with a trigger box and its Syncer, fields set before Awake.
    static T Volume<T>(float x, int syncerID, params (string f, object v)[] fields) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2, 3, 4);
        go.transform.position = new Vector3(x, 2, 0);
        // An ID of 0 or less adds no Syncer. When there is one, it is added before T, so it is
        // already on the object when T starts.
        if (syncerID > 0) SceneLoader.Set(go.AddComponent<Syncer>(), "syncerID", syncerID);
        var t = go.AddComponent<T>();
        foreach (var (f, v) in fields) SceneLoader.Set(t, f, v);
        // Engine parts are filled in while the object is still inactive, so T finds them when it
        // starts.
        Parts(t);
        go.SetActive(true);
        return t;
    }

    // The parts a prefab holds under an object: each empty serialized engine part (animator, particles, audio...) on its own child.
    static T Parts<T>(T c) where T : Component => C_Combat.Wire(c, c.gameObject);

    // The world map as the "Map" scene object holds it: pieces A and B under the "Caves" reveal group, C outside it.
    static Image[] Map()
    {
        // Destroys the current handler's object, so that the handler built here is the one tests
        // reach through MapHandler.instance.
        Object.DestroyImmediate(MapHandler.instance.gameObject);
        var go = new GameObject("Map");
        go.SetActive(false);
        var world = new GameObject("World Map", typeof(RectTransform)).transform;
        var caves = new GameObject("Caves", typeof(RectTransform)).transform;
        world.SetParent(go.transform, false);
        caves.SetParent(world, false);
        var pieces = new List<Image>();
        foreach (var n in new[] { "A", "B", "C" })
        {
            var piece = new GameObject("Map Darken " + n, typeof(RectTransform), typeof(Image));
            // A and B land under Caves and C directly under World Map. Whether a piece is
            // uncovered by a "Caves" reveal therefore depends on its parent.
            piece.transform.SetParent(n == "C" ? world : caves, false);
            pieces.Add(piece.GetComponent<Image>());
        }
        var map = go.AddComponent<MapHandler>();
        SceneLoader.Set(map, "worldMapTransform", world);
        SceneLoader.Set(map, "skyAttractionPointTransform", world);
        SceneLoader.Set(map, "revealGroupsCarriers", new Dictionary<string, Transform> { { "Caves", caves } });
        go.SetActive(true);
        // One step after activation lets the new handler start before the tests read or change the
        // pieces.
        EngineLoop.Step();
        return pieces.ToArray();
    }

    /// <summary>
    /// Tests read this before and after an attack and only check that it dropped.
    /// </summary>
    static float Hp(GameWorld w) => w.player.getCharacterData.currentHitPoints;

    /// <summary>
    /// Returns an active damage volume at its parent's origin, with hitPowerMultiplier 10. With a
    /// null parent it sits at world origin, so callers move or deactivate it as they need.
    /// </summary>
    static Volume_DamageZone DamageZone(Transform parent)
    {
        var zone = Volume<Volume_DamageZone>(0, 0);
        zone.transform.SetParent(parent, false);
        zone.transform.localPosition = Vector3.zero;
        SceneLoader.Set(zone.hitParameters, "hitPowerMultiplier", 10f);
        return zone;
    }

    static Rigidbody Body(string name, Vector3 at, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // The position is set after parenting and is a world position, so the body lands at the
        // given point whatever the parent is.
        go.transform.position = at;
        // With radius 0.4, a body resting on a surface has its centre 0.4 above it.
        go.AddComponent<SphereCollider>().radius = 0.4f;
        return go.AddComponent<Rigidbody>();
    }

    [Fact]
    public void H35_AnalyticProgressReport()
    {
        var w = World();
        var v = Volume<Volume_AnalyticProgressReport>(5, 35, ("reportName", "Cave"));
        var syncer = v.GetComponent<Syncer>();
        // The volume is at x 5, so walking there enters its trigger and writes the report.
        Walk(w, 5);
        // The file name joins a fixed prefix with the reportName field, so "Cave" gives "Progress
        // Report Game-Cave.txt".
        var file = Path.Combine(Application.persistentDataPath, "Progress Logs", "Progress Report Game-Cave.txt");
        Assert.True(File.Exists(file), string.Join("\n", errors));
        var text = File.ReadAllText(file);
        Assert.Contains("Level: ", text);
        Assert.Contains("Current Mass Amount: 0", text);
        Assert.Contains("Main Weapon: ", text);
        // After reporting, the volume turns itself off and records one Death Count on its Syncer.
        Assert.False(v.gameObject.activeSelf);
        Assert.Equal(1, syncer.GetFlagValue("Death Count"));
        NoErrors();
    }

    [Fact]
    public void H34_ExposeMapTile()
    {
        var w = World();
        var pieces = Map();
        // The names pick pieces A and C out of the three built by Map.
        Volume<Volume_ExposeMapTile>(5, 34, ("mapPieceNames", new[] { "Map Darken A", "Map Darken C" }));
        Walk(w, 5);
        // No beacon has opened the pieces to view yet, so they are kept for when one does.
        Assert.Equal(new[] { true, false, true }, MapHandler.instance.getFutureRevealData);
        Assert.True(pieces[0].enabled);
        MapHandler.instance.EnableMapReveal("Caves", false);
        // Revealing "Caves" uncovers A, which is marked and under Caves. B stays dark because it
        // is unmarked. C is marked but outside the Caves group, so it stays dark too.
        Assert.Equal(new[] { false, true, true }, new[] { pieces[0].enabled, pieces[1].enabled, pieces[2].enabled });
        NoErrors();
    }

    [Fact]
    public void H33_Beacon()
    {
        // A fresh folder per run keeps this test's saved flags apart from other runs, so the
        // second World call reads only what the first run wrote.
        var folder = Path.Combine(Path.GetTempPath(), "grime-h33-" + System.Guid.NewGuid().ToString("N"));
        var w = World(folder);
        var pieces = Map();
        var text = (TextMeshProUGUI)SceneLoader.Get(UIMessageHandler.instance, "text_normal");
        var counter = ScriptableObject.CreateInstance<GlobalSyncerFlag>();
        counter.name = "Beacons Lit";
        var say = new[] { new Volume_Message.MessageSetting("The caves are charted", 2, UIMessageHandler.WriteMode.Override) };
        // The message volume is at x 60, far from where the player walks, so only the beacon's
        // onActivateMessage can set it off.
        var message = Volume<Volume_Message>(60, 330, ("messages", say));
        // A local factory, so the second run rebuilds the beacon with the same Syncer ID 33 and
        // the same counter and message.
        BeaconHandler Beacon() => Volume<BeaconHandler>(5, 33, ("revealGroup", "Caves"), ("gsfCounter", counter), ("onActivateMessage", message));
        var beacon = Beacon();
        Walk(w, 5);
        // The button is held for exactly one step, so a single press activates the beacon.
        HostInput.SetButton("Interact", true);
        EngineLoop.Step();
        HostInput.SetButton("Interact", false);
        EngineLoop.Run(65);
        var anim = (Animator)SceneLoader.Get(beacon, "anim");
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Activate"), string.Join("\n", errors));
        // 65 frames in, the beacon is animating but A is still dark. The reveal comes later in the
        // sequence.
        Assert.True(pieces[0].enabled);
        EngineLoop.Run(125);
        // After 125 more frames, both Caves pieces are uncovered, the shared counter has counted
        // this beacon once, and the beacon has saved Did Activate.
        Assert.False(pieces[0].enabled || pieces[1].enabled);
        Assert.Equal(1, counter.GetFlagValue());
        Assert.Equal(1, beacon.GetComponent<Syncer>().GetFlagValue("Did Activate"));
        EngineLoop.Run(250);
        Assert.False(message.gameObject.activeSelf);
        Assert.Equal("The caves are charted", text.text);
        NoErrors();

        // Quits and reloads the same save folder. The rebuilt beacon must restore its lit state
        // from the saved flag, not from another interaction.
        EngineLoop.Quit();
        World(folder);
        beacon = Beacon();
        EngineLoop.Run(2);
        Assert.True(((Animator)SceneLoader.Get(beacon, "anim")).GetCurrentAnimatorStateInfo(0).IsName("Idle"));
        Assert.True(((AudioSource)SceneLoader.Get(beacon, "playWhileActiveAudio")).gameObject.activeSelf);
        // The counter asset outlives the quit, so still reading 1 shows that the restored beacon
        // did not count itself again.
        Assert.Equal(1, counter.GetFlagValue());
        NoErrors();
    }

    [Fact]
    public void H31_KillPlaneAndStartAsleep()
    {
        var w = World();
        var eraser = Volume<EraseOnEnter>(5, 0);
        // The box is 40 wide and 2 tall, centred at y -30, so it spans x -15 to 25. The rock,
        // starting at y -27, falls into it.
        eraser.transform.position = new Vector3(5, -30, 0);
        eraser.GetComponent<BoxCollider>().size = new Vector3(40, 2, 10);
        var rock = Body("Rock", new Vector3(5, -27, 0));
        // The player is placed inside the kill box. After two frames it must be back near y 0 and
        // at rest.
        w.player.transform.position = new Vector3(8, -30, 0);
        EngineLoop.Run(2);
        Assert.InRange(w.player.transform.position.y, -1, 1);
        Assert.Equal(Vector3.zero, w.player.getRigidBody.velocity);
        EngineLoop.Run(60);
        // The rock is destroyed, not moved back, within 60 frames.
        Assert.True(rock == null);

        var pile = new GameObject("Debris Pile");
        // ForcedPhysicSleep is added while the pile is inactive, so its stones are put to sleep
        // from the start and never fall from y 6.
        pile.SetActive(false);
        var stones = new[] { Body("Stone", new Vector3(20, 6, 0), pile.transform), Body("Stone", new Vector3(21, 6, 0), pile.transform) };
        pile.AddComponent<ForcedPhysicSleep>();
        pile.SetActive(true);
        EngineLoop.Run(20);
        Assert.All(stones, s => Assert.True(s.IsSleeping() && s.transform.position.y == 6));
        NoErrors();
    }

    [Fact]
    public void H30_FallingRockTrap()
    {
        var w = World();
        // Until this protection ends, the player would take no damage and the hit-point checks
        // could not pass.
        EngineLoop.Run(130); // the opening's 2 s of protection
        var trap = new GameObject("Falling Rock Trap");
        trap.SetActive(false);
        var rock = new GameObject("Rock").transform;
        rock.SetParent(trap.transform, false);
        rock.position = new Vector3(5, 9, 0);
        var target = new GameObject("Target").transform;
        target.position = new Vector3(5, 1.5f, 0);
        // The zone is a child of the rock at local zero, so it falls with the rock. It starts
        // inactive because the trap enables it only during the drop.
        var zone = DamageZone(rock);
        zone.gameObject.SetActive(false);
        var t = Parts(trap.AddComponent<Trap_FallingRock_ExternalTrigger>());
        // At speed 10 the rock drops from y 9 to the target at 1.5, 7.5 units, in about 0.75 s.
        foreach (var (f, v) in new (string, object)[] { ("rock", rock), ("targetTransform", target), ("damageZone", zone.transform), ("warningAnim", "Warning"), ("speed", 10f) })
            SceneLoader.Set(t, f, v);
        trap.SetActive(true);
        Walk(w, 5);
        float hp = Hp(w);
        t.Triggered();
        EngineLoop.Run(20);
        // Twenty frames after the trigger only the warning plays. The zone stays off until the
        // drop starts.
        Assert.True(((Animator)SceneLoader.Get(t, "animator")).GetCurrentAnimatorStateInfo(0).IsName("Warning"));
        Assert.False(zone.gameObject.activeSelf);
        EngineLoop.Run(30);
        Assert.True(zone.gameObject.activeSelf && rock.position.y < 9);
        EngineLoop.Run(40);
        Assert.True(Hp(w) < hp);
        // The rock stops at the target's height, and the zone goes off once it lands.
        Assert.Equal(1.5f, rock.position.y, 2);
        Assert.False(zone.gameObject.activeSelf);
        EngineLoop.Run(20);
        Assert.False(rock.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void H29_DamagingRigidbody()
    {
        var w = World();
        EngineLoop.Run(130);
        var log = DamageZone(null);
        // The log is set up while inactive, with gravity off, so it stays still at x 12 until
        // given a velocity.
        log.gameObject.SetActive(false);
        log.transform.position = new Vector3(12, 2, 0);
        var body = log.gameObject.AddComponent<Rigidbody>();
        body.useGravity = false;
        SceneLoader.Set(log.gameObject.AddComponent<Prototype_DamagingRigidbody>(), "killOnStop", true);
        log.gameObject.SetActive(true);
        Walk(w, 6, 2);
        // While the body is still, the damaging component keeps its damage zone switched off.
        Assert.False(log.enabled);
        float hp = Hp(w);
        // At 10 units/s toward the player near x 6, the log covers about 6 units in 0.6 s. The
        // zone must switch on within 5 frames of the log starting to move.
        body.velocity = new Vector3(-10, 0, 0);
        EngineLoop.Run(5);
        Assert.True(log.enabled);
        EngineLoop.Run(40);
        Assert.True(Hp(w) < hp);
        body.velocity = Vector3.zero;
        EngineLoop.Run(2);
        // With killOnStop set, the log destroys itself within two frames of coming to rest.
        Assert.True(log == null);
        NoErrors();
    }

    [Fact]
    public void H28_CrushingJaws()
    {
        var w = World();
        EngineLoop.Run(130);
        var zone = DamageZone(null);
        zone.gameObject.SetActive(false);
        var jaws = Volume<Prototype_CrushingJaws>(5, 0, ("crushStateName", "Crush"), ("enterStuckStateName", "Enter Stuck"), ("damageZone", zone.gameObject));
        // The Animator is added after activation. The test then calls the animation-event methods
        // itself, in the order the crush animation would.
        var anim = jaws.gameObject.AddComponent<Animator>();
        zone.transform.SetParent(jaws.transform, false);
        var shake = (AudioSource)SceneLoader.Get(jaws, "audio_shake");
        // The box is 2 wide at x 5 and spans x 4 to 6. Standing at 5 starts the shaking and its
        // sound.
        Walk(w, 5);
        Assert.True(anim.GetBool("Is Shaking") && shake.isPlaying);
        float hp = Hp(w);
        jaws.DoAction();
        jaws.EnableDamageZone();
        EngineLoop.Run(5);
        Assert.True(anim.GetBool("Is Crushing") && anim.GetCurrentAnimatorStateInfo(0).IsName("Crush"));
        Assert.True(Hp(w) < hp);
        jaws.DisableDamageZone();
        jaws.DoneCrushing();
        // Once stuck, DoAction plays the enter-stuck state and does not crush.
        jaws.SetStuckState(true);
        jaws.DoAction();
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Enter Stuck") && !anim.GetBool("Is Crushing"));
        // x 12 is outside the box, so leaving stops the shaking and its audio.
        Walk(w, 12, 40);
        Assert.False(anim.GetBool("Is Shaking") || shake.isPlaying);
        NoErrors();
    }

    [Fact]
    public void H27_Gauntlet()
    {
        var folder = Path.Combine(Path.GetTempPath(), "grime-h27-" + System.Guid.NewGuid().ToString("N"));
        var w = World(folder);
        var log = new List<string>();
        Volume_Gauntlet_Manager Arena(params CharacterHandler[] foes)
        {
            // The start and end events write to log, so the checks can count how often each fired
            // and in what order.
            var start = new UnityEngine.Events.UnityEvent();
            var end = new UnityEngine.Events.UnityEvent();
            start.AddListener(() => log.Add("start"));
            end.AddListener(() => log.Add("end"));
            return Volume<Volume_Gauntlet_Manager>(8, 27, ("characterHandlers", new List<CharacterHandler>(foes)), ("gauntletStart", start), ("gauntletEnd", end));
        }
        var foes = new[] { C_Combat.Enemy(new Vector3(12, 1, 0)), C_Combat.Enemy(new Vector3(14, 1, 0)) };
        var arena = Arena(foes);
        Walk(w, 8);
        // Walking out and back in must not start the gauntlet a second time.
        Walk(w, 20, 40);
        Walk(w, 8);
        Assert.Equal(new[] { "start" }, log);
        foes[0].Kill(true);
        EngineLoop.Run(5);
        // Killing one foe of two does not end the gauntlet. Only the last kill fires gauntletEnd.
        Assert.Equal(new[] { "start" }, log);
        foes[1].Kill(true);
        EngineLoop.Run(5);
        Assert.Equal(new[] { "start", "end" }, log);
        Assert.True(arena.GetComponent<Syncer>().HasFlag("Done"));
        NoErrors();

        EngineLoop.Quit();
        // On reload, the saved Done flag makes the rebuilt arena fire gauntletEnd once and turn
        // itself and both foes off, with no fight.
        World(folder);
        log.Clear();
        foes = new[] { C_Combat.Enemy(new Vector3(12, 1, 0)), C_Combat.Enemy(new Vector3(14, 1, 0)) };
        arena = Arena(foes);
        EngineLoop.Run(3);
        Assert.Equal(new[] { "end" }, log);
        Assert.False(arena.gameObject.activeSelf || foes[0].gameObject.activeSelf || foes[1].gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void H26_MineAndShards()
    {
        var w = World();
        // A fixed seed makes the scatter of the dropped shards the same on every run.
        Random.InitState(26);
        var ore = ScriptableObject.CreateInstance<Data_Item_Stackable>();
        ore.name = "Ore";
        var shard = EngineLoop.CreatePrefab("Ore Shard");
        shard.AddComponent<SphereCollider>().radius = 0.3f;
        shard.AddComponent<Rigidbody>();
        shard.AddComponent<MeshRenderer>();
        Parts(shard.AddComponent<Prototype_Script_MineShard>()).itemGiven = ore;
        var burst = new GameObject("Burst", typeof(ParticleSystem));
        burst.SetActive(false);
        var mine = Volume<Prototype_Script_Mine>(3, 26, ("shards", new[] { shard }), ("vfx", burst));
        var log = new List<string>();
        mine.onTakeDamage.AddListener(() => log.Add("damage"));
        mine.onDestroy.AddListener(() => log.Add("destroy"));
        EngineLoop.Step();
        // Each hit has power 20. The mine survives the first hit and breaks on the second.
        mine.TakeHit(new HitParameters { hitPower = 20 });
        Assert.True(mine.gameObject.activeSelf);
        mine.TakeHit(new HitParameters { hitPower = 20 });
        // On the second hit, destroy is logged before damage.
        Assert.Equal(new[] { "damage", "destroy", "damage" }, log);
        Assert.False(mine.gameObject.activeSelf);
        Assert.True(burst.activeSelf && burst.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(1, mine.GetComponent<Syncer>().GetFlagValue("Disabled"));
        var dropped = Object.FindObjectsOfType<Prototype_Script_MineShard>();
        // Three shards spawn from the one prefab listed in shards.
        Assert.Equal(3, dropped.Length);
        EngineLoop.Run(120);
        // Each shard gives one Ore when picked up, so three pickups give quantity 3.
        foreach (var s in dropped) Walk(w, s.transform.position.x + 0.5f, 60); // beside the shard at rest, not standing on it
        Assert.Equal(3, PlayerData_Inventory.instance.GetItemMeta(ore).quantity);
        Assert.All(dropped, s => Assert.False(s.enabled));
        NoErrors();
    }

    [Fact]
    public void H25_DestructibleProp()
    {
        var w = World();
        var room = new GameObject("Props").transform;
        var rubble = new GameObject("Rubble");
        rubble.SetActive(false);
        var whole = new GameObject("Whole Vase");
        var vase = Volume<PropHandler>(3, 25, ("enableOnDestroy", rubble.transform), ("disableOnDestroy", whole.transform), ("currencyDropped", 7));
        // worldPositionStays keeps the vase at x 3 inside the room. Room is where the loose shard
        // is moved when the vase breaks.
        vase.transform.SetParent(room, true);
        rubble.transform.SetParent(vase.transform, false);
        whole.transform.SetParent(vase.transform, false);
        var piece = Body("Shard", vase.transform.position, vase.transform);
        piece.isKinematic = true;
        var log = new List<string>();
        vase.onTakeDamage.AddListener(() => log.Add("damage"));
        vase.onDestroy.AddListener(() => log.Add("destroy"));
        EngineLoop.Step();
        int mass = PlayerData_Inventory.instance.getCurrencyAmount;
        HitParameters Hit() => new HitParameters { hitter = w.player, hitPower = 20, hitAngle = Vector3.right, isMeleeHit = true };
        vase.TakeHit(Hit());
        // 30 left after a 20-point hit means it started at 50. Two more hits take it to 10, then
        // -10, and the third hit destroys it.
        Assert.Equal(30f, (float)SceneLoader.Get(vase, "hitPoints"));
        Assert.True(((Animator)SceneLoader.Get(vase, "propAnimator")).GetCurrentAnimatorStateInfo(0).IsName("Take Damage"));
        vase.TakeHit(Hit());
        vase.TakeHit(Hit());
        // The third hit logs damage first, then destroy.
        Assert.Equal(new[] { "damage", "damage", "damage", "destroy" }, log);
        Assert.True(rubble.activeSelf && !whole.activeSelf);
        // On destruction the kinematic piece is moved up to the vase's parent and starts
        // simulating.
        Assert.True(piece.transform.parent == room && !piece.isKinematic);
        Assert.Equal(mass + 7, PlayerData_Inventory.instance.getCurrencyAmount);
        Assert.Equal(1, vase.getSyncer.GetFlagValue("Death Count"));
        Assert.False(vase.IsAbsorbEnabled);
        NoErrors();
    }

    // An item-dropping prop launches a healing shard as its HP falls (half its HP, half its drops), which flies to the player.
    [Fact]
    public void H25_ItemDropperDropsShards()
    {
        var w = World();
        // ItemDrop is a private nested type, so the drop row is built by reflection and put into a
        // typed array of one.
        var row = typeof(PropHandler_ItemDropper).GetNestedType("ItemDrop", BindingFlags.NonPublic);
        var drops = System.Array.CreateInstance(row, 1);
        var drop = System.Activator.CreateInstance(row);
        SceneLoader.Set(drop, "dropTimes", 2);
        drops.SetValue(drop, 0);
        var crate = Volume<PropHandler_ItemDropper>(2, 26, ("droppedItems", drops), ("dropItemsOverLife", 2));
        EngineLoop.Step();
        crate.TakeHit(new HitParameters { hitter = w.player, hitPower = 25, hitAngle = Vector3.right, isMeleeHit = true });
        // A 25-point hit drops exactly one currency shard.
        var shard = Assert.Single(Object.FindObjectsOfType<Gameplay_CurrencyDrop>());
        EngineLoop.Run(900); // it is launched at random, flies back at 1 m/s, and is gone 3 s after the pickup
        Assert.True(shard == null); // picked up, then gone
        NoErrors();
    }

    [Fact]
    public void H32_DebrisSettlesThenFreezes()
    {
        World();
        var rock = Body("Debris", new Vector3(6, 5, 0));
        // The component is added while the rock is inactive, with the dust trail as the object it
        // hides on sleep.
        rock.gameObject.SetActive(false);
        var dust = new GameObject("Dust Trail");
        dust.transform.SetParent(rock.transform, false);
        SceneLoader.Set(rock.gameObject.AddComponent<Prototype_RigidbodyKinematicAfterCollision>(), "disableOnSleep", dust);
        rock.gameObject.SetActive(true);
        EngineLoop.Run(30);
        // After 30 frames the rock is still falling under physics, and its dust is still showing.
        Assert.True(!rock.isKinematic && dust.activeSelf);
        EngineLoop.Run(60);
        // Resting with its centre at 1.4 puts the sphere's bottom at y 1. Once asleep it turns
        // kinematic and hides the dust.
        Assert.Equal(1.4f, rock.transform.position.y, 1);
        Assert.True(rock.isKinematic);
        Assert.False(dust.activeSelf);
        NoErrors();
    }
}
