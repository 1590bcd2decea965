/*
 * Keeps every player-adjustable setting as an OptionItem bound to one UI control, stores those
 * controls in an INI file, and pushes their values into Unity quality settings, post-processing
 * profiles, the audio mixer, screen mode and the static GameSettings. Callers start it with Init,
 * which sets the static instance. Init then fills the monitor, resolution and language dropdowns,
 * loads the file into the controls (or writes defaults when the file is missing or fails the count
 * check), and applies the items marked ApplyOnStart. Later edits reach Unity through ApplyOptions,
 * which calls ApplyOption on each item in optionsList order, and reach disk through SaveOptions,
 * which reads the controls rather than Unity state. The public Set methods take an OptionItem,
 * read its control through GetOptionValue and compare the result with fixed preset strings or
 * localization terms. Scene loads re-apply flagged items, and OnDisable applies and saves
 * everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Audio;
using I2.Loc;
using Rewired;
using UnityEngine.Rendering.PostProcessing;
using System.Linq;

/// <summary>
/// Parameterless callback type used for the hooks that run around a full or post-process-only
/// apply.
/// </summary>
public delegate void Delegate_Simple();
/// <summary>
/// Must be started by calling Init, because no Unity Start or Awake method is defined here. Until
/// Init runs, Instance is null, no settings are loaded and the scene-load handler is not
/// subscribed. The update coroutine begins in OnEnable, so category switching can respond before
/// Init has run.
/// </summary>
public class GameOptions: MonoBehaviour
{
    #region Inspector
	
    [Header("Use Show/Hide Key")]
    public KeyCode showMenuKey = KeyCode.Tab;

    /// <summary>
    /// Each name must equal an entry of QualitySettings.names exactly, including case.
    /// ProjectQualtiy compares with ==, so a name that matches no entry leaves the project quality
    /// level where it was.
    /// </summary>
    [Header("Unity Project Quality Names")]
    [SerializeField]
    public string globalQualityLowName = "Low";
    [SerializeField]
    public string globalQualityNormalName = "Normal";
    [SerializeField]
    public string globalQualityHighName = "High";
    [SerializeField]
    public string globalQualityUltraName = "Ultra";

    /// <summary>
    /// Each string names an exposed parameter of mainMixer. The volume code writes
    /// Mathf.Log10(value) * 20 into it, a linear 0..1 value converted to decibels, so a slider
    /// value of 0.5 becomes about -6.02 dB.
    /// </summary>
    [Space(2)]
    [Header("Sound Mixer Parameters")]
    [SerializeField]
    public string masterVolMixerParam = "masterVol";
    [SerializeField]
    public string musicVolMixerParam = "musicVol";
    [SerializeField]
    public string sfxVolMixerParam = "sfxVol";
    [SerializeField]
    public string ambientVolMixerParam = "ambientVol";
    [SerializeField]
    public string interfaceVolMixerParam = "interfaceVol";
    [SerializeField]
    public string combatVolMixerParam = "combatVol";
    [SerializeField]
    public string footstepsVolMixerParam = "footstepsVol";
    [SerializeField]
    public string reverbVolMixerParam = "reverbAmount";
    [SerializeField]
    public string bassVolMixerParam = "paramEQgain";

    [Space(5)]
    [Header("Controls/Objects")]

    [SerializeField]
    private Transform optionsWindow;	

    [Space(3)]

    [Space(2)]

    [HeaderAttribute("PostProcessing Profiles")]
    public List<PostProcessProfile> postProcessing;

    [SerializeField]
    [I2.Loc.TermsPopup("")]
    private string languagesTerm;

    /// <summary>
    /// These four sliders are read directly by the UpdateVolumePreview methods, not through
    /// optionsList. A value of exactly 0 makes Mathf.Log10 return negative infinity before it is
    /// scaled to decibels.
    /// </summary>
    [SerializeField]
    private Slider volumeSlider_global;
    [SerializeField]
    private Slider volumeSlider_effects;
    [SerializeField]
    private Slider volumeSlider_music;
    [SerializeField]
    private Slider volumeSlider_ambiance;
    /// <summary>
    /// Filled by LoadLanguages in the order of LocalizationManager.GetAllLanguages. SetUILanguage
    /// depends on that order, because it turns a displayed label back into a language name by
    /// option index.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown LanguagesList;

    [SerializeField]
    private TMP_Dropdown fpsLimitDropdown;
    /// <summary>
    /// Holds entries of the form WIDTHxHEIGHT with no spaces, built in LoadMonitorsInfo.
    /// SetScreenResolution splits the selected entry on 'x', so the entry format and the parser
    /// must change together.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown ResolutionsList;

    [SerializeField]
    private TMP_Dropdown MonitorList;

    [HideInInspector]
    private TMP_Dropdown RefreshRateList;
    [SerializeField]
    private Toggle vsyncToggle;
    [SerializeField]
    private Toggle WindowedToggle;

    /// <summary>
    /// Its value is compared in SetScreenResolution against the localization terms of the three
    /// window modes. A dropdown without those terms in getOptionsTerms would return its label
    /// instead, and no mode would match.
    /// </summary>
    [SerializeField]
    private OptionItem windowModeDropdown;
    /// <summary>
    /// The global preset dropdown. Its OptionItem is found in optionsList by GameObject name. It is
    /// loaded and applied before every other item and is left out of both per-item loops, so preset
    /// values cannot overwrite individual choices loaded afterwards.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown GlobalQualities;

    [SerializeField]
    private ScrollRect scrollView;

    [SerializeField]
    public AudioMixer mainMixer;
    [SerializeField]
    public AudioMixerGroup footstepMixer;
    [SerializeField]
    public AudioMixerGroup combatMixer;
    [SerializeField]
    public AudioMixerGroup sfxMixer;

    [SerializeField]
    public GameObject tooltipWindow;

    [SerializeField]
    private GameObject AwaitingWindow;

    [SerializeField]
    private Text errorMsg;
    [SerializeField]
    private Text WaitKeyMsg;
	
    [SerializeField]
    public List<Transform> Forms;

	[Space(2)]
    [Header("Unallowed Input Keys")]
    [SerializeField]
    public List<KeyCode> UnallowedKeys;
	
    [Space(3)]
    [Header("Misc")]

    [SerializeField]
    public bool EnableDebugging = false;
	
    [SerializeField]
    public StartGOMethod startMethod;
	
    /// <summary>
    /// Master list of settings. Its order is the order of loading, saving and applying, so when two
    /// items write the same Unity property, the later one wins. LoadOptions also accepts a file
    /// only if its variable count is between 90% of Count and Count.
    /// </summary>
    public List<OptionItem> optionsList;
    /// <summary>
    /// The subset re-applied by ApplyOptions_PostProcessOnly. It does not need to match
    /// optionsList, and items here are applied without the restart check or the global preset step.
    /// </summary>
    public List<OptionItem> optionsList_pp;
    [HideInInspector]
    public int currentForm = 0;
    /// <summary>
    /// Name of the active scene seen at the last scene load. A sceneLoaded event that leaves the
    /// active scene name unchanged, such as an additive load, does not trigger a re-apply.
    /// </summary>
    string lastScene;
    string screenResolution;
    [HideInInspector]
    public KeyCode[] keyList;
    private bool isAwaitingInput = false;

    private OptionItem awaitingInputOption;

    private List<Button> menuButtons;

	[SerializeField]
    public bool EnableMonitorSettings = true;
	
	private bool isFullScreen = true;
	
    [SerializeField]
    private GameObject[] categoryButtons_isSelected;
    [SerializeField]
    private GameObject[] categoryButtons_isDeselected;

    /// <summary>
    /// Hooks run before and after ApplyOptions and ApplyOptions_PostProcessOnly.
    /// ApplyOptionsSceneChange does not invoke them, so subscribers are not told about scene-change
    /// re-applies.
    /// </summary>
    public Delegate_Simple delegate_preSettingsApply;
    public Delegate_Simple delegate_postSettingsApply;
	
    #endregion
    #region Init & Properties
	
    /// <summary>
    /// Set only by Init. The last component to call Init becomes the instance.
    /// </summary>
    private static GameOptions _Instance;

    public static GameOptions Instance {
        get { return _Instance; }
    }
    public bool isStarted;
    bool isEditor;
    float windowXPos;
    [HideInInspector]
    public bool reapplyPostProcess = false;
	
    /// <summary>
    /// Entry point that external code must call once. It publishes the instance before
    /// StartGameOptions runs, so option callbacks fired during loading can already reach
    /// GameOptions.Instance.
    /// </summary>
    public void Init() {
        _Instance = this;
        StartGameOptions();
    }

    /// <summary>
    /// The order matters here. The monitor, resolution and language dropdowns are filled before
    /// LoadOptions, because loading selects dropdown entries by matching saved text against option
    /// labels; empty dropdowns would match nothing. Applying with isStart true runs only the
    /// ApplyOnStart items. DontDestroyOnLoad keeps this object and its subscriptions across scene
    /// changes.
    /// </summary>
    void StartGameOptions() {
        if (EnableDebugging) Debug.Log("[GameOptions] Start.");
        isEditor = false;
        keyList = (KeyCode[]) Enum.GetValues(typeof(KeyCode));
        LoadMonitorsInfo();
        LoadLanguages();

        LoadOptions(true);
        ApplyOptions(true);
        HideOptionsWindow();
        // Records the starting scene so that the first sceneLoaded event for that same scene does
        // not re-apply settings that were just applied.
        lastScene = SceneManager.GetActiveScene().name;
        DontDestroyOnLoad(gameObject);
        isStarted = true;
        // Subscribes only after loading and applying have finished, and OnLevelFinishedLoading
        // also checks isStarted, so scene events cannot re-apply half-loaded values.
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
        // Requires Forms to hold at least one page. Index 0 is read without a count check.
        ShowOptionsForm(0);
    }

    /// <summary>
    /// Reloads the saved file into the controls first, so edits that were not saved since the last
    /// show are discarded on every open. The window then opens on the first page with input locked
    /// and key capture cleared.
    /// </summary>
    public void ShowOptionsWindow() {
        LoadOptions(false);
        HideOptionForms();
        if (Forms.Count > 0) ShowOptionsForm(0);
        if (EnableDebugging) Debug.Log("[GameOptions] Show Options Window!");
        if (optionsWindow == null) Debug.Log("[GameOptions] Options window is not set!");
        else optionsWindow.gameObject.SetActive(true);
        optionsWindow.position = new Vector3(windowXPos, optionsWindow.position.y, optionsWindow.position.z);
        SetInputLocked(true);
        isAwaitingInput = false;
    }

    public void HideOptionsWindow() {
    }

    #endregion
    #region Presets
    /// <summary>
    /// Reverts the controls to the saved file and re-applies all items with isStart false, which
    /// undoes any values that were previewed but not saved.
    /// </summary>
    public void CancelAndHide() {
        if (EnableDebugging) Debug.Log("[GameOptions] Cancel & Hide Window.");
        LoadOptions(false);
        ApplyOptions(false);
        HideOptionsWindow();
    }

    /// <summary>
    /// Applies before saving. SaveOptions reads the UI controls, not Unity's live settings, so the
    /// file matches what the user sees either way; this order just puts the values into effect
    /// first.
    /// </summary>
    public void ApplyAndSaveOptions() {
        if (EnableDebugging) Debug.Log("[GameOptions] Apply & Save Options.");
        ApplyOptions(false);
        SaveOptions();
    }

    /// <summary>
    /// Re-applies only the items in optionsList_pp and writes nothing to disk.
    /// </summary>
    public void ReapplyPostProcessOptions() {
        if (EnableDebugging) Debug.Log("[GameOptions] Apply & Save Options.");
        ApplyOptions_PostProcessOnly();
    }

    public void ApplySaveAndHideWinow() {
        if (EnableDebugging) Debug.Log("[GameOptions] Save Options & Hide Window.");
        ApplyOptions(false);
        SaveOptions();
        HideOptionsWindow();
    }

    /// <summary>
    /// Only hides the window. The file is written by the apply-and-save methods or by OnDisable.
    /// </summary>
    public void SaveOptionsHideWindow() {
        if (EnableDebugging) Debug.Log("[GameOptions] Save Options & Hide Window.");
        HideOptionsWindow();
    }

    /// <summary>
    /// Puts every control back to its default and applies them. The file is not rewritten until a
    /// later save, so CancelAndHide afterwards would restore the saved values.
    /// </summary>
    public void ResetOptions() {
        if (EnableDebugging) Debug.Log("[GameOptions] Reset Options.");
        SetToDefaults();
        ApplyOptions(false);
    }

    /// <summary>
    /// SetCurrentFormToDefaults finds items with FindObjectsOfType, which returns only active
    /// objects. Because ShowOptionsForm deactivates every page except the visible one, only that
    /// page's items are reset, although every item is re-applied afterwards.
    /// </summary>
    public void ResetCurrentFormOptions() {
        if (EnableDebugging) Debug.Log("[GameOptions] Reset Current Form Options.");
        SetCurrentFormToDefaults();
        ApplyOptions(false);
    }

    /// <summary>
    /// Activates one page and sets the two category-button arrays to opposite states. For example,
    /// with index 1 and three buttons, the selected markers become off, on, off and the deselected
    /// markers on, off, on. The index must be valid for Forms; both button arrays are indexed up to
    /// their own lengths only.
    /// </summary>
    public void ShowOptionsForm(int index) {
        HideOptionForms();
        if(Forms[index].gameObject == null) Debug.Log("[GameOptions] Form not set!");
        Forms[index].gameObject.SetActive(true);
        currentForm = index;
        // A normalizedPosition of (1, 1) puts the scroll view at its top edge, so each page opens
        // scrolled to the start.
        if (scrollView != null) scrollView.normalizedPosition = new Vector2(1, 1);
        for (int i = 0; i < categoryButtons_isSelected.Length; i++) {
            if (i == index) {
                categoryButtons_isSelected[i].SetActive(true);
            }
            else {
                categoryButtons_isSelected[i].SetActive(false);
            }
        }
        for(int i = 0; i < categoryButtons_isDeselected.Length; i++) {
            if(i == index) {
                categoryButtons_isDeselected[i].SetActive(false);
            }
            else {
                categoryButtons_isDeselected[i].SetActive(true);
            }
        }
        // Plays the page-change sound only while this object is active in the hierarchy, so
        // switching pages while the object is inactive makes no sound.
        if(this.gameObject.activeInHierarchy == true) GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.ChangePage);
        if(index == 2) UpdateLanguages();
    }

    public void HideOptionForms() {
        for (int i = 0; i < Forms.Count; i++) {
            Forms[i].gameObject.SetActive(false);
        }
    }

    #endregion
    /// <summary>
    /// Handles post-process re-apply requests once per frame, after the Update calls that may have
    /// set the flag.
    /// </summary>
    private void LateUpdate() {
        if(reapplyPostProcess == true) {
            reapplyPostProcess = false;
            ApplyOptions_PostProcessOnly();
        }
    }
    /// <summary>
    /// Unity stops this object's coroutines when it is disabled, so OnEnable starts a fresh loop
    /// and at most one input loop runs at a time.
    /// </summary>
    void OnEnable() {
        StartCoroutine(UpdateRoutine());
    }

    /// <summary>
    /// An endless loop that polls input once per frame, after rendering has finished.
    /// </summary>
    IEnumerator UpdateRoutine() {
        while (true) {
            yield return new WaitForEndOfFrame();
            HandleInput();
        }
    }

    /// <summary>
    /// Wraps around in both directions. With three forms and currentForm 0, previous gives (0 - 1 +
    /// 3) % 3 = 2, and next from 2 gives 3 % 3 = 0. The modulo needs at least one form, because a
    /// count of 0 throws a DivideByZeroException.
    /// </summary>
    void HandleInput() {
        if(RewiredInputAdapter.GetButtonDown("NextCategory")) {
            ShowOptionsForm((currentForm + 1) % Forms.Count);
        }
        if (RewiredInputAdapter.GetButtonDown("PreviousCategory")) {
            ShowOptionsForm((currentForm - 1 + Forms.Count) % Forms.Count);
        }

    }
    #region Loading
    /// <summary>
    /// Each call starts its own fade coroutine, so errors shown in quick succession run overlapping
    /// fades on the same text.
    /// </summary>
    public void ShowError(string errorMsg2) {
        errorMsg.gameObject.SetActive(true);
        errorMsg.text = errorMsg2;
        StartCoroutine(FadeError());
    }

    /// <summary>
    /// Counts x from 2 down to 0 using Time.deltaTime and uses x as the alpha each frame, then
    /// hides the text. Because deltaTime is scaled time, the countdown does not advance while
    /// Time.timeScale is 0.
    /// </summary>
    IEnumerator FadeError() {
        for (float x = 2f; x >= 0f; x -= Time.deltaTime) {
            errorMsg.color = new Color(164, 0, 0, x);
            yield return null;
        }
        errorMsg.gameObject.SetActive(false);
    }

    /// <summary>
    /// Restores every control from the INI file. When the file is missing, or its variable count is
    /// outside the accepted range, LoadAsDefaults resets the controls, applies them and rewrites
    /// the file instead. Otherwise the global preset is loaded first and every other item is read
    /// from the section named after its type1. Each value falls back to defaultValue and then to
    /// NormalValue. Loading sets UI values only; nothing reaches Unity until ApplyOptions runs.
    /// </summary>
    public void LoadOptions(bool isStart) {
        float loadStartTime = Time.realtimeSinceStartup;
        string file = GetSettingFilePath();
        if (!File.Exists(file)) {
            LoadAsDefaults(isStart);
        }
        else {
            if (EnableDebugging) Debug.Log("[GameOptions] Loading Options File: " + file);
            SimpleIni myIni = new SimpleIni();
            myIni.LoadIniFile(file, true);
            // The lower bound is 90% of the option count, truncated. With 40 options it is 36, so
            // a file with 35 or 41 variables is rejected; with 41 options, 36.9 truncates to 36.
            float minimalVars = optionsList.Count * 0.9f;
            if (myIni.GetVariableCount() < (int)minimalVars || myIni.GetVariableCount() > optionsList.Count) {
                if (EnableDebugging) Debug.Log("[GameOptions] Bad Options.ini file, loading defaults.");
                LoadAsDefaults(isStart);
                return;
            }
            else {
                int globalQualityIndex = -1;
                if(GlobalQualities != null) {
                    globalQualityIndex = GetOptionIndexByName(GlobalQualities.gameObject.name);
                    // The section and key are fixed here, whereas SaveOptions writes the key as
                    // the dropdown's GameObject name plus "-Dropdown" in the section of its type1.
                    // For the preset to survive a save and load, its GameObject must therefore be
                    // named GlobalQuality and its type must give the Graphics section.
                    string globalQualityText = myIni.GetStringValue("Graphics", "GlobalQuality-Dropdown");
                    if (EnableDebugging) Debug.Log("[GameOptions] Loaded Global Value: " + globalQualityText + " index: " + globalQualityIndex + " name: " + GlobalQualities.gameObject.name);
                    if(globalQualityIndex > -1) LoadSpecificDropdown(globalQualityIndex, globalQualityText);
                }
                // Each item is handled by the first control found, in the order slider, toggle,
                // text, input field, dropdown. Its key is the control's GameObject name plus a
                // suffix for the control kind, so renaming a control in the scene orphans its
                // saved value.
                for (int i = 0; i < optionsList.Count; i++) {
                    if (optionsList[i].slider1 != null && optionsList[i].slider1.gameObject != null) {
                        //Load Settings from Sliders
                        string barname = optionsList[i].slider1.gameObject.name;
                        string optionsection = Enum.GetName(typeof(OptionType), optionsList[i].type1);
                        string barvalue = "";
                        // Try to read stored value 
                        barvalue = myIni.GetStringValue(optionsection, barname + "-Bar");
                        // Try to clean up value
                        barvalue = CleanUpStr(barvalue);
                        // Try to parse value as float
                        float floatValue = 0f;
                        // When the stored text does not parse, TryParse sets floatValue to 0.
                        // defaultValue is tried next, and then usesQuality overrides with
                        // NormalValue whether or not defaultValue parsed. For example, a stored
                        // value of "abc" with defaultValue "0.8" gives 0.8, or 1 if usesQuality is
                        // set and NormalValue is "1". Both parsing and saving use the current
                        // culture.
                        if (!float.TryParse(barvalue, out floatValue)) {
                            // if failed: Try to parse default value as float
                            if (float.TryParse(optionsList[i].defaultValue, out floatValue)) { }
                            // if failed: Set to Normal Default value
                            if (optionsList[i].usesQuality == true) float.TryParse(optionsList[i].NormalValue, out floatValue);
                        }
                        // Set Slider option's Value based on result
                        optionsList[i].slider1.value = floatValue;
                        // Uses the same four-decimal format as SaveOptions, so 0.5 is kept as
                        // "0.5000".
                        optionsList[i].currentValue = floatValue.ToString("0.0000");

                        if (EnableDebugging) Debug.Log("[GameOptions] Loaded Slider option: " + barname);
                    }
                    else if (optionsList[i].toggle1 != null && optionsList[i].toggle1.gameObject != null) {
                        //Load Game Settings from Toggle check
                        string toggleName = optionsList[i].toggle1.gameObject.name;
                        string optionsection = Enum.GetName(typeof(OptionType), optionsList[i].type1);
                        string toggleValue = "";
                        // Try to read stored value
                        toggleValue = myIni.GetStringValue(optionsection, toggleName + "-Check");
                        // Try to clean up value
                        toggleValue = CleanUpStr(toggleValue);
						
                        // Try to parse value as bool
                        bool boolValue = false;
                        // bool.TryParse accepts "True" and "False" in any case, which matches what
                        // bool.ToString writes in SaveOptions. Any other text falls back as the
                        // slider branch does, ending at false if nothing parses.
                        if (!bool.TryParse(toggleValue, out boolValue)) {
                            // if failed: Try to parse default value as bool
                            if (bool.TryParse(optionsList[i].defaultValue, out boolValue)) { }
                            // if failed: Set to Normal Default value
                            if (optionsList[i].usesQuality == true) bool.TryParse(optionsList[i].NormalValue, out boolValue);
                        }
						
						
                        // Set Toggle option's isOn based on result
                        optionsList[i].toggle1.isOn = boolValue;
                        optionsList[i].currentValue = boolValue.ToString();

                        if (EnableDebugging) Debug.Log("[GameOptions] Loaded Toggle option: " + toggleName + "-Check, value: " + toggleValue);
                    }
                    else if (optionsList[i].text1 != null && optionsList[i].text1.gameObject != null) {
                        //Load Game Settings from Text(for keybinding)
                        string textName = optionsList[i].text1.gameObject.name;
                        string optionsection = Enum.GetName(typeof(OptionType), optionsList[i].type1);
                        string textValue = "";
                        // Try to read stored value
                        textValue = myIni.GetStringValue(optionsection, textName + "-Text");
                        // Try to clean up value
                        textValue = CleanUpStr(textValue);
                        // if failed: Try to parse default value as string
                        if (textValue == "") {
                            textValue = optionsList[i].defaultValue;
                            // if failed: Set to Normal Default value
                            if (optionsList[i].usesQuality == true) textValue = optionsList[i].NormalValue;
                        }
                        // Set Text option's Value based on result
                        optionsList[i].text1.text = textValue;
                        optionsList[i].currentValue = textValue.ToString();

                        if (EnableDebugging) Debug.Log("[GameOptions] Loaded Text option: " + textName);
                    }
                    else if (optionsList[i].inputfield1 != null && optionsList[i].inputfield1.gameObject != null) {
                        //Load Game Settings from InputField (for resolution, bitrate, fov, etc.)
                        string inputFieldName = optionsList[i].inputfield1.gameObject.name;
                        string optionsection = Enum.GetName(typeof(OptionType), optionsList[i].type1);
                        string inputFieldValue = "";
                        // Try to read stored value
                        inputFieldValue = myIni.GetStringValue(optionsection, inputFieldName + "-InputText");
                        // Try to clean up value
                        inputFieldValue = CleanUpStr(inputFieldValue);
                        // if failed: Try to parse default value as string
                        if (inputFieldValue == "") {
                            inputFieldValue = optionsList[i].defaultValue;
                            // if failed: Set to Normal Default value
                            if (optionsList[i].usesQuality == true) inputFieldValue = optionsList[i].NormalValue;
                        }
                        // Set InputField option's Value based on result
                        optionsList[i].inputfield1.text = inputFieldValue;
                        optionsList[i].currentValue = inputFieldValue.ToString();

                        if (EnableDebugging) Debug.Log("[GameOptions]  Loaded InputField option: " + inputFieldName);
                    }
                    else if (optionsList[i].dropdown1 != null && optionsList[i].dropdown1.gameObject != null && i != globalQualityIndex) {
                        //Load Game Settings from Dropdown (for graphics, audio, etc.)
                        string dropdownName = optionsList[i].dropdown1.gameObject.name;
                        string optionsection = Enum.GetName(typeof(OptionType), optionsList[i].type1);
                        string dropdownValue = "";
                        // Try to read stored value
                        dropdownValue = myIni.GetStringValue(optionsection, dropdownName + "-Dropdown");
                        // Try to clean up value
                        dropdownValue = CleanUpStr(dropdownValue);
                        // if failed: Try to parse default value as string
                        if (dropdownValue == "") {
                            dropdownValue = optionsList[i].defaultValue;
                            // if failed: Set to Normal Default value
                            if (optionsList[i].usesQuality == true) dropdownValue = optionsList[i].NormalValue;
                        }
                        // Set Dropdown option's Value based on result
                        if (optionsList[i].getOptionsTerms.Length > 0) {
                            for (int j = 0; j < optionsList[i].getOptionsTerms.Length; j++) {
                                if (optionsList[i].getOptionsTerms[j] == dropdownValue) {
                                    dropdownValue = optionsList[i].dropdown1.options[j].text;
                                }
                            }
                        }

                        // Matches labels case-insensitively. On a match, the value is turned back
                        // into the term at the same index, the dropdown is selected, and both
                        // currentValue and the label are set to the term's translation. The loop
                        // does not stop at a match, so with duplicate labels the last one wins;
                        // with no match the dropdown keeps its previous selection.
                        for (int j = 0; j < optionsList[i].dropdown1.options.Count; j++) {
                            if (optionsList[i].dropdown1.options[j].text.ToLower() == dropdownValue.ToLower()) {
                                if (optionsList[i].getOptionsTerms.Length > 0) dropdownValue = optionsList[i].getOptionsTerms[j];
                                optionsList[i].dropdown1.value = j;
                                optionsList[i].currentValue = optionsList[i].getOptionsTerms.Length > 0 ? LocalizationManager.GetTranslation(dropdownValue) : dropdownValue;
                                optionsList[i].dropdown1.options[j].text = optionsList[i].currentValue;
                            }
                        }

                        if (EnableDebugging) Debug.Log("[GameOptions] Loaded Dropdown option: " + dropdownName);
                    }
                }
            }
        }
		float loadEndTime = Time.realtimeSinceStartup;
        if (EnableDebugging) Debug.Log("[GameOptions] Load Options Time: " + (loadEndTime - loadStartTime).ToString("0.00000") +"s");
    }

    /// <summary>
    /// Also runs when an existing file fails validation, so the bad file is overwritten with
    /// defaults. isStart is passed through to limit the apply step to ApplyOnStart items during
    /// startup.
    /// </summary>
    public void LoadAsDefaults(bool isStart) {
        string file = GetSettingFilePath();
        SetToDefaults();
        ApplyOptions(isStart);
        SaveOptions();
        if (EnableDebugging) Debug.Log("[GameOptions] Create Default Options File: " + file);
    }

    /// <summary>
    /// Loads one dropdown from a value that was already read. Matching is case-insensitive and does
    /// no term-to-label translation, so the stored value must be a label text. currentValue keeps
    /// the value as given, after trimming.
    /// </summary>
    public void LoadSpecificDropdown(int i, string value) {
        if (optionsList[i].dropdown1 != null && optionsList[i].dropdown1.gameObject != null) {
            string dropdownName = optionsList[i].dropdown1.gameObject.name;
            string optionsection = Enum.GetName(typeof(OptionType), optionsList[i].type1);
            // Try to clean up value
            value = CleanUpStr(value);
            // if failed: Try to parse default value as string
            if (value == "") {
                value = optionsList[i].defaultValue;
                // if failed: Set to Normal Default value
                if (optionsList[i].usesQuality == true) value = optionsList[i].NormalValue;
            }
            // Set Dropdown option's Value based on result
            for (int j = 0; j < optionsList[i].dropdown1.options.Count; j++) {
                if (optionsList[i].dropdown1.options[j].text.ToLower() == value.ToLower()) {
                    optionsList[i].dropdown1.value = j;
                    optionsList[i].currentValue = value;
                }
            }
            if (EnableDebugging) Debug.Log("[GameOptions] Loaded Dropdown option: " + dropdownName);
        }
    }

    /// <summary>
    /// Writes the whole file again from the current controls: the old file is deleted and every
    /// item with a control writes one key. Branches here run in the order slider, dropdown, toggle,
    /// text, input field, unlike LoadOptions, so an item holding both a dropdown and a toggle is
    /// saved under its dropdown key but loaded from its toggle key.
    /// </summary>
    public void SaveOptions() {
        float saveStartTime = Time.realtimeSinceStartup;
        string path = GetSettingFilePath();

        if (File.Exists(path)) File.Delete(path);

        SimpleIni frameIni = new SimpleIni();
        frameIni.Initialize();
        // all sections in IniFile
        frameIni.AddCategory("UI");
        frameIni.AddCategory("Graphics");
        frameIni.AddCategory("Audio");
        // Write all registered settings & values to SimpleIni object
        if (EnableDebugging) Debug.Log("[GameOptions] Save Options count: " + optionsList.Count);
        for (int i = 0; i < optionsList.Count; i++) {
            if (optionsList[i].slider1 != null && optionsList[i].slider1.gameObject != null) {
                //Save Settings from Sliders
                string barname = optionsList[i].slider1.gameObject.name;
                string optionsection = Enum.GetName(typeof(OptionType), optionsList[i].type1);
                // Four fixed decimals, so a slider at 0.5 is written as "0.5000" and LoadOptions
                // can parse it back.
                string barvalue = optionsList[i].slider1.value.ToString("0.0000");
                frameIni.AddSetStringValue(optionsection, barname + "-Bar", barvalue);
                if (EnableDebugging) Debug.Log("[GameOptions] Save Slider Option: " + barname + " section: " + optionsection);
            }
            else if (optionsList[i].dropdown1 != null && optionsList[i].dropdown1.gameObject != null) {
                //Save Settings from Dropdown (for graphics, audio, etc.)
                string dropdownName = optionsList[i].dropdown1.gameObject.name;
                string optionsection = Enum.GetName(typeof(OptionType), optionsList[i].type1);
                int current = optionsList[i].dropdown1.value;
                string dropdownValue;
                // Writes the term when one exists for the selected index, which keeps the file
                // independent of the display language. With three terms and index 1,
                // getOptionsTerms[1] is written; with no terms, the label text is written.
                if (optionsList[i].getOptionsTerms.Length > current) dropdownValue = optionsList[i].getOptionsTerms[current];
                else dropdownValue = optionsList[i].dropdown1.options[current].text;
                frameIni.AddSetStringValue(optionsection, dropdownName + "-Dropdown", dropdownValue);
                if (EnableDebugging) Debug.Log("[GameOptions] Save Dropdown Option: " + dropdownName + " section: " + optionsection);
            }
            else if (optionsList[i].toggle1 != null && optionsList[i].toggle1.gameObject != null) {
                //Save Game Settings from Toggle check (for fullscreen, vsync, etc)
                string toggleName = optionsList[i].toggle1.gameObject.name;
                string optionsection = Enum.GetName(typeof(OptionType), optionsList[i].type1);
                string toggleValue = optionsList[i].toggle1.isOn.ToString();
                frameIni.AddSetStringValue(optionsection, toggleName + "-Check", toggleValue);
                if (EnableDebugging) Debug.Log("[GameOptions] Save Toggle Option: " + toggleName + " section: " + optionsection);
            }
            else if (optionsList[i].text1 != null && optionsList[i].text1.gameObject != null) {
                //Save Game Settings from Text(for keybinding)
                string textName = optionsList[i].text1.gameObject.name;
                string optionsection = Enum.GetName(typeof(OptionType), optionsList[i].type1);
                string textValue = optionsList[i].text1.text;
                frameIni.AddSetStringValue(optionsection, textName + "-Text", textValue);
                if (EnableDebugging) Debug.Log("[GameOptions] Save Text Option: " + textName + " section: " + optionsection);
            }
            else if (optionsList[i].inputfield1 != null && optionsList[i].inputfield1.gameObject != null) {
                //Save Game Settings from InputField
                string inputFieldName = optionsList[i].inputfield1.gameObject.name;
                string optionsection = Enum.GetName(typeof(OptionType), optionsList[i].type1);
                string inputFieldValue = optionsList[i].inputfield1.text;
                frameIni.AddSetStringValue(optionsection, inputFieldName + "-InputText", inputFieldValue);
                if (EnableDebugging) Debug.Log("[GameOptions] Save InputField Option: " + inputFieldName + " section: " + optionsection);
            }
        }
        // Write SimpleIni object to file
        frameIni.WriteIniFile(path);
		float saveEndTime = Time.realtimeSinceStartup;
        if (EnableDebugging) Debug.Log("[GameOptions] Save Options Time: " + (saveEndTime - saveStartTime).ToString("0.00000") +"s");
    }
    #endregion
    #region Applying
    /// <summary>
    /// Order matters. The pre-apply hook runs first, then the monitor step, then the global preset
    /// through SetGFXProjectQuality. QualitySettings.SetQualityLevel replaces many quality
    /// properties with the values of that level, so the individual items applied afterwards
    /// override the preset rather than the reverse. The preset item is skipped in the loop. The
    /// post-apply hook then runs, followed by the restart notice if any applied item requires it.
    /// </summary>
    private void ApplyOptions(bool isStart) {
        float applyStartTime = Time.realtimeSinceStartup;
        bool RestartToggle = false;
        int restartCount = 0;
        delegate_preSettingsApply?.Invoke();
        SetGFXMonitorSettings();
        int globalQualityIndex = -1;
        if(GlobalQualities != null) {
            globalQualityIndex = GetOptionIndexByName(GlobalQualities.gameObject.name);
            if (globalQualityIndex > -1) SetGFXProjectQuality(optionsList[globalQualityIndex]);
        }
        for (int i = 0; i < optionsList.Count; i++) {
            // At startup only items flagged ApplyOnStart run. The two conditions exclude each
            // other, so an item runs at most once per call.
            if (isStart && optionsList[i].ApplyOnStart && i != globalQualityIndex) {
                if (EnableDebugging) Debug.Log("[GameOptions] Apply Option: " + optionsList[i].name);
                optionsList[i].ApplyOption();
                restartCount++;
                if (optionsList[i].RequiresRestart == true) RestartToggle = true;
            }
            if (!isStart && i != globalQualityIndex) {
                if (EnableDebugging) Debug.Log("[GameOptions] Apply Option: " + optionsList[i].name);
                optionsList[i].ApplyOption();
                restartCount++;
                if (optionsList[i].RequiresRestart == true) RestartToggle = true;
            }
        }
        delegate_postSettingsApply?.Invoke();
        // Error messages
        if (RestartToggle) ShowError("Some settings require you to restart the game.");
		
		float applyEndTime = Time.realtimeSinceStartup;
        if (EnableDebugging) Debug.Log("[GameOptions] Apply Options Time: " + (applyEndTime - applyStartTime).ToString("0.00000") +"s. ");
    }

    /// <summary>
    /// Re-applies the post-process items inside the same hooks as a full apply, but without the
    /// global preset, the monitor step or the restart check.
    /// </summary>
    private void ApplyOptions_PostProcessOnly() {
        delegate_preSettingsApply?.Invoke();
       
        for (int i = 0; i < optionsList_pp.Count; i++) {
            if (EnableDebugging) Debug.Log("[GameOptions] Apply PostProcess (PP): " + optionsList_pp[i].name);
            optionsList_pp[i].ApplyOption();
        }

        delegate_postSettingsApply?.Invoke();
    }

    /// <summary>
    /// Re-applies only items flagged ReApplyOnSceneChange. Several Set methods act on scene objects
    /// found at call time, such as cameras and terrains, so objects that the new scene brings are
    /// affected only by re-applying.
    /// </summary>
    private void ApplyOptionsSceneChange() {
        if (EnableDebugging) Debug.Log("[GameOptions] Apply Options Scene Change.");
        for (int i = 0; i < optionsList.Count; i++) {
            if (optionsList[i].ReApplyOnSceneChange) {
                optionsList[i].ApplyOption();
            }
        }
    }

    #endregion
    #region SetDefaults

    /// <summary>
    /// Writes defaults into every control in optionsList without applying them. For usesQuality
    /// items NormalValue replaces defaultValue even when defaultValue parses. Dropdowns need an
    /// exact, case-sensitive label match here, unlike LoadOptions; with no match the dropdown and
    /// its currentValue stay unchanged. The global preset dropdown is included.
    /// </summary>
    private void SetToDefaults() {
        if (EnableDebugging) Debug.Log("[GameOptions] Set to Default Settings.");
        // loaded defaults from itemList and Settings
        for (int i = 0; i < optionsList.Count; i++) {
            if (optionsList[i].slider1 != null && optionsList[i].slider1.gameObject != null) {
                //Load Settings from Sliders
                // Try to parse default value as float
                float floatValue = 0f;
                // The empty body only keeps the parsed value. A failed parse leaves floatValue at
                // 0, which NormalValue may still replace below.
                if (float.TryParse(optionsList[i].defaultValue, out floatValue)) { }
                // if is graphics, prefer Normal Default value, parse as float
                if (optionsList[i].usesQuality == true) float.TryParse(optionsList[i].NormalValue, out floatValue);
                // Set Slider option's Value based on result
                optionsList[i].slider1.value = floatValue;
                optionsList[i].currentValue = floatValue.ToString("0.0000");

                if (EnableDebugging) Debug.Log("[GameOptions] Set Default Slider: " + optionsList[i].slider1.gameObject.name + " value: " + floatValue.ToString("0.0000"));
            }
            else if (optionsList[i].toggle1 != null && optionsList[i].toggle1.gameObject != null) {
                //Load Game Settings from Toggle check
                // Try to parse default value as bool
                bool boolValue = false;
                if (bool.TryParse(optionsList[i].defaultValue, out boolValue)) { }
                // if is graphics, prefer Normal Default value, parse as bool
                if (optionsList[i].usesQuality == true) bool.TryParse(optionsList[i].NormalValue, out boolValue);
                // Set Toggle option's isOn based on result
                optionsList[i].toggle1.isOn = boolValue;
                optionsList[i].currentValue = boolValue.ToString();

                if (EnableDebugging) Debug.Log("[GameOptions] Set Default Toggle: " + optionsList[i].toggle1.gameObject.name + " value: " + boolValue.ToString());
            }
            else if (optionsList[i].text1 != null && optionsList[i].text1.gameObject != null) {
                //Load Game Settings from Text(for keybinding)
                // Try to parse default value as string
                string textValue = "";
                textValue = optionsList[i].defaultValue;
                // if is graphics, prefer Normal Default value, parse as string
                if (optionsList[i].usesQuality == true) textValue = optionsList[i].NormalValue;
                // Set Text option's Value based on result
                optionsList[i].text1.text = textValue;
                optionsList[i].currentValue = textValue.ToString();

                if (EnableDebugging) Debug.Log("[GameOptions] Set Default Text: " + optionsList[i].text1.gameObject.name + " value: " + textValue.ToString());
            }
            else if (optionsList[i].inputfield1 != null && optionsList[i].inputfield1.gameObject != null) {
                //Load Game Settings from InputField
                // Try to parse default value as string
                string inputFieldValue = "";
                inputFieldValue = optionsList[i].defaultValue;
                // if is graphics, prefer Normal Default value, parse as string
                if (optionsList[i].usesQuality == true) inputFieldValue = optionsList[i].NormalValue;
                // Set InputField option's Value based on result
                optionsList[i].inputfield1.text = inputFieldValue;
                optionsList[i].currentValue = inputFieldValue.ToString();

                if (EnableDebugging) Debug.Log("[GameOptions] Set Default Input Text: " + optionsList[i].inputfield1.gameObject.name + " value: " + inputFieldValue.ToString());
            }
            else if (optionsList[i].dropdown1 != null && optionsList[i].dropdown1.gameObject != null) {
                //Load Game Settings from Dropdown
                // Try to take default value as string
                string dropdownValue = "";
                dropdownValue = optionsList[i].defaultValue;
                // if is graphics, prefer Normal Default value
                if (optionsList[i].usesQuality == true) dropdownValue = optionsList[i].NormalValue;
                // Set Dropdown option's value based on result
                for (int j = 0; j < optionsList[i].dropdown1.options.Count; j++) {
                    if (optionsList[i].dropdown1.options[j].text == dropdownValue) {
                        optionsList[i].dropdown1.value = j;
                        optionsList[i].currentValue = dropdownValue;
                        if (EnableDebugging) Debug.Log("[GameOptions] Set Default Dropdown: " + optionsList[i].dropdown1.gameObject.name + " value: " + dropdownValue);
                    }
                }
            }
        }
		// Monitor defaults are applied after the per-item loop, and only when monitor settings are
		// enabled.
		if(EnableMonitorSettings) SetMonitorDefaults();
    }

    /// <summary>
    /// Fills the preset value for the chosen level into every control whose item has usesQuality
    /// set; other items are left alone. Each continue skips the remaining control checks once an
    /// item is handled. An item without usesQuality falls through every branch unchanged. Only the
    /// UI changes, so ApplyOptions must run afterwards for the values to take effect.
    /// </summary>
    private void SetQualitySettings(OptionQuality quality) {
        if (EnableDebugging) Debug.Log("[GameOptions] Set Global Quality to: " + Enum.GetName(typeof(OptionQuality), quality));
        // loaded settings from itemList and Settings
        for (int i = 0; i < optionsList.Count; i++) {
            if (optionsList[i].slider1 != null && optionsList[i].slider1.gameObject != null) {
                //Load Settings from Sliders
                // Try to parse quality value as float
                float floatValue = 0f;
                if (optionsList[i].usesQuality == true) {
                    // A preset value that does not parse gives 0 for sliders and false for
                    // toggles, because TryParse writes those defaults on failure.
                    if (quality == OptionQuality.Low) float.TryParse(optionsList[i].LowValue, out floatValue);
                    if (quality == OptionQuality.Normal) float.TryParse(optionsList[i].NormalValue, out floatValue);
                    if (quality == OptionQuality.High) float.TryParse(optionsList[i].HighValue, out floatValue);
                    if (quality == OptionQuality.Ultra) float.TryParse(optionsList[i].UltraValue, out floatValue);
                    // Set Slider option's Value based on result
                    optionsList[i].slider1.value = floatValue;
                    optionsList[i].currentValue = floatValue.ToString("0.0000");
                    continue;
                }
            }
            if (optionsList[i].toggle1 != null && optionsList[i].toggle1.gameObject != null) {
                //Load Game Settings from Toggle check
                // Try to parse quality value as bool
                bool boolValue = false;
                if (optionsList[i].usesQuality == true) {
                    if (quality == OptionQuality.Low) bool.TryParse(optionsList[i].LowValue, out boolValue);
                    if (quality == OptionQuality.Normal) bool.TryParse(optionsList[i].NormalValue, out boolValue);
                    if (quality == OptionQuality.High) bool.TryParse(optionsList[i].HighValue, out boolValue);
                    if (quality == OptionQuality.Ultra) bool.TryParse(optionsList[i].UltraValue, out boolValue);
                    // Set Toggle option's isOn based on result
                    optionsList[i].toggle1.isOn = boolValue;
                    optionsList[i].currentValue = boolValue.ToString();
                    continue;
                }
            }
            if (optionsList[i].text1 != null && optionsList[i].text1.gameObject != null) {
                //Load Game Settings from Text(for keybinding)
                // Take quality value as string
                string textValue = "";
                if (optionsList[i].usesQuality == true) {
                    if (quality == OptionQuality.Low) textValue = optionsList[i].LowValue;
                    if (quality == OptionQuality.Normal) textValue = optionsList[i].NormalValue;
                    if (quality == OptionQuality.High) textValue = optionsList[i].HighValue;
                    if (quality == OptionQuality.Ultra) textValue = optionsList[i].UltraValue;
                    // Set Text option's Value based on result
                    optionsList[i].text1.text = textValue;
                    optionsList[i].currentValue = textValue.ToString();
                    continue;
                }
            }
            if (optionsList[i].inputfield1 != null && optionsList[i].inputfield1.gameObject != null) {
                //Load Game Settings from InputField
                // Take quality value as string
                string inputFieldValue = "";
                if (optionsList[i].usesQuality == true) {
                    if (quality == OptionQuality.Low) inputFieldValue = optionsList[i].LowValue;
                    if (quality == OptionQuality.Normal) inputFieldValue = optionsList[i].NormalValue;
                    if (quality == OptionQuality.High) inputFieldValue = optionsList[i].HighValue;
                    if (quality == OptionQuality.Ultra) inputFieldValue = optionsList[i].UltraValue;
                    // Set InputField option's Value based on result
                    optionsList[i].inputfield1.text = inputFieldValue;
                    optionsList[i].currentValue = inputFieldValue.ToString();
                    continue;
                }
            }
            if (optionsList[i].dropdown1 != null && optionsList[i].dropdown1.gameObject != null) {
                //Load Game Settings from Dropdown
                // Take quality value as string
                string dropdownValue = "";
                if (optionsList[i].usesQuality == true) {
                    if (quality == OptionQuality.Low) dropdownValue = optionsList[i].LowValue;
                    if (quality == OptionQuality.Normal) dropdownValue = optionsList[i].NormalValue;
                    if (quality == OptionQuality.High) dropdownValue = optionsList[i].HighValue;
                    if (quality == OptionQuality.Ultra) dropdownValue = optionsList[i].UltraValue;
                    // Set Dropdown option's value based on result
                    for (int j = 0; j < optionsList[i].dropdown1.options.Count; j++) {
                        if (optionsList[i].dropdown1.options[j].text == dropdownValue) {
                            optionsList[i].dropdown1.value = j;
                            optionsList[i].currentValue = dropdownValue;
                        }
                    }
                }

            }
        }
    }
    #endregion
    /// <summary>
    /// Set Project Quality
    /// </summary>
    /// <param name="quality"></param>
    private void ProjectQualtiy(string quality) {
        for (int i = 0; i < QualitySettings.names.Length; i++) {
            if (QualitySettings.names[i].ToString() == quality) {
                if (QualitySettings.GetQualityLevel() != i) {
                    QualitySettings.SetQualityLevel(i);
                    if (EnableDebugging) Debug.Log("[GameOptions] Set Project Quality to: " + quality);
                    if (EnableDebugging) Debug.Log("[GameOptions] Current Project Quality Level: " + QualitySettings.GetQualityLevel());
                }
            }
        }
    }

    private void CreateOptionsFile() {
        // Creates an empty file and closes its stream immediately, so the file is not left open
        // for the INI writer.
        FileStream fs = File.Create(GetSettingFilePath());
        fs.Close();
    }

    /// <summary>
    /// In the editor branch, the project folder name is taken from the second-to-last segment of
    /// dataPath and /Assets is removed. For example, D:/Proj/Assets gives D:\Proj\options.ini. In
    /// the other branch the file goes inside the data folder, joined with a backslash onto a path
    /// that uses forward slashes.
    /// </summary>
    private string GetSettingFilePath() {
        string dummyPath = Application.dataPath;
        if (isEditor) {
            string[] splits = Application.dataPath.Split('/');
            string projectname = splits[splits.Length - 2];
            dummyPath = dummyPath.Replace("/" + projectname + "/Assets", "/" + projectname);
            dummyPath = dummyPath.Replace("/", "\\");
            dummyPath += "\\options.ini";
        }
        else {
            dummyPath = Application.dataPath + "\\options.ini";
        }
        return dummyPath;
    }
    /// <summary>
    /// For Event Trigger
    /// </summary>
    public void SetQualityDropDown(UnityEngine.UI.Dropdown change) {
        string dropValue = GlobalQualities.options[GlobalQualities.value].text;
        SetQualitySettings((OptionQuality)Enum.Parse(typeof(OptionQuality), dropValue));
    }

    /// <summary>
    /// Resets only OptionItems that FindObjectsOfType returns, which excludes inactive objects, so
    /// the hidden pages keep their values. Apart from the source list, the rules follow
    /// SetToDefaults, but the global preset and monitor defaults receive no special handling.
    /// </summary>
    private void SetCurrentFormToDefaults() {
        OptionItem[] foundStettings = FindObjectsOfType<OptionItem>();
        if (EnableDebugging) Debug.Log("[GameOptions] Setting Current Form to Defaults, Count: " + foundStettings.Length);
        // loaded settings from all foundStettings
        for (int i = 0; i < foundStettings.Length; i++) {
            if (foundStettings[i].slider1 != null && foundStettings[i].slider1.gameObject != null) {
                //Load Settings from Sliders
                // Try to parse default value as float
                float floatValue = 0f;
                if (float.TryParse(foundStettings[i].defaultValue, out floatValue)) { }
                // if is graphics, prefer Normal Default value, parse as float
                if (foundStettings[i].usesQuality == true) float.TryParse(foundStettings[i].NormalValue, out floatValue);
                // Set Slider option's Value based on result
                foundStettings[i].slider1.value = floatValue;

                foundStettings[i].currentValue = floatValue.ToString("0.0000");
                if (EnableDebugging) Debug.Log("[GameOptions] Set Default Slider: " + foundStettings[i].slider1.gameObject.name + " value: " + floatValue.ToString("0.0000"));
            }
            else if (foundStettings[i].toggle1 != null && foundStettings[i].toggle1.gameObject != null) {
                //Load Game Settings from Toggle check
                // Try to parse default value as bool
                bool boolValue = false;
                if (bool.TryParse(foundStettings[i].defaultValue, out boolValue)) { }
                // if is graphics, prefer Normal Default value, parse as bool
                if (foundStettings[i].usesQuality == true) bool.TryParse(foundStettings[i].NormalValue, out boolValue);
                // Set Toggle option's isOn based on result
                foundStettings[i].toggle1.isOn = boolValue;
                foundStettings[i].currentValue = boolValue.ToString();

                if (EnableDebugging) Debug.Log("[GameOptions] Set Default Toggle: " + foundStettings[i].toggle1.gameObject.name + " value: " + boolValue.ToString());
            }
            else if (foundStettings[i].text1 != null && foundStettings[i].text1.gameObject != null) {
                //Load Game Settings from Text(for keybinding)
                // Try to parse default value as string
                string textValue = "";
                textValue = foundStettings[i].defaultValue;
                // if is graphics, prefer Normal Default value, parse as string
                if (foundStettings[i].usesQuality == true) textValue = foundStettings[i].NormalValue;
                // Set Text option's Value based on result
                foundStettings[i].text1.text = textValue;
                foundStettings[i].currentValue = textValue.ToString();

                if (EnableDebugging) Debug.Log("[GameOptions] Set Default Text: " + foundStettings[i].text1.gameObject.name + " value: " + textValue.ToString());
            }
            else if (foundStettings[i].inputfield1 != null && foundStettings[i].inputfield1.gameObject != null) {
                //Load Game Settings from InputField
                // Try to parse default value as string
                string inputFieldValue = "";
                inputFieldValue = foundStettings[i].defaultValue;
                // if is graphics, prefer Normal Default value, parse as string
                if (foundStettings[i].usesQuality == true) inputFieldValue = foundStettings[i].NormalValue;
                // Set InputField option's Value based on result
                foundStettings[i].inputfield1.text = inputFieldValue;
                foundStettings[i].currentValue = inputFieldValue.ToString();

                if (EnableDebugging) Debug.Log("[GameOptions] Set Default Input Text: " + foundStettings[i].inputfield1.gameObject.name + " value: " + inputFieldValue.ToString());
            }
            else if (foundStettings[i].dropdown1 != null && foundStettings[i].dropdown1.gameObject != null) {
                //Load Game Settings from Dropdown
                // Try to take default value as string
                string dropdownValue = "";
                dropdownValue = foundStettings[i].defaultValue;
                // if is graphics, prefer Normal Default value
                if (foundStettings[i].usesQuality == true) dropdownValue = foundStettings[i].NormalValue;
                // Set Dropdown option's value based on result
                for (int j = 0; j < foundStettings[i].dropdown1.options.Count; j++) {
                    if (foundStettings[i].dropdown1.options[j].text == dropdownValue) {
                        foundStettings[i].dropdown1.value = j;
                        foundStettings[i].currentValue = dropdownValue;
                        if (EnableDebugging) Debug.Log("[GameOptions] Set Default Dropdown: " + foundStettings[i].dropdown1.gameObject.name + " value: " + dropdownValue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs on every sceneLoaded event but re-applies only when the active scene name has changed.
    /// lastScene is updated either way, so the next comparison is made against the latest scene.
    /// </summary>
    private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode) {
        if (!isStarted) return;
        if (lastScene != SceneManager.GetActiveScene().name) {
            ApplyOptionsSceneChange();
        }
        lastScene = SceneManager.GetActiveScene().name;
    }

    /// <summary>
    /// Unsubscribes before applying, so no scene event can arrive partway through. It then applies
    /// and saves every item, which means disabling or destroying this object, including at
    /// application quit, writes the current controls to disk.
    /// </summary>
    private void OnDisable() {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
        ApplyOptions(false);
        SaveOptions();
    }

    private void Dispose() {
    }

    /// <summary>
    /// Removes trailing spaces only; leading spaces, tabs and line breaks are kept. For example,
    /// "0.5000  " becomes "0.5000". A null input throws a NullReferenceException.
    /// </summary>
    public string CleanUpStr(string input) {
        char[] trimChars = { ' ' };
        return input.TrimEnd(trimChars);
    }

    /// <summary>
    /// Returns the current value as text from the first control found, in the order slider,
    /// dropdown, toggle, text, input field. A slider uses the default ToString, so 0.75 gives
    /// "0.75" rather than the four-decimal form of the file. A null item or an item without a
    /// control gives an empty string.
    /// </summary>
    public string GetOptionValue(OptionItem item) {
        if (item == null) return "";
        if (item.slider1 != null && item.slider1.gameObject != null) {
            return item.slider1.value.ToString();
        }
        else if (item.dropdown1 != null && item.dropdown1.gameObject != null) {
            int pos = item.dropdown1.value;
            // For a dropdown with terms, the term whose translation equals the selected label is
            // returned, so Set methods can compare against language-independent terms. If no
            // translation matches, the label text is returned instead.
            if(item.getOptionsTerms.Length > 0) {
                foreach (string name in item.getOptionsTerms) {
                    if(LocalizationManager.GetTranslation(name) == item.dropdown1.options[pos].text) return name;
                }
            }
            return item.dropdown1.options[pos].text;
        }
        else if (item.toggle1 != null && item.toggle1.gameObject != null) {
            return item.toggle1.isOn.ToString();
        }
        else if (item.text1 != null && item.text1.gameObject != null) {
            return item.text1.text;
        }
        else if (item.inputfield1 != null && item.inputfield1.gameObject != null) {
            return item.inputfield1.text;
        }
        else {
            return "";
        }
    }

    /// <summary>
    /// Returns the first item whose control GameObject has the given name, checking controls in the
    /// order slider, dropdown, toggle, text, input field; null when there is none. GetOptionValue
    /// accepts that null and returns an empty string.
    /// </summary>
    public OptionItem GetOptionByName(string name) {
        for (int i = 0; i < optionsList.Count; i++) {
            if (optionsList[i].slider1 != null && optionsList[i].slider1.gameObject.name == name) {
                return optionsList[i];
            }
            else if (optionsList[i].dropdown1 != null && optionsList[i].dropdown1.gameObject.name == name) {
                return optionsList[i];
            }
            else if (optionsList[i].toggle1 != null && optionsList[i].toggle1.gameObject.name == name) {
                return optionsList[i];
            }
            else if (optionsList[i].text1 != null && optionsList[i].text1.gameObject.name == name) {
                return optionsList[i];
            }
            else if (optionsList[i].inputfield1 != null && optionsList[i].inputfield1.gameObject.name == name) {
                return optionsList[i];
            }
        }
        return null;
    }

    public string GetOptionValueByName(string name) {
        return GetOptionValue(GetOptionByName(name));
    }

    /// <summary>
    /// Returns an empty string for a negative index, including the -1 that GetOptionIndexByName
    /// gives for a missing name. An index at or past the list end throws.
    /// </summary>
    public string GetOptionsName(int index) {
        if (index < 0) return "";
        if (optionsList[index].slider1 != null && optionsList[index].slider1.gameObject != null) {
            return optionsList[index].slider1.gameObject.name;
        }
        else if (optionsList[index].dropdown1 != null && optionsList[index].dropdown1.gameObject != null) {
            return optionsList[index].dropdown1.gameObject.name;
        }
        else if (optionsList[index].toggle1 != null && optionsList[index].toggle1.gameObject != null) {
            return optionsList[index].toggle1.gameObject.name;
        }
        else if (optionsList[index].text1 != null && optionsList[index].text1.gameObject != null) {
            return optionsList[index].text1.gameObject.name;
        }
        else if (optionsList[index].inputfield1 != null && optionsList[index].inputfield1.gameObject != null) {
            return optionsList[index].inputfield1.gameObject.name;
        }
        else {
            return "";
        }
    }

    /// <summary>
    /// Same search as GetOptionByName, returning the index, or -1 when no name matches. Callers
    /// across the class test for -1 before using the result as an index.
    /// </summary>
    public int GetOptionIndexByName(string name) {
        for (int i = 0; i < optionsList.Count; i++) {
            if (optionsList[i].slider1 != null && optionsList[i].slider1.gameObject.name == name) {
                return i;
            }
            else if (optionsList[i].dropdown1 != null && optionsList[i].dropdown1.gameObject.name == name) {
                return i;
            }
            else if (optionsList[i].toggle1 != null && optionsList[i].toggle1.gameObject.name == name) {
                return i;
            }
            else if (optionsList[i].text1 != null && optionsList[i].text1.gameObject.name == name) {
                return i;
            }
            else if (optionsList[i].inputfield1 != null && optionsList[i].inputfield1.gameObject.name == name) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Sets enabled on every control the item holds, not just the first one. An unknown name does
    /// nothing.
    /// </summary>
    public void EnableDisableOptionByName(string name, bool isEnabled) {
        int index = GetOptionIndexByName(name);
        if (index == -1) return;
        if (optionsList[index].slider1 != null && optionsList[index].slider1.gameObject != null) {
            optionsList[index].slider1.enabled = isEnabled;
        }
        if (optionsList[index].dropdown1 != null && optionsList[index].dropdown1.gameObject != null) {
            optionsList[index].dropdown1.enabled = isEnabled;
        }
        if (optionsList[index].toggle1 != null && optionsList[index].toggle1.gameObject != null) {
            optionsList[index].toggle1.enabled = isEnabled;
        }
        if (optionsList[index].text1 != null && optionsList[index].text1.gameObject != null) {
            optionsList[index].text1.enabled = isEnabled;
        }
        if (optionsList[index].inputfield1 != null && optionsList[index].inputfield1.gameObject != null) {
            optionsList[index].inputfield1.enabled = isEnabled;
        }
    }
    #region Monitors
    /// <summary>
    /// Lists displays by index ("0", "1", ...) and resolutions as distinct WIDTHxHEIGHT strings,
    /// then selects the first active display and the resolution equal to the current window size.
    /// Without a matching entry, a dropdown keeps the value it had after its options were reset.
    /// The whole method is skipped when monitor settings are disabled.
    /// </summary>
    public void LoadMonitorsInfo() {
		if (!EnableMonitorSettings) return;
		if (EnableDebugging) Debug.Log("[GameOptions] Loading Resolutions & Monitor Info.");
        if (MonitorList != null && MonitorList.gameObject != null) {
            MonitorList.ClearOptions();
            if (EnableDebugging) Debug.Log("[GameOptions] Display Count: " + Display.displays.Length);
            List<string> monitorsList = new List<string>();
            for (int i = 0; i < Display.displays.Length; i++) {
                monitorsList.Add(i.ToString());
                if (EnableDebugging) Debug.Log("[GameOptions] Add monitor to list: " + i.ToString());
            }
            MonitorList.AddOptions(monitorsList);
        }
        if (ResolutionsList != null && ResolutionsList.gameObject != null) {
            Resolution[] resolutions = Screen.resolutions;
            //Initialize Resolution Dropdown Options
            List<string> resolutionsList = new List<string>();
            ResolutionsList.ClearOptions();
            if (RefreshRateList != null) RefreshRateList.ClearOptions();
            List<string> hzList;
            for (int i = 0; i < resolutions.Length; i++) {
                // A resolution prints as width x height @ rate; removing spaces and cutting before
                // '@' keeps only the size, so "1920 x 1080 @ 60Hz" becomes "1920x1080". Without an
                // '@', IndexOf returns -1, Math.Max turns it into 0, and the entry is an empty
                // string.
                var resString = resolutions[i].ToString().Replace(" ", "");
                resString = resString.Substring(0, Math.Max(resString.IndexOf('@'), 0));
                resolutionsList.Add(resString);
            }
            // Distinct merges sizes that appear once per refresh rate, so each size shows a single
            // entry in its first-seen order.
            hzList = resolutionsList.Distinct().ToList();
            ResolutionsList.AddOptions(hzList);
            resolutionsList.Clear();
            hzList.Clear();
            resolutions = null;
        }

        int position = 0;
        for (int i = 0; i < Display.displays.Length; i++) {
            if (Display.displays[i].active) {
                position = i;
                break;
            }
        }
        if (MonitorList != null && MonitorList.gameObject != null) {
            for (int i = 0; i < MonitorList.options.Count; i++) {
                if (MonitorList.options[i].text == position.ToString()) {
                    MonitorList.value = i;
                    if (EnableDebugging) Debug.Log("[GameOptions] Current Monitor Found: " + MonitorList.options[i].text);
                    break;
                }
            }
        }

        if (ResolutionsList != null && ResolutionsList.gameObject != null) {
            // Screen.width and Screen.height give the current window size, which is built in the
            // same WIDTHxHEIGHT format as the entries so the two strings can be compared.
            string currentRes = Screen.width + "x" + Screen.height;
            for (int i = 0; i < ResolutionsList.options.Count; i++) {
                if (ResolutionsList.options[i].text == currentRes) {
                    ResolutionsList.value = i;
                    if (EnableDebugging) Debug.Log("[GameOptions] Current Resolution Found: " + ResolutionsList.options[i].text);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the refresh-rate dropdown with the distinct rates, such as "60 Hz", offered for the
    /// selected resolution. It then selects the entry equal to the current screen refresh rate. The
    /// two unconditional Debug.Log calls write to the log whether or not debugging is enabled.
    /// </summary>
    public void LoadRefreshRates() {
        if (ResolutionsList != null && RefreshRateList != null && ResolutionsList.gameObject != null && RefreshRateList.gameObject != null) {
            string currentRes = ResolutionsList.options[ResolutionsList.value].text;
            if (EnableDebugging) Debug.Log("[GameOptions] Loading RefreshRates for Resolution: " + currentRes);
            Resolution[] resolutions = Screen.resolutions;
            //Initialize Resolution Dropdown Options
            List<string> hzList2 = new List<string>();
            if (RefreshRateList != null) RefreshRateList.ClearOptions();
            List<string> hzList;
            for (int i = 0; i < resolutions.Length; i++) {
                if (resolutions[i].width + "x" + resolutions[i].height == currentRes) {
                    hzList2.Add(resolutions[i].refreshRate.ToString() + " Hz");
                }
            }
            hzList = hzList2.Distinct().ToList();
            if(RefreshRateList != null) RefreshRateList.AddOptions(hzList);
            hzList2.Clear();
            hzList.Clear();
            Debug.Log("Curr Refresh Rate: " + Screen.currentResolution.refreshRate.ToString() + " Hz");
            for (int i = 0; i < RefreshRateList.options.Count; i++) {
                Debug.Log("Check Versus: " + RefreshRateList.options[i].text);
                if (RefreshRateList.options[i].text == Screen.currentResolution.refreshRate.ToString() + " Hz") {
                    RefreshRateList.value = i;
                    if (EnableDebugging) Debug.Log("[GameOptions] Current RefreshRate in List: " + RefreshRateList.options[i].text);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Each yield return 0 waits one frame, and WaitForSeconds uses scaled time, so the reload
    /// happens two frames and then 0.4 seconds later; while Time.timeScale is 0, the wait does not
    /// finish.
    /// </summary>
    IEnumerator LoadMonitorInfoDelayed() {
        yield return 0;
        yield return 0;
        yield return new WaitForSeconds(0.4f);
        LoadMonitorsInfo();
    }
    #endregion
    #region Graphics Settings
    /// <summary>
    /// Parses the option as a bool and writes enabled.value on each profile that has the effect,
    /// only when the value differs. A value that does not parse changes nothing. The overrideState
    /// of the parameter is left as it was.
    /// </summary>
    public void SetGFXMotionBlur(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<MotionBlur>() != null) {
                    if (((bool)postProcessing[i].GetSetting<MotionBlur>().enabled) != boolValue) {
                        postProcessing[i].GetSetting<MotionBlur>().enabled.value = boolValue;
                        if (EnableDebugging) Debug.Log("[GameOptions] Enable Motion Blur: " + boolValue.ToString());
                    }
                }
            }
        }
    }
    /// <summary>
    /// Replaces each profile's shutterAngle with a new FloatParameter carrying the value and
    /// overrideState true, so the value overrides the profile even if it was not overridden before.
    /// A value that does not parse changes nothing.
    /// </summary>
    public void SetGFXMotionBlurSlider(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<MotionBlur>() != null) {
                    FloatParameter shutterAngle = new FloatParameter {
                        value = floatValue,
                        overrideState = true
                    };
                    if (postProcessing[i].GetSetting<MotionBlur>().shutterAngle != shutterAngle) {
                        postProcessing[i].GetSetting<MotionBlur>().shutterAngle = shutterAngle;
                    }
                }
            }
        }
    }
    public void SetGFXBloom(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<Bloom>() != null) {
                    if (((bool)postProcessing[i].GetSetting<Bloom>().enabled) != boolValue) {
                        postProcessing[i].GetSetting<Bloom>().enabled.value = boolValue;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Enables or disables the control named BloomAmount according to the option named Bloom. If
    /// Bloom is missing, GetOptionValue returns an empty string, TryParse fails, and nothing
    /// changes.
    /// </summary>
    public void EnableDisableBloomSlider() {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValueByName("Bloom"), out boolValue)) {
            EnableDisableOptionByName("BloomAmount", boolValue);
        }
    }
    /// <summary>
    /// The slider value becomes each profile's bloom threshold, set through a new FloatParameter
    /// with overrideState true.
    /// </summary>
    public void SetGFXBloomSlider(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<Bloom>() != null) {
                    FloatParameter Threshold = new FloatParameter {
                        value = floatValue,
                        overrideState = true
                    };
                    if (postProcessing[i].GetSetting<Bloom>().threshold != Threshold) {
                        postProcessing[i].GetSetting<Bloom>().threshold = Threshold;
                    }
                }
            }
        }
    }

        /// <summary>
        /// Same pattern as SetGFXBloom, applied to each profile's ChromaticAberration enabled flag.
        /// </summary>
        public void SetGFXChromaticAbberation(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<ChromaticAberration>() != null) {
                    if (((bool)postProcessing[i].GetSetting<ChromaticAberration>().enabled) != boolValue) {
                        postProcessing[i].GetSetting<ChromaticAberration>().enabled.value = boolValue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as SetGFXBloom, applied to each profile's Vignette enabled flag.
    /// </summary>
    public void SetGFXVignette(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<Vignette>() != null) {
                    if (((bool)postProcessing[i].GetSetting<Vignette>().enabled) != boolValue) {
                        postProcessing[i].GetSetting<Vignette>().enabled.value = boolValue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as SetGFXBloom, applied to each profile's AutoExposure enabled flag.
    /// </summary>
    public void SetGFXAutoExposure(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<AutoExposure>() != null) {
                    if (((bool)postProcessing[i].GetSetting<AutoExposure>().enabled) != boolValue) {
                        postProcessing[i].GetSetting<AutoExposure>().enabled.value = boolValue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Color grading stores gamma as a Vector4 whose w component is the overall offset, so only w
    /// carries the slider value; 0.2 becomes (0, 0, 0, 0.2). The value is assigned in place, so
    /// overrideState is left unchanged.
    /// </summary>
    public void SetGFXGamma(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<ColorGrading>() != null) {
                    Vector4 gammaVector = new Vector4(0f, 0f, 0f, floatValue);
                    if (postProcessing[i].GetSetting<ColorGrading>().gamma.value != gammaVector) {
                        postProcessing[i].GetSetting<ColorGrading>().gamma.value = gammaVector;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gain gets the slider value in all four components, so 1.1 becomes (1.1, 1.1, 1.1, 1.1). It
    /// is written only when it differs.
    /// </summary>
    public void SetGFXGain(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<ColorGrading>() != null) {
                    Vector4 gainVector = new Vector4(floatValue, floatValue, floatValue, floatValue);
                    if (postProcessing[i].GetSetting<ColorGrading>().gain.value != gainVector) {
                        postProcessing[i].GetSetting<ColorGrading>().gain.value = gainVector;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The slider value becomes each profile's ColorGrading contrast, set through a new
    /// FloatParameter with overrideState true.
    /// </summary>
    public void SetGFXContrast(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<ColorGrading>() != null) {
                    FloatParameter Saturation = new FloatParameter {
                        value = floatValue,
                        overrideState = true
                    };
                    if (postProcessing[i].GetSetting<ColorGrading>().contrast != Saturation) {
                        postProcessing[i].GetSetting<ColorGrading>().contrast = Saturation;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The slider value becomes each profile's ColorGrading saturation, set the same way as
    /// contrast.
    /// </summary>
    public void SetGFXSaturation(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<ColorGrading>() != null) {
                    FloatParameter Saturation = new FloatParameter {
                        value = floatValue,
                        overrideState = true
                    };
                    if (postProcessing[i].GetSetting<ColorGrading>().saturation != Saturation) {
                        postProcessing[i].GetSetting<ColorGrading>().saturation = Saturation;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The slider value becomes each profile's ColorGrading white-balance temperature, set through
    /// a new FloatParameter with overrideState true.
    /// </summary>
    public void SetGFXTemperatureSlider(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<ColorGrading>() != null) {
                    FloatParameter Temperature = new FloatParameter {
                        value = floatValue,
                        overrideState = true
                    };
                    if (postProcessing[i].GetSetting<ColorGrading>().temperature != Temperature) {
                        postProcessing[i].GetSetting<ColorGrading>().temperature = Temperature;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as SetGFXBloom, applied to each profile's AmbientOcclusion enabled flag.
    /// </summary>
    public void SetGFXAmbientOcclusion(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<AmbientOcclusion>() != null) {
                    if (((bool)postProcessing[i].GetSetting<AmbientOcclusion>().enabled) != boolValue) {
                        postProcessing[i].GetSetting<AmbientOcclusion>().enabled.value = boolValue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The slider value becomes each profile's ambient occlusion intensity, set through a new
    /// FloatParameter with overrideState true.
    /// </summary>
    public void SetGFXAmbientOcclusionSlider(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<AmbientOcclusion>() != null) {
                    FloatParameter Intensity = new FloatParameter {
                        value = floatValue,
                        overrideState = true
                    };
                    if (postProcessing[i].GetSetting<AmbientOcclusion>().intensity != Intensity) {
                        postProcessing[i].GetSetting<AmbientOcclusion>().intensity = Intensity;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as SetGFXBloom, applied to each profile's ScreenSpaceReflections enabled flag.
    /// </summary>
    public void SetGFXScreenSpaceReflections(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<ScreenSpaceReflections>() != null) {
                    if (((bool)postProcessing[i].GetSetting<ScreenSpaceReflections>().enabled) != boolValue) {
                        postProcessing[i].GetSetting<ScreenSpaceReflections>().enabled.value = boolValue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as SetGFXBloom, applied to each profile's DepthOfField enabled flag.
    /// </summary>
    public void SetGFXDepthOfField(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            for (int i = 0; i < postProcessing.Count; i++) {
                if (postProcessing[i].GetSetting<DepthOfField>() != null) {
                    if (((bool)postProcessing[i].GetSetting<DepthOfField>().enabled) != boolValue) {
                        postProcessing[i].GetSetting<DepthOfField>().enabled.value = boolValue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the mode on every camera in the loaded scenes that has a PostProcessLayer, so cameras
    /// created later keep their own mode until this runs again. The checks are independent and
    /// later ones win: "Normal" satisfies both the SMAA and the TAA checks and ends as TAA. "--"
    /// selects None, and unmatched text leaves each camera's mode unchanged.
    /// </summary>
    public void SetGFXAntiAliasingType(OptionItem item) {
        string stringValue = GetOptionValue(item);
        Camera[] cameras = FindObjectsOfType<Camera>();
        for (int i = 0; i < cameras.Length; i++) {
            if (cameras[i] != null && cameras[i].GetComponent<PostProcessLayer>() != null) {
                if (stringValue == "--") {
                    cameras[i].GetComponent<PostProcessLayer>().antialiasingMode = PostProcessLayer.Antialiasing.None;
                }
                if (stringValue == "SMAA" || stringValue == "Normal") {
                    cameras[i].GetComponent<PostProcessLayer>().antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                }
                if (stringValue == "TAA" || stringValue == "Ultra" || stringValue == "Normal") {
                    cameras[i].GetComponent<PostProcessLayer>().antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
                }
                if (stringValue == "FXAA" || stringValue == "Low") {
                    cameras[i].GetComponent<PostProcessLayer>().antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
                }
            }
        }
    }
    #endregion
    #region UI Settings
    /// <summary>
    /// Copies the parsed bool into GameSettings; text that does not parse leaves the setting
    /// unchanged. The next seven methods follow the same pattern.
    /// </summary>
    public void SetUIPlayerDamageNumbers(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            GameSettings.showPlayerDamage = boolValue;
        }
    }
    public void SetUIEnemiesDamageNumbers(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            GameSettings.showEnemyDamage = boolValue;
        }
    }
    /// <summary>
    /// Stores the dropdown's selected index, not its label, so the order of the options defines the
    /// setting. The item must have dropdown1 set.
    /// </summary>
    public void SetUIScreenShakes(OptionItem item) {
        GameSettings.cameraShakes = item.dropdown1.value;
    }
    public void SetUINotificationsDuration(OptionItem item) {
        GameSettings.notificationsDuration = item.dropdown1.value;
    }
    /// <summary>
    /// The cast truncates toward zero, so a slider at 2.7 stores 2.
    /// </summary>
    public void SetUIScreenShakesSlider(OptionItem item) {
        GameSettings.cameraShakes = (int)item.slider1.value;
    }
    public void SetUINotificationsDurationSlider(OptionItem item) {
        GameSettings.notificationsDuration = (int)item.slider1.value;
    }

    public void SetUIControllerVibrations(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            GameSettings.controllerVibrations = boolValue;
        }
    }
    public void SetUIEnableTextAnimation(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            GameSettings.enableTextAnimation = boolValue;
        }
    }
    public void SetUIEnableSlidingBackwards(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            GameSettings.enableSlidingBackwards = boolValue;
        }
    }
    public void SetUIAutoCursorHiding(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            GameSettings.autoHideCursor = boolValue;
        }
    }

    /// <summary>
    /// "Default" resolves to the device language, or English when that language is not available.
    /// The method returns early if the language is already current. Otherwise a label is mapped to
    /// the language at the same index of GetAllLanguages, which relies on LoadLanguages having
    /// filled the dropdown in that order. For example, with options English and French, "French"
    /// maps to index 1. Text that matches no label is used as given.
    /// </summary>
    public void SetUILanguage(OptionItem item) {
        string lang = GetOptionValue(item); 
        if(lang == "Default") {
            lang = LocalizationManager.GetCurrentDeviceLanguage();
            if(!LocalizationManager.HasLanguage(lang, true, true, true)) {
                lang = "English";
            }
        }
        if (LocalizationManager.CurrentLanguage == lang) return;
        for (int i = 0; i < item.dropdown1.options.Count; i++) {
            if(lang == item.dropdown1.options[i].text) {
                lang = LocalizationManager.GetAllLanguages()[i];
                break;
            }
        }
        LocalizationManager.CurrentLanguage = lang;
        // Passing true forces localized components to refresh even if they consider themselves
        // current.
        LocalizationManager.LocalizeAll(true);
    }

    /// <summary>
    /// LanguagesList must be assigned; it is used without a null check.
    /// </summary>
    private void LoadLanguages() {
        LanguagesList.ClearOptions();
		List<string> list = LocalizationManager.GetAllLanguages();
        LanguagesList.AddOptions(list);
    }

    public void UpdateLanguages() {
    }

    #endregion
    #region PostProcessing Settings
    /// <summary>
    /// Low and Normal turn realtime reflection probes off, and High and Ultra turn them on. Any
    /// other text leaves the setting unchanged, and each write happens only when the value differs.
    /// </summary>
    public void SetGFXReflectionProbes(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (stringValue == "Low" && QualitySettings.realtimeReflectionProbes != false) {
            QualitySettings.realtimeReflectionProbes = false;
        }
        if (stringValue == "Normal" && QualitySettings.realtimeReflectionProbes != false) {
            QualitySettings.realtimeReflectionProbes = false;
        }
        if (stringValue == "High" && QualitySettings.realtimeReflectionProbes != true) {
            QualitySettings.realtimeReflectionProbes = true;
        }
        if (stringValue == "Ultra" && QualitySettings.realtimeReflectionProbes != true) {
            QualitySettings.realtimeReflectionProbes = true;
        }
    }
	
    #endregion
    #region Graphics Settings 2
    public void SetGFXBrightness(OptionItem item) {
        float floatValue = 0f;
        // Text that does not parse leaves the brightness unchanged.
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            Screen.brightness = floatValue;
        }
    }
    /// <summary>
    /// The first option means no cap: -1 lets the platform choose the frame rate. Every other
    /// option is parsed with int.Parse, which throws a FormatException unless the text is a plain
    /// integer, so "144" gives 144 while "144 FPS" would throw.
    /// </summary>
    public void SetGFXFpsLimit(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (stringValue == item.dropdown1.options[0].text) {
            Application.targetFrameRate = -1;
        } else {
            Application.targetFrameRate = int.Parse(stringValue);
        }
    }
    #endregion
    #region InputLocks
    public void SetInputLocked(bool isLocked) {
    }
    #endregion
    #region Screen Resolution
    public void SetGFXMonitorSettings() {
    }
    public void SetGFXMonitorChange() {
    }
    public void SetMonitorDefaults() {
    }
    /// <summary>
    /// Reads the selected WIDTHxHEIGHT text, so "1920x1080" gives 1920 and 1080; text without an
    /// 'x' or with non-numeric parts throws. The window mode comes from windowModeDropdown's term.
    /// Borderless and windowed modes keep the game running in the background, and exclusive
    /// fullscreen does not; an unknown term keeps exclusive fullscreen and leaves runInBackground
    /// alone.
    /// </summary>
    public void SetScreenResolution() {
        string resolution = GetOptionValueByName(ResolutionsList.gameObject.name);
        string[] arrayresolution = resolution.Split('x');
        int x = int.Parse(arrayresolution[0]);
        int y = int.Parse(arrayresolution[1]);
        FullScreenMode fullscreen = FullScreenMode.ExclusiveFullScreen;
        string sw = GetOptionValue(windowModeDropdown);
        if (sw == "UI/Settings/FullscreenWindow") {
            fullscreen = FullScreenMode.FullScreenWindow;
            if(!Application.runInBackground) Application.runInBackground = true;
        }
        else if (sw == "UI/Settings/Fullscreen") {
            fullscreen = FullScreenMode.ExclusiveFullScreen;
            if(Application.runInBackground) Application.runInBackground = false;
        }
        else if (sw == "UI/Settings/Windowed") {
            fullscreen = FullScreenMode.Windowed;
            if(!Application.runInBackground) Application.runInBackground = true;
        }

        // Calls Screen.SetResolution only when the size or mode differs from the current state,
        // which avoids redundant mode switches.
        if (Screen.currentResolution.width != x || Screen.currentResolution.height != y || Screen.fullScreenMode != fullscreen) {
            Screen.SetResolution(x, y, fullscreen);
        }
    }
    #endregion
    #region Audio Settings Sliders
    /// <summary>
    /// Writes the slider straight to the mixer as decibels while the user drags it, without going
    /// through optionsList. For example, 0.1 gives -20 dB and 1 gives 0 dB. Nothing is written
    /// while this object is inactive in the hierarchy.
    /// </summary>
    public void UpdateVolumePreview_Global() {
        if(gameObject.activeInHierarchy) mainMixer.SetFloat(masterVolMixerParam, Mathf.Log10(volumeSlider_global.value) * 20);
    }
    public void UpdateVolumePreview_Effects() {
        if (gameObject.activeInHierarchy) mainMixer.SetFloat(sfxVolMixerParam, Mathf.Log10(volumeSlider_effects.value) * 20);
    }
    public void UpdateVolumePreview_Music() {
        if (gameObject.activeInHierarchy) mainMixer.SetFloat(musicVolMixerParam, Mathf.Log10(volumeSlider_music.value) * 20);
    }
    public void UpdateVolumePreview_Ambiance() {
        if (gameObject.activeInHierarchy) mainMixer.SetFloat(ambientVolMixerParam, Mathf.Log10(volumeSlider_ambiance.value) * 20);
    }

    #endregion
    #region Audio Settings Methods

    /// <summary>
    /// Waits one frame before writing the decibel value. The name in param must be an exposed
    /// parameter of mainMixer.
    /// </summary>
    IEnumerator SetVolume(string param, float volume) {
        yield return null;
        mainMixer.SetFloat(param, Mathf.Log10(volume) * 20);
        if (EnableDebugging) Debug.Log("[GameOptions] Set " + param + " Vol: " + volume);
    }

    /// <summary>
    /// Maps exact label strings to a speaker mode and assigns it only when it differs from the
    /// current mode; text that matches no label changes nothing.
    /// </summary>
    public void SetAudioSpeakerMode(OptionItem item) {
        string surroungMode = GetOptionValue(item);
        if (EnableDebugging) Debug.Log("[GameOptions] Set Speaker Mode: " + surroungMode);
        if (surroungMode == "Mono") {
            if (AudioSettings.speakerMode != AudioSpeakerMode.Mono) {
                AudioSettings.speakerMode = AudioSpeakerMode.Mono;
            }
        }
        if (surroungMode == "Stereo") {
            if (AudioSettings.speakerMode != AudioSpeakerMode.Stereo) {
                AudioSettings.speakerMode = AudioSpeakerMode.Stereo;
            }
        }
        if (surroungMode == "Quad Speakers") {
            if (AudioSettings.speakerMode != AudioSpeakerMode.Quad) {
                AudioSettings.speakerMode = AudioSpeakerMode.Quad;
            }
        }
        if (surroungMode == "5.0 Surround Sound") {
            if (AudioSettings.speakerMode != AudioSpeakerMode.Surround) {
                AudioSettings.speakerMode = AudioSpeakerMode.Surround;
            }
        }
        if (surroungMode == "5.1 SubWoofer") {
            if (AudioSettings.speakerMode != AudioSpeakerMode.Mode5point1) {
                AudioSettings.speakerMode = AudioSpeakerMode.Mode5point1;
            }
        }
        if (surroungMode == "7.1 Surround Sound") {
            if (AudioSettings.speakerMode != AudioSpeakerMode.Mode7point1) {
                AudioSettings.speakerMode = AudioSpeakerMode.Mode7point1;
            }
        }
        if (surroungMode == "Prologic") {
            if (AudioSettings.speakerMode != AudioSpeakerMode.Prologic) {
                AudioSettings.speakerMode = AudioSpeakerMode.Prologic;
            }
        }
    }

    /// <summary>
    /// Parses the volume and runs SetVolume on GUI_ControlPanel.instance, or on
    /// MainMenuHandler.instance when the first is null. If neither exists, nothing is set. The
    /// coroutine belongs to that host, so if the host is disabled before the next frame, the write
    /// does not happen. The following volume methods differ only in the mixer parameter.
    /// </summary>
    public void SetAudioGlobalVolume(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            if(GUI_ControlPanel.instance != null) GUI_ControlPanel.instance.StartCoroutine(SetVolume(masterVolMixerParam, floatValue));
            else if (MainMenuHandler.instance != null) MainMenuHandler.instance.StartCoroutine(SetVolume(masterVolMixerParam, floatValue));
        }
    }

    public void SetAudioMusicVolume(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            if (GUI_ControlPanel.instance != null) GUI_ControlPanel.instance.StartCoroutine(SetVolume(musicVolMixerParam, floatValue));
            else if (MainMenuHandler.instance != null) MainMenuHandler.instance.StartCoroutine(SetVolume(musicVolMixerParam, floatValue));
        }
    }

    public void SetAudioInterfaceVolume(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            if (GUI_ControlPanel.instance != null) GUI_ControlPanel.instance.StartCoroutine(SetVolume(interfaceVolMixerParam, floatValue));
            else if (MainMenuHandler.instance != null) MainMenuHandler.instance.StartCoroutine(SetVolume(interfaceVolMixerParam, floatValue));
        }
    }

    public void SetAudioCombatVolume(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            if (GUI_ControlPanel.instance != null) GUI_ControlPanel.instance.StartCoroutine(SetVolume(combatVolMixerParam, floatValue));
            else if (MainMenuHandler.instance != null) MainMenuHandler.instance.StartCoroutine(SetVolume(combatVolMixerParam, floatValue));
        }
    }

    public void SetAudioFootstepsVolume(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            if (GUI_ControlPanel.instance != null) GUI_ControlPanel.instance.StartCoroutine(SetVolume(footstepsVolMixerParam, floatValue));
            else if (MainMenuHandler.instance != null) MainMenuHandler.instance.StartCoroutine(SetVolume(footstepsVolMixerParam, floatValue));
        }
    }

    public void SetAudioReverbVolume(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            if (GUI_ControlPanel.instance != null) GUI_ControlPanel.instance.StartCoroutine(SetVolume(reverbVolMixerParam, floatValue));
            else if (MainMenuHandler.instance != null) MainMenuHandler.instance.StartCoroutine(SetVolume(reverbVolMixerParam, floatValue));
        }
    }

    public void SetAudioBassVolume(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            if (GUI_ControlPanel.instance != null) GUI_ControlPanel.instance.StartCoroutine(SetVolume(bassVolMixerParam, floatValue));
            else if (MainMenuHandler.instance != null) MainMenuHandler.instance.StartCoroutine(SetVolume(bassVolMixerParam, floatValue));
        }
    }

    public void SetAudioSFXVolume(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            if (GUI_ControlPanel.instance != null) GUI_ControlPanel.instance.StartCoroutine(SetVolume(sfxVolMixerParam, floatValue));
            else if (MainMenuHandler.instance != null) MainMenuHandler.instance.StartCoroutine(SetVolume(sfxVolMixerParam, floatValue));
        }
    }

    public void SetAudioAmbientVolume(OptionItem item) {
        float floatValue = 0f;
        if (float.TryParse(GetOptionValue(item), out floatValue)) {
            if (GUI_ControlPanel.instance != null) GUI_ControlPanel.instance.StartCoroutine(SetVolume(ambientVolMixerParam, floatValue));
            else if (MainMenuHandler.instance != null) MainMenuHandler.instance.StartCoroutine(SetVolume(ambientVolMixerParam, floatValue));
        }
    }

    /// <summary>
    /// Gives the slider's position between its minimum and maximum as a fraction. Zero values
    /// become 0.000001 first, so with a minimum of 0, a maximum of 1 and a value of 0.25 the result
    /// is about 0.25. Abs turns positions below the minimum positive. Equal minimum and maximum
    /// make the divisor 0, and the float division yields infinity or NaN instead of throwing.
    /// </summary>
    public float CalculateSliderPercent(Slider slider1) {
        float min = slider1.minValue;
        float max = slider1.maxValue;
        float now = slider1.value;
        if (min == 0) min = 0.000001f;
        if (now == 0) now = 0.000001f;
        if (max == 0) max = 0.000001f;
        float result = max - min;
        return Math.Abs((now - min) / result);
    }
    #endregion
	
    #region Graphics Settings Methods
    /// <summary>
    /// Maps the four preset words to the configured project quality names; any other text leaves
    /// the project quality level unchanged.
    /// </summary>
    public void SetGFXProjectQuality(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (EnableDebugging) Debug.Log("[GameOptions] Set GFX Project Quality: " + stringValue);
        //Low/ Normal/ High/ Ultra
        if (stringValue == "Low") {
            ProjectQualtiy(globalQualityLowName);
        }
        if (stringValue == "Normal") {
            ProjectQualtiy(globalQualityNormalName);
        }
        if (stringValue == "High") {
            ProjectQualtiy(globalQualityHighName);
        }
        if (stringValue == "Ultra") {
            ProjectQualtiy(globalQualityUltraName);
        }
    }
    /// <summary>
    /// maximumLODLevel excludes LOD levels more detailed than the given index, so Low (2) never
    /// renders LOD0 or LOD1, while High and Ultra (0) allow every level.
    /// </summary>
    public void SetGFXModelQuality(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (stringValue == "Low" && QualitySettings.maximumLODLevel != 2) {
            QualitySettings.maximumLODLevel = 2;
        }
        if (stringValue == "Normal" && QualitySettings.maximumLODLevel != 1) {
            QualitySettings.maximumLODLevel = 1;
        }
        if (stringValue == "High" && QualitySettings.maximumLODLevel != 0) {
            QualitySettings.maximumLODLevel = 0;
        }
        if (stringValue == "Ultra" && QualitySettings.maximumLODLevel != 0) {
            QualitySettings.maximumLODLevel = 0;
        }
    }
    /// <summary>
    /// Expects the localization terms of the dropdown. masterTextureLimit drops that many top mip
    /// levels: 3 renders textures at one-eighth size, and 0 at full size. The same branch also sets
    /// the streaming budget and the main camera's mipmap bias, where a lower bias favours sharper
    /// mips. Camera.main must exist and carry a StreamingController, or the call throws.
    /// </summary>
    public void SetGFXTextureQuality(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (stringValue == "UI/Settings/Options/Dropdown/Very Low") {
            if (QualitySettings.masterTextureLimit != 3) {
                QualitySettings.masterTextureLimit = 3;
            }
            if (QualitySettings.anisotropicFiltering != AnisotropicFiltering.Disable) {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
            }
            if (QualitySettings.streamingMipmapsMemoryBudget != 512) {
                QualitySettings.streamingMipmapsMemoryBudget = 512f;
            }
            Camera.main.GetComponent<UnityEngine.StreamingController>().streamingMipmapBias = 0.5f;
        }
        else if (stringValue == "UI/Settings/Options/Dropdown/Low") {
            if (QualitySettings.masterTextureLimit != 3) {
                QualitySettings.masterTextureLimit = 3;
            }
            if (QualitySettings.anisotropicFiltering != AnisotropicFiltering.Disable) {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
            }
            if (QualitySettings.streamingMipmapsMemoryBudget != 512) {
                QualitySettings.streamingMipmapsMemoryBudget = 512f;
            }
            Camera.main.GetComponent<UnityEngine.StreamingController>().streamingMipmapBias = 0.25f;
        }
        else if (stringValue == "UI/Settings/Options/Dropdown/Normal") {
            if (QualitySettings.masterTextureLimit != 2) {
                QualitySettings.masterTextureLimit = 2;
            }
            if (QualitySettings.anisotropicFiltering != AnisotropicFiltering.Enable) {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
            }
            if (QualitySettings.streamingMipmapsMemoryBudget != 1024) {
                QualitySettings.streamingMipmapsMemoryBudget = 1024f;
            }
            Camera.main.GetComponent<UnityEngine.StreamingController>().streamingMipmapBias = 0f;
        }
        else if (stringValue == "UI/Settings/Options/Dropdown/High") {
            if (QualitySettings.masterTextureLimit != 1) {
                QualitySettings.masterTextureLimit = 1;
            }
            if (QualitySettings.anisotropicFiltering != AnisotropicFiltering.Enable) {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
            }
            if (QualitySettings.streamingMipmapsMemoryBudget != 1536) {
                QualitySettings.streamingMipmapsMemoryBudget = 1536f;
            }
            Camera.main.GetComponent<UnityEngine.StreamingController>().streamingMipmapBias = -0.25f;
        }
        else if (stringValue == "UI/Settings/Options/Dropdown/Ultra") {
            if (QualitySettings.masterTextureLimit != 0) {
                QualitySettings.masterTextureLimit = 0;
            }
            if (QualitySettings.anisotropicFiltering != AnisotropicFiltering.Enable) {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
            }
            if (QualitySettings.streamingMipmapsMemoryBudget != 2048) {
                QualitySettings.streamingMipmapsMemoryBudget = 2048f;
            }
            Camera.main.GetComponent<UnityEngine.StreamingController>().streamingMipmapBias = -0.5f;
        }
    }
    /// <summary>
    /// Each preset writes QualitySettings.shadowDistance, a property that SetGFXShadowResolution
    /// also writes. Whichever of the two comes later in optionsList decides the final distance.
    /// </summary>
    public void SetGFXShadowDistance(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (stringValue == "Low" && QualitySettings.shadowDistance != 20) {
            QualitySettings.shadowDistance = 20f;
        }
        if (stringValue == "Normal" && QualitySettings.shadowDistance != 50) {
            QualitySettings.shadowDistance = 50f;
        }
        if (stringValue == "High" && QualitySettings.shadowDistance != 100) {
            QualitySettings.shadowDistance = 100f;
        }
        if (stringValue == "Ultra" && QualitySettings.shadowDistance != 200) {
            QualitySettings.shadowDistance = 200f;
        }
    }
    /// <summary>
    /// Compares against the dropdown's localization terms. Each level sets shadow distance,
    /// resolution, hard or soft shadows, projection and cascade count together, and only properties
    /// that differ are written. Very Low sets the distance to 0; every other level sets 120, which
    /// replaces whatever SetGFXShadowDistance chose if this item is applied later.
    /// </summary>
    public void SetGFXShadowResolution(OptionItem item) {
        string tempv = GetOptionValue(item);
        if (tempv == "UI/Settings/Options/Dropdown/Very Low") {
            if (QualitySettings.shadowDistance != 0) {
                QualitySettings.shadowDistance = 0;
            }
            if (QualitySettings.shadowResolution != UnityEngine.ShadowResolution.Low) {
                QualitySettings.shadowResolution = UnityEngine.ShadowResolution.Low;
            }
            if (QualitySettings.shadows != UnityEngine.ShadowQuality.HardOnly) {
                QualitySettings.shadows = UnityEngine.ShadowQuality.HardOnly;
            }
            if (QualitySettings.shadowProjection != UnityEngine.ShadowProjection.CloseFit) {
                QualitySettings.shadowProjection = UnityEngine.ShadowProjection.CloseFit;
            }
            if (QualitySettings.shadowCascades != 0) {
                QualitySettings.shadowCascades = 0;
            }
        }
        else if (tempv == "UI/Settings/Options/Dropdown/Low") {
            if (QualitySettings.shadowDistance != 120) {
                QualitySettings.shadowDistance = 120;
            }
            if (QualitySettings.shadowResolution != UnityEngine.ShadowResolution.Low) {
                QualitySettings.shadowResolution = UnityEngine.ShadowResolution.Low;
            }
            if (QualitySettings.shadows != UnityEngine.ShadowQuality.HardOnly) {
                QualitySettings.shadows = UnityEngine.ShadowQuality.HardOnly;
            }
            if (QualitySettings.shadowProjection != UnityEngine.ShadowProjection.CloseFit) {
                QualitySettings.shadowProjection = UnityEngine.ShadowProjection.CloseFit;
            }
            if (QualitySettings.shadowCascades != 0) {
                QualitySettings.shadowCascades = 0;
            }
        }
        else if (tempv == "UI/Settings/Options/Dropdown/Normal") {
            if (QualitySettings.shadowDistance != 120) {
                QualitySettings.shadowDistance = 120;
            }
            if (QualitySettings.shadowResolution != UnityEngine.ShadowResolution.Medium) {
                QualitySettings.shadowResolution = UnityEngine.ShadowResolution.Medium;
            }
            if (QualitySettings.shadows != UnityEngine.ShadowQuality.HardOnly) {
                QualitySettings.shadows = UnityEngine.ShadowQuality.HardOnly;
            }
            if (QualitySettings.shadowProjection != UnityEngine.ShadowProjection.CloseFit) {
                QualitySettings.shadowProjection = UnityEngine.ShadowProjection.CloseFit;
            }
            if (QualitySettings.shadowCascades != 0) {
                QualitySettings.shadowCascades = 0;
            }
        }
        else if (tempv == "UI/Settings/Options/Dropdown/High") {
            if (QualitySettings.shadowDistance != 120) {
                QualitySettings.shadowDistance = 120;
            }
            if (QualitySettings.shadowResolution != UnityEngine.ShadowResolution.High) {
                QualitySettings.shadowResolution = UnityEngine.ShadowResolution.High;
            }
            if (QualitySettings.shadows != UnityEngine.ShadowQuality.All) {
                QualitySettings.shadows = UnityEngine.ShadowQuality.All;
            }
            if (QualitySettings.shadowProjection != UnityEngine.ShadowProjection.CloseFit) {
                QualitySettings.shadowProjection = UnityEngine.ShadowProjection.CloseFit;
            }
            if (QualitySettings.shadowCascades != 2) {
                QualitySettings.shadowCascades = 2;
            }
        }
        else if (tempv == "UI/Settings/Options/Dropdown/Ultra") {
            if (QualitySettings.shadowDistance != 120) {
                QualitySettings.shadowDistance = 120;
            }
            if (QualitySettings.shadowResolution != UnityEngine.ShadowResolution.VeryHigh) {
                QualitySettings.shadowResolution = UnityEngine.ShadowResolution.VeryHigh;
            }
            if (QualitySettings.shadows != UnityEngine.ShadowQuality.All) {
                QualitySettings.shadows = UnityEngine.ShadowQuality.All;
            }
            if (QualitySettings.shadowProjection != UnityEngine.ShadowProjection.StableFit) {
                QualitySettings.shadowProjection = UnityEngine.ShadowProjection.StableFit;
            }
            if (QualitySettings.shadowCascades != 2) {
                QualitySettings.shadowCascades = 2;
            }
        }
    }
    /// <summary>
    /// lodBias scales the distance at which LODs switch, so Low (0.4) moves to coarser meshes
    /// sooner and Ultra (3) keeps detailed meshes three times as far as Normal (1).
    /// </summary>
    public void SetGFXLodBiasScaling(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (stringValue == "Low" && QualitySettings.lodBias != 0.4f) {
            QualitySettings.lodBias = 0.4f;
        }
        if (stringValue == "Normal" && QualitySettings.lodBias != 1f) {
            QualitySettings.lodBias = 1f;
        }
        if (stringValue == "High" && QualitySettings.lodBias != 2f) {
            QualitySettings.lodBias = 2f;
        }
        if (stringValue == "Ultra" && QualitySettings.lodBias != 3f) {
            QualitySettings.lodBias = 3f;
        }
    }
    /// <summary>
    /// A vSyncCount of 1 waits for each vertical blank and 0 turns vsync off. Text that does not
    /// parse leaves the setting unchanged.
    /// </summary>
    public void SetGFXVSync(OptionItem item) {
        bool boolValue = false;
        if (bool.TryParse(GetOptionValue(item), out boolValue)) {
            QualitySettings.vSyncCount = boolValue ? 1 : 0;
        }
    }

    public void VSyncOptionChange() {
    }

    /// <summary>
    /// Limits how many bones can influence each vertex: one for Low, two for Normal, four for High,
    /// and no limit for Ultra.
    /// </summary>
    public void SetGFXSkinAnimQuality(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (stringValue == "Low" && QualitySettings.skinWeights != SkinWeights.OneBone) {
            QualitySettings.skinWeights = SkinWeights.OneBone;
        }
        if (stringValue == "Normal" && QualitySettings.skinWeights != SkinWeights.TwoBones) {
            QualitySettings.skinWeights = SkinWeights.TwoBones;
        }
        if (stringValue == "High" && QualitySettings.skinWeights != SkinWeights.FourBones) {
            QualitySettings.skinWeights = SkinWeights.FourBones;
        }
        if (stringValue == "Ultra" && QualitySettings.skinWeights != SkinWeights.Unlimited) {
            QualitySettings.skinWeights = SkinWeights.Unlimited;
        }
    }

    /// <summary>
    /// Changes only the terrains loaded when the method runs, so terrains in scenes loaded later
    /// keep their own values until this runs again. Text that matches no preset changes nothing.
    /// </summary>
    public void SetGFXVegetationQuality(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (stringValue == "Low") {
            Terrain[] terrains = Terrain.FindObjectsOfType<Terrain>();
            for (int i = 0; i < terrains.Length; i++) {
                terrains[i].detailObjectDensity = 0.5f;
                terrains[i].detailObjectDistance = 70f;
                terrains[i].treeDistance = 400f;

            }
        }
        if (stringValue == "Normal") {
            Terrain[] terrains = Terrain.FindObjectsOfType<Terrain>();
            for (int i = 0; i < terrains.Length; i++) {
                terrains[i].detailObjectDensity = 0.7f;
                terrains[i].detailObjectDistance = 150f;
                terrains[i].treeDistance = 700f;

            }
        }
        if (stringValue == "High") {
            Terrain[] terrains = Terrain.FindObjectsOfType<Terrain>();
            for (int i = 0; i < terrains.Length; i++) {
                terrains[i].detailObjectDensity = 0.8f;
                terrains[i].detailObjectDistance = 200f;
                terrains[i].treeDistance = 1000f;
            }
        }
        if (stringValue == "Ultra") {
            Terrain[] terrains = Terrain.FindObjectsOfType<Terrain>();
            for (int i = 0; i < terrains.Length; i++) {
                terrains[i].detailObjectDensity = 1f;
                terrains[i].detailObjectDistance = 250f;
                terrains[i].treeDistance = 1500f;
            }
        }
    }
    /// <summary>
    /// The budget is in megabytes. Ultra uses the full graphics memory that SystemInfo reports.
    /// SetGFXTextureQuality also writes this budget, so the item later in optionsList decides the
    /// final value.
    /// </summary>
    public void SetGFXTextureMemoryAlloc(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (stringValue == "Low" && QualitySettings.streamingMipmapsMemoryBudget != 512) {
            QualitySettings.streamingMipmapsMemoryBudget = 512f;
        }
        if (stringValue == "Normal" && QualitySettings.streamingMipmapsMemoryBudget != 1024) {
            QualitySettings.streamingMipmapsMemoryBudget = 1024f;
        }
        if (stringValue == "High" && QualitySettings.streamingMipmapsMemoryBudget != 2048) {
            QualitySettings.streamingMipmapsMemoryBudget = 2048f;
        }
        if (stringValue == "Ultra" && QualitySettings.streamingMipmapsMemoryBudget != SystemInfo.graphicsMemorySize) {
            QualitySettings.streamingMipmapsMemoryBudget = SystemInfo.graphicsMemorySize;
        }
    }
    /// <summary>
    /// The far clip plane is 1000 for text that matches no preset. It is set on every camera loaded
    /// at the time, including any UI or secondary cameras.
    /// </summary>
    public void SetGFXRenderDistance(OptionItem item) {
        string stringvalue = GetOptionValue(item);
        float distance = 1000f;
        if (stringvalue == "Low") {
            distance = 800f;
        }
        if (stringvalue == "Normal") {
            distance = 1500f;
        }
        if (stringvalue == "High") {
            distance = 2500f;
        }
        if (stringvalue == "Ultra") {
            distance = 5000f;
        }
        Camera[] cameras = GameObject.FindObjectsOfType<Camera>();
        foreach (Camera cam in cameras) {
            cam.farClipPlane = distance;
        }
    }
    /// <summary>
    /// Low and Normal disable anisotropic filtering, High enables it for textures set to use it,
    /// and Ultra forces it on for all textures.
    /// </summary>
    public void SetGFXAnisotropicFiltering(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (stringValue == "Low" && QualitySettings.anisotropicFiltering != AnisotropicFiltering.Disable) {
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;

        }
        if (stringValue == "Normal" && QualitySettings.anisotropicFiltering != AnisotropicFiltering.Disable) {
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;

        }
        if (stringValue == "High" && QualitySettings.anisotropicFiltering != AnisotropicFiltering.Enable) {
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;

        }
        if (stringValue == "Ultra" && QualitySettings.anisotropicFiltering != AnisotropicFiltering.ForceEnable) {
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
        }
    }
    /// <summary>
    /// Sets how many lights per object are rendered per-pixel in forward rendering: 0, 1, 2 or 4
    /// from Low to Ultra.
    /// </summary>
    public void SetGFXPixelLightCount(OptionItem item) {
        string stringValue = GetOptionValue(item);
        if (stringValue == "Low" && QualitySettings.pixelLightCount != 0) {
            QualitySettings.pixelLightCount = 0;
        }
        if (stringValue == "Normal" && QualitySettings.pixelLightCount != 1) {
            QualitySettings.pixelLightCount = 1;
        }
        if (stringValue == "High" && QualitySettings.pixelLightCount != 2) {
            QualitySettings.pixelLightCount = 2;
        }
        if (stringValue == "Ultra" && QualitySettings.pixelLightCount != 4) {
            QualitySettings.pixelLightCount = 4;
        }
    }

    #endregion
}
