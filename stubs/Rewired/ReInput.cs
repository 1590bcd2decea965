// Stand-in for Rewired's ReInput: actions, default maps, joysticks and saved maps kept in plain state, fed from the host side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Rewired;

public static class ReInput
{
    internal static List<InputAction> actions = new();
    internal static List<ControllerMap> defaultMaps = new();
    /// <summary>
    /// Always true here. In Rewired it stays false until the Input Manager has initialised.
    /// </summary>
    public static bool isReady => true;
    public static PlayerHelper players { get; private set; } = new();
    public static ControllerHelper controllers { get; private set; } = new();
    public static MappingHelper mapping { get; } = new();
    public static UserDataStore userDataStore { get; } = new();
    public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent, ControllerDisconnectedEvent;

    public static InputAction HostAddAction(string name, InputActionType type = InputActionType.Button, string descriptiveName = null, string positiveDescriptiveName = null, string negativeDescriptiveName = null)
    {
        var a = new InputAction { id = actions.Count, name = name, type = type, descriptiveName = descriptiveName ?? name,
            positiveDescriptiveName = positiveDescriptiveName ?? descriptiveName ?? name, negativeDescriptiveName = negativeDescriptiveName ?? descriptiveName ?? name };
        actions.Add(a);
        return a;
    }

    public static ControllerMap HostAddDefaultMap(ControllerType type, string categoryName, string layoutName = "Default", bool enabled = true)
    {
        var m = new ControllerMap(type, 0, categoryName, layoutName, enabled);
        defaultMaps.Add(m);
        return m;
    }

    public static Joystick HostConnectJoystick(string name, params string[] elementNames)
    {
        var j = new Joystick(controllers.joysticks.Count == 0 ? 0 : controllers.joysticks.Max(x => x.id) + 1, name, elementNames);
        controllers.joysticks.Add(j);
        foreach (var p in players.all.Values)
            p.controllers.maps.list?.AddRange(defaultMaps.Where(d => d.controllerType == ControllerType.Joystick).Select(d => d.Clone(j.id, d.enabled)));
        ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j));
        return j;
    }

    public static void HostDisconnectJoystick(Joystick j)
    {
        controllers.joysticks.Remove(j);
        foreach (var p in players.all.Values) p.controllers.maps.list?.RemoveAll(m => m.controllerType == ControllerType.Joystick && m.controllerId == j.id);
        ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j));
    }

    public static void HostReset()
    {
        actions = new(); defaultMaps = new(); players = new(); controllers = new();
        ControllerConnectedEvent = ControllerDisconnectedEvent = null;
    }

    public class PlayerHelper
    {
        internal readonly Dictionary<int, Player> all = new();
        /// <summary>
        /// Any id creates a new player here. Rewired returns only the players set up in its Input
        /// Manager.
        /// </summary>
        public Player GetPlayer(int playerId) => all.TryGetValue(playerId, out var p) ? p : all[playerId] = new Player(playerId);
        public Player SystemPlayer => GetPlayer(9999999);
    }

    public class ControllerHelper
    {
        internal readonly List<Joystick> joysticks = new();
        Controller last;
        public Keyboard Keyboard { get; } = new();
        public PollingHelper polling { get; } = new();
        public IList<Joystick> Joysticks => joysticks;
        public int joystickCount => joysticks.Count;
        internal Joystick GetJoystick(int id) => joysticks.Find(j => j.id == id);

        public Controller GetLastActiveController()
        {
            foreach (var j in joysticks)
                if (polling.PollControllerForFirstElement(ControllerType.Joystick, j.id).success) return last = j;
            if (Keyboard.PollForAllKeys().Any()) return last = Keyboard;
            return last ??= Keyboard;
        }
    }

    public class PollingHelper
    {
        public ControllerPollingInfo PollControllerForFirstElement(ControllerType controllerType, int controllerId) => Poll(controllerType, controllerId, false);
        public ControllerPollingInfo PollControllerForFirstElementDown(ControllerType controllerType, int controllerId) => Poll(controllerType, controllerId, true);

        static ControllerPollingInfo Poll(ControllerType type, int id, bool down)
        {
            if (type == ControllerType.Keyboard)
                return controllers.Keyboard.Poll(down).FirstOrDefault();
            var j = controllers.GetJoystick(id);
            for (int i = 0; j != null && i < j.elementNames.Length; i++)
            {
                string n = j.elementNames[i];
                float a = HostInput.GetAxis(n);
                if (Math.Abs(a) >= 0.5f)
                    return new ControllerPollingInfo(j, i, n, ControllerElementType.Axis, a > 0 ? Pole.Positive : Pole.Negative, default);
                if (down ? HostInput.GetButtonDown(n) : HostInput.GetButton(n))
                    return new ControllerPollingInfo(j, i, n, ControllerElementType.Button, Pole.Positive, default);
            }
            return default;
        }
    }

    public class MappingHelper
    {
        public IList<InputAction> Actions => actions;
        public InputAction GetAction(int actionId) => actions.Find(a => a.id == actionId);
        public InputAction GetAction(string actionName) => actions.Find(a => a.name == actionName);
    }
}

public class UserDataStore
{
    internal static string path => Path.Combine(Application.persistentDataPath, "Rewired_UserData.txt");

    /// <summary>
    /// Writes a text file under the persistent data path here, whereas Rewired's bundled
    /// UserDataStore_PlayerPrefs saves through PlayerPrefs.
    /// </summary>
    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllLines(path, ReInput.players.all.Values.SelectMany(p => p.controllers.maps.GetAllMaps().Select(m =>
            $"{p.id}|{(int)m.controllerType}|{m.controllerId}|{m.categoryName}|{m.layoutName}|{m.enabled}|" + string.Join(";", m.AllMaps.Select(e =>
                $"{e.actionId},{(int)e.axisContribution},{(int)e.keyCode},{e.elementIdentifierId},{e.elementIdentifierName},{(int)e.elementType},{(int)e.axisRange},{e.invert}")))));
    }

    internal static void Load(Player p, List<ControllerMap> maps)
    {
        if (!File.Exists(path)) return;
        foreach (var f in File.ReadAllLines(path).Select(l => l.Split('|')).Where(f => f.Length == 7 && f[0] == p.id.ToString()))
        {
            var m = new ControllerMap((ControllerType)int.Parse(f[1]), int.Parse(f[2]), f[3], f[4], bool.Parse(f[5]));
            if (m.controllerType == ControllerType.Joystick && ReInput.controllers.GetJoystick(m.controllerId) == null) continue;
            foreach (var e in f[6].Split(';', StringSplitOptions.RemoveEmptyEntries).Select(e => e.Split(',')))
                m.Add(new ActionElementMap { actionId = int.Parse(e[0]), axisContribution = (Pole)int.Parse(e[1]), keyCode = (KeyCode)int.Parse(e[2]),
                    elementIdentifierId = int.Parse(e[3]), elementIdentifierName = e[4], elementType = (ControllerElementType)int.Parse(e[5]), axisRange = (AxisRange)int.Parse(e[6]), invert = bool.Parse(e[7]) });
            maps.RemoveAll(x => x.controllerType == m.controllerType && x.controllerId == m.controllerId && x.categoryName == m.categoryName && x.layoutName == m.layoutName);
            maps.Add(m);
        }
    }
}
