/*
 * Inspector data for an enemy family: its boss flag and classification, icon and preview layout,
 * localization terms, a tutorial message prefab and unlock rewards. Kill and expose progress is
 * not stored in the asset but read from and written to PlayerData_Hunt.instance keyed by this
 * family, so that instance must be available for the count getters and GiveFamilyKillCount.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using Sirenix.OdinInspector;

[ CreateAssetMenu( menuName = "Data/Profile/Family" ) ]
public class Profile_Family : SerializedScriptableObject
{
    public enum Classification
    {
        Minion, Miniboss, Boss
    }

    [ Space ]
    [ SerializeField ] bool isBoss = false;
    [ SerializeField ] Classification classification;

    [ Space ]
    [ SerializeField ] Sprite icon = null;

    [ Space( 30f ) ]
    public Data_Talent linkedTalent;

    [ SerializeField ] [ ReadOnly ] string familyID = "";

    [ Space( 30f ) ]
    [ SerializeField ] [ Tooltip("Used to show a message frame that pauses the game like with the parry or heal tutorial.") ] GameObject messagePrefab = null;

    [ Space ]   
    [ SerializeField ] [ TermsPopup ] string nameTerm = "";
    [ SerializeField ] [ TermsPopup ] string descTerm = "";

    [ SerializeField ] string familyName = "Family Name";
    [ SerializeField ] [ Multiline(6) ] string description = "Description";

    [ SerializeField ] float iconScale = 1f;
    [ SerializeField ] Vector2 iconPosition = new Vector2(0f, -10f);

    [ SerializeField ] float fullPreviewScale = 1f;
    [ SerializeField ] Vector2 fullPreviewOffset = new Vector2(0f, 0f);

    [ SerializeField ] float messageDelayTime = 1f;

    [ Space ]
    [ SerializeField ] int currencyOnUnlock;
    [ SerializeField ] Data_Achievement onUnlockAchievement;

    #region Public Interface
    public string getFamilyID => familyID;
    public string getNameTerm => nameTerm;
    public string getDescTerm => descTerm;

    public string getFamilyName => familyName;
    public bool getIsBoss => isBoss;
    public Classification getClassification => classification;

    public Sprite getIcon
    {
        // Falls back to the global default item icon when no icon is assigned.
        get
        {
            if ( icon != null )
            {
                return icon;
            }
            return GlobalParameters.instance.getItemParameters.getDefaultItemIcon;
        }
    }
    public float getIconScale => iconScale;
    public Vector2 getIconPosition => iconPosition;
    public float getFullPreviewScale => fullPreviewScale;
    public Vector2 getFullPreviewOffset => fullPreviewOffset;

    public int getAbsorbCount => PlayerData_Hunt.instance.GetAbsorbCount( this );
    public float getFamilyExposeTime => PlayerData_Hunt.instance.GetExposeTime( this );

    public GameObject getMessagePrefab => messagePrefab;
    public float getMessageDelayTime => messageDelayTime;

    public int getCurrencyOnUnlock => currencyOnUnlock;
    public Data_Achievement getOnUnlockAchievement => onUnlockAchievement;

    /// <summary>
    /// Records a kill by raising this family's absorb count in PlayerData_Hunt; the count lives
    /// there, not in this asset.
    /// </summary>
    public void GiveFamilyKillCount()
    {
        PlayerData_Hunt.instance.IncreaseAbsorbCount( this );
    }
    #endregion
}
