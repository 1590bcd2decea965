/*
 * Asset used as the key of an integer flag stored by SyncHandler. Each method forwards this object
 * to SyncHandler's static flag calls, and IncreaseFlagValue reads the flag and writes back the
 * value plus one.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Data/Flags/Global Syncer Flag")]
public class GlobalSyncerFlag : SerializedScriptableObject
{
    public void SetFlagValue(int value) { SyncHandler.SetGlobalFlagValue(this, value); }
    public int GetFlagValue() { return SyncHandler.GetGlobalFlagValue(this); }
    public void IncreaseFlagValue() { SyncHandler.SetGlobalFlagValue(this, SyncHandler.GetGlobalFlagValue(this) + 1); }

    /// <summary>
    /// Maps a flag value to text that describes what that value means.
    /// </summary>
    public Dictionary<int, StringHolder> useageLegend = new Dictionary<int, StringHolder>();

    [Serializable]
    public class StringHolder{
        [Multiline(10)]public string text;
        public StringHolder(string newText) {  text = newText; }
    }

    [Space(20)]
    [SerializeField] [Multiline(10)] private string notes = "Write anything about this flag in here.";
}
