/*
 * Inspector-edited asset holding a tree's name and talent list, created from the asset menu and
 * read through getters.
 */
using UnityEngine;

[CreateAssetMenu(menuName = dataPath)]
public class Data_TalentTree : Sirenix.OdinInspector.SerializedScriptableObject
{
    const string dataPath = "Data/Talent Tree/Tree";

    [SerializeField]
    private string treeName = "Tree Name";

    [Space]
    [SerializeField]
    private Data_Talent[] talents;

    #region Getters

    public string getTreeName { get => treeName; }

    /// <summary>
    /// Hands out the stored array itself, not a copy.
    /// </summary>
    public Data_Talent[] getTalents { get => talents; }

    #endregion Getters
}
