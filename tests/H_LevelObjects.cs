/*
 * Drives the game's level objects (trigger volumes, interactables, pullable props, elevators,
 * platforms, NPC dialogue) inside a built game world and checks them through logs, event counts,
 * Syncer flags, animator states and positions. Each test builds its world with World(), creates
 * scene objects through Volume, Make and At, then advances time with EngineLoop steps, Walk and
 * Press. Objects are created inactive, their fields are set, and only then are they activated, so
 * Awake sees the configured values. Every Syncer receives a sequential ID, so a second
 * World(folder) that repeats the same build order gets the same IDs and can read what Quit saved.
 * Errors logged through Debug.onLog collect in one static list; World clears it and NoErrors
 * asserts it is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class H_LevelObjects
{
    /// <summary>
    /// Volume_Base subclass that records each hook call as a string in log: the verb, then the
    /// collider's or character's name. GetVolumeType returns the assignable type, so two probes can
    /// share a type and compete on volumePriority.
    /// </summary>
    public class Probe : Volume_Base
    {
        public string type = "";
        public List<string> log = new List<string>();
        public override string GetVolumeType() => type;
        protected override void OnCharacterEnter(CharacterHandler c) => log.Add("enter " + c.name);
        protected override void OnCharacterExit(CharacterHandler c) => log.Add("exit " + c.name);
        protected override void OnNonCharacterEnter(Collider c) => log.Add("other " + c.name);
    }

    /// <summary>
    /// Shared by every test in the class. Only World empties it, so errors from one session stay
    /// visible until the next World call.
    /// </summary>
    internal static readonly List<string> errors = new List<string>();
    /// <summary>
    /// The static constructor runs once, so the listener is added once for all tests. It keeps only
    /// log lines that begin with "Error:".
    /// </summary>
    static H_LevelObjects() => Debug.onLog += l => { if (l.StartsWith("Error:")) errors.Add(l); };

    /// <summary>
    /// The joined error lines become the assertion message, so a failure lists every collected
    /// error and not just a count.
    /// </summary>
    internal static void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));

    // The "Game" scene loaded from the save folder (a new one when none is given); a second call with the same folder,
    // after Reload(), is the next start of the game.
    internal static GameWorld World(string folder = null)
    {
        // The loop is reset before errors and ids are cleared. The counter restart makes the first
        // Syncer of each world get ID 1 again, which lets a reload match IDs to the previous
        // session.
        EngineLoop.Reset();
        errors.Clear();
        ids = 0;
        return GameWorld.Build(folder);
    }

    // A volume as a scene holds it: a trigger box at x, fields set before Awake.
    static T Volume<T>(float x, params (string f, object v)[] fields) where T : Component
    {
        // The object starts inactive so AddComponent on it does not run Awake before Make has set
        // the fields.
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        // The box is 2×3×4 and centred at (x, 2, 0), so it spans x−1 to x+1 and y 0.5 to 3.5. Walk
        // changes only the player's x, so moving the player to x enters the box and moving it 5 or
        // more units away leaves it.
        box.size = new Vector3(2, 3, 4);
        go.transform.position = new Vector3(x, 2, 0);
        return Make<T>(go, fields);
    }

    // An object of the scene: its component with fields set before Awake; ("Syncer", null) adds a Syncer, ("Wire", null)
    // gives each other engine part it holds (GameObject, Animator, ParticleSystem...) a child carrying it; each Syncer
    // gets the next ID, as the editor gives them (the same build order, the same IDs on the next load).
    static T Make<T>(GameObject go, params (string f, object v)[] fields) where T : Component
    {
        // Deactivated again because callers such as At pass objects that are already active.
        // Without this, Awake could run before the fields below are set.
        go.SetActive(false);
        // Reuses an existing component. H13 adds Gameplay_PalaceElevatorHandler early so the
        // levers can reference it, then calls Make on the same object to fill its fields.
        var t = go.GetComponent<T>() ?? go.AddComponent<T>();
        // Fields are applied in the given order. A "Syncer" entry adds the component, a "Wire"
        // entry is skipped here, and every other entry is set on the component by name.
        foreach (var (f, v) in fields) if (f == "Syncer") Syncer(go); else if (f != "Wire") SceneLoader.Set(t, f, v);
        // Wiring happens once, after all fields are set, whatever position the "Wire" entry has in
        // the list.
        if (fields.Any(p => p.f == "Wire")) C_Combat.Wire(t, go);
        // The ID goes to any Syncer on the object, including one added earlier through the Syncer
        // helper (H21, H24). Every Make call on an object that carries a Syncer uses up one ID, so
        // a reload must repeat the same sequence of Make calls.
        if (go.GetComponent<Syncer>() is Syncer s) SceneLoader.Set(s, "syncerID", ++ids);
        // Activating the object runs Awake and OnEnable with the configured fields in place.
        go.SetActive(true);
        return t;
    }

    /// <summary>
    /// Each call gives a new folder under the temp path, named with a 32-hex-digit GUID, so save
    /// data never leaks between tests or between runs.
    /// </summary>
    static string NewFolder() => System.IO.Path.Combine(System.IO.Path.GetTempPath(), "grime-h-" + System.Guid.NewGuid().ToString("N"));

    // Quitting saves the game; the test then starts it again with World(folder).
    static void Quit()
    {
        // Checked before quitting because the next World call clears the error list and would hide
        // this session's errors.
        NoErrors();
        EngineLoop.Quit();
    }

    /// <summary>
    /// Last Syncer ID handed out. Make pre-increments it, so IDs start at 1 after World resets it
    /// to 0.
    /// </summary>
    static int ids;
    /// <summary>
    /// Returns an existing Syncer when there is one. H21 uses it both as a field value and through
    /// ("Syncer", null), and the object still ends up with a single Syncer.
    /// </summary>
    static Syncer Syncer(GameObject go) => go.GetComponent<Syncer>() ?? go.AddComponent<Syncer>();

    /// <summary>
    /// A reference holder, so the listener lambda in On and the test share the same counter.
    /// </summary>
    public class Count { public int n; }
    // Counts the calls of a UnityEvent field, as a listener wired in the scene would see them.
    static Count On(object target, string field)
    {
        // The listener is attached after Make has activated the target. Events raised in Awake or
        // OnEnable are therefore missed, while events raised at Start on the next step are
        // counted. The field must hold a UnityEvent, otherwise the cast throws.
        var c = new Count();
        ((UnityEvent)SceneLoader.Get(target, field)).AddListener(() => c.n++);
        return c;
    }

    static GlobalSyncerFlag Flag(string name)
    {
        // Flags are created in memory and given the name passed in. Nothing else is set on them.
        var f = ScriptableObject.CreateInstance<GlobalSyncerFlag>();
        f.name = name;
        return f;
    }

    // A [Serializable] row of a private nested type (an inspector array's element), its fields set.
    static System.Array Rows(System.Type owner, string type, params (string f, object v)[][] rows)
    {
        // Finds the nested type whether it is public or private. Activator's nonPublic argument
        // allows a private parameterless constructor.
        var t = owner.GetNestedType(type, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
        var a = System.Array.CreateInstance(t, rows.Length);
        for (int i = 0; i < rows.Length; i++)
        {
            // Each row gets its own instance, and its listed fields are then set by name.
            var o = System.Activator.CreateInstance(t, true);
            foreach (var (f, v) in rows[i]) SceneLoader.Set(o, f, v);
            a.SetValue(o, i);
        }
        return a;
    }

    /// <summary>
    /// The button is held for one step and released for the next, so one Press costs two frames.
    /// </summary>
    static void Press(string button)
    {
        HostInput.SetButton(button, true);
        EngineLoop.Step();
        HostInput.SetButton(button, false);
        EngineLoop.Step();
    }

    internal static void Walk(GameWorld w, float x, int frames = 10)
    {
        // Only x changes. The player keeps its height and depth, and the following frames (10 by
        // default) let trigger enter and exit callbacks run.
        var p = w.player.transform.position;
        w.player.transform.position = new Vector3(x, p.y, p.z);
        EngineLoop.Run(frames);
    }

    [Fact]
    public void H1_VolumeBase()
    {
        // Checks Volume_Base's shared behaviour: its layer, the enter, exit and other-collider
        // hooks, priority between volumes of the same type, and the fog query.
        var w = World();
        var v = Volume<Probe>(5);
        Assert.Equal(LayerMask.NameToLayer("Volume"), v.gameObject.layer);
        // Entering at x=5 and then moving to x=10 for 40 frames gives exactly the three log
        // entries asserted below.
        Walk(w, 5);
        Walk(w, 10, 40);
        Assert.Equal(new[] { "enter Player", "other Hitable Point", "exit Player" }, v.log); // the player's hitable point enters as another collider
        // A free rigidbody with a sphere collider placed at the volume's centre. The trigger
        // treats it as a non-character and logs its name after a single step.
        var rock = new GameObject("Rock");
        rock.AddComponent<Rigidbody>().useGravity = false;
        rock.AddComponent<SphereCollider>();
        rock.transform.position = new Vector3(5, 2, 0);
        EngineLoop.Step();
        Assert.Equal("other Rock", v.log[^1]);

        // Two "Camera Positioning" probes share one box at x=20 with priorities 1 and 3. The
        // asserts expect the priority-3 probe to own the player and the priority-1 probe's last
        // entry to be an exit.
        var low = Volume<Probe>(20, ("type", "Camera Positioning"), ("volumePriority", 1));
        var high = Volume<Probe>(20, ("type", "Camera Positioning"), ("volumePriority", 3));
        var fog = Volume<Volume_Fog>(20);
        Walk(w, 20);
        Assert.Equal("exit Player", low.log[^1]);
        Assert.Equal(new[] { "enter Player" }, high.log);
        Assert.True(Volume_Base.HasActiveVolumeOfType("Fog"));
        // Deactivating the winner hands the player back to the lower-priority probe immediately,
        // with no engine step in between.
        high.gameObject.SetActive(false);
        Assert.Equal("enter Player", low.log[^1]);
        // Moving 10 units away for 40 frames leaves the fog volume, so no fog volume of that type
        // is active.
        Walk(w, 30, 40);
        Assert.False(Volume_Base.HasActiveVolumeOfType("Fog"));
        NoErrors();
    }

    static float Hp(GameWorld w) => w.player.getCharacterData.currentHitPoints;

    [Fact]
    public void H2_DamageHealKillZones()
    {
        var w = World();
        EngineLoop.Run(130); // the opening's 2 s of protection
        // The zone is built with hasOnHitEvent set. Its hit power is raised tenfold afterwards on
        // hitParameters, the object reachable through the component.
        var zone = Volume<Volume_DamageZone>(5, ("hasOnHitEvent", true));
        SceneLoader.Set(zone.hitParameters, "hitPowerMultiplier", 10f);
        int hits = 0;
        zone.onHitEvent.AddListener(() => hits++);
        // Two frames inside are enough for one hit: hits is 1 and hp has dropped below 100. The
        // failure message also prints the collected errors.
        Walk(w, 5, 2);
        float hp = Hp(w);
        Assert.True(hp < 100 && hits == 1, $"hp {hp} hits {hits} {string.Join(";", errors)}");
        // Another 40 frames inside must cost more hp, which shows the zone keeps damaging on a
        // repeating tick.
        EngineLoop.Run(40);
        Assert.True(Hp(w) < hp);
        Walk(w, 10, 40);

        // Without the reset on exit, stepping out and back in before the next tick keeps the target hurt.
        var spikes = Volume<Volume_DamageZone>(35, ("resetTimerOnExit", false));
        SceneLoader.Set(spikes.hitParameters, "hitPowerMultiplier", 10f);
        // In for 2 frames, out for 2, back in for 2. Because the timer is not reset on exit, the
        // damage tick must still land within the next 40 frames.
        Walk(w, 35, 2);
        Walk(w, 40, 2);
        Walk(w, 35, 2);
        hp = Hp(w);
        EngineLoop.Run(40);
        Assert.True(Hp(w) < hp, $"hp {Hp(w)} was {hp}");

        // The Glow object is inactive, so the only active Glow objects come from the heal volume.
        // The asserts expect one under the volume at x=15.
        var effect = new GameObject("Glow");
        effect.SetActive(false);
        var heal = Volume<Volume_HealZone>(15, ("effectOnEnter", new GameObject("Burst").AddComponent<ParticleSystem>()), ("attachedEffect", effect));
        // Setting allies on the heal zone's targets is what makes the player a valid target.
        SceneLoader.Set(heal.targets, "allies", true);
        hp = Hp(w);
        Walk(w, 15, 2);
        // Two frames inside add exactly 5 hp, compared to 3 decimal places.
        Assert.Equal(hp + 5, Hp(w), 3);
        // Searches the volume's hierarchy by name prefix, so a copy whose name is extended still
        // counts, provided it sits at x=15 within 0.01.
        Assert.Contains(heal.transform.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Glow") && Mathf.Abs(t.position.x - 15) < 0.01f);

        // A kill zone at x=25. The player dies within two frames and the next death is flagged as
        // quick.
        Volume<Volume_KillZone>(25);
        Walk(w, 25, 2);
        Assert.False(w.player.getIsAlive);
        Assert.True(Character_CustomModule_PlayerController.instance.nextDeathIsQuick);
        NoErrors();
    }

    [Fact]
    public void H3_PlayerMovementVolumes()
    {
        var w = World();
        var move = w.player.getMovementHandler;
        var point = new GameObject("Reform").transform;
        // Three player volumes stacked at x=5. Inside them, the asserts expect fall-damage
        // immunity, the given safe reform point and a block count of 1. Leaving must restore
        // false, null and 0.
        Volume<Volume_Player_FallDamageImmunity>(5);
        Volume<Volume_SetSafeReformPoint>(5, ("reformPoints", new[] { point }));
        Volume<Volume_BlockMobilityConsumables>(5);
        Walk(w, 5);
        Assert.True(move.isImmuneToFallDamage);
        Assert.Equal(point, move.safeReformPoint);
        Assert.Equal(1, Character_CustomModule_PlayerController.instance.getBlockMobilityConsumables);
        Walk(w, 10, 40);
        Assert.False(move.isImmuneToFallDamage);
        Assert.Null(move.safeReformPoint);
        Assert.Equal(0, Character_CustomModule_PlayerController.instance.getBlockMobilityConsumables);

        // Jumping into an updraft.
        Volume<Volume_ForcePush>(15).transform.position = new Vector3(15, 6, 0);
        w.player.transform.position = new Vector3(15, 6, 0);
        EngineLoop.Run(3);
        Assert.True(w.player.getRigidBody.velocity.y > 15, $"{w.player.getRigidBody.velocity} {w.player.transform.position}");
        // Steps until upward velocity stops, which is the top of the arc. The cap of 300 ends the
        // loop if it never does.
        for (int i = 0; i < 300 && w.player.getRigidBody.velocity.y > 0; i++) EngineLoop.Step();
        EngineLoop.Run(2);
        // Two more frames after the apex let the movement handler record where the player entered
        // the air, which must be above y=20.
        Assert.True(move.getEnterAirPoint.y > 20, $"{move.getEnterAirPoint}");
        NoErrors();
    }

    [Fact]
    public void H4_SimplePlayerVolumes()
    {
        var w = World();
        var pc = Character_CustomModule_PlayerController.instance;
        var lamp = new GameObject("Lamp").transform;
        // Three volumes share the box at x=5. While the player is inside, the lamp is hidden and
        // input is off. Leaving restores both, and the demo timer's private wasFired stays true.
        var toggle = Volume<Gameplay_ToggleTransforms>(5, ("toggledTransforms", new[] { lamp }));
        var lockIn = Volume<Gameplay_PlayerControl>(5);
        var timer = Volume<Gameplay_StartDemoTimer>(5);
        Walk(w, 5);
        Assert.False(pc.inputActive);
        Assert.False(lamp.gameObject.activeSelf);
        Walk(w, 10, 40);
        Assert.True(pc.inputActive);
        Assert.True(lamp.gameObject.activeSelf);
        Assert.True((bool)SceneLoader.Get(timer, "wasFired"));

        // The field name is used exactly as declared. With exit toggling turned off, the next
        // entry is expected to destroy the toggle volume.
        SceneLoader.Set(toggle, "toggleOnVolumExit", false);
        Walk(w, 5);
        // Destroying the volume sends OnDisable, whose exit flips the objects back, as in the game.
        Assert.True(toggle == null && lamp.gameObject.activeSelf);
        // The player is still inside the lockIn volume after Walk(w, 5), so turning that volume
        // off must give input back even though the player never leaves it.
        lockIn.gameObject.SetActive(false);
        Assert.True(pc.inputActive);
        NoErrors();
    }

    [Fact]
    public void H5_EventAndFlagVolumes()
    {
        var w = World();
        // The enter event waits 0.5 s and also waits for the player to be grounded. The Syncer
        // lets it record that it has fired.
        var simple = Volume<Volume_SimpleEvent>(5, ("Syncer", null), ("enterExecutionDelay", 0.5f), ("waitForOnGround", true));
        var started = On(simple, "onStartEvent");
        var entered = On(simple, "simpleEvent");
        var flag = Flag("Bridge Lowered");
        var setter = Volume<Volume_Syncer_SetGlobalFlag>(5, ("flag", flag), ("flagValue", 2));
        var set = On(setter, "onSetEvent");
        var plain = Volume<Volume_SimpleOnTriggerEvent>(5, ("triggerFromLayers", (LayerMask)LayerMask.GetMask("Character")), ("playerOnly", true));
        var touched = On(plain, "event_onCollisionEnter");
        // onStartEvent fires on the first step, so it is counted even though the listener was
        // added after activation.
        EngineLoop.Step();
        Assert.Equal(1, started.n);
        // After 20 frames inside, the delayed simpleEvent has not fired yet. Meanwhile the flag
        // setter has written 2, turned itself off and raised onSetEvent once, and the
        // Character-layer trigger has fired once for the player.
        Walk(w, 5, 20);
        Assert.Equal(0, entered.n);
        Assert.Equal(2, flag.GetFlagValue());
        Assert.False(setter.gameObject.activeSelf);
        Assert.Equal((1, 1), (set.n, touched.n));
        // Twenty more frames pass the delay. The event fires once, and the volume sets its
        // "Disabled" Syncer flag to 1 and deactivates.
        EngineLoop.Run(20);
        Assert.Equal(1, entered.n);
        Assert.Equal(1, simple.GetComponent<Syncer>().GetFlagValue("Disabled"));
        Assert.False(simple.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void H6_PersistedOneShotEvents()
    {
        // Two sessions share this folder. The first triggers the volume and sets the gate flag;
        // the second checks that both replay on load.
        var folder = NewFolder();
        var w = World(folder);
        var v = Volume<Prototype_CallEventOnTriggerEnter>(5, ("Syncer", null), ("eventExecutionDelay", 0.5f), ("syncTrigger", true));
        var ge = Make<GE_Generic_External_Events_Extras>(new GameObject("Gate Events"));
        var fired = On(v, "onEnterEvent");
        // "Did Trigger" is saved as soon as the player enters, while onEnterEvent is still waiting
        // out its 0.5 s delay.
        Walk(w, 5, 10);
        Assert.Equal(0, fired.n);
        Assert.Equal(1, v.GetComponent<Syncer>().GetFlagValue("Did Trigger"));
        EngineLoop.Run(30);
        // Leaving and entering again after the event has fired must not raise it a second time:
        // the count stays 1.
        Walk(w, 10, 40);
        Walk(w, 5, 10);
        Assert.Equal(1, fired.n);
        ge.EnableSyncerFlag();
        Quit();

        w = World(folder);
        // Built in the same order as in the first session, so the volume's Syncer gets ID 1 again
        // and finds its saved flag. No delay is set this time.
        v = Volume<Prototype_CallEventOnTriggerEnter>(5, ("Syncer", null), ("syncTrigger", true));
        ge = Make<GE_Generic_External_Events_Extras>(new GameObject("Gate Events"));
        fired = On(v, "onEnterEvent");
        var enabled = On(ge, "ifFlagEnabled");
        // A single step replays both saved states: onEnterEvent once and ifFlagEnabled once.
        EngineLoop.Step();
        Assert.Equal((1, 1), (fired.n, enabled.n));
        NoErrors();
    }

    [Fact]
    public void H7_WorldFlagEventGlue()
    {
        World();
        var flag = Flag("Palace Gate");
        // The flag already holds 2 before the object that reads it at Start exists, so the start
        // event fires on the first step.
        flag.SetFlagValue(2);
        var onStart = Make<Gameplay_EventOnStartPerGlobalSyncerFlag>(new GameObject("On Start"), ("flag", flag), ("requiredValue", 2));
        var onChange = Make<Gameplay_EventOnSyncerFlagChange>(new GameObject("On Change"), ("flag", flag), ("requiredValue", 3));
        var parts = new[] { new GameObject("A"), new GameObject("B"), new GameObject("C") };
        foreach (var g in parts) g.SetActive(false);
        var enabler = Make<Gameplay_IncrementalEnabler>(new GameObject("Enabler"), ("Syncer", null), ("gameObjects", parts));
        var (started, changed, first, last) = (On(onStart, "firedEvent"), On(onChange, "firedEvent"), On(enabler, "eventAtFirstIncrement"), On(enabler, "eventAtLastIncrement"));
        EngineLoop.Step();
        Assert.Equal(1, started.n);
        // Going from 2 to 3 matches requiredValue 3 on the change listener, which fires within the
        // same call, with no step needed.
        flag.IncreaseFlagValue();
        Assert.Equal(1, changed.n);
        // Three increments activate all three parts. The Syncer saves 3, and both the
        // first-increment and last-increment events fire once.
        for (int i = 0; i < 3; i++) enabler.IncrementIndex();
        Assert.All(parts, g => Assert.True(g.activeSelf));
        Assert.Equal(3, enabler.GetComponent<Syncer>().GetFlagValue("IncrementalEnabler_Value"));
        Assert.Equal((1, 1), (first.n, last.n));
        NoErrors();
    }

    [Fact]
    public void H8_PersistedDestruction()
    {
        var folder = NewFolder();
        // Load 0 starts with the wall up and the rubble hidden, then destroys the wall and saves.
        // Load 1, built the same way, must show the reverse after one step.
        for (int load = 0; load < 2; load++)
        {
            World(folder);
            var (wall, rubble) = (new GameObject("Wall").transform, new GameObject("Rubble").transform);
            rubble.gameObject.SetActive(false);
            var d = Make<Gameplay_SyncDestruction>(new GameObject("Destructible"), ("disableTargets", new[] { wall }), ("enableTargets", new[] { rubble }));
            EngineLoop.Step();
            Assert.Equal(load == 1, rubble.gameObject.activeSelf);
            Assert.Equal(load == 0, wall.gameObject.activeSelf);
            d.SetDestroyed();
            Quit();
        }
    }

    [Fact]
    public void H9_Interaction()
    {
        var w = World();
        // A single-use interactable with a Syncer, at x=5.
        var use = Volume<Gameplay_EventOnInteract>(5, ("Syncer", null));
        var used = On(use, "interactionEvent");
        Walk(w, 5);
        // The prompt is the private messageText of the interaction handler. The asserts expect it
        // active, placed on the interactable, and showing the bound key.
        var prompt = (TMPro.TextMeshPro)SceneLoader.Get(InteractionHandler.instance, "messageText");
        Assert.Equal(use, InteractionHandler.instance.getCurrentInteractable);
        Assert.True(prompt.gameObject.activeSelf && prompt.transform.position == use.transform.position);
        Assert.Equal("E", prompt.text); // the key bound to Interact
        // The press clears the current interactable at once. The event itself is delayed: it has
        // not fired yet, fires within 60 frames, and leaves "Did Trigger" set to 1.
        Press("Interact");
        Assert.Null(InteractionHandler.instance.getCurrentInteractable);
        Assert.Equal(0, used.n);
        EngineLoop.Run(60);
        Assert.Equal(1, used.n);
        Assert.Equal(1, use.GetComponent<Syncer>().GetFlagValue("Did Trigger"));

        // A lever whose section is switched off and on while its interaction delay runs still answers the next use.
        var lever = Volume<Gameplay_EventOnInteract>(25, ("singleInteraction", false), ("interactionCooldown", 0f));
        var pulled = On(lever, "interactionEvent");
        Walk(w, 25);
        Press("Interact");
        Assert.Null(InteractionHandler.instance.getCurrentInteractable);
        // The lever is off for 5 frames while its delay runs. Across the two presses,
        // interactionEvent must be raised exactly once.
        lever.gameObject.SetActive(false);
        EngineLoop.Run(5);
        lever.gameObject.SetActive(true);
        EngineLoop.Run(10);
        Press("Interact");
        EngineLoop.Run(90);
        Assert.Equal(1, pulled.n);

        var point = new GameObject("Exit").transform;
        point.position = new Vector3(40, 1, 0);
        // A teleporter at x=15 with no interaction delay, targeting (40, 1, 0).
        Volume<Gameplay_Teleporter>(15, ("teleportPoint", point), ("interactionDelay", 0f));
        Walk(w, 15);
        Press("Interact");
        // Steps while the level manager reports a move in progress, capped at 600. The player must
        // then stand at x=40.
        for (int i = 0; i < 600 && LevelManager.instance.getIsMovingToNewPosition; i++) EngineLoop.Step();
        Assert.Equal(40, w.player.transform.position.x, 2);
        NoErrors();
    }

    [Fact]
    public void H11_SpeechVolume()
    {
        var w = World();
        // Gives the volume a character to speak through. The text is read from that character's
        // speechText.
        var npc = C_Combat.Enemy(new Vector3(8, 1, 0));
        // Two SpeechData rows. The first targets the NPC and says "Hello" for 1 s. The second
        // waits 2 s and then says "Bye".
        var lines = Rows(typeof(Volume_Character_SpeechText), "SpeechData", new[] { ("targetCharacter", (object)npc), ("text", "Hello"), ("textDuration", 1f) },
            new[] { ("delayTime", (object)2f), ("text", "Bye"), ("textDuration", 1f) });
        Volume<Volume_Character_SpeechText>(5, ("speechData", lines));
        var bubble = (TMPro.TextMeshProUGUI)SceneLoader.Get(npc, "speechText");
        // Two frames inside show "Hello". It still shows after 60 more frames, and "Bye" appears
        // only after 70 further frames.
        Walk(w, 5, 2);
        Assert.Equal("Hello", bubble.text);
        EngineLoop.Run(60);
        Assert.Equal("Hello", bubble.text);
        EngineLoop.Run(70);
        Assert.Equal("Bye", bubble.text);
        NoErrors();
    }

    static GameObject At(string name, float x, float y, Transform parent = null)
    {
        var go = new GameObject(name);
        // The parent is set first and the world position after, so x and y are world coordinates
        // even for children.
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    // An endless shaft of two sections wrapping between its up and down points.
    static ModularElevator Shaft(float x)
    {
        // The carrier holds two sections at y=0 and y=7.95. Up and down markers sit at ±8 and the
        // section height is 7.9. H12 expects that within 3 frames the sections have moved so part
        // 0 is above 0 and part 1 sits exactly 7.9 below it, having wrapped past the up point.
        var shaft = At("Shaft", x, 0);
        var (carrier, up, down) = (At("Parts", x, 0, shaft.transform).transform, At("Up", x, 8, shaft.transform).transform, At("Down", x, -8, shaft.transform).transform);
        At("Part 0", x, 0, carrier);
        At("Part 1", x, 7.95f, carrier);
        return Make<ModularElevator>(shaft, ("partsCarrier", carrier), ("upPoint", up), ("downPoint", down), ("sectionHeight", 7.9f));
    }

    static Prototype_Script_Elevator Elevator(float x, int count)
    {
        // The platform starts at y=5 and floors sit at y = 10 × index. H12 checks that activation
        // puts the platform at floor 0 (y=0). Make targets the car child, whose parent is the
        // platform.
        var platform = At("Elevator Platform", x, 5);
        var car = At("Elevator", x, 0, platform.transform);
        car.AddComponent<BoxCollider>();
        // Speed 600 lets a one-floor trip finish well inside the 60 frames H12 allows.
        return Make<Prototype_Script_Elevator>(car, ("floors", Enumerable.Range(0, count).Select(i => At("Floor " + i, x, 10 * i)).ToList()), ("speed", 600f));
    }

    [Fact]
    public void H12_Elevators()
    {
        var w = World();
        // Two floors at y=0 and y=10. After building, the platform must already sit on floor 0.
        var elevator = Elevator(60, 2);
        var platform = elevator.transform.parent;
        Assert.Equal(0, platform.transform.position.y);
        var (activated, reached) = (On(elevator, "onActivateEvent"), On(elevator, "onReachEvent"));
        var moves = new List<string>();
        elevator.delegate_moveStart += () => moves.Add("start");
        elevator.delegate_moveEnd += () => moves.Add("end");
        EngineLoop.Step();
        // A trip to floor 1 must bring the platform to y=10 (1 decimal). It raises onActivateEvent
        // and onReachEvent once each and runs the C# delegates in start-then-end order.
        elevator.StartMoveToFloor(1);
        EngineLoop.Run(60);
        Assert.Equal(10, platform.transform.position.y, 1);
        Assert.Equal((1, 1, 1), (activated.n, reached.n, elevator.getCurrentFloor));
        Assert.Equal(new[] { "start", "end" }, moves);

        // The lever requires an item the player never receives, so CallElevator must leave the
        // elevator idle.
        var key = ScriptableObject.CreateInstance<Data_Item>();
        var lever = Volume<Prototype_Script_ElevatorLever>(15, ("target", elevator), ("floor", 1), ("item", key));
        lever.CallElevator();
        Assert.False(elevator.getIsMoving);

        // Entering the setter volume at x=5 moves the elevator straight to floor 0 at y=0 and
        // raises invokeEvent once.
        var setter = Volume<Volume_ElevatorFloorSetter>(5, ("targetElevator", elevator), ("floorNumber", 0));
        var set = On(setter, "invokeEvent");
        Walk(w, 5);
        Assert.Equal((0, 0f, 1), (elevator.getCurrentFloor, platform.transform.position.y, set.n));

        // The asserts below follow the wrap traced at Shaft: part 1 ends up exactly one section
        // height (7.9) below part 0.
        var modular = Shaft(80);
        var parts = ((Transform)SceneLoader.Get(modular, "partsCarrier")).Cast<Transform>().ToArray();
        EngineLoop.Run(3);
        Assert.True(parts[0].localPosition.y > 0);
        Assert.Equal(-7.9f + parts[0].localPosition.y, parts[1].localPosition.y, 3);
        NoErrors();
    }

    /// <summary>
    /// True when layer 0 is either in the state or moving toward it, so a state still blending in
    /// also counts.
    /// </summary>
    static bool Playing(Animator a, string state) => a.GetCurrentAnimatorStateInfo(0).IsName(state) || a.GetNextAnimatorStateInfo(0).IsName(state);

    // The player's pull (the Absorb ability, its talent acquired) held and released, as the host feeds it.
    static void Pull(GameWorld w)
    {
        // The Absorb module needs its talent and stamina. The host then feeds the pull command and
        // four empty inputs, which advance the game while the pull is held and released.
        var absorb = Character_CustomModule_Player_Absorb.instance;
        C_Combat.Acquire(absorb, "requiredTalent");
        Character_CustomModule_PlayerAttributesHandler.instance.currentStaminaPoints = 100;
        var host = new Host(w, _ => { });
        host.Feed("Pull 1 20");
        for (int i = 0; i < 4; i++) host.Feed("");
    }

    [Fact]
    public void H13_PalaceElevatorQuest()
    {
        var w = World();
        // Four floors for the palace quest. The handler is added to an inactive object so the
        // levers can reference it, and Make fills its fields later on the same component.
        var elevator = Elevator(60, 4);
        var (floor, mid, ambush) = (Flag("Floor"), Flag("Mid"), Flag("Ambush"));
        var blocker = new GameObject("Mid Blocker").AddComponent<Animator>();
        var head = new GameObject("Head").AddComponent<MeshRenderer>();
        head.material = new Material(Shader.Find("Head"));
        var go = new GameObject("Palace Elevator");
        go.SetActive(false);
        var handler = go.AddComponent<Gameplay_PalaceElevatorHandler>();
        // The up lever sits at x=20 and the down lever at x=5. The summon lever at (3, 2) is
        // within reach of a pull and targets floor index 2.
        var up = Volume<Gameplay_PalaceElevator_Lever_Control>(20, ("moveUp", true), ("controlHandler", handler), ("Wire", null));
        var down = Volume<Gameplay_PalaceElevator_Lever_Control>(5, ("controlHandler", handler), ("Wire", null));
        var summon = Make<Gameplay_PalaceElevator_Lever_Summon>(At("Summon Lever", 3, 2), ("floorIndex", 2), ("controlHandler", handler), ("Wire", null));
        summon.gameObject.AddComponent<Animator>();
        Make<Gameplay_PalaceElevatorHandler>(go, ("elevatorFlag_currentFloor", floor), ("floorFlag_basement", Flag("Basement")), ("floorFlag_mid", mid), ("floorFlag_high", Flag("High")),
            ("elevatorBlockers_basement", new Animator[0]), ("elevatorBlockers_mid", new[] { blocker }), ("elevatorBlockers_high", new Animator[0]), ("leverUp", up), ("leverDown", down),
            ("elevatorHandler", elevator), ("elevatorChain_left", Shaft(90)), ("elevatorChain_right", Shaft(100)), ("mainHeadRenderer", head), ("elevatorInvasionGSF", ambush),
            ("elevatorInvasion_firstTime", new CharacterHandler[0]), ("elevatorInvasion_secondTime", new CharacterHandler[0]), ("Wire", null));
        // Twenty frames after activation, the handler has placed the elevator on floor 1.
        EngineLoop.Run(20);
        Assert.Equal(1, elevator.getCurrentFloor);

        // Pulling the summon lever opens the mid blocker and sets mid=1, floor=2 and ambush=1 at
        // once. The elevator itself reaches floor 2 after 60 more frames.
        Pull(w);
        Assert.True(Playing(blocker, "Open"));
        Assert.Equal((1, 2, 1), (mid.GetFlagValue(), floor.GetFlagValue(), ambush.GetFlagValue()));
        EngineLoop.Run(60);
        Assert.Equal(2, elevator.getCurrentFloor);

        // Interacting with the down lever at x=5 brings the elevator and its floor flag to 1
        // within 200 frames and plays the lever's Use state.
        Walk(w, 5);
        Press("Interact");
        EngineLoop.Run(200);
        Assert.Equal((1, 1), (floor.GetFlagValue(), elevator.getCurrentFloor));
        Assert.True(Playing((Animator)SceneLoader.Get(down, "leverAnimator"), "Use"));
        NoErrors();
    }

    [Fact]
    public void H14_SkullDoor()
    {
        World();
        // Wiring supplies the door's collider transform and effects animator.
        var door = Make<Gameplay_SkullDoor>(new GameObject("Skull Door"), ("Wire", null));
        var col = (Transform)SceneLoader.Get(door, "colliderTransform");
        // The opening clip's events.
        door.AnimateEffects();
        door.PlayOpenSound();
        door.RemoveCollider();
        Assert.False(col.gameObject.activeSelf);
        Assert.True(Playing((Animator)SceneLoader.Get(door, "effectsAnimator"), "Play"));
        NoErrors();
    }

    static Data_Item Key()
    {
        // The itemID is set to the same string as the name.
        var key = ScriptableObject.CreateInstance<Data_Item>();
        key.name = "Dungeon Key";
        SceneLoader.Set(key, "itemID", key.name);
        return key;
    }

    [Fact]
    public void H15_KeyLockedDoor()
    {
        var folder = NewFolder();
        var w = World(folder);
        var key = Key();
        // A local function, so both sessions build the door the same way and its Syncer gets the
        // same ID.
        DoorMechanismHandler Door() => Volume<DoorMechanismHandler>(5, ("keysRequired", new[] { key }), ("Wire", null));
        var door = Door();
        var opened = On(door, "onActivateEvent");
        // The tooltip animator is the one on the door object itself. The mechanism animator and
        // the wall come from private fields.
        var (tooltip, mechanism, wall) = (door.GetComponent<Animator>(), (Animator)SceneLoader.Get(door, "mechanismAnimator"), (Transform)SceneLoader.Get(door, "disableOnActivision"));
        var host = new Host(w, _ => { });
        Walk(w, 5);
        // Without the key the door plays MissingKeys and stays closed. Once the key is given, the
        // same input uses it up, opens the mechanism, hides the wall, raises onActivateEvent once
        // and saves "Did Open".
        host.Feed("Interact");
        Assert.True(Playing(tooltip, "MissingKeys"));
        Assert.Equal(0, opened.n);
        PlayerData.instance.getInventory.GiveItem(key);
        host.Feed("Interact");
        Assert.False(PlayerData.instance.getInventory.HasItem(key));
        Assert.True(Playing(mechanism, "Open") && !wall.gameObject.activeSelf);
        Assert.Equal((1, 1), (opened.n, door.GetComponent<Syncer>().GetFlagValue("Did Open")));
        Quit();

        // After reload, one step is enough for the saved "Did Open" to replay the Open state.
        World(folder);
        door = Door();
        EngineLoop.Step();
        Assert.True(Playing((Animator)SceneLoader.Get(door, "mechanismAnimator"), "Open"));
        NoErrors();
    }

    [Fact]
    public void H16_CrumblingPlatform()
    {
        var w = World();
        // The ledge's top is at y=4.0 (centre 3.5, height 1), and the crumbling trigger sits above
        // it at y=5. The player placed at y=4.5 stands in the trigger.
        var ledge = At("Ledge", 30, 3.5f).AddComponent<BoxCollider>();
        ledge.size = new Vector3(4, 1, 10);
        var anim = new GameObject("Ledge Graphic").AddComponent<Animator>();
        // Both clips are 1 s long. At the asserted animator speed of 0.5, the crumble runs about 2
        // s, which is why the collider is still on after 115 frames and off after 125.
        anim.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Crumbling", length = 1 }, new AnimationClip { name = "Spawning", length = 1 } } };
        var animController = Make<PlatformAnimatorController>(new GameObject("Animator Controller"), ("anim", anim));
        var rubble = At("Rubble", 30, 3.5f);
        var rocks = new[] { At("Rock 0", 29, 3.5f, rubble.transform), At("Rock 1", 31, 3.5f, rubble.transform) };
        var parts = Make<PlatformCrumbledController>(rubble);
        var crumbling = Volume<CrumblingPlataform>(30, ("platformAnimatorController", animController), ("platformCollider", ledge), ("crumbledPartsController", parts), ("resetTimer", 3f));
        crumbling.transform.position = new Vector3(30, 5, 0);
        EngineLoop.Step();
        // The rubble rocks stay kinematic until the ledge breaks.
        Assert.All(rocks, r => Assert.True(r.GetComponent<Rigidbody>().isKinematic));

        w.player.transform.position = new Vector3(30, 4.5f, 0);
        for (int i = 0; i < 60 && !Playing(anim, "Crumbling"); i++) EngineLoop.Step();
        Assert.True(Playing(anim, "Crumbling"));
        Assert.Equal(0.5f, anim.speed);
        EngineLoop.Run(115);
        Assert.True(ledge.enabled);
        EngineLoop.Run(10);
        Assert.False(ledge.enabled);
        Assert.All(rocks, r => Assert.False(r.GetComponent<Rigidbody>().isKinematic));
        // Within 250 more frames the 3 s reset timer has run. The collider is back, Spawning
        // plays, and each rock is kinematic again at its starting y of 3.5.
        EngineLoop.Run(250);
        Assert.True(ledge.enabled && Playing(anim, "Spawning"));
        Assert.All(rocks, r => Assert.True(r.GetComponent<Rigidbody>().isKinematic && r.transform.position.y == 3.5f));
        NoErrors();
    }

    [Fact]
    public void H17_TimedCyclesAndShiftingPlatforms()
    {
        var w = World();
        var platform = Make<Gameplay_BackgroundPlatform>(new GameObject("Background Platform"), ("Wire", null));
        // Each event is logged with the rounded seconds since t0. The expected cycle is warning at
        // 4, on at 5, warning-off at 7, off at 8.
        float t0 = Time.time;
        var seen = new List<string>();
        foreach (var e in new[] { "invokeOnWarning", "invokeOnOn", "invokeOnWarningOnToOff", "invokeOnOff" })
            ((UnityEvent)SceneLoader.Get(platform, e)).AddListener(() => seen.Add(e + " " + Mathf.Round(Time.time - t0)));
        EngineLoop.Run(60 * 9);
        Assert.Equal(new[] { "invokeOnWarning 4", "invokeOnOn 5", "invokeOnWarningOnToOff 7", "invokeOnOff 8" }, seen);
        var anim = (Animator)SceneLoader.Get(platform, "platformAnimator");
        Assert.True(Playing(anim, "Exit"));
        // After ForceOff, only one more event is logged over nine seconds (5 in all) and the
        // component is disabled.
        platform.ForceOff();
        EngineLoop.Run(60 * 9);
        Assert.Equal(5, seen.Count);
        Assert.False(platform.enabled);

        // A pullable platform at (3, 2) that stays in the foreground for 1 s.
        var pullable = Make<Gameplay_BackgroundPlatform_Pullable>(At("Foreground Platform", 3, 2), ("timeInForeground", 1f), ("Wire", null));
        var (pulled, returned) = (On(pullable, "invokeOnPulled"), On(pullable, "invokeOnReturn"));
        EngineLoop.Step();
        // The pull plays Enter, turns absorb off and raises invokeOnPulled. About 120 frames later
        // invokeOnReturn fires and Exit plays.
        Pull(w);
        Assert.True(Playing((Animator)SceneLoader.Get(pullable, "platformAnimator"), "Enter"));
        Assert.False(pullable.IsAbsorbEnabled);
        Assert.Equal((1, 0), (pulled.n, returned.n));
        EngineLoop.Run(120);
        Assert.Equal(1, returned.n);
        Assert.True(Playing((Animator)SceneLoader.Get(pullable, "platformAnimator"), "Exit"));
        NoErrors();
    }

    [Fact]
    public void H18_MovingPlatformCarry()
    {
        var w = World();
        // The platform's top is at y=3.5. The player dropped at y=4 lands on it and must be
        // snapped within 120 frames.
        var go = At("Moving Platform", 40, 3);
        go.AddComponent<BoxCollider>().size = new Vector3(4, 1, 10);
        var snapper = Make<Gameplay_MovingPlatform_ObjectSnapper>(go, ("newCameraYOffset", 2f));
        w.player.transform.position = new Vector3(40, 4, 0);
        for (int i = 0; i < 120 && !snapper.isPlayerSnapped; i++) EngineLoop.Step();
        Assert.True(snapper.isPlayerSnapped);
        var camera = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance;
        // The camera gets an "ObjectSnapper" offset of (0, newCameraYOffset). Jumping removes that
        // entry.
        Assert.Equal(new Vector2(0, 2), camera.CameraOffsets["ObjectSnapper"]);
        var x = w.player.transform.position.x;
        // Moving the platform one unit right carries the player the same distance within one step,
        // still at y=3.5.
        go.transform.position += Vector3.right;
        EngineLoop.Step();
        Assert.Equal(x + 1, w.player.transform.position.x, 2);
        Assert.Equal(3.5f, w.player.transform.position.y, 2);
        new Host(w, _ => { }).Feed("Jump");
        EngineLoop.Run(3);
        Assert.False(snapper.isPlayerSnapped);
        Assert.False(camera.CameraOffsets.ContainsKey("ObjectSnapper"));
        NoErrors();
    }

    [Fact]
    public void H19_ObjectPatrol()
    {
        var w = World();
        // Fires when the patrol reaches point index 1 (P1 at x=54).
        var arrived = new EventPoint { point = 1 };
        int arrivals = 0;
        arrived.eventToInvoke.AddListener(() => arrivals++);
        var flyer = C_Combat.Enemy(new Vector3(50, 5, 0));
        var patrol = Make<Gameplay_ObjectPatrolMovement>(flyer.gameObject, ("patrolPoints", new List<Transform> { At("P0", 50, 5).transform, At("P1", 54, 5).transform }),
            ("eventPoints", new List<EventPoint> { arrived }));
        var pulled = On(patrol, "invokeOnPull");
        // Patrol from x=50 to x=54 reaches about x=52 after 121 frames and x=54 after 242. The
        // arrival event at index 1 fires once.
        EngineLoop.Run(121);
        Assert.Equal(52, flyer.transform.position.x, 0);
        EngineLoop.Run(121);
        Assert.Equal(1, arrivals);
        Assert.Equal(54, flyer.transform.position.x, 0);
        // The absorb is called directly on the flying character, and the patrol raises
        // invokeOnPull once.
        flyer.OnAbsorb(w.player, w.player.transform.position);
        Assert.Equal(1, pulled.n);
        NoErrors();
    }

    static MeshRenderer Look(GameObject go)
    {
        var r = go.AddComponent<MeshRenderer>();
        // Pullables in these tests take a renderer using the "Dissolve" shader.
        r.material = new Material(Shader.Find("Dissolve"));
        return r;
    }

    [Fact]
    public void H20_AbsorbableObjects()
    {
        var w = World();
        var cluster = At("Cluster", 3, 2);
        var piece = At("Piece", 3, 2, cluster.transform).AddComponent<Rigidbody>();
        piece.isKinematic = true;
        var glow = At("Glow", 3, 2);
        // The cluster's piece starts kinematic. The pull must free it, move it to the Effects
        // layer, hide the glow, raise eventOnPull once and turn absorb off.
        var c = Make<AbsorbableCluster_Script>(cluster, ("breakingParts", new[] { piece }), ("setInactiveOnPull", new[] { glow }), ("absorbableRenderer", Look(cluster)), ("Wire", null));
        var broke = On(c, "eventOnPull");
        EngineLoop.Step();
        Pull(w);
        Assert.True(!piece.isKinematic && piece.gameObject.layer == LayerMask.NameToLayer("Effects") && !glow.activeSelf);
        Assert.Equal(1, broke.n);
        Assert.False(c.IsAbsorbEnabled);

        var caller = Make<Prototype_CallEventOnAbsorb>(At("Lever", 3, 2), ("absorbableRenderer", Look(new GameObject("Lever Look"))));
        var called = On(caller, "onAbsorbEvent");
        EngineLoop.Run(60);
        Pull(w);
        Assert.Equal(1, called.n);
        // Props share (3, 2). The cluster has absorb off and this caller is deactivated, so the
        // crate and then the wisp are the only objects at that spot that can still react to later
        // pulls.
        caller.gameObject.SetActive(false);
        var crate = Make<Prototype_AddForceOnAbsorb>(At("Crate", 3, 2), ("startAbsorbEnabled", false), ("absorbableRenderer", Look(new GameObject("Crate Look"))));
        EngineLoop.Step();
        Assert.False(crate.IsAbsorbEnabled); // the derived prop starts as its base is set

        var wisp = At("Wisp", 3, 2);
        var look = Look(wisp);
        // Starts fully dissolved. After the pull the amount must fall below 1 and keep falling
        // over 30 more frames.
        look.material.SetFloat("_DissolveAmount", 1);
        var dissolve = Make<Prototype_DissolveOnAbsorb>(wisp, ("absorbableRenderer", look), ("Wire", null));
        EngineLoop.Run(60);
        Pull(w);
        Assert.True(((ParticleSystem)SceneLoader.Get(dissolve, "absorbedParticle")).isPlaying);
        float a = look.material.GetFloat("_DissolveAmount");
        EngineLoop.Run(30);
        Assert.True(a < 1 && look.material.GetFloat("_DissolveAmount") < a);
        NoErrors();
    }

    static Profile_SoundEffect Sound() => ScriptableObject.CreateInstance<Profile_SoundEffect>();

    [Fact]
    public void H21_PullableEnvironment()
    {
        var w = World();
        var lampGo = At("Lamp", 2.5f, 3.2f);
        lampGo.SetActive(false);
        // A small lamp hanging at y=3.2 that stays kinematic until pulled. The pull raises "Death
        // Count" to 1.
        lampGo.AddComponent<SphereCollider>().radius = 0.3f;
        var show = At("Lamp AOE", 2.5f, 3.2f, lampGo.transform);
        show.SetActive(false);
        var lamp = Make<Prototype_Lamp>(lampGo, ("Syncer", null), ("rb", lampGo.AddComponent<Rigidbody>()), ("syncer", Syncer(lampGo)), ("OnPullSEP", Sound()), ("OnCollisionSEP", Sound()),
            ("onCollisionAreaEvent", ScriptableObject.CreateInstance<Data_AnimationEvent_Area>()), ("onCollisionShow", show.transform), ("absorbableRenderer", Look(lampGo)), ("Wire", null));
        EngineLoop.Run(60);
        Assert.True(lampGo.GetComponent<Rigidbody>().isKinematic);
        Pull(w);
        Assert.Equal(1, lampGo.GetComponent<Syncer>().GetFlagValue("Death Count"));
        EngineLoop.Run(60);
        // The lamp object is inactive after 60 frames. Its AOE child reports activeSelf true,
        // because that is the child's own flag, and it sits below y=2, where the lamp came down.
        Assert.False(lampGo.activeSelf);
        Assert.True(show.activeSelf);
        Assert.True(show.transform.position.y < 2);

        var toothGo = At("Tooth", 3, 2);
        var graphic = At("Tooth Graphic", 3, 2, toothGo.transform).AddComponent<Animator>();
        var tarfall = At("Tarfall", 3, 5).transform;
        // The tooth stays out for 2 s. While it is out, the tarfall's scale is the blocked (1, 0,
        // 1). About 130 frames later it plays In and the tarfall returns to scale one.
        var tooth = Make<Prototype_PullableTooth>(toothGo, ("pullDirection", AbsorbableLockedDirection.None), ("pullOutStateName", "Out"), ("retractedStateName", "In"), ("stayTime", 2f),
            ("targetTarfall", tarfall), ("tarfallBlockedScale", new Vector3(1, 0, 1)), ("absorbableRenderer", Look(toothGo)));
        var (toothOut, toothIn) = (On(tooth, "invokeOnPull"), On(tooth, "invokeOnRetracted"));
        EngineLoop.Run(60);
        Pull(w);
        Assert.True(Playing(graphic, "Out") && toothOut.n == 1 && tarfall.localScale.y == 0);
        EngineLoop.Run(130);
        Assert.True(Playing(graphic, "In") && toothIn.n == 1 && tarfall.localScale == Vector3.one);
        // Turned off so the next pull at (3, 2) reaches only the nerve root.
        toothGo.SetActive(false);

        var rootGo = At("Nerve Root", 3, 2);
        var node = At("Node", 3, 2, rootGo.transform).transform;
        // The node starts at x=3, moves to the left target at x=1 after the pull, and is back at
        // x=3 about 150 frames later.
        var root = Make<Prototype_NerveRootPullable>(rootGo, ("node", node), ("leftTopTarget", At("Left", 1, 2).transform), ("rightBottomTarget", At("Right", 5, 2).transform),
            ("SEP_OnPulled", Sound()), ("SEP_OnShake", Sound()), ("SEP_OnReturn", Sound()), ("absorbableRenderer", Look(rootGo)));
        var rooted = On(root, "invokeOnPull");
        EngineLoop.Run(60);
        Pull(w);
        EngineLoop.Run(60);
        Assert.Equal(1, rooted.n);
        Assert.Equal(1, node.position.x, 1);
        EngineLoop.Run(150);
        Assert.Equal(3, node.position.x, 1);
        NoErrors();
    }

    [Fact]
    public void H22_PullableLevelObjects()
    {
        var w = World();
        var sign = At("Pull Sign", 3, 2);
        var look = Look(sign);
        // While the sign can be pulled, the emission is raised to 2. After the pull it returns to
        // the 0.5 set here and absorb turns off.
        look.material.SetFloat("_EmissionMultiplier", 0.5f);
        var simple = Make<Gameplay_SimplePullEvent>(sign, ("affectedRenderer", look));
        var pulled = On(simple, "onPullEvent");
        EngineLoop.Run(60);
        Assert.Equal(2, look.material.GetFloat("_EmissionMultiplier"));
        Pull(w);
        Assert.Equal(1, pulled.n);
        Assert.False(simple.IsAbsorbEnabled);
        Assert.Equal(0.5f, look.material.GetFloat("_EmissionMultiplier"));

        // Ball rebuilds both the gate ball and its wall, and assigns the wall to this captured
        // variable. After each call, wall refers to the newest wall.
        Gameplay_BackgroundPlatform wall = null;
        Gameplay_Prop_GateBall Ball()
        {
            var holder = new GameObject("Walls");
            wall = Make<Gameplay_BackgroundPlatform>(At("Wall", 10, 2, holder.transform), ("Wire", null));
            var go = At("Gate Ball", 3, 2);
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<Animator>();
            return Make<Gameplay_Prop_GateBall>(go, ("Syncer", null), ("wallHolder", holder), ("absorbableRenderer", Look(go)), ("explosionAreaEvent", ScriptableObject.CreateInstance<Data_AnimationEvent_Area>()));
        }
        var ball = Ball();
        var detached = On(ball, "onDetachEvent");
        EngineLoop.Run(60);
        // The ball is hit first and then pulled. It detaches once, turns non-kinematic, plays
        // Disconnect and saves "Did Detach".
        ball.TakeHit(new HitParameters());
        Pull(w);
        Assert.Equal(1, detached.n);
        Assert.False(ball.GetComponent<Rigidbody>().isKinematic);
        Assert.True(Playing(ball.GetComponent<Animator>(), "Disconnect"));
        Assert.Equal(1, ball.GetComponent<Syncer>().GetFlagValue("Did Detach"));

        // A detached ball stays detached on the next load (here in a game whose player has no talents to reload).
        var folder = NewFolder();
        w = World(folder);
        ball = Ball();
        EngineLoop.Step();
        // OnAbsorb is called directly rather than through Pull, so no talent is needed in this
        // session.
        ball.OnAbsorb(w.player, Vector3.up);
        Quit();
        World(folder);
        ball = Ball();
        // Two frames after reload, the saved detach hides the ball and disables the wall that Ball
        // rebuilt.
        EngineLoop.Run(2);
        Assert.False(ball.gameObject.activeSelf);
        Assert.False(wall.enabled);
        NoErrors();
    }

    [Fact]
    public void H24_RockPuzzle()
    {
        var folder = NewFolder();
        for (int load = 0; load < 2; load++)
        {
            var w = World(folder);
            var (rockGo, fallen) = (At("Rock", 3, 6), At("Fallen Rock", 3, 1));
            // The rock begins unpullable at y=6. The fallen marker at y=1 is where a pulled rock
            // is placed on load.
            var rock = Make<Prototype_CallEventOnAbsorb>(rockGo, ("startAbsorbEnabled", false), ("absorbableRenderer", Look(rockGo)));
            var go = new GameObject("Rock Drop");
            go.SetActive(false);
            var puzzle = Make<GE_RoadToPalace_RockDrop>(go, ("syncer", Syncer(go)), ("rock", rock), ("target_HasBeenPulled", fallen.transform));
            // The rock's absorb event is connected to the puzzle here, as a scene wiring would do.
            rock.onAbsorbEvent.AddListener(puzzle.SetHasBeenPulled);
            var replayed = On(puzzle, "onSyncerLoad_HasBeenPulledEvents");
            EngineLoop.Step();
            // On load 1, one step replays the saved pull: the event fires once, the rock sits at
            // y=1 and stays unpullable. The loop breaks before Quit, so NoErrors below checks this
            // session.
            if (load == 1)
            {
                Assert.Equal(1, replayed.n);
                Assert.Equal(1, rockGo.transform.position.y);
                Assert.False(rock.IsAbsorbEnabled); // pulled already: it can't be pulled again
                break;
            }
            // Two unlocks are needed: after one the rock is still locked, after two it is pullable
            // and "Locks Unlocked" holds 2.
            puzzle.IncrementUnlocks();
            Assert.False(rock.IsAbsorbEnabled);
            puzzle.IncrementUnlocks();
            Assert.True(rock.IsAbsorbEnabled);
            Assert.Equal(2, go.GetComponent<Syncer>().GetFlagValue("Locks Unlocked"));
            rock.OnAbsorb(w.player, Vector3.up);
            Assert.Equal(1, go.GetComponent<Syncer>().GetFlagValue("Has Been Pulled?"));
            Quit();
        }
        NoErrors();
    }

    [Fact]
    public void H23_RailPlatformPuzzle()
    {
        var w = World();
        var rails = new GameObject("Rail System");
        rails.SetActive(false);
        var system = rails.AddComponent<Gameplay_PullableRailSystem>();
        // Each point becomes a child of the rail system at y=2.5 and points back to the system's
        // handler.
        Gameplay_PullableRailSystem_Point Point(string name, float x, Gameplay_PullableRailSystem_Point.PointType type) =>
            Make<Gameplay_PullableRailSystem_Point>(At(name, x, 2.5f, rails.transform), ("pointType", type), ("railHandler", system));
        // A is the starting point at x=4 and B is an ordinary point at x=−1. Each lists the other
        // in a four-slot connectedPoints array.
        var (a, b) = (Point("A", 4, Gameplay_PullableRailSystem_Point.PointType.Starting), Point("B", -1, 0));
        SceneLoader.Set(a, "connectedPoints", new[] { b, null, null, null });
        SceneLoader.Set(b, "connectedPoints", new[] { null, a, null, null });
        var platformGo = At("Rail Platform", 4, 2.5f);
        platformGo.AddComponent<Animator>();
        var platform = Make<Gameplay_PullableRailSystem_Platform>(platformGo, ("railHandler", system), ("platformCollider", platformGo.AddComponent<BoxCollider>()), ("absorbableRenderer", Look(platformGo)), ("Wire", null));
        var lever = Volume<Gameplay_EventOnInteract>(30);
        lever.gameObject.AddComponent<Animator>();
        // The system fills in the component added earlier. At start it pauses the lever at x=30,
        // so that lever cannot be interacted with.
        Make<Gameplay_PullableRailSystem>(rails, ("pausedLeverOnStart", lever), ("pullablePlatform", platform), ("startingPoints", new List<Gameplay_PullableRailSystem_Point> { a }),
            ("railPoints", new List<Gameplay_PullableRailSystem_Point> { a, b }), ("sep_platformCreation", Sound()), ("sep_platformDissolve", Sound()), ("sep_leverToggle", Sound()), ("Wire", null));
        EngineLoop.Run(60);
        Assert.False((bool)SceneLoader.Get(lever, "_canInteract"));

        // The pull resumes the lever (interactable again, Resume state) and starts the platform
        // moving left. It reaches B at x=−1 within 240 frames.
        Pull(w);
        Assert.True((bool)SceneLoader.Get(lever, "_canInteract"));
        Assert.True(Playing(lever.GetComponent<Animator>(), "Resume"));
        Assert.True(platformGo.transform.position.x < 4);
        EngineLoop.Run(240);
        Assert.Equal(-1, platformGo.transform.position.x, 3);

        // Entering this volume sends the platform back to its start at x=4.
        Volume<Gameplay_PullableRailSystem_Volume>(10, ("railSystem", system));
        Walk(w, 10);
        Assert.Equal(4, platformGo.transform.position.x, 3);

        // B becomes a Fall point dropping leftwards, with C beyond it: a pull past B drops the platform.
        var c = Point("C", -6, 0);
        SceneLoader.Set(b, "pointType", Gameplay_PullableRailSystem_Point.PointType.Fall);
        SceneLoader.Set(b, "dropDirection_right", false);
        // C is added to the system's live point list after activation, so the system sees it
        // without being rebuilt.
        system.getRailPoints.Add(c);
        Walk(w, 0);
        Pull(w);
        // Steps until the platform turns absorb off, capped at 300. It should then be dropping at
        // B, between x=−1.3 and x=−1, in the Drop state.
        for (int i = 0; i < 300 && platform.IsAbsorbEnabled; i++) EngineLoop.Step();
        Assert.InRange(platformGo.transform.position.x, -1.3f, -1);
        Assert.True(Playing(platformGo.GetComponent<Animator>(), "Drop"));
        // Absorb stays off for at least 115 frames and is back within 10 more, with the platform
        // reset to x=4.
        EngineLoop.Run(115);
        Assert.False(platform.IsAbsorbEnabled);
        EngineLoop.Run(10);
        Assert.True(platform.IsAbsorbEnabled);
        Assert.Equal(4, platformGo.transform.position.x, 3);
        NoErrors();
    }

    // A row of an inspector array as the serializer creates it: its events, arrays and [Serializable] parts made.
    static T Serialized<T>(T row)
    {
        // Covers public and private instance fields. Only null fields that are public or marked
        // [SerializeField] are filled. Value-type fields are never null, so they are left as they
        // are.
        foreach (var f in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            if (f.GetValue(row) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                f.SetValue(row, f.FieldType.IsArray ? System.Array.CreateInstance(f.FieldType.GetElementType(), 0) : f.FieldType == typeof(string) ? "" :
                    f.FieldType.IsDefined(typeof(System.SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(f.FieldType) ? System.Activator.CreateInstance(f.FieldType, true) : null);
        // Arrays become empty, strings become "", and [Serializable] classes that are not
        // UnityEngine.Object (such as event fields) get a new instance. UnityEngine.Object
        // references stay null. Only the row's own fields are filled; the new instances are not
        // filled in turn.
        return row;
    }

    [Fact]
    public void H10_NpcDialogue()
    {
        var w = World();
        // A one-line SpeechData with its other serialized fields filled.
        NpcHandler.SpeechData Line(string text) { var l = Serialized(new NpcHandler.SpeechData()); l.textLine = text; return l; }
        var talk = Serialized(new NpcHandler.Dialog { dialogName = "A", onFinishAction = NpcHandler.Dialog.OnFinishAction.ExitDialog });
        SceneLoader.Set(talk, "speechData", new[] { Line("Hello there."), Line("Farewell.") });
        // The NPC is built as a trigger volume at x=5 with one two-line dialog. bindCharacter is
        // off, so it runs without a bound character.
        var npc = Volume<NpcHandler>(5, ("Syncer", null), ("dialog", new[] { talk }), ("bindCharacter", false), ("Wire", null));
        var text = (TMPro.TextMeshProUGUI)SceneLoader.Get(npc, "speechTextComponent");
        text.gameObject.AddComponent<TextJitterHandler>(); // the speech text prefab carries its jitter handler
        Walk(w, 5);
        Press("Interact");
        // After 240 frames the first line is fully shown: "Hello there." has 12 characters,
        // matching maxVisibleCharacters 12. Player input is hard-blocked during the dialog.
        EngineLoop.Run(240);
        Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput);
        Assert.Equal("Hello there.", text.text);
        Assert.Equal(12, text.maxVisibleCharacters);
        // The counter is attached after the dialog has started, so only the end of the dialog is
        // counted.
        var ended = On(talk, "onEndDialogEvent");
        Press("ContinueDialog");
        EngineLoop.Run(180);
        Assert.Equal("Farewell.", text.text);
        // Continuing past the last line ends the ExitDialog dialog. Input is unblocked and
        // onEndDialogEvent fires once.
        Press("ContinueDialog");
        EngineLoop.Run(60);
        Assert.False(Character_CustomModule_PlayerController.instance.hardBlockInput);
        Assert.Equal(1, ended.n);
        var gift = Key();
        // The same item is given twice, and the asserted total quantity of that item in the
        // inventory is 1.
        npc.GiveItem(gift);
        npc.GiveItem(gift);
        Assert.Equal(1, PlayerData.instance.getInventory.getItemMetas.Where(m => m.getItem == gift).Sum(m => m.quantity));

        // A dialog leading to one without options moves the NPC on to it; the NPC can be talked to again.
        var ask = Serialized(new NpcHandler.Dialog { dialogName = "Ask", onFinishAction = NpcHandler.Dialog.OnFinishAction.LeadToAndLaunchOptions, leadToDialogName = "Again" });
        SceneLoader.Set(ask, "speechData", new[] { Line("Wait.") });
        var again = Serialized(new NpcHandler.Dialog { dialogName = "Again", onFinishAction = NpcHandler.Dialog.OnFinishAction.ExitDialog });
        SceneLoader.Set(again, "speechData", new[] { Line("Back again?") });
        var guide = Volume<NpcHandler>(15, ("Syncer", null), ("dialog", new[] { ask, again }), ("bindCharacter", false), ("Wire", null));
        ((TMPro.TextMeshProUGUI)SceneLoader.Get(guide, "speechTextComponent")).gameObject.AddComponent<TextJitterHandler>();
        Walk(w, 15);
        Press("Interact");
        EngineLoop.Run(240);
        Press("ContinueDialog");
        EngineLoop.Run(60);
        Assert.Equal(1, guide.GetComponent<Syncer>().GetFlagValue("Current Dialog Id"));
        Assert.Equal(guide, InteractionHandler.instance.getCurrentInteractable);
        NoErrors();
    }
}
