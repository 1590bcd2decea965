/*
 * Shows the stat texts of an item under the holder object that matches its category, after hiding
 * the holder that was active before. Only weapons fill in values; every other category hides all
 * holders.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIItemAttributes : MonoBehaviour
{
    [SerializeField] private AttributeHolder[] categoryHolders;

    private AttributeHolder activeCategory;

    private void Awake()
    {
        // Starts as the first holder so SetItem always has a holder to hide, even before any item
        // has been shown.
        activeCategory = categoryHolders[0];
    }

    public void SetItem(Data_Item item)
    {
        activeCategory.holder.SetActive(false);

        switch (item.getCategory)
        {
            case Data_Item.Category.Weapon:
                activeCategory = categoryHolders[0];
                activeCategory.holder.SetActive(true);

                SetWeaponAttributes((Data_Item_Equipable_Weapon)item);
                break;
            case Data_Item.Category.Armor:
                HideAttributes();
                break;
            default:
               HideAttributes();
                break;
        }
    }

    private void SetWeaponAttributes(Data_Item_Equipable_Weapon weaponItem)
    {
        // Holder 0 is the weapon holder, and its first three texts get power, stagger and impact
        // in that order, so it needs at least three text entries.
        categoryHolders[0].attributeText[0].text = weaponItem.weaponPower.ToString();
        categoryHolders[0].attributeText[1].text = weaponItem.getStaggerPower.ToString();
        categoryHolders[0].attributeText[2].text = weaponItem.impactPower.ToString();
    }

    private void SetArmorAttributes(Data_Item_Equipable_Armor armorItem)
    {

    }

    public void HideAttributes()
    {
        foreach (AttributeHolder holder in categoryHolders)
            holder.holder.SetActive(false);
    }

    [System.Serializable]
    protected struct AttributeHolder
    {
        [Tooltip("The object that parents all TextMeshs for that category.")] public GameObject holder;
        [Tooltip("Texts that will show the items attributes.")] public TextMeshProUGUI[] attributeText;
    }
}
