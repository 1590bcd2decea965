/*
 * Declares the option enums and the component for one menu option; ApplyOption passes the item
 * itself to the inspector-wired onApply event, whose listeners read its controls and values.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public enum OptionType { UI, Graphics, Audio }

public enum OptionQuality { Low, Normal, High, Ultra }

public enum StartGOMethod { Manual }

// One option of the options menu: its control, its stored values, and the GameOptions setter (OnApply) that applies it.
public class OptionItem : MonoBehaviour
{
    /// <summary>
    /// Concrete serializable subclass so Unity can show and save the generic UnityEvent in the
    /// inspector.
    /// </summary>
    [Serializable] public class OptionEvent : UnityEvent<OptionItem> { }

    public OptionType type1;
    public Slider slider1;
    public Toggle toggle1;
    public TMP_Dropdown dropdown1;
    public TextMeshProUGUI text1;
    public TMP_InputField inputfield1;

    [Space]
    public string defaultValue = "";
    public bool usesQuality;
    public string LowValue = "", NormalValue = "", HighValue = "", UltraValue = "";
    [HideInInspector] public string currentValue = "";

    [Space]
    public bool ApplyOnStart = true;
    public bool ReApplyOnSceneChange;
    public bool RequiresRestart;
    /// <summary>
    /// TermsPopup lets the inspector pick each entry from the I2 Localization terms.
    /// </summary>
    [SerializeField, I2.Loc.TermsPopup("")] private string[] optionsTerms = new string[0];
    public string[] getOptionsTerms { get { return optionsTerms; } }

    [SerializeField] private OptionEvent onApply = new OptionEvent();

    public void ApplyOption()
    {
        onApply.Invoke(this);
    }
}
