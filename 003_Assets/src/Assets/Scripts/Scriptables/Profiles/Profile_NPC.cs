/*
 * Holds an NPC's internal name, fallback display name and localization term behind read-only
 * getters.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using Sirenix.OdinInspector;

[ CreateAssetMenu( menuName = "Data/Profile/NPC" ) ]
public class Profile_NPC : SerializedScriptableObject
{
    #region Properties & Accessors
    public string getNpcName => npcName;
    public string getDisplayedName => displayedName;
    public string getNameTerm => nameTerm;

    [ SerializeField ] string npcName = "Internal NPC Name";
    [ SerializeField ] string displayedName = "NPC Name";
    /// <summary>
    /// Localization term picked from a TermsPopup list; empty by default.
    /// </summary>
    [ SerializeField ] [ TermsPopup ] string nameTerm = "";
    #endregion
}
