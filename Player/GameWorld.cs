using System;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

// The game's opening as its "Game" scene and asset files would hold it, built in code: the assets loaded by path,
// the managers, the HUD, the camera, a ground, and the player character.
public sealed class GameWorld
{
	public GlobalParameters parameters;
	public CharacterHandler player;
	public BoxCollider ground;

	// Builds the "Game" scene (or the "Main Menu Scene", as the player starts) as a fresh process would load it, its save folder
	// (Application.persistentDataPath) being dataFolder, or a new empty one (a new game) when none is given; in the Game,
	// then runs the game's opening. The returned world is the one the Game scene builds into, however it gets loaded.
	public static GameWorld Build(string dataFolder = null, string scene = "Game")
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataFolder ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "grime-" + Guid.NewGuid().ToString("N")));
		foreach (var t in new[] { typeof(GlobalParameters), typeof(PlayerData), typeof(PlayerData_Inventory), typeof(PlayerData_Attributes), typeof(PlayerData_Talents), typeof(PlayerData_Hunt) })
			t.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		SyncHandler.currentCharacterFileName = "";
		var w = new GameWorld();
		SceneLoader.Register("Game", w.BuildScene);
		SceneLoader.Register("Main Menu Scene", MainMenuScene);
		SceneLoader.Register("Credits Scene", CreditsScene);
		SceneManager.LoadScene(scene);
		if (scene == "Game") w.Open();
		return w;
	}

	// The game's opening: LevelManager places the player and the screen fades in, until the player is under control.
	public void Open()
	{
		for (int i = 0; i < 600 && (LevelManager.instance.getIsMovingToNewPosition || !SyncHandler.instance.getIsReady || !player.onGround || GUI_FadeScreenHandler.instance.getIsFadedOut); i++)
			EngineLoop.Step();
	}

	// The "Main Menu Scene": the save-slot screen (MainMenu_CharacterSelection, its three frames listing the save files, each with
	// its delete button, the delete confirmation with its Yes and No), the options, the input and an event system, the first frame
	// selected. Choosing a frame loads "Game".
	static void MainMenuScene()
	{
		Inputs();
		foreach (var (term, text) in new[] { ("UI/Level", "Level"), ("UI/Hour", "hour"), ("UI/Hours", "hours"), ("UI/Minute", "minute"), ("UI/Minutes", "minutes"), ("AreaTitle/First Area", "First Area") })
			I2.Loc.LocalizationManager.AddTerm("English", term, text);
		var menu = Scene("Main Menu", typeof(RewiredInputAdapter), typeof(UnityEngine.EventSystems.EventSystem), typeof(MainMenuHandler), typeof(MainMenu_CharacterSelection));
		var selection = menu.GetComponent<MainMenu_CharacterSelection>();
		var window = (GameObject)SceneLoader.Get(selection, "deleteConfirmationWindow");
		window.SetActive(false);
		foreach (var (answer, delete) in new[] { ("Yes", true), ("No", false) })
			Button(window, answer, () => selection.ConfirmDeleteCharacter(delete));
		SceneLoader.Set(selection, "gameSceneName", "Game");
		var frames = new MainMenu_CharacterSelection_Frame[3];
		for (int i = 0; i < frames.Length; i++)
		{
			var go = Child(menu, "Frame " + (i + 1), typeof(UnityEngine.UI.Button)).gameObject;
			var frame = frames[i] = go.AddComponent<MainMenu_CharacterSelection_Frame>();
			SceneLoader.Set(frame, "selectableComponent", go.GetComponent<UnityEngine.UI.Button>());
			Button(go, go.name + " Delete", frame.TryToDelete);
			foreach (var (f, term) in new[] { ("levelTerm", "UI/Level"), ("hourTerm", "UI/Hour"), ("hoursTerm", "UI/Hours"), ("minuteTerm", "UI/Minute"), ("minutesTerm", "UI/Minutes"), ("firstAreaTerm", "AreaTitle/First Area") })
				SceneLoader.Set(frame, f, term);
			foreach (var (carrier, label) in new[] { ("isEmptryCarrier", "Empty"), ("isLockedCarrier", "Locked"), ("isFilledCarrier", null) })
			{
				var c = Child(go, carrier);
				SceneLoader.Set(frame, carrier, c.gameObject);
				if (label != null) Child(c.gameObject, go.name, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>().text = label;
			}
			var filled = (GameObject)SceneLoader.Get(frame, "isFilledCarrier");
			foreach (var (f, name) in new[] { ("levelText", "Level"), ("areaText", "Area"), ("playTimeText", "Play Time") })
				SceneLoader.Set(frame, f, Child(filled, go.name + " " + name, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
			Wire(frame, go);
		}
		SceneLoader.Set(selection, "characterFrames", frames);
		Options();
		menu.SetActive(true);
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(frames[0].gameObject);
	}

	// The "Credits Scene", loaded at the game's end (GameHandler.GameFinished), in place of the Game: the credits (their animator,
	// rolling text and music playing), the acceleration indicator, the options after a finished game (`Continue Playing`, selected
	// first, and `Return To Main Menu`), the fade screen, the input and an event system.
	static void CreditsScene()
	{
		Inputs();
		Scene("Fade Screen", typeof(GUI_FadeScreenHandler)).SetActive(true);
		var go = Scene("Credits", typeof(RewiredInputAdapter), typeof(UnityEngine.EventSystems.EventSystem));
		var next = Child(go, "Continue Playing", typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
		var back = Child(go, "Return To Main Menu", typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
		var credits = Part<Gameplay_CreditsScreen>(go, ("optionToSelect", next.gameObject));
		next.onClick.AddPersistentListener(credits.Button_ContinuePlaying);
		back.onClick.AddPersistentListener(credits.Button_ReturnToMainMenu);
		Child(((Animator)SceneLoader.Get(credits, "creditsAnimator")).gameObject, "Credits Roll", typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>().text = "Credits";
		((AudioSource)SceneLoader.Get(credits, "music")).Play();
		go.SetActive(true);
	}

	// The "Options" object both scenes hold (GameOptions, live: it reads and writes options.ini).
	static GameOptions Options()
	{
		var options = Scene("Options", typeof(GameOptions)).GetComponent<GameOptions>();
		options.Forms.Add(Child(options.gameObject, "Form"));
		options.gameObject.SetActive(true);
		return options;
	}

	void BuildScene()
	{
		Inputs();
		// The hashtables that a save's items, talents and hunts load back through, holding the start's own items; a level's content enters its own.
		Resources.Register("Internal/Hashtables/Hashtable Items", ScriptableObject.CreateInstance<Hashtable_Items>());
		Resources.Register("Internal/Hashtables/Hashtable Talents", ScriptableObject.CreateInstance<Hashtable_Talents>());
		Resources.Register("Internal/Hashtables/Hashtable Families", ScriptableObject.CreateInstance<Hashtable_Families>());
		parameters = Parameters();
		// A new game's preset; its intro cinematic is marked played, so the game opens at the starting point under control.
		var preset = ScriptableObject.CreateInstance<PlayerDataPreset>();
		SceneLoader.Set(preset, "specialIntrosPlayed", new[] { 0 });
		Resources.Register("Internal/Player Data Presets/_Default", preset);

		var cam = Scene("Main Camera", typeof(Camera), typeof(Animator), typeof(Com.LuisPedroFonseca.ProCamera2D.ProCamera2D), typeof(CameraZoomer), typeof(CameraRotator), typeof(EZCameraShake.CameraShaker), typeof(Effect_SpecialCameraShaker), typeof(Com.LuisPedroFonseca.ProCamera2D.ProCamera2DCinematics), typeof(Gameplay_Cinematic_Kill));
		cam.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DLimitDistance>();
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 1, -10);
		cam.SetActive(true);
		EZCameraShake.CameraShaker.PresetLookup = p => parameters.getCameraShakeParameters.GetShakePreset((GlobalParameters.CameraShakeParameters.ShakePreset)p);

		ground = Scene("Ground", typeof(BoxCollider)).GetComponent<BoxCollider>();
		ground.size = new Vector3(200, 1, 10);
		ground.transform.position = new Vector3(0, 0.5f, 0);
		ground.gameObject.SetActive(true);

		var managers = Scene("Managers", typeof(RewiredInputAdapter), typeof(ControllerVibrationHandler), typeof(AchievementsManager), typeof(SyncHandler), typeof(LevelManager), typeof(GUIHandler), typeof(EffectHandler), typeof(GameHandler), typeof(GUI_FadeScreenHandler), typeof(InteractionHandler), typeof(ShockwaveEffectHandler), typeof(UnityEngine.EventSystems.EventSystem));
		var start = Child(managers, "Game Starting Point");
		start.position = Vector3.up;
		SceneLoader.Set(managers.GetComponent<LevelManager>(), "gameStartingPoint", start);
		SceneLoader.Set(managers.GetComponent<GameHandler>(), "nervepassPoint", new[] { start });
		// Shockwaves reach characters, props (on the default layers) and the pieces they break into.
		SceneLoader.Set(managers.GetComponent<ShockwaveEffectHandler>(), "shockwaveAffectedLayers", (LayerMask)Mask("Default", "Default (Unsafe)", "Default (Ignore Ghost)", "Character", "CharacterGhost", "Effects"));
		// The game's ending: its flag and the two ending achievements.
		var ending = ScriptableObject.CreateInstance<GlobalSyncerFlag>();
		ending.name = "Game Ending";
		SceneLoader.Set(managers.GetComponent<GameHandler>(), "gsf_gameEnding", ending);
		foreach (var (f, id) in new[] { ("achiev_ending_kinship", "ENDING_KINSHIP"), ("achiev_ending_weakness", "ENDING_WEAKNESS") })
		{
			var a = ScriptableObject.CreateInstance<Data_Achievement>();
			a.name = id;
			SceneLoader.Set(a, "defaultID", id);
			SceneLoader.Set(managers.GetComponent<GameHandler>(), f, a);
		}
		// Destroying the vessel on the ground (the settings' Destroy Vessel): a consumable never used up, whose action plays the state whose clip's event kills.
		var destroy = ScriptableObject.CreateInstance<Data_Item_Consumable>();
		destroy.name = "Destroy Vessel";
		SceneLoader.Set(destroy, "consumedOnUse", false);
		SceneLoader.Set(managers.GetComponent<GameHandler>(), "destroyVesselConsumable", Action(destroy, "action", "Destroy Vessel"));
		SceneLoader.Set(managers.GetComponent<EffectHandler>(), "lightningPrefab", Prefab("Lightning", typeof(Effect_Lightning)));
		foreach (var f in new[] { "hintPS_unparryable", "hintPS_pullable" })
			SceneLoader.Set(managers.GetComponent<EffectHandler>(), f, Prefab(f, typeof(ParticleSystem)));
		foreach (var f in new[] { "absorbGraphics_on", "absorbGraphics_off" })
			SceneLoader.Set(managers.GetComponent<EffectHandler>(), f, new[] { Child(managers, f).gameObject });
		managers.SetActive(true);

		Scene("Map", typeof(MapHandler)).SetActive(true);
		Scene("Volumed Mechanic Handler", typeof(VolumedMechanicHandler)).SetActive(true);
		var texts = Scene("Combat Texts", typeof(CombatTextHandler));
		var sample = (Transform)SceneLoader.Get(texts.GetComponent<CombatTextHandler>(), "damageTextSample");
		sample.gameObject.AddComponent<TMPro.TextMeshPro>();
		sample.gameObject.AddComponent<Animator>();
		texts.SetActive(true);
		var vessel = Scene("Dropped Vessel", typeof(SphereCollider), typeof(Gameplay_Player_DroppedCurrency));
		vessel.GetComponent<Collider>().isTrigger = true;
		vessel.SetActive(true);

		var menu = Scene("Menu", typeof(GUI_ControlPanel));
		var panel = menu.GetComponent<GUI_ControlPanel>();
		panel.getCanvasTransform.gameObject.SetActive(false);
		SceneLoader.Set(panel, "gameOptions", Options());
		var pd = typeof(GUI_ControlPanel).GetNestedType("PanelData", BindingFlags.NonPublic);
		var panels = Array.CreateInstance(pd, 4);
		var names = new[] { "Inventory", "Talent Tree", "Map", "Settings" };
		var handlers = new[] { typeof(GUI_Menu_InventoryHandler), typeof(GUI_Menu_TreeHandler), typeof(MapDrag), typeof(GUI_Menu_OptionsHandler) };
		for (int i = 0; i < 4; i++)
			panels.SetValue(Row(pd, ("panelName", names[i]), ("buttonGraphic_selected", Child(menu, names[i] + " Button Selected").gameObject),
				("buttonGraphic_deselected", Child(menu, names[i] + " Button").gameObject), ("enabledGameObjects", new[] { Child(panel.getCanvasTransform.gameObject, names[i] + " Panel", handlers[i]).gameObject }),
				("disabledGameObjects", new GameObject[0])), i);
		SceneLoader.Set(panel, "panelDatas", panels);
		var inventory = menu.GetComponentInChildren<GUI_Menu_InventoryHandler>(true);
		var preview = Child(inventory.gameObject, "Item Preview", typeof(GUI_Menu_ItemPreviewPanel)).GetComponent<GUI_Menu_ItemPreviewPanel>();
		SceneLoader.Set(inventory, "itemPreviewPanel", preview);
		// The bag (a page of four item frames), and a frame for each equipment slot that the player fills.
		var bag = new GUI_Menu_Inventory_Item_BagSlot[4];
		for (int i = 0; i < bag.Length; i++)
			bag[i] = Child(inventory.gameObject, "Item Frame " + (i + 1), typeof(GUI_Menu_Inventory_Item_BagSlot)).GetComponent<GUI_Menu_Inventory_Item_BagSlot>();
		var equipment = new GUI_Menu_Inventory_Item_EquipmentSlot[(int)PlayerData_Inventory.EquipmentSlot.None];
		for (int i = 0; i < equipment.Length; i++)
		{
			var slot = (PlayerData_Inventory.EquipmentSlot)i;
			equipment[i] = Child(inventory.gameObject, slot.ToString(), typeof(GUI_Menu_Inventory_Item_EquipmentSlot)).GetComponent<GUI_Menu_Inventory_Item_EquipmentSlot>();
			SceneLoader.Set(equipment[i], "equipmentSlot", slot);
		}
		SceneLoader.Set(inventory, "bagItems", bag);
		SceneLoader.Set(inventory, "equipmentItems", equipment);
		var map = menu.GetComponentInChildren<MapDrag>(true).gameObject;
		var markers = Wire(map.AddComponent<MapMarkers>(), map);
		SceneLoader.Set(markers, "gsf_showAttractionLine", ScriptableObject.CreateInstance<GlobalSyncerFlag>());
		// The custom markers a new game gives: a prefab each, and in the marker panel a row each, its button placing one and the count left.
		var markerPanel = ((Animator)SceneLoader.Get(markers, "customMarkersPanel")).gameObject;
		var markerRow = typeof(MapMarkers).GetNestedType("CustomMarkerDisplayData", BindingFlags.NonPublic);
		var markerRows = Array.CreateInstance(markerRow, 3);
		var markerPrefabs = (System.Collections.Generic.Dictionary<string, GameObject>)SceneLoader.Get(markers, "markerPrefabs");
		for (int i = 0; i < 3; i++)
		{
			var marker = "Custom Marker " + (i + 1);
			markerPrefabs[marker] = Prefab(marker, typeof(RectTransform), typeof(MapCustomMarker));
			markerRows.SetValue(Row(markerRow, ("markerName", marker), ("markerButton", Button(markerPanel, marker, () => markers.CustomMarkerButtonPressed(marker))),
				("markerQuantityText", Child(markerPanel, marker + " Quantity", typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>())), i);
		}
		SceneLoader.Set(markers, "customMarkersQuantityDisplay", markerRows);
		var settings = menu.GetComponentInChildren<GUI_Menu_OptionsHandler>(true);
		var mainOptions = Child(settings.gameObject, "Main Options").gameObject;
		SceneLoader.Set(settings, "menus", new[] { mainOptions });
		// Its main page's buttons back to the main menu and out of the game, through the menu's SettingsManager (which outlives the closing panel).
		var settingsManager = menu.AddComponent<SettingsManager>();
		Button(mainOptions, "Return To Menu", settingsManager.ReturnToMenu);
		Button(mainOptions, "Quit Game", settingsManager.QuitGame);
		Button(mainOptions, "Destroy Vessel", settingsManager.DestroyVessel);
		var data = PlayerData();
		// The player preview: the player's graphic without the parts only the player's own has (its scripts, its hitable point).
		var look = Object.Instantiate(data.characterGraphicHandlerPrefab, inventory.transform);
		foreach (var o in new Object[] { look.GetComponent<CharacterScript_Player_Blackhole>(), look.GetComponent<CharacterScript_Player_Dash>(), look.GetComponentInChildren<Gameplay_HitablePoint>(true).gameObject })
			Object.DestroyImmediate(o);
		// It keeps the idle joint rotator: as a preview graphic, it poses its arms for the main weapon without a character.
		SceneLoader.Set(look, "previewGraphic", true);
		SceneLoader.Set(panel, "playerPreviewGraphicHandler", look);
		foreach (var c in panel.getCanvasTransform.GetComponentsInChildren<MonoBehaviour>(true)) Wire(c, c.gameObject);
		menu.SetActive(true);

		var hud = Scene("HUD", typeof(UI_PlayerHud));
		var ui = hud.GetComponent<UI_PlayerHud>();
		SceneLoader.Set(ui, "guiBars", new[] { Wire(new UI_PlayerHud.Bar(), Child(hud, "HP Bar").gameObject), Wire(new UI_PlayerHud.Bar(), Child(hud, "Stamina Bar").gameObject) });
		SceneLoader.Set(ui, "barAnimators", new[] { Child(hud, "HP Bar Animator", typeof(Animator)).GetComponent<Animator>(), Child(hud, "Stamina Bar Animator", typeof(Animator)).GetComponent<Animator>() });
		hud.SetActive(true);
		foreach (var echo in new[] { typeof(Gameplay_Item_WeaponEchoTrigger), typeof(Gameplay_Talent_ClawhoundEcho) })
		{
			var e = Scene(echo.Name, typeof(BoxCollider), echo);
			e.GetComponent<BoxCollider>().isTrigger = true;
			e.SetActive(true);
		}
		Singletons(menu);

		var p = Scene("Player", typeof(CharacterDelegates), typeof(CharacterEquipmentHandler), typeof(CharacterCombatHandler), typeof(CharacterModifierHandler), typeof(Rigidbody), typeof(CapsuleCollider), typeof(Syncer), typeof(AIController), typeof(CharacterHandler));
		p.layer = LayerMask.NameToLayer("Character");
		p.tag = "Character";
		player = p.GetComponent<CharacterHandler>();
		SceneLoader.Set(player, "isPlayer", true);
		SceneLoader.Set(player, "characterData", data);
		p.SetActive(true);
	}

	GlobalParameters Parameters()
	{
		var gp = ScriptableObject.CreateInstance<GlobalParameters>();
		Resources.Register("Internal/Global Parameters", gp);
		int ground = Mask("Default", "Default (Unsafe)", "Default (Ignore Ghost)");
		SceneLoader.Set(gp, "allGroundMask", (LayerMask)(ground | Mask("Passthrough Ground")));
		SceneLoader.Set(gp, "frontalGroundMask", (LayerMask)ground);
		SceneLoader.Set(gp, "characterLayerMask", (LayerMask)Mask("Character", "CharacterGhost"));
		SceneLoader.Set(gp, "damageFlashMaterial", new Material((Shader)null) { name = "Damage Flash" });
		var kv = typeof(GlobalParameters.References).GetNestedType("AttributeKeyValue", BindingFlags.NonPublic);
		var attributes = Array.CreateInstance(kv, 5);
		for (int i = 0; i < 5; i++)
		{
			var key = (GlobalParameters.References.AttributeEnum)(i + 1);
			var a = ScriptableObject.CreateInstance<Data_Attribute>();
			a.name = key.ToString();
			SceneLoader.Set(a, "attributeID", a.name);
			SceneLoader.Set(a, "modifierType", i == 0 ? CharacterModifierHandler.ModifierStatType.MaxHP_Flat : i == 1 ? CharacterModifierHandler.ModifierStatType.MaxStamina_Flat : 0);
			attributes.SetValue(Row(kv, ("key", key), ("value", a)), i);
		}
		SceneLoader.Set(gp.getReferences, "attributes", attributes);
		// The checkpoints' areas: the start's own, at its starting point.
		var cp = typeof(GlobalParameters.References).GetNestedType("CheckpointData", BindingFlags.NonPublic);
		var areas = Array.CreateInstance(cp, 1);
		areas.SetValue(Row(cp, ("areaNameTerm", "AreaTitle/First Area"), ("checkpointPosition", Vector3.up), ("areaSprite", Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero))), 0);
		SceneLoader.Set(gp.getReferences, "checkpointsData", areas);
		// The camera shake presets, each as strong as its name says (magnitude, roughness, fade in, fade out); the long ones fade out slowly.
		var shakes = new[] { ("VeryWeak", 0.5f), ("Weak", 1f), ("Medium", 2f), ("Strong", 3f), ("VeryStrong", 4f), ("VeryStrongPlus", 5f), ("Massive", 6f), ("Long_Weak", 1f), ("Long_Medium", 2f), ("Long_Strong", 3f) };
		SceneLoader.Set(gp.getCameraShakeParameters, "shakeEvents", Array.ConvertAll(shakes, s => (GlobalParameters.CameraShakeParameters.ShakeEvents)Row(typeof(GlobalParameters.CameraShakeParameters.ShakeEvents),
			("shakePreset", Enum.Parse<GlobalParameters.CameraShakeParameters.ShakePreset>(s.Item1)), ("shakeParameters", new EZCameraShake.CameraShaker.ShakeParameters(s.Item2, 4, 0.1f, s.Item1.StartsWith("Long") ? 2f : 0.5f)))));
		object falling = gp.getFallingParameters;
		foreach (var (f, v) in new[] { ("criticalFall_damagingHeight", 8f), ("criticalFall_damageHeight_damageAmount", 0.1f), ("criticalFall_damagingHeight2", 12f),
			("criticalFall_damageHeight2_damageAmount", 0.25f), ("criticalFall_damagingHeight3", 16f), ("criticalFall_damageHeight3_damageAmount", 0.5f),
			("criticalFall_reformingHeight", 20f), ("criticalFall_reformingHeight_damageAmount", 0.25f), ("criticalFall_autoReformFromDistance", 25f),
			("maxAirFreezeDistance_action", 2f), ("maxAirFreezeDistance_actionExtension", 3f), ("maxAirFreezeDistance_dash", 2f),
			("enemyFallDistanceToDamage", 6f), ("enemyFallDamageAmount", 0.3f), ("enemyFallDistanceToKill", 12f) })
			SceneLoader.Set(falling, f, v);
		SceneLoader.Set(gp, "fallingParameters", falling);
		var modules = gp.getCharacterModules;
		SceneLoader.Set(modules, "movementModulePrefab", Prefab("Movement Module", typeof(CharacterMovementHandler)));
		SceneLoader.Set(modules, "edgeDistancerModule", Prefab("Edge Distancer Module", typeof(CharacterEdgeDistancerHandler)));
		SceneLoader.Set(modules, "dashModulePrefab", Prefab("Dash Module", typeof(CharacterDashHandler)));
		// A dash shakes the camera; a backstep less.
		var dash = modules.getDashModulePrefab.GetComponent<CharacterDashHandler>();
		SceneLoader.Set(dash, "dashShake_forward", new EZCameraShake.CameraShaker.ShakeParameters(1f, 2f, 0.1f, 0.5f));
		SceneLoader.Set(dash, "dashShake_backward", new EZCameraShake.CameraShaker.ShakeParameters(0.5f, 2f, 0.1f, 0.5f));
		var climb = Prefab("Climb Module", typeof(CharacterClimbHandler)).GetComponent<CharacterClimbHandler>();
		var variations = Array.CreateInstance(typeof(CharacterClimbHandler).GetNestedType("ClimbVariation", BindingFlags.NonPublic), 1);
		variations.SetValue(Row(variations.GetType().GetElementType(), ("stateName", "Climb")), 0);
		SceneLoader.Set(climb, "climbVariations", variations);
		SceneLoader.Set(modules, "climbModulePrefab", climb.gameObject);
		var heal = Prefab("Healing Module", typeof(CharacterRegenHandler)).GetComponent<CharacterRegenHandler>();
		SceneLoader.Set(Action(heal, "regenAction", "Regen"), "regenCost", 1);
		SceneLoader.Set(modules, "healingModulePrefab", heal.gameObject);
		// The currency shard a drained corpse drops, flying to the player, who picks up the currency it carries.
		var shard = Prefab("Currency Shard", typeof(Gameplay_CurrencyDrop)).GetComponent<Gameplay_CurrencyDrop>();
		SceneLoader.Set(shard, "type", Enum.Parse(typeof(Gameplay_CurrencyDrop).GetNestedType("Type", BindingFlags.NonPublic), "CurrencyDrop"));
		SceneLoader.Set(gp.getCombatParameters, "currencyShardPrefab", shard.gameObject);
		// The healing shards a prop drops and the hunt point a hunted enemy gives: they fly to the player only to be seen (what they carry is given already).
		foreach (var f in new[] { "healingShardsPrefab", "huntPointPrefab" })
			SceneLoader.Set(gp.getCombatParameters, f, Prefab(f, typeof(Gameplay_CurrencyDrop)));
		// How much a weapon's power grows with its attribute, a row a scaling grade: the grade's own number, in percent.
		var grades = (GlobalParameters.ItemParameters.ScalingFactor[])Enum.GetValues(typeof(GlobalParameters.ItemParameters.ScalingFactor));
		SceneLoader.Set(gp.getItemParameters, "weaponScalingDatas", Array.ConvertAll(grades, f => (GlobalParameters.ItemParameters.WeaponScalingData)Row(typeof(GlobalParameters.ItemParameters.WeaponScalingData),
			("factorType", f), ("factorAmount", (float)f), ("factorColor", Color.white))));
		// Each weapon type's stagger power, the heavier staggering more.
		var stagger = typeof(GlobalParameters.ItemParameters).GetNestedType("WeaponTypesStagger", BindingFlags.NonPublic);
		var powers = new[] { ("Default", 10f), ("Club", 15f), ("DualDaggers", 5f), ("DualSwords", 8f), ("Fists", 5f), ("Glaive", 15f), ("Greatsword", 25f), ("Mace", 20f),
			("Axe", 15f), ("GreatAxe", 25f), ("Scythe", 15f), ("Spear", 12f), ("Sword", 10f), ("Whip", 8f), ("Lantern", 5f), ("LesserClub", 12f) };
		var staggers = Array.CreateInstance(stagger, powers.Length);
		for (int i = 0; i < powers.Length; i++)
			staggers.SetValue(Row(stagger, ("weaponType", Enum.Parse<GlobalParameters.ItemParameters.WeaponTypeEnum>(powers[i].Item1)), ("staggerPower", powers[i].Item2)), i);
		SceneLoader.Set(gp.getItemParameters, "weaponTypesStagger", staggers);
		// The weapon speeds' words, as the item preview shows them.
		var speed = typeof(GlobalParameters.ItemParameters).GetNestedType("WeaponSpeedTerms", BindingFlags.NonPublic);
		var speeds = (Data_Item_Equipable_Weapon.WeaponSpeed[])Enum.GetValues(typeof(Data_Item_Equipable_Weapon.WeaponSpeed));
		var speedTerms = Array.CreateInstance(speed, speeds.Length);
		var words = new[] { "Very Slow", "Slow", "Medium", "Fast", "Very Fast" };
		for (int i = 0; i < speeds.Length; i++)
		{
			I2.Loc.LocalizationManager.AddTerm("English", "UI/Weapon Speed/" + speeds[i], words[i]);
			speedTerms.SetValue(Row(speed, ("weaponSpeed", speeds[i]), ("speedTerm", "UI/Weapon Speed/" + speeds[i])), i);
		}
		SceneLoader.Set(gp.getItemParameters, "weaponSpeedTerms", speedTerms);
		// The alluring ore a trade window shows for its offer to crack the player's own ores; cracking one is free.
		SceneLoader.Set(gp.getItemParameters, "referenceAlluringOre", Item<Data_Item_Simple_Reagent_AlluringOre>("Alluring Ore", 0));
		// The points the grow menu spends to refund a talent or reset the attributes, counted in the player's inventory.
		SceneLoader.Set(gp.getItemParameters, "refundPointItem", Item<Data_Item_Stackable>("Refund Point"));
		// The weapons' idle arm poses: None, no pose (a weapon of another preset brings its row).
		SceneLoader.Set(gp, "rotationPresetDatas", new[] { new CharacterScript_Character_IdleJointRotator.RotationPresetData() });
		return gp;
	}

	static Data_Character PlayerData()
	{
		var d = ScriptableObject.CreateInstance<Data_Character>();
		d.characterName = "Player";
		d.characterGraphicHandlerPrefab = Prefab("Player Graphic", typeof(Animator), typeof(CharacterGraphicHandler), typeof(CharacterEffects), typeof(CharacterScript_Player_Blackhole), typeof(CharacterScript_Player_Dash)).GetComponent<CharacterGraphicHandler>();
		var g = d.characterGraphicHandlerPrefab;
		SceneLoader.Set(g, "deathAnimation", "Death");
		// Its animator controller: the base layer's default state, and the states the game waits to leave, each played once.
		g.GetComponent<Animator>().HostSetStates(0, "Idle", ("Dash", 0.4f), ("Dash Air", 0.4f));
		var sockets = g.getBodySockets;
		foreach (var (socket, height) in new[] { ("Head", 1.2f), ("Chest", 0.9f), ("HandRight", 0.8f), ("HandLeft", 0.8f), ("MainSheath", 0.9f), ("SecondSheath", 0.9f), ("LegRight", 0.3f), ("LegLeft", 0.3f) })
		{
			var t = Child(g.gameObject, socket);
			t.localPosition = Vector3.up * height;
			sockets.Add((CharacterGraphicHandler.BodySocket)Row(typeof(CharacterGraphicHandler.BodySocket), ("socketName", socket), ("socketTransform", t)));
		}
		// The arms' joints, which the idle joint rotator poses as the main weapon's preset asks (at rest, none).
		var rotator = g.gameObject.AddComponent<CharacterScript_Character_IdleJointRotator>();
		foreach (var joint in new[] { "rightClaw", "rightShoulderRoll", "rightElbow", "rightWirst", "leftClaw", "leftShoulderRoll", "leftElbow", "leftWirst" })
		{
			var offset = Child(g.gameObject, joint, typeof(CharacterGraphicHandler_JointOffset)).GetComponent<CharacterGraphicHandler_JointOffset>();
			offset.idleQuaternion = Quaternion.identity;
			SceneLoader.Set(rotator, joint, offset);
		}
		var point = Child(g.gameObject, "Hitable Point", typeof(CapsuleCollider));
		var capsule = point.GetComponent<CapsuleCollider>();
		capsule.isTrigger = true;
		capsule.height = d.othersModule.characterHeight; // from the feet to the head
		capsule.center = Vector3.up * capsule.height / 2;
		point.gameObject.layer = LayerMask.NameToLayer("Hitable Point");
		point.gameObject.AddComponent<Gameplay_HitablePoint>();
		var m = d.modulePackages;
		m.dashModule = m.climbModule = m.healingModule = true;
		m.customModules = new Character_CustomModule[]
		{
			Stamina(ScriptableObject.CreateInstance<Character_CustomModule_PlayerAttributesHandler>()),
			Absorb(ScriptableObject.CreateInstance<Character_CustomModule_Player_Absorb>()),
			Parry(ScriptableObject.CreateInstance<Character_CustomModule_Player_Parry>()),
			Talents(ScriptableObject.CreateInstance<Character_CustomModule_Player_TalentsHandler>()),
			ScriptableObject.CreateInstance<Character_CustomModule_PassthroughHandler>(),
			ScriptableObject.CreateInstance<Character_CustomModule_Player_ReformHandler>(),
			ScriptableObject.CreateInstance<Character_CustomModule_Player_CameraHeightController>(),
			ScriptableObject.CreateInstance<Character_CustomModule_PlayerController>(),
			Draining(ScriptableObject.CreateInstance<Character_CustomModule_Player_CurrencyDraining>()),
		};
		foreach (var c in m.customModules) Wire(c, null);
		return d;
	}

	static Character_CustomModule Stamina(Character_CustomModule_PlayerAttributesHandler a)
	{
		SceneLoader.Set(a, "_maximumStaminaPoints", new Character_CustomModule_PlayerAttributesHandler.Stat(100));
		return a;
	}

	// The parry-block talent's repel damage, a value for each of a talent's three ranks: raw damage, and its scaling with Intensity.
	static Character_CustomModule Talents(Character_CustomModule_Player_TalentsHandler t)
	{
		SceneLoader.Set(t, "damageAmounts_parryBlock", new[] { new Vector2(30, 1), new Vector2(40, 1.5f), new Vector2(50, 2) });
		// The breath cloud a kill drops once the module's breath-cloud talent is acquired, with its breath-wave particle.
		var cloud = Part<Gameplay_Talent_BreathCloudDrop>(EngineLoop.CreatePrefab("Breath Cloud"), ("talent_breathCloudDropTalent", SceneLoader.Get(Wire(t, null), "talent_breathCloudDrop")));
		SceneLoader.Set(t, "talentObject_breathCloudDrop", cloud.gameObject);
		return t;
	}

	static Character_CustomModule Draining(Character_CustomModule_Player_CurrencyDraining d)
	{
		SceneLoader.Set(d, "drainEffectPrefab", Prefab("Drain Effect", typeof(ParticleSystem)));
		return d;
	}

	static Character_CustomModule Absorb(Character_CustomModule_Player_Absorb a)
	{
		foreach (var f in new[] { "absorbableMarkerPrefab_default", "absorbableMarkerPrefab_oppositeDir", "absorbableMarkerPrefab_character" })
			SceneLoader.Set(a, f, Prefab(f, typeof(Effect_Player_AbsorbMarker)));
		return Action(Action(Action(a, "absorbAction", "Absorb"), "absorbEndAction_ground", "Absorb End"), "absorbEndAction_air", "Absorb End Air");
	}

	static Character_CustomModule Parry(Character_CustomModule_Player_Parry p)
	{
		var deflect = Action(ScriptableObject.CreateInstance<Data_AnimationEvent_Special_Deflect>(), "onDeflectAction", "Parry Deflect");
		var type = typeof(Data_AnimationEvent_Special_Deflect).GetField("deflectType", BindingFlags.Instance | BindingFlags.NonPublic);
		type.SetValue(deflect, Enum.Parse(type.FieldType, "Parry"));
		SceneLoader.Set(p, "onParryBlockEvent", deflect);
		return Action(Action(p, "onReflectAction", "Parry Reflect"), "onReflectAction_air", "Parry Reflect Air");
	}

	static T Action<T>(T m, string field, string state) where T : Object
	{
		var a = ScriptableObject.CreateInstance<Data_Character_Action>();
		a.name = state;
		SceneLoader.Set(a, "animationStateName", state);
		SceneLoader.Set(m, field, a);
		return m;
	}

	// Rewired's input manager: the game's actions, in the map categories RewiredInputAdapter switches between, each bound to
	// its keyboard key (Action=Key; an axis Action=PositiveKey/NegativeKey).
	static void Inputs()
	{
		ReInput.HostReset();
		foreach (var (category, actions) in new[] {
			("Gameplay", "Cancel=Escape MoveDirection=D/A LookHeight=W/S Parry=Q Pull=F Dash=LeftShift ActionMain=J ActionSecond=K Jump=Space Walk=LeftAlt SwitchWeapon=Tab Interact=E Heal=R Map=M Inventory=I TalentTree=T Settings=P HideHUD=H UseActionBar1=Alpha1 UseActionBar2=Alpha2 UseActionBar3=Alpha3 UseActionBar4=Alpha4"),
			("Menu", "Cancel=Escape Submit=Return Jump=Space Inventory=I Map=M TalentTree=T Settings=P NextCategory=X PreviousCategory=Z MenuPanelNext=V MenuPanelPrevious=C Info=G ZoomIn=Home ZoomOut=End Toggle=B Horizontal=RightArrow/LeftArrow Vertical=UpArrow/DownArrow Modifier=LeftControl ScrollUp=PageUp ScrollDown=PageDown ContinueDialog=Space") })
		{
			var map = ReInput.HostAddDefaultMap(ControllerType.Keyboard, category);
			foreach (var a in actions.Split(' '))
			{
				var keys = a.Split('=', '/');
				map.HostBind(keys[0], Pole.Positive, Enum.Parse<KeyCode>(keys[1]));
				if (keys.Length > 2) map.HostBind(keys[0], Pole.Negative, Enum.Parse<KeyCode>(keys[2]));
			}
		}
	}

	static object Row(Type t, params (string field, object value)[] fields)
	{
		var o = Activator.CreateInstance(t, true);
		foreach (var (f, v) in fields) SceneLoader.Set(o, f, v);
		return o;
	}

	// The singletons that the HUD, the menus and level objects call through X.instance, each once, as the scene holds them
	// (boss and level singletons are level content); and the menu's panel 1, the hunt page: the bestiary handler beside the talent tree.
	void Singletons(GameObject menu)
	{
		foreach (var t in new[] { typeof(MusicHandler), typeof(UISelectionUtilities), typeof(GUI_InteractiveMessageHandler), typeof(UI_ActionBarHandler), typeof(ObjectFadingHandler) })
			Scene(t.Name, t).SetActive(true);
		var upgrade = Scene("Upgrade Window", typeof(GUI_Menu_UpgradeWindow));
		((GameObject)SceneLoader.Get(upgrade.GetComponent<GUI_Menu_UpgradeWindow>(), "graphicCarrier")).SetActive(false);
		upgrade.SetActive(true);

		var boss = Scene("Boss HUD");
		// Two HP bars: a base 200 wide; the fill and its delta are offsets from it (0 when full).
		var (bases, fills, deltas) = (Many<RectTransform>(boss, "HP Base", 2), Many<RectTransform>(boss, "HP Fill", 2), Many<RectTransform>(boss, "HP Delta", 2));
		for (int i = 0; i < 2; i++)
		{
			bases[i].sizeDelta = new Vector2(200, 10);
			fills[i].sizeDelta = deltas[i].sizeDelta = new Vector2(0, 10);
			fills[i].gameObject.AddComponent<UnityEngine.UI.Image>();
		}
		var effect = Part<UI_ModifierEffectsHandler_Frame>(Child(boss, "Modifier Effect").gameObject);
		effect.gameObject.SetActive(false);
		Part<GUI_BossHud>(boss, ("hpBaseRects", bases), ("hpBarFills", fills), ("hpBarDeltas", deltas), ("hudAnimators", Many<Animator>(boss, "HP Bar", 2)),
			("modifierEffectFrames", new System.Collections.Generic.List<UI_ModifierEffectsHandler_Frame> { effect }));
		boss.SetActive(true);

		var messages = Scene("Message Handler");
		var banner = messages.AddComponent<UIMessageHandler>();
		var graphic = Child(messages, "Graphic", typeof(RectTransform));
		SceneLoader.Set(banner, "graphicCarrier", graphic.GetComponent<RectTransform>());
		foreach (var kind in new[] { "normal", "kin", "specialItem", "huntPoint" })
		{
			var carrier = Child(graphic.gameObject, kind).gameObject;
			SceneLoader.Set(banner, "messageCarrier_" + kind, carrier);
			SceneLoader.Set(banner, "text_" + kind, Child(carrier, "Text", typeof(UI_InputizeText)).GetComponent<TMPro.TextMeshProUGUI>());
		}
		((CanvasGroup)SceneLoader.Get(Wire(banner, messages), "alphaController")).alpha = 0;
		messages.SetActive(true);

		var kin = Scene("Kin Message Board", typeof(Animator));
		Part<GUI_KinMessageBoard>(kin, ("messageText", Child(kin, "Message Text", typeof(TextJitterHandler)).GetComponent<TMPro.TextMeshProUGUI>()));
		kin.SetActive(true);
		var notes = Scene("Special Notifications");
		var shows = Many<Animator>(notes, "Notification", 4);
		I2.Loc.LocalizationManager.AddTerm("English", "UI/HuntPoints", "hunt points");
		I2.Loc.LocalizationManager.AddTerm("English", "UI/HuntPoint", "1 hunt point");
		Part<GUI_SpecialNotificationHandler>(notes, ("notificationAnimators", shows), ("huntPointsText", Child(shows[2].gameObject, "Hunt Points Text", typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>()), ("huntPointsTerm", "UI/HuntPoints"), ("huntPointTerm", "UI/HuntPoint"));
		notes.SetActive(true);
		var skip = Scene("Skip Timer", typeof(GUI_SkipTimer));
		var group = (CanvasGroup)SceneLoader.Get(skip.GetComponent<GUI_SkipTimer>(), "canvasGroup");
		group.alpha = 0;
		group.gameObject.SetActive(false);
		skip.SetActive(true);

		// The checkpoint's menu: under the graphic it shows, its buttons and its grow, upgrade and teleport panels.
		var checkpoint = Scene("Checkpoint Menu", typeof(Animator));
		var shown = Child(checkpoint, "Graphic").gameObject;
		shown.SetActive(false);
		var buttons = Child(shown, "Menu").gameObject;
		var grow = Child(shown, "Grow").gameObject;
		grow.SetActive(false);
		var attributes = new GUI_Menu_Attributes_AttributeFrame[5];
		for (int i = 0; i < 5; i++)
		{
			var frame = Child(grow, "Attribute " + i, typeof(UnityEngine.UI.Button)).gameObject;
			frame.AddComponent<Animator>();
			attributes[i] = Part<GUI_Menu_Attributes_AttributeFrame>(frame, ("attribute", parameters.getReferences.GetAttributeData((GlobalParameters.References.AttributeEnum)(i + 1))));
		}
		Part<GUI_Menu_GrowMenu>(grow, ("familyFrames", Frames(grow, 4, true)), ("attributeFrames", attributes), ("talentRankInfos", Many<GUI_Menu_Bestiary_TalentRankInfo>(grow, "Rank", 3)),
			("talentRankInfos_expanded", Many<GUI_Menu_Bestiary_TalentRankInfo>(grow, "Rank Expanded", 3)), ("benefitTextInputizer", Child(grow, "Benefit", typeof(UI_InputizeText)).GetComponent<UI_InputizeText>()));
		var upgradePanel = Child(shown, "Upgrade").gameObject;
		upgradePanel.SetActive(false);
		var teleport = Child(shown, "Teleport").gameObject;
		teleport.SetActive(false);
		var points = new GUI_Menu_TeleportMenu_PointFrame[5];
		for (int i = 0; i < 5; i++)
		{
			var frame = Child(teleport, "Point " + i, typeof(UnityEngine.UI.Button)).gameObject;
			points[i] = Part<GUI_Menu_TeleportMenu_PointFrame>(frame, ("selectableComponent", frame.GetComponent<UnityEngine.UI.Button>()));
		}
		Part<GUI_Menu_TeleportMenu>(teleport, ("pointFrames", points), ("pageCountSprites", Many<UnityEngine.UI.Image>(teleport, "Page", 2)));
		I2.Loc.LocalizationManager.AddTerm("English", "UI/Grow", "Grow");
		Part<GUI_CheckpointOptionsMenu>(checkpoint, shown, ("graphicCarrier", shown), ("menuCarrier", buttons), ("panelCarriers", new[] { grow, upgradePanel, teleport }),
			("panelButtons", Many<UnityEngine.UI.Button>(buttons, "Button", 3)), ("leaveButton", Child(buttons, "Leave", typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>()), ("term_grow", "UI/Grow"));
		checkpoint.SetActive(true);

		var dialog = Scene("Dialog Options", typeof(Animator));
		var texts = Many<TMPro.TextMeshProUGUI>(dialog, "Option", 3);
		for (int i = 0; i < 3; i++) texts[i].rectTransform.anchoredPosition = new Vector2(0, -30 * i);
		Part<GUI_DialogOptionsHandler>(dialog, ("optionTexts", texts), ("disabledTextColor", new Color(0.5f, 0.5f, 0.5f)), ("growMenu", grow));
		dialog.SetActive(true);

		var trade = Scene("Trade Window");
		var wares = Child(trade, "Graphic").gameObject;
		var goods = new GUI_Menu_TradeWindow_Item[4];
		for (int i = 0; i < 4; i++) goods[i] = Part<GUI_Menu_TradeWindow_Item>(Child(wares, "Item " + i, typeof(UnityEngine.UI.Button)).gameObject);
		var window = Part<GUI_Menu_TradeWindow>(trade, wares, ("graphicCarrier", wares), ("itemFrames", goods), ("itemPreviewPanel", Part<GUI_Menu_ItemPreviewPanel>(Child(wares, "Item Preview").gameObject)),
			("exchangeItems", Many<GUI_Menu_TradeWindow_Exchange_Item>(wares, "Exchange Item", 4)));
		((UnityEngine.UI.Button)SceneLoader.Get(window, "confirmationPrompt_confirmButton")).onClick.AddPersistentListener(window.ConfirmPurchase);
		trade.SetActive(true);

		// The settings' keybinds panel: a row a remappable action.
		var settings = menu.GetComponentInChildren<GUI_Menu_OptionsHandler>(true);
		var keybinds = Child(settings.gameObject, "Keybinds").gameObject;
		keybinds.SetActive(false);
		var content = Child(keybinds, "Content", typeof(CanvasGroup)).gameObject;
		var actions = new[] { "Jump", "Dash", "Parry", "Pull", "ActionMain", "ActionSecond", "Heal", "Interact" };
		var rows = new GUI_Menu_ControlMapper_ActionInputButton[actions.Length];
		for (int i = 0; i < actions.Length; i++)
		{
			var button = Child(content, actions[i], typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
			rows[i] = Part<GUI_Menu_ControlMapper_ActionInputButton>(button.gameObject, ("actionName", actions[i]), ("controlButton", button));
			button.onClick.AddPersistentListener(rows[i].ButtonPressed);
		}
		Part<GUI_Menu_ControlMapper>(keybinds, ("mainContentCanvasGroup", content.GetComponent<CanvasGroup>()), ("firstSelectedObject", rows[0].gameObject), ("allKeybindsButtons", rows));
		SceneLoader.Set(settings, "panels", new[] { keybinds });

		var hunt = menu.GetComponentInChildren<GUI_Menu_TreeHandler>(true).gameObject;
		Part<GUI_Menu_BestiaryHandler>(hunt, ("familyFrames", Frames(hunt, 4, false)), ("panelButtons", Many<Animator>(hunt, "Category", 3)),
			("talentRankInfos", Many<GUI_Menu_Bestiary_TalentRankInfo>(hunt, "Rank", 3)), ("benefitTextInputizer", Child(hunt, "Benefit", typeof(UI_InputizeText)).GetComponent<UI_InputizeText>()),
			("familyHuntProgress_growGainInfo", Child(hunt, "Grow Gain", typeof(UI_InputizeText)).GetComponent<TMPro.TextMeshProUGUI>()));
	}

	// A component added to a scene object: the given fields set, then every other engine part wired to a child.
	static T Part<T>(GameObject go, params (string field, object value)[] fields) where T : Component => Part<T>(go, go, fields);

	// The same, with the other parts under owner (the graphic that the component shows and hides).
	static T Part<T>(GameObject go, GameObject owner, params (string field, object value)[] fields) where T : Component
	{
		var c = go.AddComponent<T>();
		foreach (var (f, v) in fields) SceneLoader.Set(c, f, v);
		return Wire(c, owner);
	}

	// n children of parent, each carrying a T (a game part wired as above).
	static T[] Many<T>(GameObject parent, string name, int n) where T : Component
	{
		var a = new T[n];
		for (int i = 0; i < n; i++) a[i] = typeof(T).Assembly != typeof(Object).Assembly ? Part<T>(Child(parent, name + " " + i).gameObject) : Child(parent, name + " " + i, typeof(T)).GetComponent<T>();
		return a;
	}

	static GUI_Menu_Bestiary_FamilyFrame[] Frames(GameObject parent, int n, bool grow)
	{
		var a = Many<GUI_Menu_Bestiary_FamilyFrame>(parent, "Family Frame", n);
		foreach (var f in a) SceneLoader.Set(f, "isGrowFrame", grow);
		return a;
	}

	static int Mask(params string[] layers) => LayerMask.GetMask(layers);

	static GameObject Scene(string name, params Type[] components)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		foreach (var t in components) go.AddComponent(t);
		foreach (var c in go.GetComponents<MonoBehaviour>()) Wire(c, go);
		return go;
	}

	static GameObject Prefab(string name, params Type[] components)
	{
		var go = EngineLoop.CreatePrefab(name);
		foreach (var t in components) go.AddComponent(t);
		foreach (var c in go.GetComponents<MonoBehaviour>()) Wire(c, go);
		return go;
	}

	static Transform Child(GameObject parent, string name, Type component = null)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		if (component != null) go.AddComponent(component);
		return go.transform;
	}

	// A button child of parent whose click calls click.
	static UnityEngine.UI.Button Button(GameObject parent, string name, UnityEngine.Events.UnityAction click)
	{
		var button = Child(parent, name, typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
		button.onClick.AddPersistentListener(click);
		return button;
	}

	// A talent the object asks for, which a new game has not acquired (a missing one would count as acquired), as its asset holds it:
	// one rank with a plain passive amount, and the family whose hunt unlocks it; both listed in their hashtables, so a save finds them again.
	static Data_Talent Talent(string name)
	{
		var t = ScriptableObject.CreateInstance<Data_Talent>();
		t.name = name;
		SceneLoader.Set(t, "talentID", name);
		var rank = new Data_Talent.RanksData();
		SceneLoader.Set(rank, "passiveModifierAmount", 1f);
		SceneLoader.Set(rank, "eventBasedModifierEffects", new Character_CustomModule_PlayerAttributesHandler.EventBasedModifierEffect[0]);
		SceneLoader.Set(t, "ranksData", new[] { rank });
		var family = ScriptableObject.CreateInstance<Profile_Family>();
		family.name = name + " Family";
		SceneLoader.Set(family, "familyID", family.name);
		SceneLoader.Set(family, "familyName", family.name);
		family.linkedTalent = t;
		SceneLoader.Set(t, "unlockedByFamily", family);
		Hashtable_Families.getHashtable.AddFamilyToTable(family.name, family);
		Hashtable_Talents.getHashtable.AddTalentToTable(name, t);
		return t;
	}

	// An item asset, named by its name and ID, listed in the items' hashtable.
	static T Item<T>(string name, int price = 50) where T : Data_Item
	{
		var item = ScriptableObject.CreateInstance<T>();
		item.name = name;
		SceneLoader.Set(item, "itemID", name);
		SceneLoader.Set(item, "itemName", name);
		SceneLoader.Set(item, "priceValue", price);
		Hashtable_Items.getHashtable.AddItemToTable(name, item);
		return item;
	}

	// The parts a scene or prefab holds under an object: each null serialized reference to an engine part
	// (a GameObject, a Transform, a widget, an animator...) gets its own child object carrying it; a talent or sound it needs, its asset.
	static T Wire<T>(T target, GameObject owner)
	{
		for (var t = target.GetType(); t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				var ft = f.FieldType;
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(target) as Object != null) continue;
				if (ft == typeof(Data_Talent)) f.SetValue(target, Talent(f.Name));
				else if (ft == typeof(Profile_SoundEffect)) f.SetValue(target, ScriptableObject.CreateInstance<Profile_SoundEffect>()); // missing sound: a blank one
				else if (owner == null) continue;
				else if (ft == typeof(GameObject)) f.SetValue(target, Child(owner, f.Name).gameObject);
				else if (typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(Object).Assembly && !ft.IsAbstract)
					f.SetValue(target, Child(owner, f.Name, ft == typeof(Transform) ? null : ft).GetComponent(ft));
			}
		return target;
	}
}
