using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class E_Bosses
{
	static readonly List<string> errors = new List<string>();
	static E_Bosses() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

	static GameWorld World()
	{
		EngineLoop.Reset();
		var w = GameWorld.Build();
		new GameObject("Volumed Mechanic Handler", typeof(VolumedMechanicHandler));
		errors.Clear();
		return w;
	}

	static void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors.Take(2)));

	static T Asset<T>(params (string f, object v)[] fields) where T : ScriptableObject
	{
		var a = ScriptableObject.CreateInstance<T>();
		foreach (var (f, v) in fields) SceneLoader.Set(a, f, v);
		return a;
	}

	// A component as the scene holds it: fields set, each null engine part on a child of its own.
	static T Scene<T>(string name, params (string f, object v)[] fields) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		if (typeof(Interactable).IsAssignableFrom(typeof(T))) go.AddComponent<BoxCollider>().isTrigger = true;
		var c = go.AddComponent<T>();
		foreach (var (f, v) in fields) SceneLoader.Set(c, f, v);
		C_Combat.Wire(c, go);
		go.SetActive(true);
		return c;
	}

	// The Game scene's boss HUD (two HP bars) and music handler.
	static GUI_BossHud BossHud()
	{
		RectTransform[] Rects(GameObject p, string n, bool image = false) => Enumerable.Range(0, 2).Select(i =>
		{
			var g = new GameObject(n + i);
			g.transform.SetParent(p.transform, false);
			if (image) g.AddComponent<Image>();
			var r = g.AddComponent<RectTransform>();
			r.sizeDelta = new Vector2(200, 10);
			return r;
		}).ToArray();
		var root = new GameObject("Boss HUD Parts");
		Scene<MusicHandler>("Music Handler", ("musicSourceLoop", root.AddComponent<AudioSource>()), ("musicSourceAdditional", root.AddComponent<AudioSource>()));
		return Scene<GUI_BossHud>("Boss HUD", ("hpBaseRects", Rects(root, "Base")), ("hpBarFills", Rects(root, "Fill", true)), ("hpBarDeltas", Rects(root, "Delta")),
			("hudAnimators", Rects(root, "Bar").Select(r => r.gameObject.AddComponent<Animator>()).ToArray()));
	}

	static void Hit(CharacterHandler target, float power) =>
		target.getCombatHandler.TakeHit(new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.Hitter, Character_CustomModule_PlayerController.playerCharacter),
			new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, power)), false);

	static T Row<T>(T o, params (string f, object v)[] fields) { foreach (var (f, v) in fields) SceneLoader.Set(o, f, v); return o; }

	static GameObject[] Carriers(params string[] names) => names.Select(n => new GameObject(n)).ToArray();

	// Shidra's scene: the boss character (graphic with CharacterScript_Shidra and its elbow sockets) and the encounter with its phase carriers.
	static (Gameplay_Boss_Shidra enc, CharacterHandler shidra, GlobalSyncerFlag flag) Shidra(int flagValue)
	{
		var flag = Asset<GlobalSyncerFlag>();
		flag.SetFlagValue(flagValue);
		var shidra = C_Combat.Enemy(new Vector3(6, 1, 0), d =>
		{
			d.characterName = "Shidra";
			SceneLoader.Set(d.combatModule, "_maximumHitPoints", 1000f);
			var g = d.characterGraphicHandlerPrefab.gameObject;
			foreach (var s in new[] { "Elbow Left Top", "Elbow Right Bot", "Elbow Left Bot", "Elbow Right Top" })
			{
				var t = new GameObject(s).transform;
				t.SetParent(g.transform, false);
				d.characterGraphicHandlerPrefab.getBodySockets.Add((CharacterGraphicHandler.BodySocket)Row((object)new CharacterGraphicHandler.BodySocket(), ("socketName", s), ("socketTransform", t)));
			}
			C_Combat.Wire(g.AddComponent<CharacterScript_Shidra>(), g);
		});
		var c = Carriers("Intro", "Fight", "Chase", "Last Stand", "Encounterwide", "Alive", "Dead", "Last Stand Dialog", "Wake Volume", "Camera Volume", "Puppets Volume");
		var dialog = new NpcHandler.Dialog { dialogName = "Assault Over", onEnterDialogEvent = new UnityEngine.Events.UnityEvent(), alternativeSpeechOptions = new NpcHandler.Dialog.AlternativeSpeechDataOptions[0] };
		var npc = Scene<NpcHandler>("Shidra NPC", ("autoSetup", false), ("dialog", new[] { dialog }), ("bindCharacter", false));
		var toChase = Asset<Data_AIBehaviour_Intention_TogglePractical>(("impracticalDuration", 0.5f));
		var enc = Scene<Gameplay_Boss_Shidra>("Shidra Encounter", ("shidraCharacter", shidra), ("shidraFlag", flag), ("gsf_showAttractionLine", Asset<GlobalSyncerFlag>()),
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
		var hud = BossHud();
		var (enc, shidra, flag) = Shidra(0);
		EngineLoop.Run(10);
		GameObject Carrier(string f) => (GameObject)SceneLoader.Get(enc, "bossStatusCarrier_" + f);
		Assert.False(shidra.gameObject.activeSelf);
		Assert.True(Carrier("intro").activeSelf);

		shidra.gameObject.SetActive(true);
		enc.Fight_OnBossBattleStart();
		Assert.True(hud.getIsActive);
		Assert.True(SyncHandler.getGeneralData.engagedWithBoss);
		Hit(shidra, 600);
		Assert.Same(SceneLoader.Get(enc, "fightSummonState"), shidra.getAiController.getCurrentState);
		Hit(shidra, 200);
		EngineLoop.Run(60);
		Assert.False(hud.getIsActive);
		Assert.False(shidra.gameObject.activeSelf);
		Assert.True(Carrier("chase").activeSelf);

		enc.Chase_ReachTheTop();
		Assert.True(shidra.gameObject.activeSelf && hud.getIsActive);
		for (int i = 0; i < 4; i++) shidra.getCombatHandler.TakeParryDamage();
		EngineLoop.Run(2);
		Assert.Equal(Vector3.zero, shidra.GetGraphicSocket("Elbow Right Top").getSocketTransform.localScale);
		Assert.False(hud.getIsActive);
		Assert.Equal(0, SceneLoader.Get(SceneLoader.Get(enc, "lastStandNpcHandler"), "currentDialogId"));
		enc.LastStand_ConsumeEnd();
		Assert.Contains("AreaTitle/Peak Of Creation", SyncHandler.getGeneralData.unlockedCheckpoints);
		NoErrors();
	}

	[Fact]
	public void E1_DeadShidraLeavesOnlyTheDeadCarrier()
	{
		World();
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
		foreach (var t in new[] { typeof(GUI_DialogOptionsHandler), typeof(GUI_KinMessageBoard), typeof(UIMessageHandler) })
		{
			var go = new GameObject(t.Name);
			go.SetActive(false);
			var c = C_Combat.Wire((MonoBehaviour)go.AddComponent(t), go);
			if (c is GUI_DialogOptionsHandler) SceneLoader.Set(c, "optionTexts", new[] { new GameObject("Option").AddComponent<TMPro.TextMeshProUGUI>() });
			go.SetActive(true);
		}
		NpcHandler.Dialog Talk(string line)
		{
			var d = Serialized(new NpcHandler.Dialog { onFinishAction = NpcHandler.Dialog.OnFinishAction.ExitDialog });
			SceneLoader.Set(d, "speechData", new[] { Serialized(new NpcHandler.SpeechData { textLine = line }) });
			return d;
		}
		var npc = Scene<NpcHandler>("Shidra NPC", ("autoSetup", false), ("dialog", new[] { Talk("Kneel."), Talk("Impossible."), Talk("Good.") }), ("bindCharacter", false));
		npc.gameObject.AddComponent<Syncer>();
		Transform[] Rings(string n) => Enumerable.Range(0, 2).Select(i => { var r = new GameObject(n + i); r.SetActive(n == "Ring"); return r.transform; }).ToArray();
		var bind = new GameObject("Bind Point").transform;
		bind.position = w.player.transform.position + Vector3.right;
		var intro = Scene<Gameplay_Boss_Shidra_Intro>("Shidra Intro", ("shidraNpcHandler", npc), ("bindPoint", bind), ("deviceRings", Rings("Ring")), ("deviceRings_striking", Rings("Striking")),
			("deviceRings_broken", Rings("Broken")), ("deviceSpheresCarrier", Scene<CharacterEffects>("Device Spheres")), ("shidraFlag", flag), ("introCarrier", SceneLoader.Get(enc, "bossStatusCarrier_intro")),
			("fightCarrier", SceneLoader.Get(enc, "bossStatusCarrier_fight")), ("shidraCharacterTransform", shidra.transform), ("speechTerms_repel", new[] { "Shidra/Repel" }),
			("speechTerms_fail", new[] { "Shidra/Fail" }), ("SEP_RingBreaks", new[] { Asset<Profile_SoundEffect>(), Asset<Profile_SoundEffect>() }), ("loopSoundClips", new AudioClip[3]),
			("SEP_DeviceHitPlayer", Asset<Profile_SoundEffect>()), ("repelTooltipMessage", new Volume_Message.MessageSetting("Press Parry", 3, UIMessageHandler.WriteMode.Override)),
			("timing_repelCooldown", 0.1f), ("timing_deviceStartupLength", 1f), ("timing_shidraEntranceLength", 1f), ("lightningStrikesToSurrenderTimes", 4));
		intro.GetComponent<BoxCollider>().size = new Vector3(4, 4, 4);
		intro.transform.position = w.player.transform.position;
		return intro;
	}

	static T Serialized<T>(T row)
	{
		foreach (var f in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			if (f.GetValue(row) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
				f.SetValue(row, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : f.FieldType == typeof(string) ? "" :
					f.FieldType.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(f.FieldType) ? Activator.CreateInstance(f.FieldType, true) : null);
		return row;
	}

	// Runs frames until done, tapping each button every third of a second (the player reading on, or parrying).
	static void Until(Func<bool> done, int max, params string[] buttons)
	{
		for (int i = 0; i < max && !done(); i++)
		{
			foreach (var b in buttons) HostInput.SetButton(b, i % 20 == 0);
			EngineLoop.Step();
		}
		HostInput.ClearAll();
	}

	[Fact]
	public void E2_ShidraIntroRingsRepelledStartTheFight()
	{
		var w = World();
		BossHud();
		var (enc, shidra, flag) = Shidra(0);
		var intro = ShidraIntro(w, enc, shidra, flag);
		EngineLoop.Run(10);
		HostInput.SetButton("Interact", true);
		EngineLoop.Run(2);
		HostInput.SetButton("Interact", false);
		EngineLoop.Run(60);
		Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput);
		var maxHp = w.player.getCharacterData.maximumHitPoints;
		Until(() => ((Transform[])SceneLoader.Get(intro, "deviceRings_striking"))[1].gameObject.activeSelf, 1200, "ContinueDialog");
		Until(() => (int)SceneLoader.Get(intro, "repelFailCount") == 1, 300);
		Assert.True(w.player.getCharacterData.maximumHitPoints < maxHp);
		Until(() => flag.GetFlagValue() == 1, 2000, "Parry", "ContinueDialog");
		Assert.Equal(maxHp, w.player.getCharacterData.maximumHitPoints);
		Assert.True(((GameObject)SceneLoader.Get(intro, "fightCarrier")).activeSelf);
		Assert.True(GUI_BossHud.instance.getIsActive, "hud");
		Assert.True(shidra.gameObject.activeSelf);
		NoErrors();
	}
}
