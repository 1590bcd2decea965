/*
 * Runs a tabbed pause menu through static methods that use a single scene instance, with static
 * flags for whether the menu and the settings tab are open. Opening fades the HUD, shows the
 * graphics, selects the default tab or the tab already on, and stops player input while showing
 * the cursor; closing undoes these steps. The settings toggle keeps isOptionOpen in step when it
 * is changed from the UI.
 */
using UnityEngine;
using UnityEngine.UI;
using Cursor = UnityEngine.Cursor;

public class UIMenu : MonoBehaviour
{
    private static UIMenu instance;

    /// <summary>
    /// Static so the static entry points can check state through the instance, and reset in
    /// OnDestroy.
    /// </summary>
    private static bool isMenuOpen = false;

    private static bool isOptionOpen = false;


    [SerializeField] private ToggleGroup tabs;
    [SerializeField] private Toggle defaultTab;
    [SerializeField] private Toggle settingsTab;
    [SerializeField] private RectTransform menuGraphics;

    private void Start()
    {
        settingsTab.onValueChanged.AddListener(isOn => isOptionOpen = isOn);

        instance.menuGraphics.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // The first enabled copy becomes the instance, and any later copy destroys its own
        // GameObject.
        if (instance == null)
            instance = this;
        else
            Destroy(this.gameObject);
    }

    private void OnDestroy()
    {
        isMenuOpen = false;
        isOptionOpen = false;
    }

    public static void OpenMenu()
    {
        if (instance == null)
            return;

        GUIHandler.instance.FadeHudOut(true, true);

        isMenuOpen = true;
        instance.menuGraphics.gameObject.SetActive(true);

        // When a tab is already on, selecting it puts keyboard and gamepad focus back on that tab.
        if (!instance.tabs.AnyTogglesOn())
        {
            instance.defaultTab.isOn = true;
            instance.defaultTab.Select();
        }
        else
        {
            foreach(Toggle toggle in instance.tabs.ActiveToggles())
            {
                if (toggle.isOn)
                {
                    toggle.Select();
                    break;
                }
            }
        }

        DisablePlayerMovements();
    }

    private static void EnablePlayerMovements()
    {

        Character_CustomModule_PlayerController.instance.inputActive = true;
        RewiredInputAdapter.SetCursorVisiblity(false);
    }

    private static void DisablePlayerMovements()
    {
        Character_CustomModule_PlayerController.instance.inputActive = false;
        Character_CustomModule_PlayerController.playerCharacter.moveOrderDirection = 0;

        RewiredInputAdapter.SetCursorVisiblity(true);
    }

    public static void CloseMenu()
    {
        if (isMenuOpen == false)
            return;

        isMenuOpen = false;

        GUIHandler.instance.FadeHudIn(true, true);

        instance.menuGraphics.gameObject.SetActive(false);

        EnablePlayerMovements();
    }

    public static void ToggleMenu()
    {
        if (isMenuOpen)
        {
            CloseMenu();
            return;
        }

        OpenMenu();
    }

    public static void ToggleOption()
    {
        // Three cases: if settings are closed, they open, opening the menu first if needed; if
        // settings are marked open but the menu is closed, only the menu reopens; if both are
        // open, settings close and then the menu closes.
        if (isOptionOpen == false)
        {
            OpenOption();
            return;
        }
        else if(isMenuOpen == false) 
        {
            OpenMenu();
            return;
        }
        else
        {
            CloseOption();
            CloseMenu();
        }
    }

    public static void OpenOption()
    {
        if (isMenuOpen == false)
            OpenMenu();

        Debug.Log(instance.transform, instance.gameObject);

        isOptionOpen = true;
        // Setting isOn also fires the listener added in Start, which sets isOptionOpen to match.
        instance.settingsTab.isOn = true;
        instance.settingsTab.Select();
    }

    public static void CloseOption()
    {
        isOptionOpen = false;
        instance.settingsTab.isOn = false;
    }
}
