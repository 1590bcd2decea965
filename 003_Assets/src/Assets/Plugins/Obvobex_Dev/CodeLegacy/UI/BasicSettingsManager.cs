/*
 * Drives a settings panel with a brightness slider and a quality preset dropdown. Awake fills the
 * dropdown and reads the stored values. OnEnable then snapshots the current quality level and the
 * stored brightness for ResetSettings to use. UI callbacks apply changes at once, and OnDisable
 * writes the slider value and the active quality level back to PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BasicSettingsManager : MonoBehaviour
{
    [SerializeField]
    private Slider brightnessSlider;
    [SerializeField]
    private TMP_Dropdown qualityPresetsDropdown;

    private int initialQualitySettingValue;
    private float initialBrightnessValue;

    void Awake()
    {
        InitializeQualityOptions();
        LoadPlayerPrefs();
        SetUIValues();
    }

    private void OnEnable()
    {
        SaveCurrentSettings();
        SetUIValues();
    }

    private void SetUIValues()
    {
        brightnessSlider.value = initialBrightnessValue;
        // Index 0 of the dropdown is the inserted "Custom" entry, so quality level N shows at
        // index N + 1; for example, level 2 appears at index 3.
        qualityPresetsDropdown.value = initialQualitySettingValue + 1;
    }

    private void LoadPlayerPrefs()
    {
        // PlayerPrefs returns 0 for keys that were never saved, so a first run starts at
        // brightness 0 and quality level 0.
        initialBrightnessValue = PlayerPrefs.GetFloat("BrightnessSetting");
        initialQualitySettingValue = PlayerPrefs.GetInt("QualityPresets");
    }

    private void InitializeQualityOptions()
    {
        List<string> nameOptions = new List<string>();

        foreach (var name in QualitySettings.names)
        {
            nameOptions.Add(name);
        }
        qualityPresetsDropdown.ClearOptions();
        nameOptions.Insert(0, "Custom");
        qualityPresetsDropdown.AddOptions(nameOptions);
    }

    private void SaveCurrentSettings()
    {
        initialQualitySettingValue = QualitySettings.GetQualityLevel();
        initialBrightnessValue = PlayerPrefs.GetFloat("BrightnessSetting");
    }

    public void ChangeQualitySetting()
    {
        // Choosing index 0 ("Custom") changes nothing; any other index maps back to a quality
        // level by subtracting one.
        if (qualityPresetsDropdown.value > 0)
            QualitySettings.SetQualityLevel(qualityPresetsDropdown.value - 1);
    }

    public void ChangeBrightnessSetting()
    {

        RenderSettings.ambientIntensity = brightnessSlider.value;
    }

    public void ResetSettings()
    {
        QualitySettings.SetQualityLevel(initialQualitySettingValue);
        brightnessSlider.value = 0f;
        SetUIValues();
    }

    private void OnDisable()
    {
        PlayerPrefs.SetFloat("BrightnessSetting", brightnessSlider.value);
        PlayerPrefs.SetInt("QualityPresets", QualitySettings.GetQualityLevel());
    }

}
