/*
 * Binds volume sliders to named exposed parameters of an audio mixer, matched by list index, and
 * keeps their values in PlayerPrefs under the same names. Awake restores the saved values into the
 * mixer. Start copies the mixer values onto the sliders and records them as the values a reset
 * returns to. OnDisable writes the slider values back and saves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class AudioVolumeManager : MonoBehaviour
{
    [SerializeField]
    private AudioMixer masterMixer;
    [SerializeField]
    private List<string> parameterNames;
    [SerializeField]
    private List<Slider> sliders;

    [SerializeField]
    private List<float> inicialValues;

    void Awake()
    {
        float trackedRef = 0f;

        foreach (Slider slider in sliders)
        {
            // The -80 to 0 range is fixed here because slider values are passed straight to
            // SetFloat as mixer values.
            slider.minValue = -80f;
            slider.maxValue = 0f;
        }

        for (int i = 0; i < parameterNames.Count; i++)
        {
            // A name that was never saved reads as 0, the default GetFloat returns for a missing
            // key.
            trackedRef = PlayerPrefs.GetFloat(parameterNames[i]);
            masterMixer.SetFloat(parameterNames[i], trackedRef);
        }
    }

    void Start()
    {
        inicialValues = new List<float>();

        float trackedRef;
        for (int i = 0; i < parameterNames.Count; i++)
        {
            masterMixer.GetFloat(parameterNames[i], out trackedRef);
            // The lists are paired by index, so sliders needs at least as many entries as
            // parameterNames.
            sliders[i].value = trackedRef;
            inicialValues.Add(trackedRef);
        }
    }

    public void SetVolume(int index)
    {
        masterMixer.SetFloat(parameterNames[index], sliders[index].value);
    }

    public void ResetVolumeSettings()
    {
        for (int i = 0; i < parameterNames.Count; i++)
        {
            masterMixer.SetFloat(parameterNames[i], inicialValues[i]);
            sliders[i].value = inicialValues[i];
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < parameterNames.Count; i++)
        {
            PlayerPrefs.SetFloat(parameterNames[i], sliders[i].value);
        }

        PlayerPrefs.Save();
    }
}
