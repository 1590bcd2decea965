/*
 * Keeps per-object state in a SyncData record supplied by SyncHandler. On setup the Syncer
 * registers with SyncHandler.instance and subscribes UpdateSyncer to onSyncSaveStart, so the
 * record gets the current id, time ticks and active state before each save. A record with nonzero
 * syncTime is applied, which can restore the active state or disable the object after too many
 * deaths or a "Disabled" flag; otherwise the Syncer is only marked ready, and either way the
 * pending ready callback fires. Required global flags are checked in Awake (builds only) and in
 * Start, and they switch the GameObject on or off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Syncer : MonoBehaviour
{
    [SerializeField]
    [ReadOnly] private int syncerID = -1;
    public int getSyncerID { get { return syncerID; } }

    [Space]
    [SerializeField]
    [Tooltip("If the Global Flags does not contain at least 1 valid value then this Syncer's gameobject will be disabled.")]
    private GlobalFlagData[] requiredGlobalFlags;
    /// <summary>
    /// Compares a global flag value against flagValue, or against flagRange for Between, where x
    /// and y are both inclusive.
    /// </summary>
    [System.Serializable]
    public struct GlobalFlagData
    {
        public GlobalSyncerFlag flag;
        public FlagValueType flagValueType;
        public int flagValue;
        public Vector2 flagRange;
    
        public enum FlagValueType
        {
            Equals,
            NotEquals,
            GreaterThan,
            LesserThan,
            Between,
        }
    
        /// <summary>
        /// Lists the legend keys with a trailing separator, e.g. keys 0 and 2 give "Indexes used:
        /// 0, 2, ".
        /// </summary>
        string FlagInfo()
        {
            string str = "Indexes used: ";
            foreach (var pair in flag.useageLegend)
                str += $"{pair.Key}, ";

            return str;
        }
        bool ShowFlagInfo()
        {
            return flag != null && flag.useageLegend.Keys.Count > 0;
        }
    }

    [Space]
    [SerializeField]
    [Range(0, 10)] private int limitDeathTimes = 0;

    [SerializeField]
    [Tooltip("If unchecked, the Syncer wont save the default enabled/disabled state of the gameObject. IsAlive functionality will still apply.")]
    private bool syncActivityState = true;

    [System.Serializable]
    public class SyncData
    {
        //Sync Data
        public int id;
        public long syncTime;
        public bool isEnabled = true;
        public Dictionary<string, int> customFlags = new Dictionary<string, int>();

        public SyncData(int syncID)
        {
            this.id = syncID;
        }

        /// <summary>
        /// The dictionary is copied only when it is non-empty; otherwise the copy keeps its own new
        /// empty one, so the two records never share a dictionary.
        /// </summary>
        public SyncData(SyncData copyFrom)
        {
            id = copyFrom.id;
            syncTime = copyFrom.syncTime;
            isEnabled = copyFrom.isEnabled;

            if (copyFrom.customFlags.Count > 0)
                customFlags = new Dictionary<string, int>(copyFrom.customFlags);
        }
    }
    private SyncData syncData;
    public SyncData getSyncData { get { return syncData; } }

    private System.Action onSyncerReadyEvent;


    public int getLimitDeathTimes { get { return limitDeathTimes; } }

    private bool isSettedUp = false;
    /// <summary>
    /// Set on the first setup attempt and never cleared, so together with isSettedUp it stops setup
    /// from running twice.
    /// </summary>
    private bool isSettingUp = false;
    private bool isLoaded;
    public bool getIsLoaded { get { return isLoaded; } }
    private bool checkedForDuplicateIDs = false;
    private bool disabledFromFlagRequirement = false;

    private bool isDisabled = false; //Flag used to disable Syncer that have been flagged as dead until the next level reset.
    /// <summary>
    /// True while LateDisable waits, so that OnEnable during the wait does not clear isDisabled.
    /// </summary>
    private bool isDisabling = false;

    /// <summary>
    /// An inactive GameObject also counts as disabled, even when isDisabled is false.
    /// </summary>
    public bool getIsDisabled { get { return isDisabled || !gameObject.activeSelf; } }

    private void Awake()
    {
        // SetupSyncer returns at once if it has already run, so the repeat in Start only matters
        // when SyncHandler.instance was still null here.
        SetupSyncer();
        if (!Application.isEditor)
            if (gameObject.activeSelf)
                GlobalFlagDependencyRefresh();
    }
    private void Start()
    {
        SetupSyncer();
        if (gameObject.activeSelf)
            GlobalFlagDependencyRefresh();
    }
    private void OnEnable()
    {
        if (!isDisabling)
            isDisabled = false;
    }

    private void OnDestroy()
    {
        SyncHandler.instance.onSyncSaveStart -= UpdateSyncer;
    }
    void SetupSyncer()
    {
        // Returning while SyncHandler is missing leaves both flags false, so Start or a flag
        // accessor can retry later.
        if (isSettedUp || isSettingUp || SyncHandler.instance == null)
            return;
        isSettingUp = true;
        SyncHandler.instance.onSyncSaveStart += UpdateSyncer;

        syncData = SyncHandler.instance.RegisterNewSyncer(this);
        // A syncTime of 0 means the record was never saved, so there is nothing to restore.
        if (syncData.syncTime != 0)
            ApplySyncedData();

        else
            FlagSyncerReady();
    }

    private void UpdateSyncer()
    {
        // Unity reports a destroyed object as false here, and the save event may still reach this
        // handler.
        if (!this)
            return;

        syncData.id = syncerID;
        syncData.syncTime = System.DateTime.Now.Ticks;
        // When the global-flag check turned the object off, the previous isEnabled is kept so that
        // deactivation is not saved as the object's own state.
        if(!disabledFromFlagRequirement)
            syncData.isEnabled = gameObject.activeSelf;
    }
    public void ApplySyncedData()
    {
        // Only the saved active state depends on syncActivityState and on the save being newer
        // than lastResetTime. The death-limit check below always runs, e.g. with a limit of 2 and
        // a Death Count of 2 it disables the object; negative counts are clamped to 0.
        if(syncActivityState)
            if (SyncHandler.getGeneralData.lastResetTime < syncData.syncTime)
            {
                if (!syncData.isEnabled)
                    SyncerDisable();
                else
                    gameObject.SetActive(true);
            }
            if(!isDisabled)
                if (limitDeathTimes > 0 && Mathf.Max(GetFlagValue("Death Count"), 0) >= limitDeathTimes)
                    SyncerDisable();
        // Any positive "Disabled" flag disables an object that is still active.
        if (gameObject.activeSelf && GetFlagValue("Disabled") > 0)
            SyncerDisable();

        FlagSyncerReady();
    }

    void SyncerDisable()
    {
        isDisabled = true;
        // A coroutine cannot start on an object that is inactive in the hierarchy, so the object
        // is deactivated at once instead of being deferred.
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
            return;
        }
        StartCoroutine(LateDisable());
    }
    IEnumerator LateDisable()
    {
        // Marks the disable as pending so that an OnEnable during the wait keeps isDisabled set.
        isDisabling = true;
        yield return new WaitForEndOfFrame();
        isDisabled = true;
        isDisabling = false;
        gameObject.SetActive(false);
    }

    private void GlobalFlagDependencyRefresh()
    {
        // With no entries the object is left as it is. With at least one entry the object is set
        // active or inactive from the result, which can re-enable it.
        if (requiredGlobalFlags == null || requiredGlobalFlags.Length == 0)
            return;

        bool enableRequirementMet = true;
        foreach (var f in requiredGlobalFlags)
        {
            // Unset or unnamed entries are skipped, so an array made only of these counts as met.
            if (f.flag == null || f.flag.name == "")
                continue;

            int globalValue = SyncHandler.instance._GetGlobalFlagValue(f.flag.name);
            // Each case is the failing comparison, e.g. Between with range (2, 5) passes 5 and
            // fails 6.
            if ((f.flagValueType == GlobalFlagData.FlagValueType.Equals && globalValue != f.flagValue)
                || f.flagValueType == GlobalFlagData.FlagValueType.NotEquals && globalValue == f.flagValue
                || f.flagValueType == GlobalFlagData.FlagValueType.GreaterThan && globalValue <= f.flagValue
                || f.flagValueType == GlobalFlagData.FlagValueType.LesserThan && globalValue >= f.flagValue
                || f.flagValueType == GlobalFlagData.FlagValueType.Between && (globalValue < f.flagRange.x || globalValue > f.flagRange.y))
            {
                enableRequirementMet = false;
                break;
            }

        }
        gameObject.SetActive(enableRequirementMet);
        disabledFromFlagRequirement = !enableRequirementMet;
    }

    /// <summary>
    /// Fires the single stored callback, then clears it so it cannot fire twice.
    /// </summary>
    public void FlagSyncerReady()
    {
        isLoaded = true;
        if (onSyncerReadyEvent != null)
        {
            onSyncerReadyEvent();
            onSyncerReadyEvent = null;
        }
        isSettedUp = true;
    }
    /// <summary>
    /// Runs the callback at once after loading; before that it replaces any callback stored
    /// earlier.
    /// </summary>
    public void OnSyncerReady(System.Action fireOnReady)
    {
        if (isLoaded)
            fireOnReady();
        else
            onSyncerReadyEvent = fireOnReady;
    }

    /// <summary>
    /// CUSTOM SYNCER FLAGS
    /// </summary>
    public void SetFlagValue(string flagName)
    {
        SetFlagValue(flagName, 1);
    }
    /// <summary>
    /// Setup runs lazily here because flags can be read or written before Awake.
    /// </summary>
    public void SetFlagValue(string flagName, int flagValue)
    {
        if(!isSettedUp && !isSettingUp)
            SetupSyncer();

        if (syncData.customFlags.ContainsKey(flagName))
            syncData.customFlags[flagName] = flagValue;

        else
            syncData.customFlags.Add(flagName, flagValue);
    }
    
    /// <summary>
    /// A flag that was never set reads as 0.
    /// </summary>
    public int GetFlagValue(string flagName)
    {
        if(!isSettedUp && !isSettingUp)
            SetupSyncer();

        if (syncData.customFlags.ContainsKey(flagName))
            return syncData.customFlags[flagName];

        return 0;
    }

    /// <summary>
    /// Tells a flag stored as 0 apart from one that was never set, which GetFlagValue cannot do.
    /// </summary>
    public bool HasFlag(string flagName)
    {
        if (!isSettedUp && !isSettingUp)
            SetupSyncer();

        if (syncData.customFlags.ContainsKey(flagName))
            return true;

        return false;
    }

    /// <summary>
    /// Negative counts are treated as 0, so a stored -3 becomes 1. The limit is only enforced the
    /// next time ApplySyncedData runs.
    /// </summary>
    public void FlagAsDead()
    {
        int deathCount = Mathf.Max(GetFlagValue("Death Count"), 0);
        SetFlagValue("Death Count", deathCount + 1);
    }
}
