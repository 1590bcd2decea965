/*
 * Drives boss encounters end to end on a freshly built game world. Builders assemble each boss
 * character and its encounter component the way a scene holds them, filling private fields by
 * name. Each test then calls encounter entry points, steps the engine loop a set number of frames,
 * and checks flags, carriers, HUD state and hit points. Every test starts with World(), which
 * resets the loop, builds the world and empties the shared error list, and ends with NoErrors(),
 * which fails if anything logged since then began with "Error". Runs written as multiples of 60
 * stand for seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class E_Bosses
{
	/// <summary>
	/// Static and shared by every test in the class. Only World() empties it, so it holds the
	/// errors of the current test alone only when World() runs first.
	/// </summary>
	static readonly List<string> errors = new List<string>();
	/// <summary>
	/// The static constructor subscribes once per test run. Any logged line beginning with "Error"
	/// is kept whichever test logs it, which is why World() clears the list after building.
	/// </summary>
	static E_Bosses() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

	/// <summary>
	/// Call order matters: the loop is reset before the world is built, and errors are cleared
	/// after the build. Errors logged while building are therefore never seen by NoErrors().
	/// </summary>
	static GameWorld World()
	{
		EngineLoop.Reset();
		var w = GameWorld.Build();
		errors.Clear();
		return w;
	}

	/// <summary>
	/// The failure message joins at most the first two collected errors, so a cascade of follow-on
	/// errors does not flood the output.
	/// </summary>
	static void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors.Take(2)));

	/// <summary>
	/// Creates a fresh ScriptableObject instance, not an asset on disk, and fills each named field
	/// through SceneLoader.Set in the order given. With no pairs it returns a default instance.
	/// </summary>
	static T Asset<T>(params (string f, object v)[] fields) where T : ScriptableObject
	{
		var a = ScriptableObject.CreateInstance<T>();
		foreach (var (f, v) in fields) SceneLoader.Set(a, f, v);
		return a;
	}

	/// <summary>
	/// Flags are told apart by name. Tests that preset a flag before a builder runs rely on the
	/// builder's flag of the same name seeing that value.
	/// </summary>
	static GlobalSyncerFlag Flag(string name) { var f = Asset<GlobalSyncerFlag>(); f.name = name; return f; }

	// A component as the scene holds it: fields set, each null engine part on a child of its own.
	static T Scene<T>(string name, params (string f, object v)[] fields) where T : Component
	{
		// The object stays inactive while the component is added and filled. Unity defers Awake
		// and OnEnable on an inactive object until SetActive(true), so the component's startup
		// code sees every field already set.
		var go = new GameObject(name);
		go.SetActive(false);
		// Interactables get a trigger collider before the component is added, so it exists when
		// the component starts up.
		if (typeof(Interactable).IsAssignableFrom(typeof(T))) go.AddComponent<BoxCollider>().isTrigger = true;
		var c = go.AddComponent<T>();
		foreach (var (f, v) in fields) SceneLoader.Set(c, f, v);
		C_Combat.Wire(c, go);
		go.SetActive(true);
		return c;
	}

	/// <summary>
	/// Every hit is attributed to the player character as hitter. Only the power varies, so damage
	/// taken follows whatever the target's combat handler makes of that power.
	/// </summary>
	static void Hit(CharacterHandler target, float power) =>
		target.getCombatHandler.TakeHit(new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.Hitter, Character_CustomModule_PlayerController.playerCharacter),
			new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, power)), false);

	/// <summary>
	/// Sets fields on any object and hands it back, which lets setup chain inside expressions.
	/// Callers cast value rows to object first so that every Set writes into the one boxed copy
	/// that is cast back afterwards.
	/// </summary>
	static T Row<T>(T o, params (string f, object v)[] fields) { foreach (var (f, v) in fields) SceneLoader.Set(o, f, v); return o; }

	/// <summary>
	/// Carriers are plain empty GameObjects. The tests only read their active state, so their names
	/// serve as labels in indexed lists.
	/// </summary>
	static GameObject[] Carriers(params string[] names) => names.Select(n => new GameObject(n)).ToArray();

	// Shidra's scene: the boss character (graphic with CharacterScript_Shidra and its elbow sockets) and the encounter with its phase carriers.
	static (Gameplay_Boss_Shidra enc, CharacterHandler shidra, GlobalSyncerFlag flag) Shidra(int flagValue, Action<CharacterScript_Shidra> script = null)
	{
		// The flag value picks which state the encounter starts in: the tests use 0 for the intro,
		// 1 for an ongoing fight (ShidraWithProjectiles) and 2 for a dead Shidra.
		var flag = Flag("Shidra");
		flag.SetFlagValue(flagValue);
		var shidra = C_Combat.Enemy(new Vector3(6, 1, 0), d =>
		{
			d.characterName = "Shidra";
			// A 1000 hit point maximum is what the E1 hit amounts (600, then 200 more) are
			// measured against.
			SceneLoader.Set(d.combatModule, "_maximumHitPoints", 1000f);
			var g = d.characterGraphicHandlerPrefab.gameObject;
			// Each socket is created under the graphic and registered by name. GetGraphicSocket
			// lookups in the tests, such as "Elbow Right Top", depend on these exact strings.
			foreach (var s in new[] { "Elbow Left Top", "Elbow Right Bot", "Elbow Left Bot", "Elbow Right Top", "Head Socket" })
			{
				var t = new GameObject(s).transform;
				t.SetParent(g.transform, false);
				d.characterGraphicHandlerPrefab.getBodySockets.Add((CharacterGraphicHandler.BodySocket)Row((object)new CharacterGraphicHandler.BodySocket(), ("socketName", s), ("socketTransform", t)));
			}
			g.transform.Find("Hitable Point").gameObject.layer = LayerMask.NameToLayer("Hitable Point"); // not ground, as the prefab holds it
			// The script is added after the sockets exist. The optional callback can then fill
			// script fields before Wire runs on it.
			var cs = g.AddComponent<CharacterScript_Shidra>();
			script?.Invoke(cs);
			C_Combat.Wire(cs, g);
		});
		// Index map used below: 0 Intro, 1 Fight, 2 Chase, 3 Last Stand, 4 Encounterwide, 5 Alive,
		// 6 Dead, 7 Last Stand Dialog, 8 Wake Volume, 9 Camera Volume, 10 Puppets Volume.
		var c = Carriers("Intro", "Fight", "Chase", "Last Stand", "Encounterwide", "Alive", "Dead", "Last Stand Dialog", "Wake Volume", "Camera Volume", "Puppets Volume");
		// The dialog gets a non-null event and an empty options array, so nothing reads a null
		// member when the NPC enters it.
		var dialog = new NpcHandler.Dialog { dialogName = "Assault Over", onEnterDialogEvent = new UnityEngine.Events.UnityEvent(), alternativeSpeechOptions = new NpcHandler.Dialog.AlternativeSpeechDataOptions[0] };
		// The NPC is built through Scene so its fields are in place before it starts.
		var npc = Scene<NpcHandler>("Shidra NPC", ("autoSetup", false), ("dialog", new[] { dialog }), ("bindCharacter", false));
		// The fight-to-chase intention ends itself after 0.5 s. E1 allows 60 frames after the
		// final hit for the switch into the chase.
		var toChase = Asset<Data_AIBehaviour_Intention_TogglePractical>(("impracticalDuration", 0.5f));
		// Puppets and their spawn points are empty arrays, not null, so the fight can run without
		// summoning puppets. The prefight music gets a one-second mono clip of 44100 samples at
		// 44100 Hz.
		var enc = Scene<Gameplay_Boss_Shidra>("Shidra Encounter", ("shidraCharacter", shidra), ("shidraFlag", flag), ("gsf_showAttractionLine", Flag("Show Attraction Line")),
			("inactiveState", Asset<Data_AIBehaviour_State>()), ("bossStatusCarrier_intro", c[0]), ("bossStatusCarrier_fight", c[1]), ("bossStatusCarrier_chase", c[2]),
			("bossStatusCarrier_lastStand", c[3]), ("bossStatusCarrier_encounterwide", c[4]), ("bossStatusCarrier_alive", c[5]), ("bossStatusCarrier_dead", c[6]),
			("fightSummonState", Asset<Data_AIBehaviour_State>()), ("fight_toChaseIntention", toChase), ("fight_consecutive_initial", Asset<Data_AIBehaviour_Intention_TogglePractical>()),
			("fight_consecutive_wakeVolume", c[8]), ("puppets", new CharacterHandler[0]), ("puppetSpawnPoints", new Transform[0]), ("puppetsCameraVolume", c[10]),
			("lastStand_enterIntention", Asset<Data_AIBehaviour_Intention_TogglePractical>()), ("lastStand_lastArmBreakSep", Asset<Profile_SoundEffect>()),
			("lastStand_assaultOverDialogCarrier", c[7]), ("lastStandNpcHandler", npc), ("lastStandNpcElbows", new[] { new GameObject("NPC Elbow").transform }),
			("lastStand_cameraVolume", c[9]), ("prefightMusic", Scene<Effect_Volumed_Sound>("Prefight Music", ("soundClip", AudioClip.Create("Prefight", 44100, 1, 44100, false)))),
			("music_fight", new MusicHandler.MusicData()), ("music_chase", new MusicHandler.MusicData()), ("music_lastStand", new MusicHandler.MusicData()));
		return (enc, shidra, flag);
	}

	[Fact]
	public void E1_ShidraEncounterFromIntroToLastStand()
	{
		World();
		var hud = GUI_BossHud.instance;
		var (enc, shidra, flag) = Shidra(0);
		// Ten frames let the encounter read flag 0 and settle into the intro before the asserts.
		EngineLoop.Run(10);
		// Carriers are read back from the encounter by field-name suffix, so the checks follow
		// whatever objects the encounter was given.
		GameObject Carrier(string f) => (GameObject)SceneLoader.Get(enc, "bossStatusCarrier_" + f);
		Assert.False(shidra.gameObject.activeSelf);
		Assert.True(Carrier("intro").activeSelf);

		// The intro step is skipped: Shidra is activated by hand and the battle start is called
		// directly.
		shidra.gameObject.SetActive(true);
		enc.Fight_OnBossBattleStart();
		Assert.True(hud.getIsActive);
		Assert.True(SyncHandler.getGeneralData.engagedWithBoss);
		// 600 of 1000 hit points lost is where the test expects Shidra to switch to the summon
		// state.
		Hit(shidra, 600);
		Assert.Same(SceneLoader.Get(enc, "fightSummonState"), shidra.getAiController.getCurrentState);
		// A further 200, for 800 lost in total, and 60 frames are expected to end the fight phase:
		// HUD off, Shidra hidden, chase carrier on.
		Hit(shidra, 200);
		EngineLoop.Run(60);
		Assert.False(hud.getIsActive);
		Assert.False(shidra.gameObject.activeSelf);
		Assert.True(Carrier("chase").activeSelf);

		enc.Chase_ReachTheTop();
		Assert.True(shidra.gameObject.activeSelf && hud.getIsActive);
		// Four parry hits in a row are what the test expects to break an elbow in the last stand.
		// Two frames are run before the socket scale is checked.
		for (int i = 0; i < 4; i++) shidra.getCombatHandler.TakeParryDamage();
		EngineLoop.Run(2);
		Assert.Equal(Vector3.zero, shidra.GetGraphicSocket("Elbow Right Top").getSocketTransform.localScale);
		Assert.False(hud.getIsActive);
		// Reads the NPC's current dialog index through two reflection lookups. 0 is the single
		// "Assault Over" dialog.
		Assert.Equal(0, SceneLoader.Get(SceneLoader.Get(enc, "lastStandNpcHandler"), "currentDialogId"));
		// Ending the consume step is expected to unlock the named area checkpoint in the general
		// save data.
		enc.LastStand_ConsumeEnd();
		Assert.Contains("AreaTitle/Peak Of Creation", SyncHandler.getGeneralData.unlockedCheckpoints);
		NoErrors();
	}

	[Fact]
	public void E1_DeadShidraLeavesOnlyTheDeadCarrier()
	{
		World();
		// Flag value 2 builds the encounter as already beaten. Only the dead carrier should stay
		// active, with Shidra and the alive carrier off.
		var (enc, shidra, _) = Shidra(2);
		EngineLoop.Run(5);
		Assert.False(shidra.gameObject.activeSelf);
		Assert.True(((GameObject)SceneLoader.Get(enc, "bossStatusCarrier_dead")).activeSelf);
		Assert.False(((GameObject)SceneLoader.Get(enc, "bossStatusCarrier_alive")).activeSelf);
		NoErrors();
	}

	// The Shidra intro device as the scene holds it: its NPC (dialogs 0 intro, 1 after the rings, 2 surrender), two rings, the intro and fight carriers.
	static Gameplay_Boss_Shidra_Intro ShidraIntro(GameWorld w, Gameplay_Boss_Shidra enc, CharacterHandler shidra, GlobalSyncerFlag flag)
	{
		// Each dialog exits on finish and holds one speech line. Serialized fills the null members
		// the dialog and speech rows would otherwise leave empty.
		NpcHandler.Dialog Talk(string line)
		{
			var d = Serialized(new NpcHandler.Dialog { onFinishAction = NpcHandler.Dialog.OnFinishAction.ExitDialog });
			SceneLoader.Set(d, "speechData", new[] { Serialized(new NpcHandler.SpeechData { textLine = line }) });
			return d;
		}
		// Dialog order matters: index 0 is spoken first, 1 after the rings and 2 on surrender.
		var npc = Scene<NpcHandler>("Shidra NPC", ("autoSetup", false), ("dialog", new[] { Talk("Kneel."), Talk("Impossible."), Talk("Good.") }), ("bindCharacter", false));
		// The extra Syncer and TextJitterHandler are added after Scene has started the NPC, on the
		// NPC object and on its speech text object.
		npc.gameObject.AddComponent<Syncer>();
		((Component)SceneLoader.Get(npc, "speechTextComponent")).gameObject.AddComponent<TextJitterHandler>();
		// Two transforms per group. Only the plain "Ring" group starts active; the "Striking" and
		// "Broken" groups start hidden until the device changes them.
		Transform[] Rings(string n) => Enumerable.Range(0, 2).Select(i => { var r = new GameObject(n + i); r.SetActive(n == "Ring"); return r.transform; }).ToArray();
		var bind = new GameObject("Bind Point").transform;
		// The bind point sits one unit to the right of the player.
		bind.position = w.player.transform.position + Vector3.right;
		// The repel cooldown is 0.1 s, and startup and entrance last 1 s each, to keep the intro
		// short in frames. The three loop clips are left null in their array.
		var intro = Scene<Gameplay_Boss_Shidra_Intro>("Shidra Intro", ("shidraNpcHandler", npc), ("bindPoint", bind), ("deviceRings", Rings("Ring")), ("deviceRings_striking", Rings("Striking")),
			("deviceRings_broken", Rings("Broken")), ("deviceSpheresCarrier", Scene<CharacterEffects>("Device Spheres")), ("shidraFlag", flag), ("introCarrier", SceneLoader.Get(enc, "bossStatusCarrier_intro")),
			("fightCarrier", SceneLoader.Get(enc, "bossStatusCarrier_fight")), ("shidraCharacterTransform", shidra.transform), ("speechTerms_repel", new[] { "Shidra/Repel" }),
			("speechTerms_fail", new[] { "Shidra/Fail" }), ("SEP_RingBreaks", new[] { Asset<Profile_SoundEffect>(), Asset<Profile_SoundEffect>() }), ("loopSoundClips", new AudioClip[3]),
			("SEP_DeviceHitPlayer", Asset<Profile_SoundEffect>()), ("repelTooltipMessage", new Volume_Message.MessageSetting("Press Parry", 3, UIMessageHandler.WriteMode.Override)),
			("timing_repelCooldown", 0.1f), ("timing_deviceStartupLength", 1f), ("timing_shidraEntranceLength", 1f), ("lightningStrikesToSurrenderTimes", 4));
		// A 4 m trigger cube centered on the player puts the player inside the device's area from
		// the first frame.
		intro.GetComponent<BoxCollider>().size = new Vector3(4, 4, 4);
		intro.transform.position = w.player.transform.position;
		return intro;
	}

	static T Serialized<T>(T row)
	{
		// Only the top level is touched: fields of nested rows are not filled in turn. Value-type
		// fields are never null and are left as they are.
		foreach (var f in row.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			if (f.GetValue(row) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
				f.SetValue(row, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : f.FieldType == typeof(string) ? "" :
					f.FieldType.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(f.FieldType) ? Activator.CreateInstance(f.FieldType, true) : null);
		return row;
	}

	// Runs frames until done, tapping each button every third of a second (the player reading on, or parrying).
	static void Until(Func<bool> done, int max, params string[] buttons)
	{
		// done() is checked before every step, so an already met condition runs no frame at all.
		// max only caps the wait, and the loop does not fail when it is reached; the assert after
		// it does.
		for (int i = 0; i < max && !done(); i++)
		{
			// A button is down only on steps 0, 20, 40 and so on, and up on the 19 steps in
			// between. Each tap therefore registers as a fresh press. A max of 1200 gives at most
			// 60 taps.
			foreach (var b in buttons) HostInput.SetButton(b, i % 20 == 0);
			EngineLoop.Step();
		}
		// Releases everything pressed so that later steps and later Until calls start with no held
		// buttons.
		HostInput.ClearAll();
	}

	[Fact]
	public void E2_ShidraIntroRingsRepelledStartTheFight()
	{
		var w = World();
		var (enc, shidra, flag) = Shidra(0);
		var intro = ShidraIntro(w, enc, shidra, flag);
		EngineLoop.Run(10);
		// Interact is held for two frames and then released, a single press while the player
		// stands in the intro's trigger.
		HostInput.SetButton("Interact", true);
		EngineLoop.Run(2);
		HostInput.SetButton("Interact", false);
		EngineLoop.Run(60);
		Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput);
		// The baseline maximum is recorded before any strike lands. A failed repel is expected to
		// lower it, and a won intro to restore it.
		var maxHp = w.player.getCharacterData.maximumHitPoints;
		// Only dialog is advanced here, with no parry, until the second striking ring shows.
		Until(() => ((Transform[])SceneLoader.Get(intro, "deviceRings_striking"))[1].gameObject.activeSelf, 1200, "ContinueDialog");
		// With no buttons at all, the next strike goes unrepelled and is counted as the first
		// failure.
		Until(() => (int)SceneLoader.Get(intro, "repelFailCount") == 1, 300);
		Assert.True(w.player.getCharacterData.maximumHitPoints < maxHp);
		// Parry and dialog are tapped together until the flag reaches 1, which the test treats as
		// the fight having begun.
		Until(() => flag.GetFlagValue() == 1, 2000, "Parry", "ContinueDialog");
		Assert.Equal(maxHp, w.player.getCharacterData.maximumHitPoints);
		Assert.True(((GameObject)SceneLoader.Get(intro, "fightCarrier")).activeSelf);
		Assert.True(GUI_BossHud.instance.getIsActive, "hud");
		Assert.True(shidra.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void E2_ShidraIntroUnrepelledStrikesEndInSurrender()
	{
		var w = World();
		var (enc, shidra, flag) = Shidra(0);
		var intro = ShidraIntro(w, enc, shidra, flag);
		EngineLoop.Run(10);
		// Starts the intro directly instead of through the Interact button.
		intro.InteractCommand();
		// Parry is never pressed, so each strike fails. After three failures the fail tooltip is
		// expected to have been shown.
		Until(() => (int)SceneLoader.Get(intro, "repelFailCount") == 3, 3000, "ContinueDialog");
		Assert.True((bool)SceneLoader.Get(intro, "didShowFailTooltipMessage"));
		// Continuing past the surrender is expected to load the credits scene. The Game Ending
		// global flag becomes 1, while Shidra's own flag stays 0 because the fight never started.
		Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Credits Scene", 4000, "ContinueDialog");
		Assert.Equal(1, SyncHandler.GetGlobalFlagValue("Game Ending"));
		Assert.Equal(0, flag.GetFlagValue());
		NoErrors();
	}

	static GameObject Prefab<T>(string name, params (string f, object v)[] fields) where T : Component
	{
		// Unlike Scene, this builds on a prefab object from the engine loop and never toggles
		// activation. Instances made from it are what run.
		var go = EngineLoop.CreatePrefab(name);
		var c = go.AddComponent<T>();
		foreach (var (f, v) in fields) SceneLoader.Set(c, f, v);
		C_Combat.Wire(c, go);
		return go;
	}

	// Shidra's hands as her graphic holds them: one dart socket 4 m above the ground, two grenade sockets, with the dart and grenade prefabs.
	static CharacterHandler ShidraWithProjectiles()
	{
		// Sockets hang under the script's transform at local height 4, with x setting their
		// horizontal spread.
		Transform Socket(CharacterScript_Shidra cs, float x) { var t = new GameObject("Socket").transform; t.SetParent(cs.transform, false); t.localPosition = new Vector3(x, 4, 0); return t; }
		var sep = Asset<Profile_SoundEffect>();
		// One sound profile instance is reused for both dart sound fields.
		var dart = Prefab<CharacterScript_Shidra_Dart>("Dart", ("groundArea", Asset<Data_AnimationEvent_Area>()), ("sep_float_FlameType", sep), ("sep_hit_flaming", sep), ("laserPrefab", EngineLoop.CreatePrefab("Laser")));
		var grenade = EngineLoop.CreatePrefab("Grenade");
		// The grenade gets a 0.3 m sphere collider and its own Rigidbody, which the grenade script
		// holds as "rigidBody".
		grenade.AddComponent<SphereCollider>().radius = 0.3f;
		var g = grenade.AddComponent<CharacterScript_Shidra_Grenade>();
		foreach (var (f, v) in new (string, object)[] { ("area_red", Asset<Data_AnimationEvent_Area>()), ("area_yellow", Asset<Data_AnimationEvent_Area>()), ("rigidBody", grenade.AddComponent<Rigidbody>()) }) SceneLoader.Set(g, f, v);
		C_Combat.Wire(g, grenade);
		// The formation pattern type is a non-public nested type, so it is built through
		// reflection: one pattern with three pattern objects on each side.
		var pattern = typeof(CharacterScript_Shidra).GetNestedType("DartsFormationPattern", System.Reflection.BindingFlags.NonPublic);
		var side = pattern.GetNestedType("PatternObject");
		var patterns = Array.CreateInstance(pattern, 1);
		// Array.CreateInstance leaves reference-type elements null and value-type elements zeroed.
		// The loop below puts a created instance in every slot either way.
		patterns.SetValue(Row(Activator.CreateInstance(pattern), ("patternObjects_right", Array.CreateInstance(side, 3)), ("patternObjects_left", Array.CreateInstance(side, 3))), 0);
		foreach (var f in new[] { "patternObjects_right", "patternObjects_left" })
		{
			var a = (Array)SceneLoader.Get(patterns.GetValue(0), f);
			for (int i = 0; i < 3; i++) a.SetValue(Activator.CreateInstance(side), i);
		}
		// Flag value 1 builds Shidra mid-fight. The two throw velocities, one toward negative x
		// and one toward positive x, are set on the script after the other fields.
		return Shidra(1, cs => SceneLoader.Set(Row(cs, ("dartPrefab", dart), ("dartSockets_first", new[] { Socket(cs, 0) }), ("dartsFormationPatterns_first", patterns), ("grenadePrefab", grenade),
			("grenadeSockets", new[] { Socket(cs, -1), Socket(cs, 1) })), "grenadeThrowVelocity", new[] { new Vector3(-4, 2, 0), new Vector3(6, 4, 0) })).shidra;
	}

	[Fact]
	public void E3_ShidraDartsBurrowAndFireAndGrenadesExplodeOrArePulled()
	{
		var w = World();
		var shidra = ShidraWithProjectiles();
		EngineLoop.Run(10);
		// Entering the consecutive-fight volume by call stands in for the player walking in.
		// Setting the AI target to the player gives the darts and grenades someone to aim at.
		Gameplay_Boss_Shidra.instance.Fight_OnPlayerEnterConsecutiveFightVolume();
		shidra.getAiController.SetTargetToPlayer();
		var cs = CharacterScript_Shidra.instance;
		// Darts are created from pattern 0, the only pattern in the array.
		cs.CreateDarts(0);
		EngineLoop.Step();
		var dart = Object.FindObjectOfType<CharacterScript_Shidra_Dart>();
		var burrowed = (Transform)SceneLoader.Get(dart, "modeCarrier_burrowed");
		Assert.False(burrowed.gameObject.activeSelf);
		// After 150 frames the dart is expected to have burrowed, its burrowed carrier shown, and
		// to sit at height 1 to one decimal place.
		EngineLoop.Run(150);
		Assert.True(burrowed.gameObject.activeSelf);
		Assert.Equal(1f, dart.transform.position.y, 1);
		// Another 310 frames are expected to put a laser instance under the effect handler's
		// projectile carrier, and 60 more to destroy the dart.
		EngineLoop.Run(310);
		Assert.NotNull(EffectHandler.instance.getProjectilesCarrier.Find("Laser(Clone)"));
		EngineLoop.Run(60);
		Assert.True(dart == null);

		// The player is moved to x 5.5, half a meter from Shidra at x 6, before the grenades go
		// off.
		w.player.transform.position = new Vector3(5.5f, 1, 0);
		cs.CreateGrenades();
		cs.PrepareGrenades();
		cs.ActivateGrenades();
		EngineLoop.Step();
		// Sorting by the boolean grenadeType puts the false type first, so the two indexes always
		// refer to the same kinds regardless of creation order.
		var grenades = Object.FindObjectsOfType<CharacterScript_Shidra_Grenade>().OrderBy(g => (bool)SceneLoader.Get(g, "grenadeType")).ToArray();
		cs.ThrowGrenades();
		// Once thrown, the first grenade's body is expected to be non-kinematic, moving under
		// physics.
		var body = (Rigidbody)SceneLoader.Get(grenades[0], "rigidBody");
		Assert.False(body.isKinematic);
		EngineLoop.Run(15);
		var hp = shidra.getCharacterData.currentHitPoints;
		// The player absorbs the second grenade at its current position, 15 frames after the
		// throw.
		grenades[1].OnAbsorb(w.player, grenades[1].transform.position);
		// The lingering fire object is taken before the grenade is destroyed, so it can still be
		// checked afterwards.
		var fire = (GameObject)SceneLoader.Get(grenades[0], "lingeringFireGameObject");
		EngineLoop.Run(120);
		Assert.True(grenades[0] == null && grenades[1] == null);
		Assert.True(fire.activeSelf);
		// Across both grenades the test expects Shidra to lose exactly 280 hit points, to one
		// decimal place, and to end stunned in the Stagger state.
		Assert.Equal(hp - 280f, shidra.getCharacterData.currentHitPoints, 1);
		Assert.True(shidra.getIsStunned);
		Assert.True(shidra.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Stagger"));
		NoErrors();
	}

	[Fact]
	public void E4_WhisperTwinsFromIntroToAbsorption()
	{
		var w = World();
		var hud = GUI_BossHud.instance;
		// The twins stand at x 8 and 12. The link component on the first holds the second in its
		// list of linked characters.
		var twins = new[] { 8f, 12f }.Select(x => C_Combat.Enemy(new Vector3(x, 1, 0))).ToArray();
		var link = twins[0].gameObject.AddComponent<Gameplay_Character_LinkHP>();
		((List<CharacterHandler>)SceneLoader.Get(link, "linkedCharacters")).Add(twins[1]);
		var flag = Flag("Whisper");
		var family = Asset<Profile_Family>();
		var stand = new GameObject("Stand Point").transform;
		stand.position = new Vector3(3, 1, 0);
		// startingSuperstate 1 with cycleSuperstates off fixes which superstate the fight uses.
		// The player stand point at x 3 is where the intro is expected to walk the player.
		var enc = Scene<Gameplay_Boss_Whisper>("Whisper Encounter", ("whisperCharacters", twins), ("targetGlobalFlag", flag), ("family_Whisperer", family), ("ss_intro_playerStandPoint", stand),
			("cycleSuperstates", false), ("startingSuperstate", 1), ("ss_constrainedCombat_state", Asset<Data_AIBehaviour_State>()), ("defaultAiState", Asset<Data_AIBehaviour_State>()),
			("phase2State", Asset<Data_AIBehaviour_State>()), ("phaseChange_dyingChar_deathAction", Asset<Data_Character_Action>()), ("phase2Boss_deathAction", Asset<Data_Character_Action>()),
			("phasesMusic", new[] { new MusicHandler.MusicData(), new MusicHandler.MusicData() }), ("encounterScenes", new List<string> { "_Whisper_Arena" }));
		EngineLoop.Run(10);
		// Entering the zone is expected to set the flag to 1 at once and block player input.
		enc.PlayerEnteredEncounterZone();
		Assert.Equal(1, flag.GetFlagValue());
		Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput);
		// Nineteen seconds of frames cover the intro walk. The player's x is then checked against
		// 3 with zero decimal places, and the HUD and encountered scene are checked.
		EngineLoop.Run(60 * 19);
		Assert.Equal(3f, w.player.transform.position.x, 0);
		Assert.True(hud.getIsActive);
		Assert.True(LevelManager.instance.IsSceneEncountered("_Whisper_Arena"));

		// A hit first, then damage that leaves the first twin at 0.5 hit points.
		Hit(twins[0], 1);
		twins[0].getCombatHandler.TakeDamage(twins[0].getCharacterData.currentHitPoints - 0.5f, false);
		// After seven seconds the encounter should be in phase 1 with the second twin at 600 hit
		// points and first in the HUD's target list.
		EngineLoop.Run(60 * 7);
		Assert.Equal(1, enc.getCurrentPhase);
		Assert.Equal(600f, twins[1].getCharacterData.currentHitPoints);
		Assert.Same(twins[1], ((CharacterHandler[])SceneLoader.Get(hud, "targetCharacters"))[0]);
		// 599.5 damage leaves 0.5 of the 600, mirroring the first twin. 150 frames later the flag
		// is expected at 2, the encounter over and the absorb cinematic shown.
		twins[1].getCombatHandler.TakeDamage(599.5f, false);
		EngineLoop.Run(150);
		Assert.Equal(2, flag.GetFlagValue());
		Assert.False(LevelManager.instance.isInEncounter);
		Assert.True(((GameObject)SceneLoader.Get(enc, "absorbCinematic")).activeSelf);
		// Finishing the cinematic is expected to raise the flag to 3 and record one absorption of
		// the Whisperer family.
		enc.AbsorptionCinematic_Finished();
		Assert.Equal(3, flag.GetFlagValue());
		Assert.Equal(1, PlayerData_Hunt.instance.GetAbsorbCount(family));
		NoErrors();
	}

	[Fact]
	public void E5_WhisperDancesAndEnlarges()
	{
		World();
		// The script is added to the graphic prefab before the enemy is created, so the
		// character's graphic carries it.
		var whisper = C_Combat.Enemy(new Vector3(8, 1, 0), d => d.characterGraphicHandlerPrefab.gameObject.AddComponent<CharacterScript_Whisper>());
		EngineLoop.Run(5);
		var script = whisper.GetComponentInChildren<CharacterScript_Whisper>();
		var anim = whisper.getCharacterAnimator;
		var x = script.transform.position.x;
		// Animator parameters are set directly, standing in for the animation clips that would
		// drive them.
		anim.SetFloat("Dance Movement Curve", 1);
		anim.SetFloat("Dance Side", 1);
		EngineLoop.Run(60);
		// The range 0.2 to 1.05 m over 60 frames allows for how far the curve-driven movement
		// carries the graphic.
		Assert.InRange(script.transform.position.x - x, 0.2f, 1.05f); // the dance carries the whisper to the right (its body follows the graphic)
		// The curve is zeroed again so the dance stops moving the graphic before the enlarge
		// check.
		anim.SetFloat("Dance Movement Curve", 0);
		var width = whisper.getCharacterData.othersModule.characterWidth;
		// After 300 frames the graphic's parent is expected at scale 1.5 on every axis and the
		// character width at 1.5 times its earlier value, to three decimals.
		script.Enlarge();
		EngineLoop.Run(300);
		Assert.Equal(Vector3.one * 1.5f, script.transform.parent.localScale);
		Assert.Equal(width * 1.5f, whisper.getCharacterData.othersModule.characterWidth, 3);
		NoErrors();
	}

	// An AI intention that ends by itself shortly (stands for the boss's scripted animations).
	static Data_AIBehaviour_Intention Brief() => Asset<Data_AIBehaviour_Intention_TogglePractical>(("impracticalDuration", 0.1f), ("whileImpracticalMakeProtected", false), ("blockTargetAquisition", false), ("resumeProtectionTime", 0f));

	// The vulture's arena as its scene holds it: the vulture (graphic with CharacterScript_Vulture), two burrowed snakes, the pullable tooth, the absorb cutscene.
	static (Gameplay_Boss_Vulture enc, CharacterHandler vulture, CharacterHandler[] snakes, GlobalSyncerFlag flag, GlobalSyncerFlag posX) Vulture()
	{
		// The 1000 hit point maximum is set on the data before the character is created.
		var vulture = C_Combat.Enemy(new Vector3(10, 1, 0), d => { SceneLoader.Set(d.combatModule, "_maximumHitPoints", 1000f); var g = d.characterGraphicHandlerPrefab.gameObject;
			C_Combat.Wire(g.AddComponent<CharacterEffects>(), g);
			// Two inactive Animator objects act as the snakes the vulture drops. E7 expects
			// PlaySnakesDrop to activate all of them.
			var drops = Enumerable.Range(0, 2).Select(i => { var a = new GameObject("Snake Drop " + i, typeof(Animator)); a.SetActive(false); a.transform.SetParent(g.transform); return a.GetComponent<Animator>(); }).ToArray();
			C_Combat.Wire(Row(g.AddComponent<CharacterScript_Vulture>(), ("snakes", drops), ("sep_glide", Asset<Profile_SoundEffect>()), ("sep_glideWoosh", Asset<Profile_SoundEffect>())), g);
		});
		var arena = new GameObject("Vulture Arena").transform; // the scene holds the vulture in its arena, placed by local position
		arena.position = new Vector3(12, 1, 0);
		// SetParent keeps the world position by default, so the vulture stays at x 10 inside an
		// arena whose origin is at x 12.
		vulture.transform.SetParent(arena);
		var carrier = new GameObject("Snakes").transform;
		// The snakes stand at x 12 and 14 under one carrier. The encounter is given the carrier,
		// not the list.
		var snakes = new[] { 12f, 14f }.Select(x => C_Combat.Enemy(new Vector3(x, 1, 0))).ToArray();
		foreach (var sn in snakes) sn.transform.SetParent(carrier);
		var tooth = new GameObject("Pullable Tooth");
		// The tooth is held inactive while its component is wired, then activated so the component
		// starts with its child Animator in place.
		tooth.SetActive(false);
		new GameObject("Tooth Graphic", typeof(Animator)).transform.SetParent(tooth.transform, false);
		C_Combat.Wire(tooth.AddComponent<Prototype_PullableTooth>(), tooth);
		tooth.SetActive(true);
		var flag = Flag("Vulture");
		var posX = Flag("Vulture Pos X");
		// One wave of two snakes. Every scripted vulture step is a Brief intention so the tests
		// can step through phases quickly. The roof particles play count is Vector2.one.
		var enc = Scene<Gameplay_Boss_Vulture>("Vulture Encounter", ("vultureCharacter", vulture), ("vultureGlobalFlag", flag), ("vulturePosXGlobalFlag", posX), ("vultureFamily", Asset<Profile_Family>()),
			("snakesCarrier", carrier), ("snakesEnterAmountSequence", new[] { 2 }), ("snakeUnburrowIntention", Brief()), ("snakeBurrowInPlaceIntention", Brief()), ("introIntention", Brief()),
			("phase2EnterIntention", Brief()), ("defeatWhimperIntention", Brief()), ("defeatIntention", Brief()), ("defeatLoopIntention", Brief()), ("flightIntention", Brief()),
			("pullableTooth", tooth.GetComponent<Prototype_PullableTooth>()), ("absorbCutsceneHandler", Scene<CutsceneHandler>("Absorb Cutscene")),
			("prefightMusic", Scene<Effect_Volumed_Sound>("Prefight Music", ("soundClip", AudioClip.Create("Prefight", 44100, 1, 44100, false)))),
			("phasesMusic", new[] { new MusicHandler.MusicData(), new MusicHandler.MusicData() }), ("encounterScenes", new List<string> { "_Vulture_Arena" }),
			("roofParticles", new[] { new GameObject("Roof Dust").AddComponent<ParticleSystem>() }), ("roofParticlesPlayCount", Vector2.one));
		return (enc, vulture, snakes, flag, posX);
	}

	[Fact]
	public void E6_VultureEncounterFromTargetToFinish()
	{
		var w = World();
		var hud = GUI_BossHud.instance;
		var (enc, vulture, snakes, flag, posX) = Vulture();
		EngineLoop.Run(10);
		// The snakes are expected to stay hidden until summoned.
		Assert.False(snakes[0].gameObject.activeSelf);
		// Targeting the player is what starts the fight here: the HUD turns on and the arena
		// counts as encountered.
		vulture.getAiController.SetTargetToPlayer();
		Assert.True(hud.getIsActive);
		Assert.True(LevelManager.instance.IsSceneEncountered("_Vulture_Arena"));

		// Leaving one hit point is expected to trigger phase 2, with hit points reset to 2160
		// after 30 frames.
		vulture.getCombatHandler.TakeDamage(vulture.getCharacterData.currentHitPoints - 1, false);
		EngineLoop.Run(30);
		Assert.Equal(2, enc.getCurrentPhase);
		Assert.Equal(2160f, vulture.getCharacterData.currentHitPoints);
		enc.SummonSnakes();
		Assert.True(snakes.All(sn => sn.gameObject.activeSelf && sn.getAiController.getAiKnowledge.currentTarget == w.player));
		// 10 damage to a snake shows up as 30 taken by the vulture, 2160 to 2130, as the test
		// expects.
		snakes[0].getCombatHandler.TakeDamage(10, false);
		Assert.Equal(2130f, vulture.getCharacterData.currentHitPoints);
		// Both snakes are killed with 1000 damage each, then 120 frames pass before the finishing
		// hit.
		foreach (var sn in snakes) sn.getCombatHandler.TakeDamage(1000, false);
		EngineLoop.Run(120);
		Hit(vulture, 1);
		EngineLoop.Run(5);
		Assert.Equal(1, flag.GetFlagValue());
		// The position flag holds the vulture's x cast to int, which E6_BeatenVulture later feeds
		// back as a preset 17.
		Assert.Equal((int)vulture.transform.position.x, posX.GetFlagValue());
		Assert.False(hud.getIsActive);
		Assert.False(LevelManager.instance.isInEncounter);
		NoErrors();
	}

	[Fact]
	public void E7_VultureAnimationHooks()
	{
		World();
		var (enc, vulture, _, _, _) = Vulture();
		EngineLoop.Run(10);
		// The script lives on the graphic handler's object, not on the character root.
		var script = vulture.getGraphicHandler.GetComponent<CharacterScript_Vulture>();
		script.PlaySnakesDrop();
		Assert.True(((Animator[])SceneLoader.Get(script, "snakes")).All(a => a.gameObject.activeSelf));
		// A "Screech" character effect is expected to start the encounter's roof particles.
		vulture.PlayCharacterEffect("Screech");
		Assert.True(((ParticleSystem[])SceneLoader.Get(enc, "roofParticles"))[0].isPlaying);
		script.Sound_FlightGlide();
		// Destroying the head zeroes the head joint's scale and deactivates it.
		script.DestroyHead();
		var head = (Transform)SceneLoader.Get(script, "headJoint");
		Assert.Equal(Vector3.zero, head.localScale);
		Assert.False(head.gameObject.activeSelf);
		NoErrors();
	}

	// The Amalgamation's arena as its scene holds it: the creature (graphic with its eye socket, effects and CharacterScript_AmalCreature) and three phases.
	static (Gameplay_Boss_Amalgamation enc, CharacterHandler amal, GlobalSyncerFlag flag, Material broken) Amal()
	{
		var amal = C_Combat.Enemy(new Vector3(10, 1, 0), d =>
		{
			SceneLoader.Set(d.combatModule, "_maximumHitPoints", 1000f);
			var g = d.characterGraphicHandlerPrefab.gameObject;
			// The eye carries a SkinnedMeshRenderer so DeathEscape has a material slot to swap.
			var eye = new GameObject("Eye", typeof(SkinnedMeshRenderer)).transform;
			eye.SetParent(g.transform, false);
			// The socket name "Eye Mesh Transform" is how E8 finds the eye again.
			d.characterGraphicHandlerPrefab.getBodySockets.Add((CharacterGraphicHandler.BodySocket)Row((object)new CharacterGraphicHandler.BodySocket(), ("socketName", "Eye Mesh Transform"), ("socketTransform", eye)));
			C_Combat.Wire(g.AddComponent<CharacterEffects>(), g);
			C_Combat.Wire(Row(g.AddComponent<CharacterScript_AmalCreature>(), ("eyeHit_amal_intention", Brief()), ("eyeHitSound", Asset<Profile_SoundEffect>())), g);
		});
		// The phase row type is a non-public nested type, built by reflection.
		var phaseType = typeof(Gameplay_Boss_Amalgamation).GetNestedType("Phase", System.Reflection.BindingFlags.NonPublic);
		var phases = Array.CreateInstance(phaseType, 3);
		// Thresholds run 1.0, 0.6 and 0.2 (1 - i × 0.4 for i = 0, 1, 2). Serialized fills the
		// row's null members first, then the threshold and a 0.5 s enter duration are set.
		for (int i = 0; i < 3; i++) phases.SetValue(Row(Serialized(Activator.CreateInstance(phaseType)), ("hpThreshold", 1f - i * 0.4f), ("onEnterDuration", 0.5f)), i);
		var flag = Flag("Amalgamation");
		// The material has no shader; it only serves as an identity that E8 compares against with
		// Assert.Same.
		var broken = new Material((Shader)null) { name = "Broken Eye" };
		var enc = Scene<Gameplay_Boss_Amalgamation>("Amal Encounter", ("phase", phases), ("amalChar", amal), ("targetFlag", flag), ("absorbCutsceneSyncer", new GameObject("Absorb Cutscene").AddComponent<Syncer>()),
			("brokenEyeMaterial", broken), ("deathIntention", Brief()), ("phasesMusic", new[] { new MusicHandler.MusicData() }), ("encounterScenes", new List<string> { "_Amal_Arena" }));
		return (enc, amal, flag, broken);
	}

	[Fact]
	public void E8_AmalgamationPhasesDeathAndPlatforms()
	{
		World();
		var hud = GUI_BossHud.instance;
		var (enc, amal, flag, broken) = Amal();
		EngineLoop.Run(10);
		Assert.Equal(0, enc.getCurrentPhase);
		// 450 of 1000 leaves 0.55 of full health, which lies between the 0.6 and 0.2 thresholds,
		// matching the phase 1 the test expects.
		amal.getCombatHandler.TakeDamage(450, false);
		EngineLoop.Run(5);
		Assert.Equal(1, enc.getCurrentPhase);
		Assert.True(LevelManager.instance.IsSceneEncountered("_Amal_Arena"));
		// The HP HUD is entered by call, so the test does not wait for whatever would show it in
		// play.
		enc.EnterBossHPHud();
		Assert.True(hud.getIsActive);

		var arena = new GameObject("Amal Arena Platforms");
		// The arena stays inactive while the platforms and Syncer are added and wired, then is
		// activated.
		arena.SetActive(false);
		arena.AddComponent<Syncer>();
		// Each platform Animator is put in its "Idle" state, under the arena.
		Animator Platform(string n) { var a = new GameObject(n, typeof(Animator)).GetComponent<Animator>(); a.transform.SetParent(arena.transform); a.Play("Idle"); return a; }
		var (right, falling) = (Platform("Right Platform"), Platform("Phase 2 Platform"));
		// The falling platform is in both lists, so a phase drop and a slam each act on it.
		var platforms = C_Combat.Wire(Row(arena.AddComponent<Gameplay_Boss_Amalgamation_Encounter2>(), ("phase2Platforms", new List<Animator> { falling }), ("rightSidePlatforms", new List<Animator> { right, falling })), arena);
		arena.SetActive(true);
		EngineLoop.Run(5);
		// Dropping the phase 2 platforms is expected to put the phase platform into "Fall" within
		// 15 frames.
		platforms.DropPhasePlatforms(2);
		EngineLoop.Run(15);
		Assert.True(falling.GetCurrentAnimatorStateInfo(0).IsName("Fall"));
		// The massive slam is expected to switch the right platform to "Fall Instant" at once, and
		// to "Rise" after 610 frames.
		platforms.MassiveSlam(true);
		Assert.True(right.GetCurrentAnimatorStateInfo(0).IsName("Fall Instant"));
		EngineLoop.Run(610);
		Assert.True(right.GetCurrentAnimatorStateInfo(0).IsName("Rise"));
		// Death escape is expected to set the flag to 2, hide the hitable point and give the eye
		// the broken material.
		enc.DeathEscape();
		Assert.Equal(2, flag.GetFlagValue());
		Assert.False(amal.GetComponentInChildren<Gameplay_HitablePoint>(true).gameObject.activeSelf);
		Assert.Same(broken, amal.GetGraphicSocket("Eye Mesh Transform").getSocketTransform.GetComponent<SkinnedMeshRenderer>().sharedMaterial);
		Assert.False(LevelManager.instance.isInEncounter);
		NoErrors();
	}

	[Fact]
	public void E10_AmalShowLaunchesTheStatueOnEntry()
	{
		var w = World();
		// Rocks wait kinematic and gravity-free at height 3 until the show launches them.
		Rigidbody Rock(float x) { var r = new GameObject("Rock", typeof(SphereCollider)).AddComponent<Rigidbody>(); r.isKinematic = true; r.useGravity = false; r.transform.position = new Vector3(x, 3, 0); return r; }
		var (first, second) = (Rock(14), Rock(16));
		var go = new GameObject("Amal Show");
		go.SetActive(false);
		// A 2 × 4 × 4 trigger at x 10. Moving the player to the same point puts the player inside
		// it.
		go.transform.position = new Vector3(10, 1, 0);
		var box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(2, 4, 4);
		var launch = new GameObject("Launch Point").transform;
		launch.position = new Vector3(12, 2, 0);
		// Three timing rows of 0.5 s each pace the show.
		var waits = Enumerable.Range(0, 3).Select(i => (TEMP_AmalShow.Timings)Row((object)new TEMP_AmalShow.Timings(), ("wait", 0.5f))).ToArray();
		var show = C_Combat.Wire(Row(go.AddComponent<TEMP_AmalShow>(), ("timings", waits), ("launchPoint", launch), ("launchFirstGroup", new[] { first }), ("launchSecondGroup", new[] { second })), go);
		go.SetActive(true);
		w.player.transform.position = new Vector3(10, 1, 0);
		// After 40 frames the creature should be in "Enter" with the second rock still waiting.
		EngineLoop.Run(40);
		Assert.True(show.amalAnimator.GetCurrentAnimatorStateInfo(0).IsName("Enter"));
		Assert.True(second.isKinematic);
		// Thirty frames later the first group should be launched with positive x velocity, and
		// after 30 more the hands should enter and the second group fly.
		EngineLoop.Run(30);
		Assert.False(first.isKinematic);
		Assert.True(first.velocity.x > 0);
		EngineLoop.Run(30);
		Assert.True(show.handsCarrierAnimator.GetCurrentAnimatorStateInfo(0).IsName("Enter"));
		Assert.True(second.velocity.x > 0);
		NoErrors();
	}

	[Fact]
	public void E9_AmalgamationEyeArmsAndPhaseVolume()
	{
		var w = World();
		var (enc, amal, _, _) = Amal();
		var arm = C_Combat.Enemy(new Vector3(6, 1, 0), d =>
		{
			var g = d.characterGraphicHandlerPrefab.gameObject;
			C_Combat.Wire(g.AddComponent<CharacterEffects>(), g);
			Row(g.AddComponent<CharacterScript_AmalCreatureArm>(), ("sleepIntention", Asset<Data_AIBehaviour_Intention_TogglePractical>()), ("onHitSound", Asset<Profile_SoundEffect>()));
		});
		// The shield sits on the arm and is tied to the main creature through its "amal" field.
		var shield = Row(arm.gameObject.AddComponent<CharacterScript_AmalCreatureArm_Shield>(), ("amal", amal));
		var shieldPoint = new GameObject("Shield", typeof(BoxCollider)).AddComponent<Gameplay_HitablePoint>();
		EngineLoop.Run(10);
		shield.Init(shieldPoint);
		// Two hits of 150 power on the shield point. The existing comment on the next line gives
		// the 300 total.
		for (int i = 0; i < 2; i++) shieldPoint.hitable.TakeHit(new HitParameters { hitPower = 150 });
		Assert.False(shieldPoint.gameObject.activeSelf); // its 300 HP are spent
		float hp = amal.getCharacterData.currentHitPoints;
		// The eye is enabled by call. An "Eye Hit" note on a 10-power hit is then expected to cost
		// the creature 120 hit points.
		enc.temp_enableEye();
		amal.getCombatHandler.TakeHit(new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, 10f), new HitParametersConstructorArg(HitParametersConstructorEnum.HitNotes, new List<string> { "Eye Hit" })), false);
		Assert.Equal(hp - 120, amal.getCharacterData.currentHitPoints, 1);
		// Nine seconds of frames let the eye-hit reaction end before the arm checks.
		EngineLoop.Run(60 * 9);

		hp = amal.getCharacterData.currentHitPoints;
		// A parry on the arm is expected to cost the main creature 140 and put the arm into its
		// TogglePractical sleep intention.
		arm.getCombatHandler.TakeParryDamage();
		Assert.Equal(hp - 140, amal.getCharacterData.currentHitPoints, 1);
		Assert.IsType<Data_AIBehaviour_Intention_TogglePractical>(arm.getAiController.getCurrentIntention); // the arm sleeps
		EngineLoop.Run(60);
		hp = amal.getCharacterData.currentHitPoints;
		var armHp = arm.getCharacterData.currentHitPoints;
		// While asleep, hitting the arm leaves its own hit points unchanged, but the main creature
		// loses some.
		Hit(arm, 30);
		Assert.Equal(armHp, arm.getCharacterData.currentHitPoints);
		Assert.True(amal.getCharacterData.currentHitPoints < hp);

		var volume = new GameObject("Enter Phase Volume");
		// The volume is held inactive until its trigger and encounter reference are set, then
		// activated on the player's position.
		volume.SetActive(false);
		volume.AddComponent<BoxCollider>().isTrigger = true;
		volume.transform.position = w.player.transform.position;
		SceneLoader.Set(volume.AddComponent<CharacterScript_Amal_EnterPhaseVolume>(), "amalHandler", enc);
		volume.SetActive(true);
		EngineLoop.Run(30);
		Assert.Equal(2, enc.getCurrentPhase);
		NoErrors();
	}

	[Fact]
	public void E11_FidusFromNpcIntroToBurnout()
	{
		World();
		var hud = GUI_BossHud.instance;
		var fidus = C_Combat.Enemy(new Vector3(10, 1, 0), d =>
		{
			var g = d.characterGraphicHandlerPrefab.gameObject;
			C_Combat.Wire(g.AddComponent<CharacterEffects>(), g);
			// The default weapon's graphics are attached to the "HandRight" point.
			d.aiParameters.defaultWeaponMain.weaponGraphics = new[] { new Data_Item_Equipable_Weapon.WeaponGraphics(C_Combat.WeaponPrefab(), "HandRight") };
			C_Combat.Wire(Row(g.AddComponent<CharacterScript_Fidus>(), ("sep_onSeperation", Asset<Profile_SoundEffect>()), ("phase3_dyingShockwaveSEPs", new[] { Asset<Profile_SoundEffect>() })), g);
		});
		var flag = Flag("Fidus");
		var npc = new GameObject("Fidus NPC");
		npc.transform.position = new Vector3(8, 1, 0);
		// The lamp is held inactive while the encounter is built, then activated. Its component
		// starts after the encounter exists, and the test expects the lamp destroyed once the
		// fight is over.
		var doomed = new GameObject("Arena Lamp", typeof(Gameplay_Boss_Fidus_DestroyOnOver));
		doomed.SetActive(false);
		// Phase 3 lasts 4 s. The encounter-count flag is created inline and not checked.
		var enc = Scene<Gameplay_Boss_Fidus>("Fidus Encounter", ("fidusCharacter", fidus), ("fidusGlobalFlag", flag), ("fidusEncountersCountGlobalFlag", Flag("Fidus Encounters")), ("fidusNpcIntro", npc),
			("introFinishedIntention", Brief()), ("phase2State", Asset<Data_AIBehaviour_State>()), ("phase3State", Asset<Data_AIBehaviour_State>()), ("phase3Duration", 4f),
			("absorbCutsceneHandler", Scene<CutsceneHandler>("Absorb Cutscene")), ("phase3CombustionEvent", Asset<Data_AnimationEvent_Special_CreateObjectAtPoint>()),
			("phase3CombustionAreaEvent", Asset<Data_AnimationEvent_Area>()), ("phasesMusic", new[] { new MusicHandler.MusicData(), new MusicHandler.MusicData(), new MusicHandler.MusicData() }),
			("encounterScenes", new List<string> { "_Fidus_Arena" }));
		doomed.SetActive(true);
		EngineLoop.Run(10);
		Assert.False(fidus.gameObject.activeSelf);
		// Ending the NPC intro is expected to show Fidus, turn on the HUD, set the flag to 1 and
		// mark the arena encountered.
		enc.NpcIntroFinished();
		Assert.True(fidus.gameObject.activeSelf && hud.getIsActive);
		Assert.Equal(1, flag.GetFlagValue());
		Assert.True(LevelManager.instance.IsSceneEncountered("_Fidus_Arena"));

		// Leaving one hit point is expected to hide the HUD within 10 frames.
		fidus.getCombatHandler.TakeDamage(fidus.getCharacterData.currentHitPoints - 1, false);
		EngineLoop.Run(10);
		Assert.False(hud.getIsActive);
		// Seven seconds later the HUD's timer bar animator is expected in "Fidus Timer"; three
		// seconds after that Fidus is dead and the flag is 2.
		EngineLoop.Run(60 * 7);
		Assert.True(((Animator)SceneLoader.Get(hud, "timerBarFillAnimator")).GetCurrentAnimatorStateInfo(0).IsName("Fidus Timer"));
		EngineLoop.Run(60 * 3);
		Assert.False(fidus.getIsAlive);
		Assert.Equal(2, flag.GetFlagValue());
		Assert.False(LevelManager.instance.isInEncounter);
		Assert.True(doomed == null);
		NoErrors();
	}

	// The Performer's stage as its scene holds it: the performer (graphic with CharacterScript_Performer), the bell, elevator, dance waves, spotlights and its NPC.
	static (Gameplay_Boss_Performer enc, CharacterHandler performer, NpcHandler npc, Transform waves) Performer(Transform[] points, GameObject dancer)
	{
		// Launch force is 8 sideways and 10 upwards on each dancer. The dancer prefab and creation
		// points come from the caller, and E12 passes null and an empty array.
		var performer = C_Combat.Enemy(new Vector3(10, 1, 0), d => C_Combat.Wire(Row(d.characterGraphicHandlerPrefab.gameObject.AddComponent<CharacterScript_Performer>(), ("dancer_prefab", dancer),
			("dancer_retargetPSPrefab", Prefab<ParticleSystem>("Retarget PS")), ("dancer_launchForce", 8f), ("dancer_launchUpwardsForce", 10f)), d.characterGraphicHandlerPrefab.gameObject));
		var waves = new GameObject("Dance Waves").transform;
		// Three waves under one carrier. E12 checks that exactly one of them is active at the
		// point it looks.
		for (int i = 0; i < 3; i++) new GameObject("Wave " + i).transform.SetParent(waves);
		var (left, right) = (new GameObject("Left Boundary").transform, new GameObject("Right Boundary").transform);
		(left.position, right.position) = (new Vector3(-20, 0, 0), new Vector3(30, 0, 0));
		var stage = new GameObject("Dance Phase Position").transform;
		stage.position = new Vector3(10, 1, 0);
		var dialog = new NpcHandler.Dialog { onEnterDialogEvent = new UnityEngine.Events.UnityEvent(), alternativeSpeechOptions = new NpcHandler.Dialog.AlternativeSpeechDataOptions[0] };
		var npc = Scene<NpcHandler>("Performer NPC", ("autoSetup", false), ("dialog", new[] { dialog }), ("bindCharacter", false));
		var sep = Asset<Profile_SoundEffect>();
		// One sound profile is shared by the elevator and crowd fields. Each floor lasts 0.5 s.
		var enc = Scene<Gameplay_Boss_Performer>("Performer Encounter", ("performerCharacter", performer), ("performerGlobalFlag", Flag("Performer")), ("npcHandler", npc), ("danceWaveCarrier", waves),
			("sceneBoundry_leftCollider", left), ("performerDancePhasePosition", stage), ("sceneBoundry_rightCollider", right), ("performerDancePhaseIntention", Asset<Data_AIBehaviour_Intention_TogglePractical>()),
			("performerDancePhaseWeapon", Asset<Data_Item_Equipable_Weapon>()), ("performerDancePhaseWeapon_over", Asset<Data_Item_Equipable_Weapon>()), ("elevatorMovementSep", sep), ("crowdCheerSEP", sep),
			("defeatKneelIntention", Brief()), ("defeatRetreatIntention", Brief()), ("defeatState", Asset<Data_AIBehaviour_State>()), ("floorDuration", 0.5f), ("dancerCreationPoints", points));
		return (enc, performer, npc, waves);
	}

	[Fact]
	public void E12_PerformerFromBellToDefeat()
	{
		var w = World();
		var hud = GUI_BossHud.instance;
		var (enc, performer, npc, waves) = Performer(new Transform[0], null);
		EngineLoop.Run(10);
		var bell = (Animator)SceneLoader.Get(enc, "bellAnimator");
		var elevator = (Animator)SceneLoader.Get(enc, "elevatorAnimator");
		// Pulling the bell is expected to stun the player and ring the bell at once.
		enc.BellPulled();
		Assert.True(w.player.getIsStunned);
		Assert.True(bell.GetCurrentAnimatorStateInfo(0).IsName("Ring"));
		// After 100 frames the HUD should be on, after 120 more the elevator should head to floor
		// 1, and after 3 s more a single wave should be active.
		EngineLoop.Run(100);
		Assert.True(hud.getIsActive);
		EngineLoop.Run(120);
		Assert.True(elevator.GetCurrentAnimatorStateInfo(0).IsName("Go To Floor 1"));
		EngineLoop.Run(60 * 3);
		Assert.Single(waves.Cast<Transform>(), t => t.gameObject.activeSelf);
		// Twenty seconds of frames carry the stage into the fight, when the fight phase carrier
		// should show.
		EngineLoop.Run(60 * 20);
		Assert.True(((GameObject)SceneLoader.Get(enc, "bossPhaseCarrier_fight")).activeSelf);

		// Leaving one hit point is expected to hide the HUD within 10 frames and, after 6 s, show
		// the NPC and the defeat carrier.
		performer.getCombatHandler.TakeDamage(performer.getCharacterData.currentHitPoints - 1, false);
		EngineLoop.Run(10);
		Assert.False(hud.getIsActive);
		EngineLoop.Run(60 * 6);
		Assert.True(npc.gameObject.activeSelf);
		Assert.True(((GameObject)SceneLoader.Get(enc, "bossPhaseCarrier_defeat")).activeSelf);
		// Ending the absorb scene is expected to write the checkpoint id asserted below and show
		// the after-absorb environment.
		enc.AbsorbSceneEnd();
		Assert.Equal(-1337, SyncHandler.getGeneralData.currentCheckpoint_id);
		Assert.True(((GameObject)SceneLoader.Get(enc, "bossEnvStatus_afterAbsorb")).activeSelf);
		NoErrors();
	}

	[Fact]
	public void E13_PerformerDancersCreatedLaunchedAndParried()
	{
		var w = World();
		var dancer = EngineLoop.CreatePrefab("Dancer");
		dancer.AddComponent<SphereCollider>().radius = 0.4f;
		// The dancer's body has gravity off, so only the launch forces move it.
		dancer.AddComponent<Rigidbody>().useGravity = false;
		var zone = new GameObject("Damager", typeof(BoxCollider));
		// The damage zone is a child collider of the dancer, wired on its own object.
		zone.transform.SetParent(dancer.transform, false);
		var damager = C_Combat.Wire(zone.AddComponent<Volume_DamageZone>(), zone);
		C_Combat.Wire(Row(dancer.AddComponent<CharacterScript_Performer_Dancer>(), ("damager", damager), ("sep_launch", Asset<Profile_SoundEffect>())), dancer);
		// Creation points at x 8 and 12, height 3. Dancers are sorted by x below, so index 0 is
		// the one created at x 8.
		var points = new[] { 8f, 12f }.Select(x => { var t = new GameObject("Dancer Point").transform; t.position = new Vector3(x, 3, 0); return t; }).ToArray();
		var (enc, performer, _, _) = Performer(points, dancer);
		EngineLoop.Run(10);
		var script = performer.getGraphicHandler.GetComponent<CharacterScript_Performer>();
		script.CreateDancers();
		EngineLoop.Run(2);
		var dancers = Object.FindObjectsOfType<CharacterScript_Performer_Dancer>().OrderBy(d => d.transform.position.x).ToArray();
		Assert.Equal(2, dancers.Length);
		// One "Retarget PS" particle system is expected per dancer.
		Assert.Equal(2, Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name.StartsWith("Retarget PS")));
		script.OrderDancers_Upwards();
		// LaunchDancers is reached by SendMessage on the script's object, so it is invoked by
		// method name.
		script.gameObject.SendMessage("LaunchDancers");
		var zones = dancers.Select(d => (Volume_DamageZone)SceneLoader.Get(d, "damager")).ToArray();
		// Right after launch the first dancer's damage zone is expected at a hit power multiplier
		// of 55.
		Assert.Equal(55f, zones[0].hitParameters.getHitPowerMultiplier);
		EngineLoop.Run(3);
		Assert.True(dancers[0].GetComponent<Rigidbody>().velocity.y > 0);

		// The dancer is moved one unit to the right of the player before the parry stance starts.
		dancers[0].transform.position = w.player.transform.position + Vector3.right;
		// The parry stance delegate is called directly, standing in for the player entering the
		// stance.
		Character_CustomModule_Player_Parry.instance.delegate_onEnterParryStance();
		Assert.True(((Animator)SceneLoader.Get(dancers[0], "dancerAnimator")).GetCurrentAnimatorStateInfo(0).IsName("Parry Block"));
		EngineLoop.Run(3);
		// The parried dancer is expected to fly toward positive x, away from the player it was
		// placed to the right of.
		Assert.True(dancers[0].GetComponent<Rigidbody>().velocity.x > 0);
		EngineLoop.Run(150);
		// 150 frames later the other dancer's multiplier is expected at 20.
		Assert.Equal(20f, zones[1].hitParameters.getHitPowerMultiplier);
		script.DestroyDancers();
		Assert.All(dancers, d => Assert.False(d.gameObject.activeSelf));
		NoErrors();
	}

	[Fact]
	public void E6_BeatenVultureLiesHeadlessWhereItFell()
	{
		World();
		// These flags are set before Vulture() creates flags of the same names. The asserts expect
		// the beaten state and the stored x of 17 to reach the encounter.
		Flag("Vulture").SetFlagValue(1);
		Flag("Vulture Pos X").SetFlagValue(17);
		var (enc, vulture, _, _, _) = Vulture();
		EngineLoop.Run(10);
		// The beaten vulture is expected at x 17 exactly, headless, with its alive content hidden.
		Assert.Equal(17f, vulture.transform.position.x);
		Assert.False(((Transform)SceneLoader.Get(vulture.getGraphicHandler.GetComponent<CharacterScript_Vulture>(), "headJoint")).gameObject.activeSelf);
		Assert.False(((GameObject)SceneLoader.Get(enc, "isAliveContent")).activeSelf);
		NoErrors();
	}

	[Fact]
	public void E12_AbsorbedPerformerLeavesOnlyTheAfterStage()
	{
		World();
		// Presetting the flag to 1 builds the stage as already absorbed. Only the after-absorb
		// environment should remain, with the before-absorb environment and core carrier off.
		Flag("Performer").SetFlagValue(1);
		var (enc, _, _, _) = Performer(new Transform[0], null);
		EngineLoop.Run(5);
		Assert.True(((GameObject)SceneLoader.Get(enc, "bossEnvStatus_afterAbsorb")).activeSelf);
		Assert.False(((GameObject)SceneLoader.Get(enc, "bossEnvStatus_beforeAbsorb")).activeSelf);
		Assert.False(((GameObject)SceneLoader.Get(enc, "bossPhaseCarrier_core")).activeSelf);
		NoErrors();
	}
}
