/*
 * Inspector-set feature switches, read as a struct copy through
 * GlobalParameters.getGeneralToggles.
 */
using UnityEngine;

public partial class GlobalParameters
{
    [System.Serializable]
    public struct GeneralToggles
    {
        public bool isSteamDemo;
        public bool isControllerDisconnectedWarningActive;
        public bool ExtendParryTimeframeActive;
        public bool enableTestOptionsMenu;
    }
}
