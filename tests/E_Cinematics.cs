/*
 * Plays the game's cinematics and ending screens in a built world and checks their visible
 * effects: scene changes, animator states, time scale, camera targets, player input locks and
 * flags. World resets the engine loop and the error log before building. Build adds or reuses a
 * component on an object, wires it and sets its fields while the object is inactive, and Scene
 * does the same on a new object. Frames converts seconds to engine steps at 60 per second.
 * HostInput sets the buttons and keys held between steps. Each test ends by asserting no error was
 * logged.
 */
using System;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class E_Cinematics
{
	/// <summary>
	/// The list is static and shared across this class's tests. World clears it before building, so
	/// errors logged during the build count here too.
	/// </summary>
	static readonly List<string> errors = new List<string>();
	static E_Cinematics() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

	static GameWorld World() { EngineLoop.Reset(); errors.Clear(); return GameWorld.Build(); }

	// An object as its scene holds it: the components' null engine-part references wired to children, fields set before Awake.
	static T Build<T>(GameObject go, params object[] fields) where T : Component
	{
		// The object's active state is restored afterwards, so an inactive object stays inactive
		// and an active one wakes only after wiring and field setting.
		bool was = go.activeSelf;
		go.SetActive(false);
		var c = go.GetComponent<T>() ?? go.AddComponent<T>();
		if (c is MonoBehaviour m) C_Combat.Wire(m, go);
		// fields alternate between name and value; an odd count throws on the missing value.
		for (int i = 0; i < fields.Length; i += 2) SceneLoader.Set(c, (string)fields[i], fields[i + 1]);
		go.SetActive(was);
		return c;
	}

	static T Scene<T>(string name, params object[] fields) where T : Component => Build<T>(new GameObject(name), fields);

	/// <summary>
	/// Rounds up to whole steps at 60 per second, e.g. 0.25 s gives 15 steps and 1.5 s gives 90.
	/// </summary>
	static void Frames(float seconds) => EngineLoop.Run(Mathf.CeilToInt(seconds * 60));

	[Fact]
	public void E22_CreditsScreen()
	{
		World();
		// Ending 1 is expected to set the "Game Ending" global flag to 1 and to load the credits
		// scene within two steps.
		GameHandler.instance.GameFinished(1);
		Assert.Equal(1, SyncHandler.GetGlobalFlagValue("Game Ending"));
		EngineLoop.Run(2);
		Assert.Equal("Credits Scene", SceneManager.GetActiveScene().name);
		var credits = UnityEngine.Object.FindObjectOfType<Gameplay_CreditsScreen>();
		var anim = (Animator)SceneLoader.Get(credits, "creditsAnimator");
		var indicator = (GameObject)SceneLoader.Get(credits, "accelerationIndicator");
		credits.EnableAcceleration();
		// Holding Jump speeds the credits animator to 4 and shows the indicator; releasing it
		// returns speed 1 and hides the indicator.
		HostInput.SetButton("Jump", true);
		EngineLoop.Step();
		Assert.Equal(4f, anim.speed);
		Assert.True(indicator.activeSelf);
		HostInput.SetButton("Jump", false);
		EngineLoop.Step();
		Assert.Equal(1f, anim.speed);
		Assert.False(indicator.activeSelf);
		// Cancel starts the screen fade-out, and the main menu scene is expected after the fade
		// has run about 1.2 s.
		HostInput.SetButton("Cancel", true);
		EngineLoop.Step();
		HostInput.SetButton("Cancel", false);
		Assert.True(((Animator)SceneLoader.Get(GUI_FadeScreenHandler.instance, "screenFadeAnimator")).GetCurrentAnimatorStateInfo(0).IsName("Fade Out"));
		Frames(1.2f);
		Assert.Equal("Main Menu Scene", SceneManager.GetActiveScene().name);
		Assert.Empty(errors);
	}

	[Fact]
	public void E22_CreditsAfterTheKinshipEndingOfferToContinue()
	{
		World();
		// Ending 0 is expected to set the static Gameplay_CreditsScreen.gameFinished.
		GameHandler.instance.GameFinished(0);
		EngineLoop.Run(2);
		Assert.True(Gameplay_CreditsScreen.gameFinished);
		// Here Escape held for 1.5 s must not leave the credits scene; only the Continue Playing
		// button returns to the Game scene.
		HostInput.SetKey(KeyCode.Escape, true);
		Frames(1.5f);
		HostInput.SetKey(KeyCode.Escape, false);
		Assert.Equal("Credits Scene", SceneManager.GetActiveScene().name);
		UnityEngine.EventSystems.EventSystemHost.Click(GameObject.Find("Continue Playing"));
		Frames(1.5f);
		Assert.Equal("Game", SceneManager.GetActiveScene().name);
		Assert.Empty(errors);
	}

	[Fact]
	public void E21_GrabCinematic()
	{
		var w = World();
		var cam = Camera.main.gameObject;
		// Build reuses the camera object and sets shakeHandler to a shake component added there,
		// so the cinematic and the assertions below use that one shake.
		var grab = Build<Gameplay_GrabCinematic>(cam, "shakeHandler", cam.AddComponent<ProCamera2DShake>());
		EngineLoop.Step();
		var socket = new GameObject("Grab Socket").transform;
		// The grab starts on the combat handler before the cinematic; GrabEnd later is expected to
		// stop the cinematic by the next step.
		w.player.getCombatHandler.GrabStart(socket);
		Gameplay_GrabCinematic.instance.StartGrabCinematic();
		var shake = cam.GetComponent<ProCamera2DShake>();
		Assert.True(cam.GetComponent<ProCamera2DCinematics>().IsPlaying);
		// About 0.4 s in, the camera is expected to be shaking.
		Frames(0.4f);
		Assert.True(shake.IsShaking);
		w.player.getCombatHandler.GrabEnd(Vector3.zero, 1);
		EngineLoop.Step();
		Assert.False(cam.GetComponent<ProCamera2DCinematics>().IsPlaying);
		Assert.Empty(errors);
	}

	[Fact]
	public void E20_CombatCinematics()
	{
		World();
		var kill = Camera.main.GetComponent<Gameplay_Cinematic_Kill>();
		// A parry block with no argument drops the time scale to 0.01 and fixedDeltaTime to 0.01 ×
		// 0.02 = 0.0002. It then steps up: 0.1 after 4 frames, 0.2 after 6 more, and 1 after 4
		// more.
		Character_CustomModule_Player_Parry.instance.Parry_Block(null);
		Assert.Equal(0.01f, Time.timeScale);
		Assert.Equal(0.01f * 0.02f, Time.fixedDeltaTime, 5);
		EngineLoop.Run(4);
		Assert.Equal(0.1f, Time.timeScale);
		EngineLoop.Run(6);
		Assert.Equal(0.2f, Time.timeScale);
		EngineLoop.Run(4);
		Assert.Equal(1f, Time.timeScale);
		var at = new Vector3(3, 2, 0);
		// A boss kill at (3, 2, 0): after 15 steps its particle system is expected at that point
		// and playing, with the time scale at 0.05. About 3.1 s later the time scale is back to 1
		// and the fourth special notification plays.
		kill.PlayKillEffect(true, at, true);
		Frames(0.25f);
		var pse = (ParticleSystem)SceneLoader.Get(kill, "boss_pse");
		Assert.True(Vector3.Distance(at, pse.transform.position) < 1e-4f);
		Assert.True(pse.isPlaying);
		Assert.Equal(0.05f, Time.timeScale);
		Frames(3.1f);
		Assert.Equal(1f, Time.timeScale);
		var notes = (Animator[])SceneLoader.Get(GUI_SpecialNotificationHandler.instance, "notificationAnimators");
		Assert.True(notes[3].GetCurrentAnimatorStateInfo(0).IsName("Play"));
		Assert.Empty(errors);
	}

	[Fact]
	public void E20_SlowMotionHoldsWhileTheMenuIsOpenAndCanBeBlocked()
	{
		World();
		var kill = Camera.main.GetComponent<Gameplay_Cinematic_Kill>();
		// While blocked, a slow-motion request leaves the time scale at 1; unblocked, a dash-echo
		// trigger sets it to 0.2.
		kill.blockCombatSlowMotion = true;
		kill.CombatSlowMotion(Gameplay_Cinematic_Kill.SlowMotionType.DashEchoTrigger);
		Assert.Equal(1f, Time.timeScale);
		kill.blockCombatSlowMotion = false;
		kill.CombatSlowMotion(Gameplay_Cinematic_Kill.SlowMotionType.DashEchoTrigger);
		Assert.Equal(0.2f, Time.timeScale);
		// With the menu open, a second passes without the time scale returning to 1; after
		// closing, 30 steps restore it.
		GUI_ControlPanel.instance.OpenMenu();
		Frames(1);
		Assert.True(GUI_ControlPanel.instance.getIsMenuOpen);
		Assert.NotEqual(1f, Time.timeScale);
		GUI_ControlPanel.instance.CloseMenu();
		Frames(0.5f);
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(errors);
	}

	[Fact]
	public void E20_ParryCinematicUnlessACameraPositioningVolumeIsActive()
	{
		var w = World();
		var cam = Camera.main.gameObject;
		var cinematics = cam.GetComponent<ProCamera2DCinematics>();
		var target = new GameObject("Cinematic Target");
		target.AddComponent<ProCamera2DShake>();
		Build<Gameplay_ParryCinematic>(cam, "cinematicTarget", target.transform);
		var volume = new GameObject("Camera Volume");
		volume.SetActive(false);
		// A 10-unit trigger box centred on the player puts the player inside a camera positioning
		// volume.
		volume.AddComponent<BoxCollider>().isTrigger = true;
		volume.GetComponent<BoxCollider>().size = Vector3.one * 10;
		volume.AddComponent<Volume_CameraPositioning>();
		volume.transform.position = w.player.transform.position;
		// The volume is activated only after its collider, size and component are set, then three
		// steps run before the parry cinematic is tried.
		volume.SetActive(true);
		EngineLoop.Run(3);
		Gameplay_ParryCinematic.instance.StartParryCinematic();
		// Inside the volume the parry cinematic is expected not to play; one step after the volume
		// is disabled, it plays.
		Assert.False(cinematics.IsPlaying);
		volume.SetActive(false);
		EngineLoop.Step();
		Gameplay_ParryCinematic.instance.StartParryCinematic();
		Assert.True(cinematics.IsPlaying);
		Assert.Empty(errors);
	}

	/// <summary>
	/// Builds a controller with a single clip whose name and length the test picks, e.g. a 6 s
	/// "Play" clip for the epilogue camera.
	/// </summary>
	static RuntimeAnimatorController Controller(string state, float length)
	{
		var c = new RuntimeAnimatorController();
		c.animationClips = new[] { new AnimationClip { name = state, length = length } };
		return c;
	}

	[Fact]
	public void E19_Epilogue()
	{
		var w = World();
		var cam = Camera.main.GetComponent<Animator>();
		var point = new GameObject("Player Point").transform;
		point.position = new Vector3(20, 3, 0);
		var loop = new AudioClip { name = "Epilogue" };
		var epilogue = Scene<Cinematic_Epilogue>("Epilogue", "cameraAnimController", Controller("Play", 6f), "playerPoint", point, "music", new MusicHandler.MusicData { loop = loop });
		EngineLoop.Step();
		var attributes = Character_CustomModule_PlayerAttributesHandler.instance;
		// Breath is emptied first so the epilogue's refill to maximum can be seen.
		attributes.breath = 0;
		// One step after Play and PlayMusic, several things are expected: the player is at the
		// player point with input hard-blocked, breath is full and ardor is 0. ProCamera2D is also
		// off, the camera animator is in "Play", and the loop clip is on the music source.
		epilogue.Play();
		epilogue.PlayMusic();
		EngineLoop.Step();
		Assert.Equal(point.position, w.player.transform.position);
		Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput);
		Assert.Equal(PlayerData_Attributes.instance.getMaximumBreath, attributes.breath);
		Assert.Equal(0, attributes.ardor);
		Assert.False(ProCamera2D.Instance.enabled);
		Assert.True(cam.GetCurrentAnimatorStateInfo(0).IsName("Play"));
		Assert.Equal(loop, ((AudioSource)SceneLoader.Get(MusicHandler.instance, "musicSourceLoop")).clip);
		// By about 5.6 s the fade-out has started but the credits are not loaded. About 4.1 s
		// later the credits scene is up and "To Apply Ending Destroy" is set to 1.
		Frames(5.6f);
		Assert.True(((Animator)SceneLoader.Get(GUI_FadeScreenHandler.instance, "screenFadeAnimator")).GetCurrentAnimatorStateInfo(0).IsName("Fade Out"));
		Assert.NotEqual("Credits Scene", SceneManager.GetActiveScene().name);
		Frames(4.1f);
		Assert.Equal("Credits Scene", SceneManager.GetActiveScene().name);
		Assert.Equal(1, SyncHandler.GetGlobalFlagValue("To Apply Ending Destroy"));
		Assert.True(Gameplay_CreditsScreen.gameFinished);
		Assert.Empty(errors);
	}

	[Fact]
	public void E18_FirstIntro()
	{
		var w = World();
		var cam = Camera.main.GetComponent<Animator>();
		// The player's body parts are built under the graphic handler with these exact names, with
		// body_02 as the parent of the other five.
		var body = new GameObject("Main_char_Source:Player_body_02").transform;
		body.SetParent(w.player.getGraphicHandler.transform, false);
		foreach (var n in new[] { "arm_L", "arm_R", "body_01", "leg_L", "leg_R" })
			new GameObject("Main_char_Source:Player_" + n).transform.SetParent(body, false);
		var intro = Scene<Cinematic_FirstIntroHandler>("First Intro", "cameraAnimController", Controller("Play Intro 1", 30f), "titanAnimators", new[] { new GameObject("Titan").AddComponent<Animator>() });
		var points = new Dictionary<string, Transform>();
		foreach (var (f, x) in new[] { ("playerStartingPoint", 5f), ("playerDropPoint", 8f), ("introCrawlPoint", 10f), ("introCrouchPoint", 12f) })
			(points[f] = (Transform)SceneLoader.Get(intro, f)).position = new Vector3(x, 1, 0);
		EngineLoop.Step();
		// Clears the flag that the intro sets to 1 once it completes, as asserted at the end.
		SyncHandler.getGeneralData.globalFlags.Remove("Special Intro 0");
		LevelManager.instance.TeleportPlayerToPosition(Vector3.zero, false, true, true, false, 0);
		// Steps at most 600 times, ten seconds at 60 per second, until the camera animator reaches
		// "Play Intro 1" after the teleport.
		for (int i = 0; i < 600 && !cam.GetCurrentAnimatorStateInfo(0).IsName("Play Intro 1"); i++) EngineLoop.Step();
		Assert.True(LevelManager.instance.IsSceneEncountered("_01_Tutorial_00"));
		Assert.False(GUIHandler.instance.isHudIn);
		Assert.True(w.player.getRigidBody.isKinematic);
		Assert.Equal(points["playerStartingPoint"].position, w.player.transform.position);
		// The intro is expected to leave the player at half of maximum hit points.
		Assert.Equal(w.player.getCharacterData.maximumHitPoints * 0.5f, w.player.getCharacterData.currentHitPoints);
		// Holding Jump for about 2.7 s is expected to end the kinematic hold and drop the player
		// at the drop point's x, within three decimals.
		HostInput.SetButton("Jump", true);
		Frames(2.7f);
		HostInput.SetButton("Jump", false);
		EngineLoop.Step();
		Assert.False(w.player.getRigidBody.isKinematic);
		Assert.Equal(points["playerDropPoint"].position.x, w.player.transform.position.x, 3);
		Frames(6.6f);
		HostInput.SetAxis("MoveDirection", 1);
		EngineLoop.Step();
		Assert.Equal(1f, w.player.getCharacterAnimator.GetFloat("Movement Order"));
		// The player is placed just past the crawl point (10) and then the crouch point (12), with
		// two steps at each, instead of walking there.
		foreach (var x in new[] { 10.5f, 12.5f })
		{
			w.player.transform.position = new Vector3(x, 1, 0);
			EngineLoop.Run(2);
		}
		HostInput.SetAxis("MoveDirection", 0);
		Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput);
		// Input stays hard-blocked until about 5.6 s later. By then the intro has completed, set
		// "Special Intro 0" to 1 and left no encounter.
		Frames(5.6f);
		Assert.False(Character_CustomModule_PlayerController.instance.hardBlockInput);
		Assert.Equal(1, SyncHandler.GetGlobalFlagValue("Special Intro 0"));
		Assert.False(LevelManager.instance.isInEncounter);
		Assert.Empty(errors);
	}

	[Fact]
	public void E17_SpaceEruptionWalkTo()
	{
		var w = World();
		// cinematicMoveToSpeed is 2 and the point sits 1 unit right of the player. After about 0.7
		// s the player is expected within 0.11 short of the point, in the "Space Eruption" state
		// or blending into it.
		var eruption = Scene<Cinematic_SpaceEruption>("Space Eruption", "cinematicMoveToSpeed", 2f);
		var point = (Transform)SceneLoader.Get(eruption, "cinematicPoint");
		point.position = new Vector3(w.player.transform.position.x + 1, 1, 0);
		var camera = (GameObject)SceneLoader.Get(eruption, "cinematicCameraPositioning");
		bool reached = false;
		((UnityEngine.Events.UnityEvent)SceneLoader.Get(eruption, "onReachEvent")).AddListener(() => reached = true);
		EngineLoop.Step();
		// The cinematic camera positioning object starts off and is on two steps after Play, while
		// input is hard-blocked.
		Assert.False(camera.activeSelf);
		eruption.Play();
		EngineLoop.Run(2);
		Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput);
		Assert.True(camera.activeSelf);
		Frames(0.7f);
		Assert.InRange(point.position.x - w.player.transform.position.x, 0f, 0.11f);
		Assert.True(w.player.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Space Eruption") || w.player.getCharacterAnimator.GetNextAnimatorStateInfo(0).IsName("Space Eruption"));
		// onReachEvent is expected to have fired about 2.8 s in; by about 8.9 s the camera object
		// is off and input is free again.
		Frames(2.1f);
		Assert.True(reached);
		Frames(6.1f);
		Assert.False(camera.activeSelf);
		Assert.False(Character_CustomModule_PlayerController.instance.hardBlockInput);
		Assert.Empty(errors);
	}

	[Fact]
	public void E17_DesertVista()
	{
		var w = World();
		((Transform)SceneLoader.Get(MapHandler.instance, "skyAttractionPointTransform")).position = new Vector3(40, 20, 0);
		var map = GUI_ControlPanel.instance.getCanvasTransform.Find("Map Panel").gameObject;
		var markers = map.GetComponent<MapMarkers>();
		var line = (GlobalSyncerFlag)SceneLoader.Get(markers, "gsf_showAttractionLine");
		var vista = Scene<Cinematic_DesertVista>("Desert Vista", "cinematicMoveToSpeed", 2f);
		var point = (Transform)SceneLoader.Get(vista, "cinematicPoint");
		point.position = new Vector3(w.player.transform.position.x + 1, 1, 0);
		bool over = false;
		((UnityEngine.Events.UnityEvent)SceneLoader.Get(vista, "onCinematicOver")).AddListener(() => over = true);
		EngineLoop.Step();
		vista.Play();
		EngineLoop.Run(2);
		Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput);
		Frames(0.7f);
		Assert.InRange(point.position.x - w.player.transform.position.x, 0f, 0.11f);
		Assert.True(w.player.getCharacterAnimator.GetNextAnimatorStateInfo(0).IsName("Desert Vista Base") || w.player.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Desert Vista Base"));
		Frames(8.7f);
		// Around 9.4 s in, the control panel menu is expected open with the map panel shown. 0.6 s
		// later the attraction highlight plays and the attraction line flag is 1, and 3 s after
		// that the map zoom multiplier is below 1.
		Assert.True(GUI_ControlPanel.instance.getIsMenuOpen && map.activeInHierarchy);
		Frames(0.6f);
		var highlight = (ParticleSystem)SceneLoader.Get(markers, "attractionHighlightParticle");
		Assert.True(highlight.gameObject.activeSelf && highlight.isPlaying);
		Assert.Equal(1, line.GetFlagValue());
		Frames(3f);
		Assert.True(MapDrag.instance.getZoomMultiplier < 1);
		// Steps at most 1800 times, 30 s at 60 per second, until onCinematicOver fires; afterwards
		// input is free and the menu is closed.
		for (int i = 0; i < 1800 && !over; i++) EngineLoop.Step();
		Assert.True(over);
		Assert.False(Character_CustomModule_PlayerController.instance.hardBlockInput);
		Assert.False(GUI_ControlPanel.instance.getIsMenuOpen);
		Assert.Empty(errors);
	}
}
