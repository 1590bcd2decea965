// Stand-in for Rewired's Player: actions read UnityEngine.HostInput by action name and through the player's enabled maps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired;

public class Player
{
    public int id { get; }
    public ControllerHelper controllers { get; }
    internal Player(int id) { this.id = id; controllers = new ControllerHelper(this); }

    public bool GetButton(string actionName) => Value(actionName, 0) != 0;
    public bool GetButtonDown(string actionName) => Value(actionName, 1) != 0;
    public bool GetButtonUp(string actionName) => Value(actionName, 2) != 0;
    public float GetAxis(string actionName) => Value(actionName, 0);
    public bool GetAnyButton() => HostInput.anyButton;
    public bool GetAnyButtonDown() => HostInput.anyButtonDown;

    public void SetVibration(int motorIndex, float motorLevel, float duration = 0f)
    {
        foreach (var j in controllers.Joysticks) j.SetVibration(motorIndex, motorLevel, duration);
    }

    public void StopVibration()
    {
        foreach (var j in controllers.Joysticks) j.StopVibration();
    }

    // mode 0: held value, 1: pressed this frame, 2: released this frame. Input by the action's name stands for its bound
    // elements, so it is muted while every map that binds the action is disabled.
    float Value(string actionName, int mode)
    {
        var action = ReInput.mapping.GetAction(actionName);
        var bound = action == null ? new List<ControllerMap>() : controllers.maps.Maps.Where(m => m.AllMaps.Any(e => e.actionId == action.id)).ToList();
        float best = 0;
        if (bound.Count == 0 || bound.Any(m => m.enabled))
            best = mode == 0 ? ActionElementMap.Read(actionName) : (mode == 1 ? HostInput.GetButtonDown(actionName) : HostInput.GetButtonUp(actionName)) ? 1 : 0;
        foreach (var m in bound.Where(m => m.enabled))
            foreach (var e in m.AllMaps.Where(e => e.actionId == action.id))
            {
                float v = e.Read(mode);
                if (Math.Abs(v) > Math.Abs(best)) best = v;
            }
        return best;
    }

    public class ControllerHelper
    {
        public MapHelper maps { get; }
        internal ControllerHelper(Player p) => maps = new MapHelper(p);
        /// <summary>
        /// Every connected joystick belongs to every player here, so vibration and joystick lists
        /// reach all pads. Rewired lists only the joysticks assigned to this player.
        /// </summary>
        public IList<Joystick> Joysticks => ReInput.controllers.Joysticks;
        public int joystickCount => ReInput.controllers.joystickCount;
        public Controller GetLastActiveController() => ReInput.controllers.GetLastActiveController();
    }

    public class MapHelper
    {
        readonly Player player;
        internal List<ControllerMap> list;
        internal MapHelper(Player p) => player = p;

        internal List<ControllerMap> Maps
        {
            get
            {
                if (list != null) return list;
                list = new();
                foreach (var t in new[] { ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick, ControllerType.Custom }) LoadDefaultMaps(t);
                UserDataStore.Load(player, list);
                return list;
            }
        }

        public IEnumerable<ControllerMap> GetAllMaps() => Maps;

        public void LoadDefaultMaps(ControllerType controllerType)
        {
            Maps.RemoveAll(m => m.controllerType == controllerType);
            foreach (var d in ReInput.defaultMaps.Where(d => d.controllerType == controllerType))
                if (controllerType == ControllerType.Joystick)
                    foreach (var j in ReInput.controllers.joysticks) list.Add(d.Clone(j.id, d.enabled));
                else list.Add(d.Clone(0, d.enabled));
        }

        public void LoadMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName, bool enabled = true)
        {
            var d = ReInput.defaultMaps.Find(x => x.controllerType == controllerType && x.categoryName == categoryName && x.layoutName == layoutName);
            if (d == null) return;
            Maps.RemoveAll(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryName == categoryName);
            list.Add(d.Clone(controllerId, enabled));
        }

        public void SetAllMapsEnabled(bool state) => Maps.ForEach(m => m.enabled = state);
        public void SetMapsEnabled(bool state, string categoryName) => Maps.FindAll(m => m.categoryName == categoryName).ForEach(m => m.enabled = state);
        public void SetMapsEnabled(bool state, ControllerType controllerType, string categoryName) =>
            Maps.FindAll(m => m.controllerType == controllerType && m.categoryName == categoryName).ForEach(m => m.enabled = state);

        public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps)
        {
            var a = ReInput.mapping.GetAction(actionName);
            return a == null ? null : Maps.Where(m => m.controllerType == controllerType && (m.enabled || !skipDisabledMaps))
                .SelectMany(m => m.AllMaps).FirstOrDefault(e => e.actionId == a.id);
        }
    }
}
