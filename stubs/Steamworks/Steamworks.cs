// Stand-in for Steamworks.NET: the Steam client is not running here; overlay and achievement requests are only recorded (nothing unlocks) and callbacks fire only when a test dispatches them.
using System.Collections.Generic;

namespace Steamworks
{
    public enum EActivateGameOverlayToWebPageMode { k_EActivateGameOverlayToWebPageMode_Default = 0 }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public static class SteamFriends
    {
        public static readonly List<(string url, EActivateGameOverlayToWebPageMode mode)> OverlayRequests = new();
        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default) =>
            OverlayRequests.Add((pchURL, eMode));
    }

    public static class SteamUserStats
    {
        public static readonly List<string> AchievementRequests = new();
        public static bool SetAchievement(string pchName)
        {
            AchievementRequests.Add(pchName);
            return false;
        }
        /// <summary>
        /// Always false here. In Steamworks.NET it is true when the store request was sent to
        /// Steam.
        /// </summary>
        public static bool StoreStats() => false;
    }

    public class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        static readonly List<Callback<T>> registered = new();
        readonly DispatchDelegate func;
        Callback(DispatchDelegate func) => this.func = func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            var c = new Callback<T>(func);
            registered.Add(c);
            return c;
        }

        public static void HostDispatch(T param)
        {
            foreach (var c in registered.ToArray()) c.func(param);
        }
    }
}
