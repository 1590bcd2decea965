/*
 * Integration tests for the game's user interface, run under xUnit against a hosted engine loop
 * and a hosted Rewired input layer. Each [Fact] starts with Reset, builds what it needs, then
 * drives frames, input and pointer events and checks widget fields, and each one ends with
 * NoErrors. It builds either the whole opening through World or single components through Build
 * and Widget. The helpers set private serialized fields by name through SceneLoader while the
 * object is still inactive, so components wake with those values in place, as a scene or prefab
 * holds them. The static error list is shared by all tests and cleared by Reset and World. Several
 * tests restore static engine or game state at their end (resolution, quality, language, frame
 * rate, a saved slot name, a counter) because that state outlives the test.
 */
using System;
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class I_Gui
{
    /// <summary>
    /// Error lines logged while a test runs, kept in one list for every test in the class. Only
    /// messages starting with "Error" are added, so warnings and plain logs never make NoErrors
    /// fail.
    /// </summary>
    static readonly System.Collections.Generic.List<string> errors = new();
    /// <summary>
    /// The static constructor runs once per process, so the handler stays subscribed for every
    /// test. Later tests clear the list through Reset or World instead of subscribing again.
    /// </summary>
    static I_Gui() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

    // A fresh scene; the job's test ends with NoErrors() (the loop logs a job's exceptions as errors).
    static void Reset() { EngineLoop.Reset(); errors.Clear(); }
    /// <summary>
    /// Fails with the collected lines if anything was logged as an error since the last clear.
    /// </summary>
    static void NoErrors() => Assert.Empty(errors);

    /// <summary>
    /// Creates a named object and parents it only when a parent is given. Passing active as false
    /// lets a caller add and configure components before any of them wakes.
    /// </summary>
    static GameObject Go(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // Unity's bool conversion treats a null Transform as false, so without a parent the object
        // stays at the scene root.
        if (parent) go.transform.SetParent(parent);
        go.SetActive(active);
        return go;
    }

    // A component on its own object as a scene holds it: its serialized fields set before Awake/OnEnable.
    static T Build<T>(params object[] fields) where T : MonoBehaviour => Widget<T>(Go(typeof(T).Name, null, false), fields);

    /// <summary>
    /// Applies name/value pairs in order. For example, Set(c, "a", 1, "b", x) sets a to 1, then b
    /// to x. An odd count reads one past the end of fields and throws. The component is returned so
    /// calls can be chained.
    /// </summary>
    static T Set<T>(T c, params object[] fields) where T : Component
    {
        for (int i = 0; i < fields.Length; i += 2) SceneLoader.Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    // An array of a game's private serializable struct or class, each element's fields set as a scene holds them.
    static Array Items(Type owner, string nested, params object[][] items)
    {
        // Finds the nested type by name among both public and non-public nested types. An unknown
        // name leaves t null, and CreateInstance then throws.
        var t = owner.GetNestedType(nested, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
        // The array's element type is the nested type, not object, so it can be stored in a
        // serialized field declared with that element type.
        var a = Array.CreateInstance(t, items.Length);
        for (int i = 0; i < items.Length; i++)
        {
            // Passing true allows types with only a non-public parameterless constructor. Each
            // element is a new instance, and its own pairs are applied before it goes into the
            // array.
            var item = Activator.CreateInstance(t, true);
            for (int f = 0; f < items[i].Length; f += 2) SceneLoader.Set(item, (string)items[i][f], items[i][f + 1]);
            a.SetValue(item, i);
        }
        return a;
    }

    /// <summary>
    /// Creates the global parameters asset and registers it under the resource path it is loaded
    /// from, so any load of that path during the test returns this instance.
    /// </summary>
    static GlobalParameters Params()
    {
        var gp = ScriptableObject.CreateInstance<GlobalParameters>();
        // Registration happens before the asset is returned, so a caller may still change its
        // fields and the changes are seen through the registered path.
        Resources.Register("Internal/Global Parameters", gp);
        return gp;
    }

    // A fresh persistent-data folder (options.ini, saves, PlayerPrefs) for tests that read what is written there.
    static void FreshData() => Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", System.IO.Directory.CreateTempSubdirectory("grime-").FullName);

    // English translations from term/text pairs, as the localisation table holds them.
    static void Terms(params string[] pairs)
    {
        // Pairs are term first, then text. All are added to the English table before English is
        // made current, so lookups right after this call find them.
        for (int i = 0; i < pairs.Length; i += 2) I2.Loc.LocalizationManager.AddTerm("English", pairs[i], pairs[i + 1]);
        I2.Loc.LocalizationManager.CurrentLanguage = "English";
    }

    // The player's saved data singletons start empty, as on a new game.
    static void FreshPlayerData()
    {
        // Sets the private static _instance of each of the five player-data classes to null, so
        // the next access to their instance starts from empty data. If a class has no such field,
        // GetField returns null and this throws.
        foreach (var t in new[] { typeof(PlayerData), typeof(PlayerData_Inventory), typeof(PlayerData_Attributes), typeof(PlayerData_Talents), typeof(PlayerData_Hunt) })
            t.GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
    }

    // A button press as the player makes it: held for one frame, then released.
    static void Press(string action)
    {
        // The step between press and release lets components read the button as down for exactly
        // one frame. The second step lets them see the release before the test goes on.
        HostInput.SetButton(action, true);
        EngineLoop.Step();
        HostInput.SetButton(action, false);
        EngineLoop.Step();
    }

    static Profile_Family Family(string name, string nameTerm = "")
    {
        // A family asset with only its name and localisation term set. The term defaults to empty,
        // so Family("Crawler") has no term.
        var f = ScriptableObject.CreateInstance<Profile_Family>();
        SceneLoader.Set(f, "familyName", name);
        SceneLoader.Set(f, "nameTerm", nameTerm);
        return f;
    }

    // A prey family and the talent its hunt unlocks, as their asset files hold them; each rank costs its index + 1 hunt points.
    static Data_Talent Talent(string family, int ranks = 3, string nameTerm = "")
    {
        // The family and the talent point at each other: the family's linkedTalent holds the
        // talent, and the talent's unlockedByFamily holds the family.
        var f = Family(family, nameTerm);
        var t = f.linkedTalent = ScriptableObject.CreateInstance<Data_Talent>();
        SceneLoader.Set(t, "unlockedByFamily", f);
        // Rank entries come from Enumerable.Range(1, ranks), so the default three ranks cost 1, 2
        // and 3 hunt points, and rank index r costs r + 1. Each rank gets an empty
        // modifier-effects array rather than null.
        SceneLoader.Set(t, "ranksData", Items(typeof(Data_Talent), "RanksData", Enumerable.Range(1, ranks).Select(i => new object[] { "huntPointsRequired", i,
            "eventBasedModifierEffects", new Character_CustomModule_PlayerAttributesHandler.EventBasedModifierEffect[0] }).ToArray()));
        return t;
    }

    // A new game's data: fresh save folder and player data, the parameters asset and the save manager (SyncHandler).
    static GlobalParameters NewGame()
    {
        // The save folder is replaced before the player-data singletons are cleared, so nothing
        // from an earlier test's files or data reaches this game.
        FreshData();
        FreshPlayerData();
        var gp = Params();
        // The save manager is added last, on its own active object, so it wakes with the
        // parameters asset already registered.
        Ui<SyncHandler>("Sync Handler");
        return gp;
    }

    // A widget as its prefab holds it, on an inactive object go: the given fields set, every other null serialized engine part
    // (GameObject, Transform, widget, animator...) a child carrying it; then the object goes live.
    static T Widget<T>(GameObject go, params object[] fields) where T : MonoBehaviour
    {
        // The fields are wired while go is still inactive, and only then is it activated, so Awake
        // and OnEnable see the wired values. The caller must pass an inactive object, or the
        // component wakes as soon as AddComponent runs.
        var c = Wire(go.AddComponent<T>(), fields);
        go.SetActive(true);
        return c;
    }

    static T Wire<T>(T c, params object[] fields) where T : MonoBehaviour
    {
        Set(c, fields);
        // The named fields are set first, so they are no longer null when C_Combat.Wire fills the
        // remaining null parts from the object, and the named values stay in place.
        return C_Combat.Wire(c, c.gameObject);
    }

    static object Get(object o, string field) => SceneLoader.Get(o, field);
    /// <summary>
    /// Reads the text of a TMP_Text field. Any other field type throws InvalidCastException here.
    /// </summary>
    static string Text(object o, string field) => ((TMP_Text)Get(o, field)).text;

    // The game's opening (Player/GameWorld: managers, menus, HUD, player), run until the screen has faded in and the player acts.
    static GameWorld World()
    {
        var w = GameWorld.Build();
        // The player object gets the "Character" tag before any frame runs.
        w.player.tag = "Character";
        // Runs 180 frames of the opening, covering the fade-in mentioned above, before the test
        // acts.
        EngineLoop.Run(180);
        // Every World-based test starts with the mouse as the active device and no joystick
        // connected.
        UseController(false);
        // Errors logged during the opening are dropped, so NoErrors only answers for what the test
        // itself does.
        errors.Clear();
        return w;
    }

    /// <summary>
    /// Adds one component to a new active object, so it wakes immediately with default fields. Use
    /// Build or Widget when serialized fields must be set first.
    /// </summary>
    static T Ui<T>(string name, Transform parent = null) where T : Component => Go(name, parent).AddComponent<T>();

    // The input device as the game reads it: RewiredInputAdapter watching the mouse, keyboard and joysticks.
    static void InputDevice()
    {
        // The hosted Rewired state is reset and input is unblocked before the adapter exists, so a
        // block or a device left by an earlier test cannot hide presses.
        ReInput.HostReset();
        RewiredInputAdapter.BlockInput(false);
        Go("Rewired Input Manager").AddComponent<RewiredInputAdapter>();
        // The mouse starts at (5, 5, 0). One step lets the new adapter read the devices before the
        // test continues.
        HostInput.mousePosition = new Vector3(5, 5, 0);
        EngineLoop.Step();
    }

    // A pad plugged in and pressed, or unplugged and the mouse moved.
    static void UseController(bool pad)
    {
        // A pad is connected only when none is present, so repeated calls with true never add a
        // second joystick.
        if (pad && ReInput.controllers.joystickCount == 0) ReInput.HostConnectJoystick("Pad", "Button A");
        // ToArray copies the joystick list before any disconnect, because disconnecting changes
        // the list being enumerated.
        if (!pad) foreach (var j in ReInput.controllers.Joysticks.ToArray()) ReInput.HostDisconnectJoystick(j);
        // A pad press, or a one-unit mouse move, gives the following step fresh input from the
        // chosen device.
        if (pad) HostInput.SetButton("Button A", true); else HostInput.mousePosition += Vector3.one;
        EngineLoop.Step();
        // The button is down for a single step. With no pad connected, releasing it has no device
        // to act on.
        HostInput.SetButton("Button A", false);
    }

    [Fact]
    public void I25_SkipTimer()
    {
        Reset();
        World();
        // The skip timer comes from the opening's UI. Its canvas group and fill image are read
        // through private fields.
        var timer = GUI_SkipTimer.instance;
        var (group, fill) = ((CanvasGroup)Get(timer, "canvasGroup"), (Image)Get(timer, "fillImage"));
        float start = Time.unscaledTime;
        bool skipped = false;
        // Steps of 0.05 s, at most 120 steps (6 s). CanSkip is read before each step, and the loop
        // exits after the step that follows the first true reading.
        for (int i = 0; i < 120; i++) { skipped = timer.CanSkip(); EngineLoop.Step(0.05f); if (skipped) break; }
        Assert.True(skipped);
        // The time until skipping must fall between 2.4 and 2.7 s. At 0.05 s per step, that is 48
        // to 54 steps.
        Assert.InRange(Time.unscaledTime - start, 2.4f, 2.7f);
        Assert.Equal(1f, fill.fillAmount);
        // 30 more steps of 0.05 s (1.5 s) without a skip. By then the group has faded to 0 and is
        // deactivated, the fill has drained below 0.1, and CanSkip is false again.
        EngineLoop.Run(30, 0.05f);
        Assert.Equal(0f, group.alpha);
        Assert.False(group.gameObject.activeSelf);
        Assert.False(timer.CanSkip());
        Assert.True(fill.fillAmount < 0.1f);
        NoErrors();
    }

    [Fact]
    public void I30_ShowIfInput()
    {
        Reset();
        InputDevice();
        var icon = Go("Pad Icon");
        var text = Ui<Text>("Pad Text");
        // One input entry for the Controller type. It toggles the icon object and enables the Text
        // behaviour only while a pad is the active input.
        Build<UI_ShowIfInput>("inputData", Items(typeof(UI_ShowIfInput), "InputData",
            new object[] { "requiredInputType", RewiredInputAdapter.InputType.Controller, "gameObjects", new[] { icon }, "component", new Behaviour[] { text } }));
        // InputDevice left the mouse active, so both start hidden as soon as the widget wakes.
        Assert.False(icon.activeSelf);
        Assert.False(text.enabled);
        // Plugging in and pressing a pad shows both during the same step.
        UseController(true);
        Assert.True(icon.activeSelf);
        Assert.True(text.enabled);
        // Unplugging the pad and moving the mouse hides the icon again.
        UseController(false);
        Assert.False(icon.activeSelf);
        NoErrors();
    }

    [Fact]
    public void I31_IdleVideo()
    {
        Reset();
        var animator = Ui<Animator>("Render Texture");
        // The video object starts inactive so the handler's animator can be set before it wakes.
        // The extra step lets it finish starting before video is made available.
        var go = Go("Video", null, false);
        var video = go.AddComponent<VideoPlayer>();
        var handler = go.AddComponent<VideoPlayerHandler>();
        SceneLoader.Set(handler, "renderTextureAnimator", animator);
        go.SetActive(true);
        EngineLoop.Step();
        VideoPlayerHandler.instance.SetVideoAvailability(true);
        // After 5 * 60 frames without input, the video has not started. After 70 more frames, it
        // plays and the render texture animator's Visible is true.
        EngineLoop.Run(5 * 60);
        Assert.False(video.isPlaying);
        EngineLoop.Run(70);
        Assert.True(video.isPlaying);
        Assert.True(animator.GetBool("Visible"));
        // One frame with Space down stops the video and clears Visible in that same frame.
        HostInput.SetKey(KeyCode.Space, true);
        EngineLoop.Step();
        Assert.False(video.isPlaying);
        Assert.False(animator.GetBool("Visible"));
        NoErrors();
    }

    [Fact]
    public void I28_SelectionKeeper()
    {
        Reset();
        World();
        var low = Ui<Button>("Low");
        var top = Ui<Button>("Top");
        // Top and Top Left share height 50, and Low stays at the origin. Top Left is made
        // non-interactable, so it cannot take the selection.
        top.transform.position = new Vector3(10, 50, 0);
        var topLeft = Ui<Button>("Top Left");
        topLeft.transform.position = new Vector3(-10, 50, 0);
        topLeft.interactable = false;
        // With a pad active, 30 frames are enough for the keeper to select Top, the highest
        // interactable button.
        UseController(true);
        EngineLoop.Run(30);
        Assert.Equal(top.gameObject, EventSystem.current.currentSelectedGameObject);
        // LateSelect does not apply at once. Top is still selected 6 frames later, and Low only
        // after 10 more.
        UISelectionUtilities.instance.LateSelect(low.gameObject);
        EngineLoop.Run(6);
        Assert.Equal(top.gameObject, EventSystem.current.currentSelectedGameObject);
        EngineLoop.Run(10);
        Assert.Equal(low.gameObject, EventSystem.current.currentSelectedGameObject);
        // Returning to the mouse leaves no joystick connected for later tests.
        UseController(false);
        NoErrors();
    }

    [Fact]
    public void I18_MessageBanner()
    {
        Reset();
        World();
        var banner = UIMessageHandler.instance;
        var carrier = (RectTransform)Get(banner, "graphicCarrier");
        var normal = (TextMeshProUGUI)Get(banner, "text_normal");
        var group = (CanvasGroup)Get(banner, "alphaController");
        Assert.False(carrier.gameObject.activeSelf);
        // A normal message with duration 2 that overrides whatever is shown. Forty frames later
        // the carrier is shown, the text is set and the alpha is 1.
        UIMessageHandler.instance.WriteMessage(UIMessageHandler.MessageType.Normal, new Volume_Message.MessageSetting("Hello", 2, UIMessageHandler.WriteMode.Override));
        EngineLoop.Run(40);
        Assert.True(carrier.gameObject.activeSelf);
        Assert.Equal("Hello", normal.text);
        Assert.Equal(1f, group.alpha);
        // After 170 more frames, the message has faded to alpha 0 and the carrier is hidden again.
        EngineLoop.Run(170);
        Assert.Equal(0f, group.alpha);
        Assert.False(carrier.gameObject.activeSelf);

        var kin = (TextMeshProUGUI)Get(banner, "text_kin");
        // A kin message with duration -1 stays shown: it is still at alpha 1 after 600 frames,
        // until StopInfiniteMessage ends it.
        banner.WriteMessage(UIMessageHandler.MessageType.Kin, new Volume_Message.MessageSetting("Kin speaks", -1, UIMessageHandler.WriteMode.Override));
        EngineLoop.Run(3);
        // The kin text's parent is shown in place of the normal text's parent.
        Assert.True(kin.transform.parent.gameObject.activeSelf);
        Assert.False(normal.transform.parent.gameObject.activeSelf);
        // TextMeshPro gives each character quad four vertices, so colors32[9 * 4] is the first
        // vertex of the tenth quad. Three frames in, the first quad is visible and the tenth is
        // still transparent, so the kin text appears over time.
        var alphas = kin.textInfo.meshInfo[0].colors32;
        Assert.True(alphas[0].a > 0);
        Assert.Equal(0, alphas[9 * 4].a);
        EngineLoop.Run(600);
        Assert.Equal(1f, group.alpha);
        banner.StopInfiniteMessage();
        // Sixty frames after stopping, the carrier is hidden.
        EngineLoop.Run(60);
        Assert.False(carrier.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void I21_KinMessageBoard()
    {
        Reset();
        World();
        var board = GUI_KinMessageBoard.instance;
        var (text, animator) = ((TextMeshProUGUI)Get(board, "messageText"), board.GetComponent<Animator>());
        // WriteMessage moves the board's animator to Show within the call, before any frame runs.
        board.WriteMessage("Hi, there.");
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Show"));
        Assert.True(board.isWritingMessage);
        // Characters are revealed over time: 2 are visible after 6 frames and 3 after 36, while
        // writing continues.
        EngineLoop.Run(6);
        Assert.Equal(2, text.maxVisibleCharacters);
        EngineLoop.Run(30);
        Assert.Equal(3, text.maxVisibleCharacters);
        Assert.True(board.isWritingMessage);
        // Accelerating ends the writing within 2 frames. All 10 characters of "Hi, there." are
        // visible, and every vertex is fully opaque.
        board.AccelerateTextScroll();
        EngineLoop.Run(2);
        Assert.False(board.isWritingMessage);
        Assert.Equal(10, text.maxVisibleCharacters);
        Assert.All(text.textInfo.meshInfo[0].colors32, c => Assert.Equal(255, c.a));
        // ClearMessage moves the animator to Hide in the same call.
        board.ClearMessage();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Hide"));
        NoErrors();
    }

    [Fact]
    public void I13_LegacySettings()
    {
        Reset();
        FreshData();
        // A volume saved to PlayerPrefs before the manager wakes, as a saved setting from an
        // earlier run.
        PlayerPrefs.SetFloat("masterVol", -10);
        var mixer = new UnityEngine.Audio.AudioMixer();
        var slider = Ui<Slider>("Master Slider");
        var audio = Build<AudioVolumeManager>("masterMixer", mixer, "parameterNames", new System.Collections.Generic.List<string> { "masterVol" },
            "sliders", new System.Collections.Generic.List<Slider> { slider });
        // The slider's change event calls SetVolume(0) whatever value it carries. The parameter
        // list and the slider list each hold one entry.
        slider.onValueChanged.AddPersistentListener(v => audio.SetVolume(0));
        // On the first step, the manager loads -10 from PlayerPrefs into both the mixer and the
        // slider.
        EngineLoop.Step();
        Assert.True(mixer.GetFloat("masterVol", out var vol) && vol == -10 && slider.value == -10);
        // Setting the slider raises onValueChanged at once, so the mixer holds -20 without a frame
        // passing.
        slider.value = -20;
        Assert.True(mixer.GetFloat("masterVol", out vol) && vol == -20);
        // Disabling the manager writes the current -20 back to PlayerPrefs.
        audio.gameObject.SetActive(false);
        Assert.Equal(-20, PlayerPrefs.GetFloat("masterVol"));

        var tabs = new System.Collections.Generic.List<GameObject> { Go("Audio"), Go("Video"), Go("Controls") };
        var options = Build<OptionsManager>("option_tabs", tabs);
        EngineLoop.Step();
        // Opening tab 2 leaves only Controls active.
        options.ChangeActiveTab(2);
        Assert.Equal(new[] { false, false, true }, tabs.Select(t => t.activeSelf));

        var dropdown = Ui<TMP_Dropdown>("Resolution");
        var vsync = Ui<Toggle>("VSync");
        var window = Build<WindowSettingManager>("resolutionDropdown", dropdown, "fullScreenToggle", Ui<Toggle>("Full Screen"), "vsyncToggle", vsync);
        dropdown.onValueChanged.AddPersistentListener(v => window.ChangeVideoResolution());
        vsync.onValueChanged.AddPersistentListener(v => window.SetVSync());
        EngineLoop.Step();
        // Setting 1, then 0, makes the dropdown raise its change event for 0. Setting the value it
        // already holds raises no event.
        dropdown.value = 1;
        dropdown.value = 0;
        // Clicking VSync toggles it and calls SetVSync. After apply, vSyncCount is 0.
        EventSystemHost.Click(vsync.gameObject);
        // Applying resolution option 0 gives a width of 1280 in full screen.
        window.OnApply();
        Assert.Equal(1280, Screen.width);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.True(Screen.fullScreen);
        // Screen state outlives this test, so the resolution is set back to 1920 by 1080 in full
        // screen.
        Screen.SetResolution(1920, 1080, true);

        var quality = Ui<TMP_Dropdown>("Quality");
        var basic = Build<BasicSettingsManager>("brightnessSlider", Ui<Slider>("Brightness"), "qualityPresetsDropdown", quality);
        quality.onValueChanged.AddPersistentListener(v => basic.ChangeQualitySetting());
        // Entry 0 is "Custom" as soon as the manager is built. Choosing value 3 sets quality level
        // 2.
        Assert.Equal("Custom", quality.options[0].text);
        quality.value = 3;
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        // The quality level is set back to 5 for later tests.
        QualitySettings.SetQualityLevel(5);
        NoErrors();
    }

    [Fact]
    public void I29_ButtonSoundEvent()
    {
        Reset();
        var sounds = Params().getSoundParameters;
        // The prefab carries the EventTrigger entry that counts how many times the sound plays.
        var prefab = EngineLoop.CreatePrefab("Button Sound Events");
        var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        int played = 0;
        entry.callback.AddPersistentListener(d => played++);
        prefab.AddComponent<EventTrigger>().triggers.Add(entry);
        // The sound parameters map the ButtonNormal type to that prefab, as the parameters asset
        // holds it.
        SceneLoader.Set(sounds, "interactionSoundEventsReferences", Items(typeof(GlobalParameters.SoundParameters), "InteractionSoundEventsReference",
            new object[] { "type", GUI_InteractionSoundEvent.SoundType.ButtonNormal, "prefabReference", prefab }));
        Ui<EventSystem>("EventSystem");
        var button = Ui<Button>("Button");
        // After one step, the button carries an EventTrigger whose only entry is the prefab's own
        // Entry instance.
        button.gameObject.AddComponent<GUI_InteractionSoundEvent>();
        EngineLoop.Step();
        Assert.Equal(entry, button.GetComponent<EventTrigger>().triggers.Single());
        // The pointer entering the button selects it and fires the entry once.
        EventSystemHost.PointerEnter(button.gameObject);
        Assert.Equal(button.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Equal(1, played);
        NoErrors();
    }

    [Fact]
    public void I14_KeybindRemapping()
    {
        Reset();
        World();
        // Passing true includes inactive objects, so the mapper is found while its menu is closed.
        var mapper = UnityEngine.Object.FindObjectOfType<GUI_Menu_ControlMapper>(true);
        var rows = (GUI_Menu_ControlMapper_ActionInputButton[])Get(mapper, "allKeybindsButtons");
        var (selector, warning) = ((GameObject)Get(mapper, "keybindSelector"), (GameObject)Get(mapper, "duplicateBindingWarning"));
        // Settings opens the options, and panel 0 shows the key bindings. Two frames let the rows
        // fill in.
        Press("Settings");
        GUI_Menu_OptionsHandler.instance.OpenPanel(0);
        EngineLoop.Run(2);
        var jumpText = (TextMeshProUGUI)Get(rows[0], "inputNameText");
        // Row 0 is Jump, bound to Space by default, and no duplicate warning is shown.
        Assert.Equal("Space", jumpText.text);
        Assert.False(warning.activeSelf);

        // Clicking a row opens the selector titled with its action. Holding F for 3 frames rebinds
        // Jump to F and closes the selector.
        EventSystemHost.Click(rows[0].gameObject);
        Assert.True(selector.activeSelf);
        Assert.Equal("Jump", Text(mapper, "keybindSelector_actionName"));
        HostInput.SetKey(KeyCode.F, true);
        EngineLoop.Run(3);
        HostInput.SetKey(KeyCode.F, false);
        Assert.Equal("F", jumpText.text);
        Assert.False(selector.activeSelf);

        // Ten frames pass before the next row is clicked.
        EngineLoop.Run(10);
        EventSystemHost.Click(rows[1].gameObject);
        // Binding F to row 1 as well shows the duplicate warning, since two actions now share F.
        HostInput.SetKey(KeyCode.F, true);
        EngineLoop.Run(3);
        HostInput.SetKey(KeyCode.F, false);
        Assert.Equal("F", Text(rows[1], "inputNameText"));
        Assert.True(warning.activeSelf);

        // RestoreDefaults puts Space back on Jump within the call.
        mapper.RestoreDefaults();
        Assert.Equal("Space", jumpText.text);
        // Save writes Rewired_UserData.txt under the persistent data path. The file is deleted so
        // later tests do not load these bindings.
        mapper.Save();
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "Rewired_UserData.txt")));
        System.IO.File.Delete(System.IO.Path.Combine(Application.persistentDataPath, "Rewired_UserData.txt"));
        NoErrors();
    }

    [Fact]
    public void I26_SaveSlotFrame()
    {
        Reset();
        // Builds the main menu scene instead of the game.
        GameWorld.Build(null, "Main Menu Scene");
        var go = GameObject.Find("Frame 1");
        var frame = go.GetComponent<MainMenu_CharacterSelection_Frame>();
        // An unfilled slot shows isEmptryCarrier and starts selected.
        Assert.True(((GameObject)Get(frame, "isEmptryCarrier")).activeSelf);
        Assert.True(((GameObject)Get(frame, "onSelectedGraphic")).activeSelf);

        // The test expects play time 3720 to read "1 hour, 2 minutes" (3720 / 60 = 62 minutes). An
        // empty area shows "First Area".
        frame.SetCharacterInfo(0, 5, "", null, 3720, "slot0");
        Assert.True(((GameObject)Get(frame, "isFilledCarrier")).activeSelf);
        Assert.Equal("Level 5", Text(frame, "levelText"));
        Assert.Equal("First Area", Text(frame, "areaText"));
        Assert.Equal("1 hour, 2 minutes", Text(frame, "playTimeText"));
        // Submit on the selected slot stores its file name at once, and the next step loads the
        // Game scene.
        Press("Submit");
        Assert.Equal("slot0", SyncHandler.currentCharacterFileName);
        EngineLoop.Step();
        Assert.Equal("Game", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // The static slot name is cleared so later tests do not continue slot0.
        SyncHandler.currentCharacterFileName = "";
        NoErrors();
    }

    [Fact]
    public void I15_HelpPages()
    {
        Reset();
        InputDevice();
        // Fresh player data means no talent is learned.
        FreshPlayerData();
        Params();
        var prefabs = new[] { EngineLoop.CreatePrefab("Help Jump"), EngineLoop.CreatePrefab("Help Dash"), EngineLoop.CreatePrefab("Help Absorb") };
        var go = Go("Help", null, false);
        var carrier = Go("Carrier", go.transform).transform;
        var text = Ui<TextMeshProUGUI>("Pages", go.transform);
        // The third help item requires a talent that is never learned, so only two pages count,
        // and the first page reads "1/2".
        Set(go.AddComponent<GUI_Menu_HelpMenu>(), "helpItems", Items(typeof(GUI_Menu_HelpMenu), "HelpItem", new object[] { "interactiveMessagePrefab", prefabs[0] },
            new object[] { "interactiveMessagePrefab", prefabs[1] }, new object[] { "interactiveMessagePrefab", prefabs[2], "requiredTalent", ScriptableObject.CreateInstance<Data_Talent>() }),
            "helpItemCarrier", carrier, "pagesText", text, "nextPageButton", Go("Next", go.transform).AddComponent<RectTransform>(), "lastPageButton", Go("Last", go.transform).AddComponent<RectTransform>());
        go.SetActive(true);
        Assert.Equal("1/2", text.text);
        // Only the current page's prefab is instantiated in the carrier.
        Assert.Equal("Help Jump(Clone)", carrier.Cast<Transform>().Single().name);
        // Ten frames pass before NextCategory shows page 2, swapping in the Dash clone.
        EngineLoop.Run(10);
        Press("NextCategory");
        Assert.Equal("2/2", text.text);
        Assert.Equal("Help Dash(Clone)", carrier.Cast<Transform>().Single().name);
        NoErrors();
    }

    [Fact]
    public void I9_TalentTree()
    {
        Reset();
        World();
        var handler = GUI_Menu_TreeHandler.instance;
        var talents = new[] { Talent("Lurker"), Talent("Crawler"), Talent("Mother") };
        // Each node sits under the tree handler with its talent and three child parts, all set
        // before the menu is opened.
        var nodes = talents.Select(t =>
        {
            var node = Set(Go("Node", handler.transform).AddComponent<GUI_Menu_Tree_Talent>(), "talent", t);
            foreach (var f in new[] { "graphicCarrier", "status_inProgress", "status_learned" }) Set(node, f, Go(f, node.transform));
            return node;
        }).ToArray();
        GameObject Part(int i, string f) => (GameObject)Get(nodes[i], f);
        // Node 0 has rank 0 learned. Node 1's family has been absorbed once, so it is in progress.
        // Node 2 is untouched, so its graphic stays hidden.
        PlayerData_Talents.instance.SetTalentRank(talents[0], 0);
        PlayerData_Hunt.instance.SetAbsorbCount(talents[1].getUnlockedByFamily, 1);
        Press("TalentTree");
        Assert.True(Part(0, "status_learned").activeSelf);
        Assert.True(Part(1, "status_inProgress").activeSelf && !Part(1, "status_learned").activeSelf);
        Assert.False(Part(2, "graphicCarrier").activeSelf);
        var name = (TextMeshProUGUI)Get(handler, "talentNameText");
        // Selecting the in-progress node shows "???" as its name. Clearing the selection empties
        // the name.
        EventSystemHost.Select(nodes[1].gameObject);
        Assert.Equal("???", name.text);
        EventSystemHost.Select(null);
        Assert.Equal("", name.text);
        // Learning node 1 while the menu is open updates its status at once.
        PlayerData_Talents.instance.SetTalentRank(talents[1], 0);
        Assert.True(Part(1, "status_learned").activeSelf);
        // Node 2 is learned while the menu is closed. It shows after reopening, 30 frames later.
        GUI_ControlPanel.instance.CloseMenu();
        PlayerData_Talents.instance.SetTalentRank(talents[2], 0);
        EngineLoop.Run(30);
        Press("TalentTree");
        Assert.True(Part(2, "graphicCarrier").activeSelf && Part(2, "status_learned").activeSelf);
        NoErrors();
    }

    [Fact]
    public void I7_GrowHuntFrame()
    {
        Reset();
        NewGame();
        Terms("Family/Lurker", "Lurker");
        var talent = Talent("Lurker", 3, "Family/Lurker");
        // Rank index 0 is learned, so the next rank, index 1, costs 2 hunt points. With 5 points,
        // the cost reads "2" in the can-upgrade yellow, and one of three rank images is acquired.
        PlayerData_Talents.instance.SetTalentRank(talent, 0);
        PlayerData_Hunt.instance.ModifyHuntPoints(5);
        var go = Go("Hunt Frame", null, false);
        var animator = go.AddComponent<Animator>();
        var frame = go.AddComponent<GUI_Menu_Grow_HuntFrame>();
        foreach (var f in new[] { "graphicCarrier", "slotGraphic", "isHighlightedGameObject", "upgradeCarrier", "isFinishedCarrier", "inProgressCarrier" }) Set(frame, f, Go(f, go.transform));
        foreach (var f in new[] { "nameText", "bonusText", "upgradeCostText" }) Set(frame, f, Ui<TextMeshProUGUI>(f, go.transform));
        var ranks = new[] { Ui<Image>("Rank 1", go.transform), Ui<Image>("Rank 2", go.transform), Ui<Image>("Rank 3", go.transform) };
        // Two separate sprites, so acquired and missing rank images can be told apart.
        var (got, missing) = (Sprite.Create(null, default, default), Sprite.Create(null, default, default));
        Set(frame, "talentIconImage", Ui<Image>("Icon", go.transform), "rankImages", ranks, "rankSprite_aquired", got, "rankSprite_notAquired", missing, "upgradeTextColor_canUpgrade", Color.yellow);
        go.SetActive(true);
        frame.SetTalent(talent);
        Assert.Equal("Lurker", Text(frame, "nameText"));
        var cost = (TextMeshProUGUI)Get(frame, "upgradeCostText");
        Assert.Equal("2", cost.text);
        Assert.Equal(Color.yellow, cost.color);
        Assert.Equal(new[] { got, missing, missing }, ranks.Select(r => r.sprite));
        // Clicking the frame plays the animator's Press state.
        EventSystemHost.Click(go);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Press"));
        NoErrors();
    }

    [Fact]
    public void I22_LootToasts()
    {
        Reset();
        NewGame();
        Terms("Item/Ore", "Alluring Ore", "Family/Lurker", "Lurker");
        var handler = Go("Loot Handler", null, false);
        var slots = Enumerable.Range(0, 3).Select(i =>
        {
            var slot = Go("Message " + i, handler.transform);
            slot.AddComponent<CanvasGroup>();
            var m = slot.AddComponent<UILootAquiredMessage>();
            foreach (var f in new[] { "itemName", "quantityAmount" }) Set(m, f, Ui<TextMeshProUGUI>(f, slot.transform));
            foreach (var f in new[] { "itemIcon", "huntIcon", "catagoryIcon" }) Set(m, f, Ui<Image>(f, slot.transform));
            return Set(m, "huntCarrier", Go("Hunt", slot.transform), "isSpecialCarrier", Go("Special", slot.transform));
        }).ToArray();
        // The handler is added after its three message slots exist, and all of them wake together.
        handler.AddComponent<UILootAquiredHandler>();
        handler.SetActive(true);
        EngineLoop.Run(2);
        var ore = ScriptableObject.CreateInstance<Data_Item_Stackable>();
        SceneLoader.Set(ore, "nameTerm", "Item/Ore");
        // Giving 2 ore shows exactly one slot, with a 7-second lifetime and the quantity "x2".
        PlayerData_Inventory.instance.GiveItem(ore, 2);
        var shown = slots.Single(m => m.getLifetime > 0);
        Assert.Equal("Alluring Ore", Text(shown, "itemName"));
        Assert.Equal("x2", Text(shown, "quantityAmount"));
        Assert.Equal(7f, shown.getLifetime);
        // The toast is still fully opaque after 60 frames and is hidden after 8 * 60 more.
        EngineLoop.Run(60);
        Assert.Equal(1f, shown.GetComponent<CanvasGroup>().alpha);
        EngineLoop.Run(8 * 60);
        Assert.False(shown.gameObject.activeSelf);

        // A one-rank talent needing 3 hunts. One absorb shows a toast reading "Lurker: 1 / 3".
        var talent = Talent("Lurker", 1, "Family/Lurker");
        SceneLoader.Set(talent, "huntsRequired", 3);
        PlayerData_Hunt.instance.IncreaseAbsorbCount(talent.getUnlockedByFamily);
        Assert.Contains(slots, m => m.gameObject.activeSelf && Text(m, "itemName") == "Lurker: 1 / 3");
        NoErrors();
    }

    [Fact]
    public void I10_Bestiary()
    {
        Reset();
        var families = new[] { Family("Lurker", "Family/A"), Family("Crawler"), Family("Mother") };
        SceneLoader.Set(families[0], "descTerm", "Family/A/Desc");
        // The family profiles the bestiary loads by path as the scene wakes it.
        for (int i = 0; i < 3; i++) Resources.Register("Profiles/Family/" + i, families[i]);
        World();
        Terms("Family/A", "Lurker", "Family/A/Desc", "Lurks.");
        // Met in one frame, last first: the first meeting takes the play time so far (getTotalPlayTime counts from its last call), the others none.
        foreach (var f in families.Reverse()) PlayerData_Hunt.instance.ExposeFamily(f);
        // The hunt points set here show as "4" when the menu opens.
        PlayerData_Hunt.instance.ModifyHuntPoints(4);
        var bestiary = GUI_Menu_BestiaryHandler.instance;
        var frames = (GUI_Menu_Bestiary_FamilyFrame[])Get(bestiary, "familyFrames");
        Press("TalentTree");
        // Four frames: the three met families are shown and the fourth stays empty.
        Assert.Equal(new[] { true, true, true, false }, frames.Select(f => ((GameObject)Get(f, "graphicCarrier")).activeSelf));
        Assert.Equal("4", Text(bestiary, "huntPointsText"));
        // After 20 frames, the first frame is selected and its name and description come from the
        // terms. Showing it clears its notification, while the second family's is still pending.
        EngineLoop.Run(20);
        Assert.Equal(frames[0].gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Equal("Lurker", Text(bestiary, "familyNameText"));
        Assert.Equal("Lurks.", Text(bestiary, "familyDescText"));
        Assert.False(PlayerData_Hunt.instance.GetIsShowingNotification(families[0]));
        Assert.True(PlayerData_Hunt.instance.GetIsShowingNotification(families[1]));
        // Panel 2 shows the boss carrier in place of the bestiary.
        bestiary.SetPanel(2);
        Assert.True(((GameObject)Get(bestiary, "panelCarrier_boss")).activeSelf);
        Assert.False(((GameObject)Get(bestiary, "panelCarrier_bestiary")).activeSelf);
        NoErrors();
    }

    [Fact]
    public void I1_ControlPanel()
    {
        Reset();
        World();
        var panel = GUI_ControlPanel.instance;
        // Takes the first enabled object of each panel's data, one per panel, to tell which panel
        // is open.
        var panels = ((Array)Get(panel, "panelDatas")).Cast<object>().Select(d => ((GameObject[])Get(d, "enabledGameObjects"))[0]).ToArray();
        bool? paused = null;
        panel.delegate_onGamePause += p => paused = p;
        // Map pauses the game (timeScale 0), raises the pause delegate with true and opens panel
        // index 2 of the four.
        Press("Map");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(paused == true && GUI_ControlPanel.getGameIsPaused && panel.getIsMenuOpen);
        Assert.Equal(new[] { false, false, true, false }, panels.Select(p => p.activeSelf));
        // MenuPanelNext moves to panel index 3.
        Press("MenuPanelNext");
        Assert.Equal(new[] { false, false, false, true }, panels.Select(p => p.activeSelf));
        // Closing restores timeScale 1 and raises the delegate with false.
        panel.CloseMenu();
        Assert.Equal(1f, Time.timeScale);
        Assert.True(paused == false && !GUI_ControlPanel.getGameIsPaused && !panel.getIsMenuOpen);
        EngineLoop.Run(30);
        // After 30 frames, with blockMenuOpen set, Inventory opens nothing.
        panel.blockMenuOpen = true;
        Press("Inventory");
        Assert.False(panel.getIsMenuOpen);
        NoErrors();
    }

    static OptionItem Option(OptionType type, string value, Selectable control, Action<OptionItem> apply)
    {
        // The OptionItem goes on the control's own object, with its type and the default value as
        // a string.
        var item = control.gameObject.AddComponent<OptionItem>();
        item.type1 = type;
        item.defaultValue = value;
        // A Slider or Toggle goes in its own field. Any other control is cast to TMP_Dropdown, and
        // a different type throws InvalidCastException.
        if (control is Slider s) item.slider1 = s; else if (control is Toggle t) item.toggle1 = t; else item.dropdown1 = (TMP_Dropdown)control;
        ((OptionItem.OptionEvent)Get(item, "onApply")).AddPersistentListener(i => apply(i));
        return item;
    }

    [Fact]
    public void I12_GameOptions()
    {
        Reset();
        FreshData();
        InputDevice();
        // The test options menu is enabled in the parameters asset.
        SceneLoader.Set(Params(), "generalToggles", new GlobalParameters.GeneralToggles { enableTestOptionsMenu = true });
        Terms("UI/Yes", "Yes");
        // A French term is added so the language switch can be seen.
        I2.Loc.LocalizationManager.AddTerm("French", "UI/Yes", "Oui");
        var handler = Widget<GameHandler>(Go("Game Handler", null, false));
        // The apply lambdas capture this variable, not its current null value, so they reach
        // GameOptions once it is assigned below.
        GameOptions options = null;
        var fps = Ui<TMP_Dropdown>("FPS");
        // The FPS dropdown holds "60", matching that item's default.
        fps.AddOptions(new System.Collections.Generic.List<string> { "Unlimited", "30", "60" });
        var languages = Ui<TMP_Dropdown>("Language");
        var items = new System.Collections.Generic.List<OptionItem> {
            Option(OptionType.Audio, "0.5", Ui<Slider>("Master Volume"), i => options.SetAudioGlobalVolume(i)),
            Option(OptionType.UI, "False", Ui<Toggle>("Vibrations"), i => options.SetUIControllerVibrations(i)),
            Option(OptionType.Graphics, "60", fps, i => options.SetGFXFpsLimit(i)),
            Option(OptionType.UI, "French", languages, i => options.SetUILanguage(i)) };
        var mixer = new UnityEngine.Audio.AudioMixer();
        options = Widget<GameOptions>(Go("Options", null, false), "optionsList", items, "Forms", new System.Collections.Generic.List<Transform> { Go("Form").transform },
            "mainMixer", mixer, "LanguagesList", languages);
        Widget<GUI_ControlPanel>(Go("Menu", null, false), "gameOptions", options);
        // Two frames after waking, options.ini holds the defaults. Each is applied: vibrations
        // off, 60 fps, French.
        EngineLoop.Run(2);
        // The path is joined with a backslash, as the file is written there.
        var ini = System.IO.File.ReadAllText(Application.dataPath + "\\options.ini");
        Assert.Contains("[UI]", ini);
        Assert.Contains("[Graphics]\nFPS-Dropdown=60", ini.Replace("\r", ""));
        Assert.Contains("[Audio]\nMaster Volume-Bar=0.5000", ini.Replace("\r", ""));
        // The 0.5 volume reaches the mixer in decibels: 20 × log10(0.5) ≈ -6.0206.
        Assert.True(mixer.GetFloat("masterVol", out var vol) && Math.Abs(vol - 20 * Math.Log10(0.5)) < 1e-4);
        Assert.False(GameSettings.controllerVibrations);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal("French", I2.Loc.LocalizationManager.CurrentLanguage);

        var menus = new[] { Go("Menu 0"), Go("Menu 1") };
        var panels = new[] { Go("Panel 0"), Go("Panel 1") };
        var nav = Widget<GUI_Menu_OptionsHandler>(Go("Options Menu", null, false), "menus", menus, "panels", panels);
        // The test options button starts hidden.
        Assert.False(((GameObject)Get(nav, "testOptionsButton")).activeSelf);
        // Opening menu 1, then panel 1, leaves only the panel shown.
        nav.OpenMenu(1);
        nav.OpenPanel(1);
        Assert.True(panels[1].activeSelf && !menus[0].activeSelf && !menus[1].activeSelf);
        // Each Cancel steps back one level: panel 1 to menu 1, then menu 1 to menu 0.
        Press("Cancel");
        Assert.True(menus[1].activeSelf && !panels[1].activeSelf);
        Press("Cancel");
        Assert.True(menus[0].activeSelf && !menus[1].activeSelf);
        // Options are destroyed and the static language, frame rate and vibration settings
        // restored for later tests.
        UnityEngine.Object.DestroyImmediate(options.gameObject);
        I2.Loc.LocalizationManager.CurrentLanguage = "English";
        Application.targetFrameRate = -1;
        GameSettings.controllerVibrations = true;

        // The start's options are live, so when the player quits they write the player's settings to options.ini.
        EngineLoop.Reset();
        // A full start. The ini is deleted, so the file seen after Quit was written on quitting.
        GameWorld.Build();
        var path = Application.dataPath + "\\options.ini";
        System.IO.File.Delete(path);
        EngineLoop.Quit();
        Assert.True(System.IO.File.Exists(path));
        NoErrors();
    }

    [Fact]
    public void I5_ScreenFade()
    {
        Reset();
        var go = Go("Fade Screen", null, false);
        var animator = go.AddComponent<Animator>();
        var fade = Widget<GUI_FadeScreenHandler>(go, "screenFadeAnimator", animator);
        var (loading, tooltip) = ((GameObject)Get(fade, "loadingIndicator"), (GameObject)Get(fade, "savingTooltip"));
        // The static counter is 0 before the fade, so the saving tooltip is shown. It is set to -1
        // again at the end.
        GUI_FadeScreenHandler.didShowSavingTooltip = 0;
        // The speed argument, 2, becomes the animator speed. Both indicators show and the screen
        // counts as faded out.
        GUI_FadeScreenHandler.instance.FadeScreenOut(false, 2);
        Assert.Equal(2f, animator.speed);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Fade Out"));
        Assert.True(loading.activeSelf && tooltip.activeSelf && fade.getIsFadedOut);
        fade.FadeScreenIn();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Fade In"));
        // After FadeScreenIn, the screen still counts as faded out after 50 frames, but no longer
        // after 20 more.
        EngineLoop.Run(50);
        Assert.True(fade.getIsFadedOut);
        EngineLoop.Run(20);
        Assert.False(fade.getIsFadedOut);
        fade.FadeScreenToBlack();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Fade To Black"));
        // Two calls with true, 1 and false show neither the loading indicator nor the tooltip.
        fade.FadeScreenOut(true, 1, false);
        fade.FadeScreenOut(true, 1, false);
        Assert.False(loading.activeSelf || tooltip.activeSelf);
        GUI_FadeScreenHandler.didShowSavingTooltip = -1;
        NoErrors();
    }

    [Fact]
    public void I3_HudAndAreaTitle()
    {
        Reset();
        Terms("AreaTitle/Cavity", "The Cavity");
        var world = World();
        var gui = GUIHandler.instance;
        var hud = (CanvasGroup)Get(gui, "baseHudCG");
        bool? shown = null;
        gui.delegate_OnHudToggle += v => shown = v;
        // An immediate fade-out sets alpha to 0 at once, blocks menu opening and raises the
        // delegate with false.
        gui.FadeHudOut(true);
        Assert.True(hud.alpha == 0 && GUI_ControlPanel.instance.blockMenuOpen && shown == false);
        // A non-immediate fade-in is about half way (0.45 to 0.55) after 30 frames, and menus are
        // unblocked.
        gui.FadeHudIn(false);
        EngineLoop.Run(30);
        Assert.InRange(hud.alpha, 0.45f, 0.55f);
        Assert.True(shown == true && !GUI_ControlPanel.instance.blockMenuOpen);

        // The area title stores its term as visited and current, sets the global flag named after
        // the translated text, and plays Show.
        gui.ShowAreaTitle("AreaTitle/Cavity", true);
        EngineLoop.Step();
        var title = (Animator)Get(gui, "areaTitleAnim");
        Assert.Equal("The Cavity", Text(gui, "areaTitleText"));
        Assert.Contains("AreaTitle/Cavity", SyncHandler.getGeneralData.visitedAreaNameTerms);
        Assert.Equal("AreaTitle/Cavity", SyncHandler.getGeneralData.currentAreaNameTerm);
        Assert.Equal(1, SyncHandler.GetGlobalFlagValue("Displayed Area: The Cavity"));
        Assert.True(title.GetCurrentAnimatorStateInfo(0).IsName("Show"));
        // The title moves to Hide after 7 * 60 + 5 frames.
        EngineLoop.Run(7 * 60 + 5);
        Assert.True(title.GetCurrentAnimatorStateInfo(0).IsName("Hide"));

        // 25 damage plays the combat HUD's Shake, with power equal to the damage divided by the
        // player's maximum hit points.
        world.player.getDelegates.delegate_combat_onDamageTaken(25);
        var combat = (Animator)Get(gui, "combatHudAnimator");
        Assert.True(combat.GetCurrentAnimatorStateInfo(0).IsName("Shake"));
        Assert.Equal(25 / world.player.getCharacterData.maximumHitPoints, combat.GetFloat("Shake Power"));
        NoErrors();
    }

    static T Volume<T>(Vector3 at, params object[] fields) where T : Volume_Base
    {
        // Inactive until the fields are set. The trigger box is 2 by 4 by 4 around at, so the
        // player is inside only when moved to it.
        var go = Go(typeof(T).Name, null, false);
        go.transform.position = at;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2, 4, 4);
        var v = Set(go.AddComponent<T>(), fields);
        go.SetActive(true);
        return v;
    }

    [Fact]
    public void I4_HudVolumes()
    {
        Reset();
        Terms("AreaTitle/Hub", "The Hub");
        var player = World().player.transform;
        var home = player.position;
        var hud = (CanvasGroup)Get(GUIHandler.instance, "baseHudCG");
        // Hide volume 10 units right and 1 up. The area title volume is placed 10 left.
        var hide = Volume<Volume_ToggleUi>(home + new Vector3(10, 1, 0));
        Volume<Volume_AreaTitle>(home + new Vector3(-10, 1, 0), "areaNameTerm", "AreaTitle/Hub");
        // Within 3 frames of entering the hide volume, the HUD alpha is 0.
        player.position = home + Vector3.right * 10;
        EngineLoop.Run(3);
        Assert.Equal(0f, hud.alpha);
        player.position = home;
        // Back home, the HUD returns to alpha 1 within 40 frames.
        EngineLoop.Run(40);
        Assert.Equal(1f, hud.alpha);
        // Entering the area title volume sets the current area term and the title text within 3
        // frames.
        player.position = home + Vector3.left * 10;
        EngineLoop.Run(3);
        Assert.Equal("AreaTitle/Hub", SyncHandler.getGeneralData.currentAreaNameTerm);
        Assert.Equal("The Hub", Text(GUIHandler.instance, "areaTitleText"));
        NoErrors();
    }

    [Fact]
    public void I2_PlayerHud()
    {
        Reset();
        var world = World();
        var hud = UI_PlayerHud.instance;
        var attributes = Character_CustomModule_PlayerAttributesHandler.instance;
        var data = world.player.getCharacterData;
        var hp = ((UI_PlayerHud.Bar[])Get(hud, "guiBars"))[0];
        // With 40 hit points missing, the fill width reads -40 with no frame passing.
        data.currentHitPoints = data.maximumHitPoints - 40;
        Assert.Equal(-40f, ((RectTransform)Get(hp, "barFill")).sizeDelta.x);
        var delta = (RectTransform)Get(hp, "barDelta");
        // The delta bar lags. After 60 frames it has not moved from its first value (above -40),
        // and after 180 more it matches -40.
        var before = delta.sizeDelta.x;
        EngineLoop.Run(60);
        Assert.True(before > -40 && delta.sizeDelta.x == before);
        EngineLoop.Run(180);
        Assert.Equal(-40f, delta.sizeDelta.x);
        // A predicted heal of 20 sets the predicted fill to -20.
        hud.SetPredictedHeal("Regen", 20);
        Assert.Equal(-20f, ((RectTransform)Get(hud, "predictedHpBarFill")).sizeDelta.x);

        var partial = Sprite.Create(null, default, default);
        SceneLoader.Set(hud, "breath_graphic_inner_partial", partial);
        // Breath 1.5 shows the partial inner sprite. The fill must equal (1.5 + 0.114) / 3.114 ×
        // 0.81 ≈ 0.4198 to four places.
        attributes.breath = 1.5f;
        EngineLoop.Run(90);
        var inner = (Image)Get(hud, "breath_innerMeter");
        Assert.True(inner.gameObject.activeSelf && inner.sprite == partial);
        Assert.Equal((1.5f + 0.114f) / 3.114f * 0.81f, inner.fillAmount, 4);

        C_Combat.Acquire(hud, "ardorTalentRequired"); // the start's
        Assert.True(((GameObject)Get(hud, "ardorCarrier")).activeSelf);
        Assert.Equal("+10", Text(hud, "ardor_gainText"));
        // Seventy frames clear the previous gain, so 5 more ardor shows "+5", and the count reads
        // 10 + 5 = 15.
        EngineLoop.Run(70);
        attributes.ardor += 5;
        Assert.Equal("+5", Text(hud, "ardor_gainText"));
        Assert.Equal("15", Text(hud, "ardor_countText"));
        // In test mode, after 31 frames, the coordinates read as rounded x and y joined by " , ".
        GameHandler.instance.testMode = true;
        EngineLoop.Run(31);
        var at = world.player.transform.position;
        Assert.Equal(Mathf.RoundToInt(at.x) + " , " + Mathf.RoundToInt(at.y), Text(hud, "playerCoordsText"));
        GameHandler.instance.testMode = false;

        var tabs = Widget<UI_WeaponTabsHandler>(Go("Weapon Tabs", null, false));
        EngineLoop.Step();
        var sword = ScriptableObject.CreateInstance<Data_Item_Equipable_Weapon_Melee>();
        var inventory = PlayerData_Inventory.instance;
        // Equipping the sword in the second weapon slot shows its icon and plays the swap effect.
        inventory.getEquippedItems.EquipItem(inventory.GiveItem(sword), PlayerData_Inventory.EquipmentSlot.SecondWeapon);
        Assert.True(((Image)Get(tabs, "secondWeaponIcon")).gameObject.activeSelf);
        Assert.True(((Animator)Get(tabs, "secondWeaponSwapEffect")).GetCurrentAnimatorStateInfo(0).IsName("Play"));
        NoErrors();
    }

    [Fact]
    public void I24_ControllerDisconnectedWarning()
    {
        Reset();
        var world = World();
        // The disconnected-controller warning is switched on in the world's parameters.
        SceneLoader.Set(world.parameters, "generalToggles", new GlobalParameters.GeneralToggles { isControllerDisconnectedWarningActive = true });
        Ui<EventSystem>("EventSystem");
        var warning = Widget<GUI_ControllerDisconnectedWarning>(Go("Controller Warning", null, false));
        var graphic = (GameObject)Get(warning, "warningGraphic");
        // With a pad plugged in, no warning is shown. Thirty frames pass before it is unplugged.
        UseController(true);
        Assert.False(GUI_ControllerDisconnectedWarning.getIsWarningActive || graphic.activeSelf);
        EngineLoop.Run(30);
        // The cursor is hidden first, so the test can see the warning show it.
        Cursor.visible = false;
        // Unplugging raises the warning, shows its graphic and the cursor, and opens the menu.
        UseController(false);
        Assert.True(GUI_ControllerDisconnectedWarning.getIsWarningActive && graphic.activeSelf && Cursor.visible);
        Assert.True(GUI_ControlPanel.instance.getIsMenuOpen);
        // While the warning is up, the Map axis reads 0 even when held.
        HostInput.SetAxis("Map", 1);
        EngineLoop.Step();
        Assert.Equal(0f, RewiredInputAdapter.GetAxis("Map"));
        HostInput.SetAxis("Map", 0);
        // Plugging a pad back clears the warning.
        UseController(true);
        Assert.False(GUI_ControllerDisconnectedWarning.getIsWarningActive || graphic.activeSelf);
        // The warning is destroyed before unplugging, so leaving no pad raises no further warning.
        UnityEngine.Object.DestroyImmediate(warning.gameObject);
        UseController(false);
        NoErrors();
    }

    [Fact]
    public void I20_InteractiveMessage()
    {
        Reset();
        var player = World().player;
        var box = GUI_InteractiveMessageHandler.instance;
        var carrier = (RectTransform)Get(box, "contentCarrier");
        // The message prefab's clone is the carrier's only child. It fades in, and player input is
        // blocked with the player protected.
        box.DisplayMessage(EngineLoop.CreatePrefab("Parry Tutorial"));
        Assert.Equal("Parry Tutorial(Clone)", carrier.Cast<Transform>().Single().name);
        Assert.True(((Animator)Get(box, "messageAnimator")).GetCurrentAnimatorStateInfo(0).IsName("Fade In"));
        Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput && player.isProtected);
        // Time keeps running for 80 frames. By 100 frames the game is paused.
        EngineLoop.Run(80);
        Assert.Equal(1f, Time.timeScale);
        EngineLoop.Run(20);
        Assert.Equal(0f, Time.timeScale);
        Press("Jump"); // read in the menu map the message switches to
        Assert.Equal(1f, Time.timeScale);
        // Closing resumes time, removes the clone and lifts the block and the protection.
        Assert.Empty(carrier.Cast<Transform>());
        Assert.False(Character_CustomModule_PlayerController.instance.hardBlockInput || player.isProtected);
        NoErrors();
    }

    [Fact]
    public void I27_WishlistAndUrlButtons()
    {
        Reset();
        World();
        var box = GUI_InteractiveMessageHandler.instance;
        var prompt = EngineLoop.CreatePrefab("Wishlist Prompt");
        var wishlist = Go("Wishlist", prompt.transform);
        // The wishlist button is the prompt's first child, and the URL button the second.
        wishlist.AddComponent<Button>().onClick.AddPersistentListener(wishlist.AddComponent<Test_SteamDemoWishlistButton>().OnWishlistButtonPress);
        var url = Go("Open URL", prompt.transform).AddComponent<Button>();
        url.onClick.AddPersistentListener(Set(url.gameObject.AddComponent<Test_OpenURL>(), "url", "https://example.org/grime").OpenURL);
        box.DisplayMessage(prompt);
        EngineLoop.Run(20);
        var shown = ((RectTransform)Get(box, "contentCarrier")).GetChild(0);
        // After 20 frames, the first button of the shown copy is selected.
        Assert.Equal(shown.GetChild(0).gameObject, EventSystem.current.currentSelectedGameObject);
        EventSystemHost.Click(shown.GetChild(1).gameObject);
        // The URL button's click is recorded in Application.openedURLs.
        Assert.Equal("https://example.org/grime", Application.openedURLs.Last());
        EventSystemHost.Click(shown.GetChild(0).gameObject);
        // The wishlist button asks the Steam overlay to open the store page.
        Assert.Equal("https://store.steampowered.com/app/1123050/GRIME/", Steamworks.SteamFriends.OverlayRequests.Last().url);
        EngineLoop.Step();
        // After one step, the shown message is destroyed, and Unity's bool conversion gives false
        // for it.
        Assert.False(shown);
        NoErrors();
    }

    [Fact]
    public void I19_MessageVolumes()
    {
        Reset();
        var player = World().player.transform;
        var home = player.position;
        var (banner, box) = (UIMessageHandler.instance, GUI_InteractiveMessageHandler.instance);
        // Wraps one override message of the given text and duration.
        Volume_Message.MessageSetting[] Say(string text, float duration) => new[] { new Volume_Message.MessageSetting(text, duration, UIMessageHandler.WriteMode.Override) };
        // A message that stays (-1) and keeps its volume enabled on entering.
        Volume<Volume_Message>(home + new Vector3(10, 1, 0), "messages", Say("Mind the gap", -1), "disableOnEnter", false);
        // A volume carrying a Syncer, whose flag is checked after entering.
        var once = Volume<Volume_Message>(home + new Vector3(-10, 1, 0), "messages", Say("Once", 3));
        var syncer = once.gameObject.AddComponent<Syncer>();
        var tutorial = Volume<Volume_InteractiveMessage>(home + new Vector3(20, 1, 0), "messageContentPrefab", EngineLoop.CreatePrefab("Heal Tutorial"));
        var carrier = (RectTransform)Get(banner, "graphicCarrier");
        player.position = home + Vector3.right * 10;
        // After 300 frames in the first volume, its message is still fully shown.
        EngineLoop.Run(300);
        Assert.Equal("Mind the gap", Text(banner, "text_normal"));
        Assert.True(carrier.gameObject.activeSelf && ((CanvasGroup)Get(banner, "alphaController")).alpha == 1);
        // Leaving hides the banner within 60 frames.
        player.position = home;
        EngineLoop.Run(60);
        Assert.False(carrier.gameObject.activeSelf);
        // Entering the second volume disables it, sets the Syncer's "Death Count" flag to 1 and
        // shows "Once".
        player.position = home + Vector3.left * 10;
        EngineLoop.Run(3);
        Assert.False(once.gameObject.activeSelf);
        Assert.Equal(1, syncer.GetFlagValue("Death Count"));
        Assert.Equal("Once", Text(banner, "text_normal"));
        // The tutorial volume disables itself and shows its prefab in the interactive message box.
        player.position = home + Vector3.right * 20;
        EngineLoop.Run(3);
        Assert.False(tutorial.gameObject.activeSelf);
        Assert.Equal("Heal Tutorial(Clone)", ((RectTransform)Get(box, "contentCarrier")).GetChild(0).name);
        NoErrors();
    }

    [Fact]
    public void I16_DialogOptions()
    {
        Reset();
        World();
        Terms("Dialog/Talk", "Talk", "Dialog/Trade", "Trade", "Dialog/Leave", "Leave");
        var dialog = GUI_DialogOptionsHandler.instance;
        var (animator, texts) = (dialog.GetComponent<Animator>(), (TextMeshProUGUI[])Get(dialog, "optionTexts"));
        var cursor = (RectTransform)Get(dialog, "selectionCursor");
        var controller = Character_CustomModule_PlayerController.instance;
        // Menu map mode, so Press reads the dialog's menu actions.
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Menu, true);
        int chosen = -1;
        // Trade is disabled and drawn in the disabled text colour.
        GUI_DialogOptionsHandler.TextOptions[] options = { new("Dialog/Talk"), new("Dialog/Trade", false), new("Dialog/Leave") };
        dialog.OpenDialogOptions(options, i => chosen = i);
        Assert.Equal(new[] { "Talk", "Trade", "Leave" }, texts.Select(t => t.text));
        Assert.Equal(Get(dialog, "disabledTextColor"), texts[1].color);
        // Opening blocks player input and hides the HUD. The cursor starts at y 0.
        Assert.True(controller.hardBlockInput && !GUIHandler.instance.isHudIn);
        Assert.Equal(0f, cursor.anchoredPosition.y);
        // One ScrollDown from Talk puts the cursor at -60, and Submit then chooses index 2,
        // passing over the disabled Trade.
        Press("ScrollDown");
        Assert.Equal(-60f, cursor.anchoredPosition.y);
        Press("Submit");
        Assert.Equal(2, chosen);
        // After choosing, the dialog fades out and the HUD returns, while input stays blocked
        // until about 60 frames later.
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Fade Out") && GUIHandler.instance.isHudIn && controller.hardBlockInput);
        EngineLoop.Run(60);
        Assert.False(controller.hardBlockInput);
        // Cancel chooses the last option, so the callback gives 2 + 10 = 12.
        dialog.OpenDialogOptions(options, i => chosen = i + 10);
        Press("Cancel");
        Assert.Equal(12, chosen);
        NoErrors();
    }

    [Fact]
    public void I17_CheckpointMenu()
    {
        Reset();
        var player = World().player;
        Terms("AreaTitle/Hub", "The Hub");
        // Set before the menu opens, so the area names read "The Hub".
        SyncHandler.getGeneralData.currentAreaNameTerm = "AreaTitle/Hub";
        var altar = Go("Checkpoint Altar", null, false);
        // The altar is placed away from the player.
        altar.transform.position = new Vector3(50, 50, 0);
        altar.AddComponent<BoxCollider>();
        Widget<CheckpointAltar>(altar);
        var (upgrade, menu) = (GUI_Menu_UpgradeWindow.instance, GUI_CheckpointOptionsMenu.instance);
        var (animator, buttons) = (menu.GetComponent<Animator>(), (Button[])Get(menu, "panelButtons"));
        C_Combat.Acquire(menu, "talentRequired_upgrade"); // the start's, its teleport talent not acquired
        menu.OpenMenu();
        // Opening shows the graphic, plays Fade In and turns player input off.
        Assert.True(((GameObject)Get(menu, "graphicCarrier")).activeSelf && animator.GetCurrentAnimatorStateInfo(0).IsName("Fade In"));
        Assert.False(Character_CustomModule_PlayerController.instance.inputActive);
        Assert.Equal("The Hub", Text(menu, "areaNameText"));
        Assert.Equal("Grow - The Hub", Text(menu, "areaNameText_growPanel"));
        // Button 1 (upgrade) is shown, and button 2 (teleport) hidden.
        Assert.True(buttons[1].gameObject.activeSelf && !buttons[2].gameObject.activeSelf);
        // Panel 1 opens the upgrade window in place of the menu carrier.
        menu.OpenPanel(1);
        Assert.True(((GameObject)Get(upgrade, "graphicCarrier")).activeSelf && !((GameObject)Get(menu, "menuCarrier")).activeSelf);
        // The first Cancel returns to the menu. The second closes it with Fade Out and stuns the
        // player.
        Press("Cancel");
        Assert.True(!((GameObject)Get(upgrade, "graphicCarrier")).activeSelf && ((GameObject)Get(menu, "menuCarrier")).activeSelf);
        Press("Cancel");
        Assert.False(((GameObject)Get(menu, "graphicCarrier")).activeSelf);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Fade Out"));
        Assert.True(player.getStunDuration > 0);
        // Input returns within 10 frames.
        EngineLoop.Run(10);
        Assert.True(Character_CustomModule_PlayerController.instance.inputActive);
        NoErrors();
    }

    [Fact]
    public void I11_WorldMap()
    {
        Reset();
        var player = World().player.transform;
        Ui<EventSystem>("EventSystem");
        var go = Go("Map Handler", null, false);
        var world = Go("World Map", go.transform).transform;
        var cavity = Go("Cavity", world).transform;
        // Two 10 by 10 darkness slices under the Cavity group, at local x 20 and x -40.
        var slices = new[] { new Vector3(20, -5, 0), new Vector3(-40, -5, 0) }.Select((at, i) =>
        {
            var slice = Go("Map Darken " + i, cavity).AddComponent<RectTransform>();
            slice.localPosition = at;
            slice.sizeDelta = new Vector2(10, 10);
            return Ui<Image>("Darkness", slice);
        }).ToArray();
        var map = Widget<MapHandler>(go, "worldMapTransform", world, "worldToMapMultiplier", 1f,
            "revealGroupsCarriers", new System.Collections.Generic.Dictionary<string, Transform> { ["Cavity"] = cavity });
        string revealed = null;
        map.delegate_onEnableMapReveal += g => revealed = g;
        EngineLoop.Run(130);
        // Revealing the group raises the delegate with its name. Both slices stay dark until
        // explored.
        map.EnableMapReveal("Cavity", false);
        Assert.Equal("Cavity", revealed);
        Assert.True(slices[0].enabled && slices[1].enabled);
        // The player moves near slice 0, far from slice 1. After 130 frames and opening the map,
        // only slice 0 is lit, and progress reads 50 (one of two).
        player.position = new Vector3(25, 1, 0);
        EngineLoop.Run(130);
        Press("Map");
        Assert.True(GUI_ControlPanel.getGameIsPaused);
        Assert.False(slices[0].enabled);
        Assert.True(slices[1].enabled);
        Assert.Equal(50, map.GetMapRevealProgress());

        // The map panel's custom markers: a new game has 2 of each; the panel's button places one, a right click on it takes it back.
        var markers = MapMarkers.instance;
        // A right click on the marker panel opens its custom markers. Marker 1 shows 2 left.
        EventSystemHost.Click(markers.gameObject, PointerEventData.InputButton.Right);
        Assert.True(markers.getIsCustomMarkersPanelOpen);
        Assert.Equal("2", GameObject.Find("Custom Marker 1 Quantity").GetComponent<TextMeshProUGUI>().text);
        // Clicking marker 1 places one, and the count drops to 1.
        EventSystemHost.Click(GameObject.Find("Custom Marker 1"));
        Assert.Equal(1, SyncHandler.getGeneralData.mapData_customMarkers["Custom Marker 1"]);
        var placed = ((Transform)Get(markers, "markersCarrier")).GetChild(0);
        Assert.Contains(placed.name, SyncHandler.getGeneralData.mapData_markers.Keys);
        // Right-clicking the placed marker takes it back, and the count returns to 2.
        EventSystemHost.Click(placed.gameObject, PointerEventData.InputButton.Right);
        Assert.Equal(2, SyncHandler.getGeneralData.mapData_customMarkers["Custom Marker 1"]);
        // Holding ZoomIn for 30 frames raises the zoom above 1.
        HostInput.SetButton("ZoomIn", true);
        EngineLoop.Run(30);
        Assert.True(MapDrag.instance.getZoomMultiplier > 1);
        NoErrors();
    }

    [Fact]
    public void I23_SpecialNotifications()
    {
        Reset();
        World();
        var mapGo = Go("Map Handler", null, false);
        // A map handler with only the Cavity group, so EnableMapReveal can fire its notification.
        var map = Widget<MapHandler>(mapGo, "revealGroupsCarriers", new System.Collections.Generic.Dictionary<string, Transform> { ["Cavity"] = Go("Cavity", mapGo.transform).transform });
        var notes = GUI_SpecialNotificationHandler.instance;
        var animators = (Animator[])Get(notes, "notificationAnimators");
        // Ten frames of movement, then two still frames, before the notifications are raised.
        HostInput.SetAxis("MoveDirection", 1);
        EngineLoop.Run(10);
        HostInput.SetAxis("MoveDirection", 0);
        EngineLoop.Run(2);
        bool Playing(int i) => animators[i].GetCurrentAnimatorStateInfo(0).IsName("Play");
        // 3 hunt points play animator 2 with "3 hunt points". A single point reads "1 hunt point".
        PlayerData_Hunt.instance.ModifyHuntPoints(3);
        Assert.True(Playing(2) && !Playing(0));
        Assert.Equal("3 hunt points", Text(notes, "huntPointsText"));
        PlayerData_Hunt.instance.ModifyHuntPoints(1);
        Assert.Equal("1 hunt point", Text(notes, "huntPointsText"));
        // Each new notification stops the one before it: the map reveal plays 1, and more breath
        // plays 0.
        map.EnableMapReveal("Cavity");
        Assert.True(Playing(1) && !Playing(2));
        PlayerData_Attributes.instance.IncreaseMaximumBreath(1);
        Assert.True(Playing(0) && !Playing(1));
        NoErrors();
    }

    // The checkpoint's grow menu, its menu's graphic shown: the first hunt frame and the frame of the attribute.
    static (GUI_Menu_GrowMenu menu, GUI_Menu_Bestiary_FamilyFrame hunt, GUI_Menu_Attributes_AttributeFrame attribute) GrowMenu(Data_Attribute attribute)
    {
        // Passing true finds the grow menu while it is inactive.
        var menu = UnityEngine.Object.FindObjectOfType<GUI_Menu_GrowMenu>(true);
        ((GameObject)Get(GUI_CheckpointOptionsMenu.instance, "graphicCarrier")).SetActive(true);
        // lastRankUpTime is static: it starts at 0 as in a new game process.
        var frame = Set(((GUI_Menu_Attributes_AttributeFrame[])Get(menu, "attributeFrames")).Single(f => Get(f, "attribute") == attribute), "lastRankUpTime", 0f);
        // The first family frame is the hunt frame checked by the tests.
        return (menu, ((GUI_Menu_Bestiary_FamilyFrame[])Get(menu, "familyFrames"))[0], frame);
    }

    [Fact]
    public void I6_GrowMenu()
    {
        Reset();
        var world = World();
        var health = world.parameters.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Health);
        var (menu, hunt, frame) = GrowMenu(health);
        var talent = Talent("Lurker");
        PlayerData_Hunt.instance.SetAbsorbCount(talent.getUnlockedByFamily, 1);
        PlayerData_Hunt.instance.ModifyHuntPoints(5);
        var (inventory, attributes) = (PlayerData_Inventory.instance, PlayerData_Attributes.instance);
        // Currency is the train cost plus 10, so exactly 10 remain after one training.
        int cost = attributes.getTrainCurrencyCost;
        inventory.ModifyCurrency(cost + 10);
        // Player movement is disabled before the menu is shown.
        GUI_ControlPanel.instance.DisablePlayerMovements();
        menu.gameObject.SetActive(true);
        EngineLoop.Run(20);
        Assert.Equal(talent.getUnlockedByFamily, hunt.getFamily);
        Assert.Equal("5", Text(menu, "totalHuntPointsText"));

        // A click trains provisionally: it spends the cost, sets rank 1, opens the confirmation
        // dialog and shows "(+1)".
        EventSystemHost.Click(frame.gameObject);
        EngineLoop.Step();
        Assert.Equal(10, inventory.getCurrencyAmount);
        Assert.Equal(1, attributes.GetAttributeRank(health));
        Assert.True(((GameObject)Get(menu, "staticIncreaseConfirmationDialog")).activeSelf);
        Assert.Equal("(+1)", Text(frame, "previewAmountText"));
        // Cancel refunds the cost and returns the rank to 0.
        Press("Cancel");
        Assert.Equal(cost + 10, inventory.getCurrencyAmount);
        Assert.Equal(0, attributes.GetAttributeRank(health));
        EngineLoop.Run(10);
        // A click, then confirming, keeps rank 1 and closes the dialog.
        EventSystemHost.Click(frame.gameObject);
        menu.ConfirmAttributesIncrease();
        Assert.Equal(1, attributes.GetAttributeRank(health));
        Assert.False(((GameObject)Get(menu, "staticIncreaseConfirmationDialog")).activeSelf);

        // Holding on the hunt frame for 70 frames learns rank index 0, which costs 1 point (5 →
        // 4).
        EventSystemHost.PointerEnter(hunt.gameObject);
        EventSystemHost.PointerDown(hunt.gameObject);
        EngineLoop.Run(70);
        Assert.Equal(0, PlayerData_Talents.instance.GetTalentRank(talent));
        Assert.Equal(4, PlayerData_Hunt.instance.getHuntPoints);

        // Holding Submit on the reset button for 130 frames, with a pad active, undoes the
        // attribute rank and refunds the currency. Refund points read 0 afterwards.
        inventory.GiveItem(world.parameters.getItemParameters.getRefundPointItem, 5);
        menu.ClearFamilyInfo(true);
        UseController(true);
        menu.SetResetButtonSelected(true);
        HostInput.SetAxis("Submit", 1);
        EngineLoop.Run(130);
        Assert.Equal(0, attributes.GetAttributeRank(health));
        Assert.Equal(cost + 10, inventory.getCurrencyAmount);
        Assert.Equal(0, PlayerData_Hunt.instance.getRefundPoints);
        UseController(false);
        NoErrors();
    }

    [Fact]
    public void I8_AttributesMenu()
    {
        Reset();
        var world = World();
        Terms("Attr/Health", "Vigor", "Attr/Health/Desc", "More health.");
        var health = world.parameters.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Health);
        // Terms set on the health asset, so the names resolve to "Vigor" and "More health.".
        SceneLoader.Set(health, "attributeNameTerm", "Attr/Health");
        SceneLoader.Set(health, "descriptionTerm", "Attr/Health/Desc");
        var (grow, _, growFrame) = GrowMenu(health);
        var (inventory, attributes) = (PlayerData_Inventory.instance, PlayerData_Attributes.instance);
        inventory.ModifyCurrency(10000);
        int cost = attributes.getTrainCurrencyCost;
        // The grow menu is active for one frame, then hidden, before Inventory opens the
        // attributes menu.
        grow.gameObject.SetActive(true);
        EngineLoop.Step();
        grow.gameObject.SetActive(false);
        Press("Inventory");
        var handler = Widget<GUI_Menu_AttributesHandler>(Go("Attributes", null, false));
        var costs = Widget<GUI_Menu_AttributeCostDisplayer>(Go("Costs", null, false));
        // Before training: level 0, currency 10000, and "/ " followed by the cost.
        Assert.Equal(new[] { "0", "10000", "/ " + cost }, new[] { "textLevel", "textCurrentCurrencyAmount", "textTrainCurrencyCost" }.Select(f => Text(handler, f)));
        var go = Go("Attribute Frame", null, false);
        var animator = go.AddComponent<Animator>();
        go.AddComponent<Button>();
        var frame = Widget<GUI_Menu_AttributeFrame>(go, "attribute", health);
        // A click trains: currency drops by the cost, the rank and level read 1 and Press plays.
        // The cost display shows the new train cost.
        EventSystemHost.Click(go);
        Assert.Equal(10000 - cost, inventory.getCurrencyAmount);
        Assert.Equal(1, attributes.GetAttributeRank(health));
        Assert.Equal("1", Text(frame, "rankText"));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Press"));
        Assert.Equal(new[] { "1", "" + (10000 - cost) }, new[] { "textLevel", "textCurrentCurrencyAmount" }.Select(f => Text(handler, f)));
        Assert.Equal("/ " + attributes.getTrainCurrencyCost, Text(costs, "textTrainCurrencyCost"));
        // Cancel closes the menu.
        Press("Cancel");
        Assert.False(GUI_ControlPanel.instance.getIsMenuOpen);

        grow.gameObject.SetActive(true);
        EngineLoop.Run(20);
        // Hovering shows "name - description". A click shows "(+1)".
        EventSystemHost.PointerEnter(growFrame.gameObject);
        Assert.Equal("Vigor - More health.", Text(grow, "previewAttributeDescText"));
        EventSystemHost.Click(growFrame.gameObject);
        EngineLoop.Run(20);
        Assert.Equal("(+1)", Text(growFrame, "previewAmountText"));
        // A right click clears the preview and leaves the rank at 1, from the earlier training.
        EventSystemHost.Click(growFrame.gameObject, PointerEventData.InputButton.Right);
        EngineLoop.Step();
        Assert.Equal("", Text(growFrame, "previewAmountText"));
        Assert.Equal(1, attributes.GetAttributeRank(health));
        NoErrors();
    }
}
