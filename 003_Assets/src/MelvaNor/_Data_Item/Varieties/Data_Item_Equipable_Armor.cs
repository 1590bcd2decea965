/*
 * Armor asset: links to an armor set, lists skinned-mesh prefabs and socket-attached graphics, and
 * reports the Armor category while keeping the inherited Equippable type string.
 */
using UnityEngine;

public class Data_Item_Equipable_Armor : Data_Item_Equipable {

    [Space]
    [SerializeField]
    Data_ArmorSet armorSet;

    [Space]
    [SerializeField][Tooltip("Prefabs added to this list must have 1 child with a skinned mesh renderer component.")]
    GameObject[] skinnedGraphicPrefab;

    [Space]
    [SerializeField][Tooltip("Use this to attach simple prefabs over graphic sockets.")]
    ItemGraphic[] itemGraphics;

    #region Getters
    public override Category getCategory { get { return Category.Armor; } }
    public Data_ArmorSet getArmorSet { get { return armorSet; } }
    public GameObject[] getSkinnedGraphicPrefab { get { return skinnedGraphicPrefab; } }

    public ItemGraphic[] getItemGraphics { get { return itemGraphics; } }
    #endregion

    /// <summary>
    /// This is used to create skined and item data graphics.
    /// </summary>
    [System.Serializable]
    public struct ItemGraphic {
        public string socketName;
        public GameObject graphicPrefab;
    }

    /// <summary>
    /// Only swaps the reference; it does not register this armor with the new set.
    /// </summary>
    public void SetNewArmorSet(Data_ArmorSet newSet) { armorSet = newSet; }

    /// <summary>
    /// Registers this armor with its set, and does nothing when no set is assigned.
    /// </summary>
    private void UpdateArmorSetTarget() {
        if (armorSet == null) return;
        armorSet.RegisterNewArmor(this);
    }
}
