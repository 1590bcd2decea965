/*
 * Unlocks Steam achievements from two sources: per-event counters, and global syncer flags whose
 * value maps to an achievement. Each GameEvent_ method raises or sets its counter through
 * CountGameEvent, which stores it and unlocks every listed achievement whose required count is
 * reached; ReunlockGSFAchievements and UnlockAchievementsFromDemoTransferal re-run these checks
 * against the loaded flags.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Steamworks;
using UnityEngine;

public class AchievementsManager : SerializedMonoBehaviour
{
    public static AchievementsManager instance;

    public enum GameEvent { NervepassActivate, PullPrey, CheckpointActivate, LevelChange }

    [Serializable]
    public class GameEventAchievement
    {
        public GameEvent gameEvent;
        public int requiredCount = 1;
        public Data_Achievement achievement;
    }

    [SerializeField] private List<GameEventAchievement> gameEventAchievements = new List<GameEventAchievement>();
    // Global syncer flag -> (flag value -> achievement unlocked when the flag takes that value).
    [SerializeField] private Dictionary<GlobalSyncerFlag, Dictionary<int, Data_Achievement>> gsfAchievements = new Dictionary<GlobalSyncerFlag, Dictionary<int, Data_Achievement>>();
    public Dictionary<GlobalSyncerFlag, Dictionary<int, Data_Achievement>> getGsfAchievements { get { return gsfAchievements; } }

    /// <summary>
    /// In-memory record of IDs already stored on Steam this session, used to skip repeat calls.
    /// </summary>
    private HashSet<string> unlockedAchievements = new HashSet<string>();

    private void Awake()
    {
        instance = this;
    }

    public void UnlockAchievement(Data_Achievement achievement)
    {
        if (!achievement.getAvailableOnPlatform_steam || unlockedAchievements.Contains(achievement.getAchievementID)) return;

        // Recorded only when both the set and the store succeed, so a failed attempt is retried on
        // the next call.
        if (SteamUserStats.SetAchievement(achievement.getAchievementID) && SteamUserStats.StoreStats())
            unlockedAchievements.Add(achievement.getAchievementID);
    }

    public void ReunlockGSFAchievements()
    {
        foreach (KeyValuePair<GlobalSyncerFlag, Dictionary<int, Data_Achievement>> gsf in gsfAchievements)
        {
            int flagValue = SyncHandler.GetGlobalFlagValue(gsf.Key);
            // Only the achievement mapped to the flag's current value is unlocked, not those for
            // other values.
            if (gsf.Value.ContainsKey(flagValue)) UnlockAchievement(gsf.Value[flagValue]);
        }
    }

    public void UnlockAchievementsFromDemoTransferal()
    {
        ReunlockGSFAchievements();
        foreach (GameEventAchievement gea in gameEventAchievements)
        {
            if (GetGameEventCount(gea.gameEvent) >= gea.requiredCount) UnlockAchievement(gea.achievement);
        }
    }

    public void GameEvent_NervepassActivate() { CountGameEvent(GameEvent.NervepassActivate, GetGameEventCount(GameEvent.NervepassActivate) + 1); }
    public void GameEvent_PullPrey() { CountGameEvent(GameEvent.PullPrey, GetGameEventCount(GameEvent.PullPrey) + 1); }
    public void GameEvent_CheckpointActivate() { CountGameEvent(GameEvent.CheckpointActivate, GetGameEventCount(GameEvent.CheckpointActivate) + 1); }
    /// <summary>
    /// Keeps the highest level reached: stored 5 with newLevel 3 stays 5, while newLevel 7 stores
    /// 7; either way the checks run again.
    /// </summary>
    public void GameEvent_LevelChange(int newLevel) { CountGameEvent(GameEvent.LevelChange, Mathf.Max(newLevel, GetGameEventCount(GameEvent.LevelChange))); }

    // Counts live in the save file's global flags, so they carry over with the character (and from the demo).
    private int GetGameEventCount(GameEvent gameEvent)
    {
        // Flag names are built from the enum name, e.g. "Achievement Count: PullPrey", so renaming
        // an enum member loses its stored count.
        return SyncHandler.GetGlobalFlagValue("Achievement Count: " + gameEvent);
    }
    private void CountGameEvent(GameEvent gameEvent, int count)
    {
        SyncHandler.SetGlobalFlagValue("Achievement Count: " + gameEvent, count);
        foreach (GameEventAchievement gea in gameEventAchievements)
        {
            if (gea.gameEvent == gameEvent && count >= gea.requiredCount) UnlockAchievement(gea.achievement);
        }
    }
}
