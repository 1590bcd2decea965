// Stand-in for Rewired's controllers, maps and actions: plain data; elements read UnityEngine.HostInput (keys by KeyCode, joystick elements by name).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired;

public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }
public enum ControllerElementType { Axis = 0, Button = 1 }
public enum InputActionType { Axis = 0, Button = 1 }
public enum Pole { Positive = 0, Negative = 1 }
public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
[Flags] public enum ModifierKeyFlags { None = 0 }

public class InputAction
{
    public int id { get; internal set; }
    public string name { get; internal set; }
    public InputActionType type { get; internal set; }
    public string descriptiveName { get; internal set; }
    public string positiveDescriptiveName { get; internal set; }
    public string negativeDescriptiveName { get; internal set; }
}

public class Controller
{
    public int id { get; }
    public string name { get; }
    public ControllerType type { get; }
    internal Controller(int id, string name, ControllerType type) { this.id = id; this.name = name; this.type = type; }
}

public class Keyboard : Controller
{
    internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard) { }
    public IEnumerable<ControllerPollingInfo> PollForAllKeys() => Poll(false);

    /// <summary>
    /// Any held KeyCode counts here, including mouse and joystick-button codes. Rewired's keyboard
    /// polling reports only keyboard keys.
    /// </summary>
    internal IEnumerable<ControllerPollingInfo> Poll(bool down) =>
        Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().Distinct().Where(k => (int)k != 0 && (down ? HostInput.GetKeyDown(k) : HostInput.GetKey(k)))
            .Select(k => new ControllerPollingInfo(this, (int)k, k.ToString(), ControllerElementType.Button, Pole.Positive, k));
}

public class Joystick : Controller
{
    public readonly string[] elementNames;
    readonly float[] levels = new float[2], until = new float[2];
    internal Joystick(int id, string name, string[] elementNames) : base(id, name, ControllerType.Joystick) => this.elementNames = elementNames;

    public int vibrationMotorCount => levels.Length;
    public void SetVibration(int motorIndex, float motorLevel, float duration = 0f)
    {
        levels[motorIndex] = motorLevel;
        until[motorIndex] = duration > 0 ? Time.unscaledTime + duration : float.MaxValue;
    }
    public float GetVibration(int motorIndex) => Time.unscaledTime < until[motorIndex] ? levels[motorIndex] : 0f;
    public void StopVibration() => Array.Clear(levels);
}

public class ControllerStatusChangedEventArgs : EventArgs
{
    public Controller controller { get; }
    public int controllerId => controller.id;
    public ControllerType controllerType => controller.type;
    public string name => controller.name;
    internal ControllerStatusChangedEventArgs(Controller c) => controller = c;
}

public struct ControllerPollingInfo
{
    public bool success { get; }
    public ControllerType controllerType { get; }
    public int controllerId { get; }
    public int elementIdentifierId { get; }
    public string elementIdentifierName { get; }
    public ControllerElementType elementType { get; }
    public Pole axisPole { get; }
    public KeyCode keyboardKey { get; }

    internal ControllerPollingInfo(Controller c, int elementId, string elementName, ControllerElementType elementType, Pole axisPole, KeyCode key)
    {
        success = true; controllerType = c.type; controllerId = c.id; elementIdentifierId = elementId;
        elementIdentifierName = elementName; this.elementType = elementType; this.axisPole = axisPole; keyboardKey = key;
    }
}

public class ActionElementMap
{
    static int nextId;
    public int id { get; } = nextId++;
    public int actionId { get; internal set; }
    public Pole axisContribution { get; internal set; }
    public KeyCode keyCode { get; internal set; }
    public int elementIdentifierId { get; internal set; }
    public string elementIdentifierName { get; internal set; }
    public ControllerElementType elementType { get; internal set; }
    public AxisRange axisRange { get; internal set; }
    public bool invert { get; internal set; }
    public ControllerMap controllerMap { get; internal set; }

    internal static float Read(string name)
    {
        float v = HostInput.GetAxis(name);
        return v != 0 ? v : HostInput.GetButton(name) ? 1 : 0;
    }

    internal float Read(int mode)
    {
        bool key = controllerMap.controllerType == ControllerType.Keyboard;
        if (mode != 0)
            return (key ? (mode == 1 ? HostInput.GetKeyDown(keyCode) : HostInput.GetKeyUp(keyCode))
                        : (mode == 1 ? HostInput.GetButtonDown(elementIdentifierName) : HostInput.GetButtonUp(elementIdentifierName))) ? 1 : 0;
        float v = key ? (HostInput.GetKey(keyCode) ? 1 : 0) : Read(elementIdentifierName);
        if (invert) v = -v;
        if (axisRange == AxisRange.Positive) v = Math.Max(v, 0);
        else if (axisRange == AxisRange.Negative) v = Math.Max(-v, 0);
        return axisContribution == Pole.Negative ? -v : v;
    }
}

public class ControllerMap
{
    readonly List<ActionElementMap> maps = new();
    public ControllerType controllerType { get; }
    public int controllerId { get; }
    public string categoryName { get; }
    public string layoutName { get; }
    public bool enabled { get; set; }
    public IList<ActionElementMap> AllMaps => maps;

    internal ControllerMap(ControllerType type, int controllerId, string categoryName, string layoutName, bool enabled)
    {
        controllerType = type; this.controllerId = controllerId; this.categoryName = categoryName; this.layoutName = layoutName; this.enabled = enabled;
    }

    internal ActionElementMap Add(ActionElementMap e)
    {
        e.controllerMap = this;
        maps.Add(e);
        return e;
    }

    internal ControllerMap Clone(int id, bool enabled)
    {
        var m = new ControllerMap(controllerType, id, categoryName, layoutName, enabled);
        foreach (var e in maps)
            m.Add(new ActionElementMap { actionId = e.actionId, axisContribution = e.axisContribution, keyCode = e.keyCode, elementIdentifierId = e.elementIdentifierId,
                elementIdentifierName = e.elementIdentifierName, elementType = e.elementType, axisRange = e.axisRange, invert = e.invert });
        return m;
    }

    static int ActionId(string action) => (ReInput.mapping.GetAction(action) ?? ReInput.HostAddAction(action)).id;

    public ActionElementMap HostBind(string action, Pole pole, KeyCode key) =>
        Add(new ActionElementMap { actionId = ActionId(action), axisContribution = pole, keyCode = key, elementIdentifierId = (int)key,
            elementIdentifierName = key.ToString(), elementType = ControllerElementType.Button });

    public ActionElementMap HostBind(string action, Pole pole, int elementIdentifierId, string elementIdentifierName, ControllerElementType elementType = ControllerElementType.Button, AxisRange axisRange = AxisRange.Full, bool invert = false) =>
        Add(new ActionElementMap { actionId = ActionId(action), axisContribution = pole, elementIdentifierId = elementIdentifierId,
            elementIdentifierName = elementIdentifierName, elementType = elementType, axisRange = axisRange, invert = invert });

    /// <summary>
    /// modifierKeyFlags is ignored here, and the map keeps no modifier keys. Rewired stores
    /// modifier keys with the element map.
    /// </summary>
    public bool ReplaceElementMap(int elementMapId, int actionId, Pole axisContribution, KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags)
    {
        var e = maps.Find(x => x.id == elementMapId);
        if (e == null) return false;
        e.actionId = actionId; e.axisContribution = axisContribution; e.keyCode = keyboardKey;
        e.elementIdentifierId = (int)keyboardKey; e.elementIdentifierName = keyboardKey.ToString(); e.elementType = ControllerElementType.Button;
        return true;
    }

    public bool ReplaceElementMap(int elementMapId, int actionId, Pole axisContribution, int elementIdentifierId, ControllerElementType elementType, AxisRange axisRange, bool invert)
    {
        var e = maps.Find(x => x.id == elementMapId);
        if (e == null) return false;
        var names = controllerType == ControllerType.Joystick ? ReInput.controllers.GetJoystick(controllerId)?.elementNames : null;
        e.actionId = actionId; e.axisContribution = axisContribution; e.elementIdentifierId = elementIdentifierId; e.elementType = elementType;
        e.axisRange = axisRange; e.invert = invert;
        e.elementIdentifierName = names != null && elementIdentifierId < names.Length ? names[elementIdentifierId] : elementIdentifierId.ToString();
        return true;
    }
}
