/*
 * Stores a set of global flag values, keyed by GlobalSyncerFlag, in a serialized dictionary
 * exposed through a read-only getter.
 */
using UnityEngine;
using System.Collections.Generic;
using Sirenix.OdinInspector;

[ CreateAssetMenu( menuName = "Internal/World State Preset")]
public class WorldStatePreset : SerializedScriptableObject
{
    [ SerializeField ] private Dictionary<GlobalSyncerFlag, int> globalFlags = new Dictionary<GlobalSyncerFlag, int>();
    public Dictionary<GlobalSyncerFlag, int> getGlobalFlags => globalFlags;
}
