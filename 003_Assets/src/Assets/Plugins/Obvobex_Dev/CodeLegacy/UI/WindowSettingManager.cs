/*
 * Fills a resolution dropdown and the fullscreen and vsync toggles from the current display state.
 * UI callbacks record edits in fields, and all of them are applied together only when OnApply is
 * called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class WindowSettingManager : MonoBehaviour
{
    [SerializeField]
    private TMP_Dropdown resolutionDropdown;
    [SerializeField]
    private Toggle fullScreenToggle;
    [SerializeField]
    private Toggle vsyncToggle;

    private int currentResolution;
    private bool isFullScreen;
    private bool isVSync;

    private Resolution CurrentResolution => Screen.resolutions[currentResolution];

    void Start()
    {
        List<string> resolutionOptions = new List<string>();
        isFullScreen = Screen.fullScreen;
        isVSync = QualitySettings.vSyncCount > 0;

        foreach (var item in Screen.resolutions)
        {
            // Option indices follow the order of Screen.resolutions, so a dropdown index is also
            // an array index. If several entries match the screen size, the last one wins; if none
            // match, index 0 is kept.
            if (item.width == Screen.width && item.height == Screen.height)
                currentResolution = resolutionOptions.Count;
            resolutionOptions.Add(item.ToString());
        }
        resolutionDropdown.AddOptions(resolutionOptions);
        resolutionDropdown.value = currentResolution;
        resolutionDropdown.RefreshShownValue();

        fullScreenToggle.isOn = isFullScreen;
        vsyncToggle.isOn = isVSync;
    }

    public void ChangeVideoResolution()
    {
        currentResolution = resolutionDropdown.value;
    }

    public void SetFullScreen()
    {
        isFullScreen = fullScreenToggle.isOn;
    }

    public void SetVSync()
    {
        isVSync = vsyncToggle.isOn;
    }

    public void OnApply()
    {
        Screen.SetResolution(CurrentResolution.width, CurrentResolution.height, isFullScreen);
        // A vSyncCount of 1 waits for every vertical blank, and 0 turns vsync off.
        if (isVSync)
            QualitySettings.vSyncCount = 1;
        else
            QualitySettings.vSyncCount = 0;
    }

}
