/*
 * Static front end over Rewired's first player. Each frame it applies any map-mode change waiting
 * for buttons to be released, then decides whether a joystick or the keyboard and mouse are in use
 * and announces type changes through delegate_OnInputTypeChange. The wrappers for axes and buttons
 * return nothing while input is blocked, and the bound-element lookup turns action names into
 * button names or controller icon sprites for text.
 */
using System.Text.RegularExpressions;
using Rewired;
using UnityEngine;

public class RewiredInputAdapter : MonoBehaviour
{
    /// <summary>
    /// The aliases all equal KeyboardMouse, which is also the starting static value.
    /// </summary>
    public enum InputType { KeyboardMouse, Controller, Keyboard = KeyboardMouse, Mouse = KeyboardMouse, MouseKeyboard = KeyboardMouse }
    public enum ControllerMapMode { None, Gameplay, Menu }
    public enum InputActions { Interact }

    public static RewiredInputAdapter instance;

    public delegate void Delegate_OnInputTypeChange(InputType newInputType);
    public static Delegate_OnInputTypeChange delegate_OnInputTypeChange;

    private static InputType currentInputType;
    public static InputType getCurrentInputType { get { return currentInputType; } }
    /// <summary>
    /// True whenever Rewired counts at least one joystick, even if it is not the active device.
    /// </summary>
    public static bool isControllerConnected { get { return ReInput.controllers.joystickCount > 0; } }

    private static bool isInputBlocked;
    private static ControllerMapMode? pendingMapMode;
    /// <summary>
    /// Always Rewired player 0, fetched on each access.
    /// </summary>
    private static Player player { get { return ReInput.players.GetPlayer(0); } }

    private Controller currentlyActiveController;
    public Controller getCurrentlyActiveController { get { return currentlyActiveController; } }
    private Vector3 lastMousePosition;

    private void Awake()
    {
        instance = this;
        currentlyActiveController = ReInput.controllers.Keyboard;
        lastMousePosition = Input.mousePosition;
    }
    private void OnEnable()
    {
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
    }
    private void OnDisable()
    {
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
    }

    private void Update()
    {
        // Reads the player directly, so BlockInput does not hold back a waiting map change.
        if (pendingMapMode.HasValue && !player.GetAnyButton())
            ChangeControllerMapMode(pendingMapMode.Value, true);

        bool mouseMoved = Input.mousePosition != lastMousePosition;
        lastMousePosition = Input.mousePosition;

        // Any joystick input wins and returns early, so keyboard and mouse are not checked in the
        // same frame.
        foreach (Joystick joystick in ReInput.controllers.Joysticks)
        {
            if (ReInput.controllers.polling.PollControllerForFirstElement(ControllerType.Joystick, joystick.id).success)
            {
                SetActiveController(joystick);
                return;
            }
        }
        // Mouse movement counts as keyboard use, since both map to KeyboardMouse.
        if (mouseMoved || ReInput.controllers.polling.PollControllerForFirstElement(ControllerType.Keyboard, 0).success)
            SetActiveController(ReInput.controllers.Keyboard);
    }

    private void SetActiveController(Controller controller)
    {
        currentlyActiveController = controller;
        InputType newInputType = controller.type == ControllerType.Joystick ? InputType.Controller : InputType.KeyboardMouse;
        // The listeners fire only when the type changes, not when switching between two joysticks.
        if (newInputType == currentInputType) return;

        currentInputType = newInputType;
        delegate_OnInputTypeChange?.Invoke(newInputType);
    }

    private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        // Losing the active controller falls back to the keyboard, which may announce
        // KeyboardMouse.
        if (args.controller == currentlyActiveController)
            SetActiveController(ReInput.controllers.Keyboard);
    }

    public static float GetAxis(string actionName)
    {
        return isInputBlocked ? 0f : player.GetAxis(actionName);
    }
    public static bool GetButtonDown(string actionName)
    {
        return !isInputBlocked && player.GetButtonDown(actionName);
    }
    public static bool GetAnyButton()
    {
        return !isInputBlocked && player.GetAnyButton();
    }
    public static void BlockInput(bool isBlocked)
    {
        isInputBlocked = isBlocked;
    }

    public static void SetCursorVisiblity(bool isVisible)
    {
        Cursor.visible = isVisible;
    }

    // Switches the enabled map categories; unless instant, waits until no button is held so the pressing one does not act in the new maps.
    public static void ChangeControllerMapMode(ControllerMapMode mode, bool instant = false)
    {
        if (!instant && player.GetAnyButton())
        {
            pendingMapMode = mode;
            return;
        }
        pendingMapMode = null;
        // Map categories are named after the enum members; None disables both, and Gameplay and
        // Menu enable only their own.
        player.controllers.maps.SetMapsEnabled(mode == ControllerMapMode.Gameplay, ControllerMapMode.Gameplay.ToString());
        player.controllers.maps.SetMapsEnabled(mode == ControllerMapMode.Menu, ControllerMapMode.Menu.ToString());
    }
    public static void SetControllerModeOnNoPoll(ControllerMapMode mode)
    {
        ChangeControllerMapMode(mode);
    }

    public static string GetInputButtonName(InputActions action)
    {
        return GetBoundElementName(action.ToString());
    }
    private static string GetBoundElementName(string actionName)
    {
        // On a controller only joystick maps are searched; otherwise keyboard maps first, then
        // mouse maps.
        ActionElementMap elementMap = currentInputType == InputType.Controller
            ? player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, actionName, false)
            : player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Keyboard, actionName, false) ?? player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Mouse, actionName, false);
        // With no binding the action name itself is shown, e.g. "Interact".
        return elementMap != null ? elementMap.elementIdentifierName : actionName;
    }

    // Replaces each action tag "{[ActionName]}" (I2 Localization's parameter form) with the bound input: its name, or on a controller its icon sprite.
    // A missing translation (null) stays null.
    public static string InputizeText(string text, int spriteSize)
    {
        if (text == null) return null;
        // Example: "Press {[Interact]}" on a controller whose binding has icon 3, with spriteSize
        // 24, becomes "Press <size=24><sprite=3></size>"; on keyboard the bound element's name
        // replaces the tag.
        return Regex.Replace(text, @"\{\[(\w+)\]\}", match =>
        {
            string elementName = GetBoundElementName(match.Groups[1].Value);
            int iconIndex = currentInputType == InputType.Controller ? InputIconsHashtable.getHashtable.GetIconIndex(elementName) : -1;
            // No icon for the name, or not on a controller, falls back to the element name.
            if (iconIndex == -1) return elementName;
            return spriteSize > 0 ? "<size=" + spriteSize + "><sprite=" + iconIndex + "></size>" : "<sprite=" + iconIndex + ">";
        });
    }
}
