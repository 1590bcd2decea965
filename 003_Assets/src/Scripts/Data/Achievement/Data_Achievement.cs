/*
 * Describes one achievement as an editor-created asset: a default ID plus, for each of Steam, GOG
 * and Epic, an availability flag and an optional override ID. UnlockAchievement hands the asset
 * itself to the AchievementsManager singleton.
 */
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(menuName = "Data/Achievement")]
public class Data_Achievement : SerializedScriptableObject
{
    public string getDefaultID { get { return defaultID; } }
    [SerializeField]
    private string defaultID="";
    [Space]
    [SerializeField]
    private bool availableOnPlatform_steam = true;
    [SerializeField]
    private string overrideSteamId = "";
    public bool getAvailableOnPlatform_steam { get { return availableOnPlatform_steam; } }
    public string getSteamId { get { return overrideSteamId; } }
    [Space]
    [SerializeField]
    private bool availableOnPlatform_gog = true;
    [SerializeField]
    private string overrideGogId = "";
    public bool getAvailableOnPlatform_gog { get { return availableOnPlatform_gog; } }
    public string getGogId { get { return overrideGogId; } }
    [Space]
    [SerializeField]
    private bool availableOnPlatform_epic = true;
    [SerializeField]
    private string overrideEpicId = "";
    public bool getAvailableOnPlatform_epic { get { return availableOnPlatform_epic; } }
    public string getEpicId { get { return overrideEpicId; } }

    /// <summary>
    /// A non-empty Steam override wins; otherwise defaultID is returned, and the GOG and Epic
    /// overrides play no part.
    /// </summary>
    public string getAchievementID { get { return overrideSteamId!=""?overrideSteamId:getDefaultID; } }

    public void UnlockAchievement()
    {
        // AchievementsManager.instance must already exist when this runs.
        AchievementsManager.instance.UnlockAchievement(this);
    }
}
