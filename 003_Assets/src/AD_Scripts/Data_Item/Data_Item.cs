/*
 * Defines the base item asset: inspector-edited data for icon, localized text, price, trade costs
 * and upgrade preset, read back through get-prefixed properties. Text properties return a
 * translation when a localization term is set and fall back to the raw field otherwise. Subclasses
 * override getCategory and getItemType to classify themselves. A static cache shared by every item
 * loads category icons from Resources on demand. GiveItem and RemoveItem pass this asset and an
 * amount to the player inventory singleton.
 */
using I2.Loc;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Data_Item : SerializedScriptableObject {
    [SerializeField][Tooltip("Special items are automatically picked up once dropped and their aquisition is displayed in a special manner.")]
    protected bool isSpecial;

    [SerializeField]
    protected Sprite icon;

    [SerializeField] [Tooltip("This MUST be checked if the player could ever use that item otherwise everything will go boom boom. " +
        "\nBy default, every AI weapon check have this unchecked to save performance.")]
    bool isPlayerUseableItem = true;

    [Space]
    [SerializeField]
    [Tooltip("Define which upgrade preset this item uses. Set to non if you dont want this item to be upgradeable.")]
    GlobalParameters.ItemParameters.UpgradePresetType upgradePreset;

    [ReadOnly]
    [SerializeField]
    protected string itemID = "";

    [Space]
    [SerializeField][TermsPopup] string nameTerm = "";
    [SerializeField] [TermsPopup]string shortDescTerm = "";
    [SerializeField] [TermsPopup]string descTerm = "";

    [SerializeField]
    string itemName = "";
    [SerializeField] [Multiline(2)] private string itemShortDescription = "";
    [SerializeField][Multiline(12)]
    string itemDescription = "";

    [Space]
    [SerializeField]
    int priceValue = 50;
    [SerializeField][Tooltip("Define here the price of that item in other items. Example: Shidra trade for resource items.")]
    Dictionary<Data_Item, int> exchangeItems = new Dictionary<Data_Item, int>();

    [Space]
    [SerializeField]
    EmptyStuct _;

    protected Sprite categoryIcon;
    /// <summary>
    /// Static, so one cache is shared by all item assets of every subclass.
    /// </summary>
    protected static Dictionary<Category, Sprite> sprites = new Dictionary<Category, Sprite>();

    #region Getters & Setters
    public bool getIsPlayerUseableItem { get { return isPlayerUseableItem; } }
    public string getItemID { get { return itemID; } }
    public string getRawItemName { get { return itemName; } }
    public string getNameTerm { get { return nameTerm; } }
    public string getItemName { 
        get {
            string result = itemName;
            // A term of "-" or empty counts as no term here, so the raw itemName is returned. The
            // description getters below treat only the empty term that way.
            if (nameTerm != "" && nameTerm != "-") result = LocalizationManager.GetTranslation(nameTerm);
            return result;
        }
    }
    public string getItemShortDescription {
        get {
            string result = itemShortDescription;
            if (shortDescTerm != "") result = LocalizationManager.GetTranslation(shortDescTerm);
            return result;
        }
    }

    public string getItemDescription {
        get {
            string result = itemDescription;
            if (descTerm != "") result = LocalizationManager.GetTranslation(descTerm);
            return result;

        }
    }

    public virtual string getItemType { get { return "Simple"; } }
    public bool getIsSpecial { get { return isSpecial; } }

    public Sprite getIcon { get { 
            if (icon != null) return icon;
            // With no icon assigned, the default icon from the global item parameters is returned
            // instead.
            return GlobalParameters.instance.getItemParameters.getDefaultItemIcon;
        }}
    public int getPriceValue { get { return priceValue; } }
    public Dictionary<Data_Item, int> getExchangeItems { get { return exchangeItems; } }

    public GlobalParameters.ItemParameters.UpgradePresetType getUpgradePreset {get { return upgradePreset; } }

    /// <summary>
    /// Member names are joined into the Resources path in GetCategorySprite, so renaming a member
    /// changes which icon file is loaded.
    /// </summary>
    [Serializable]
    public enum Category {
        Consumable,
        Weapon,
        Armor,
        Accessory,
        Reagent,
        Key,
        Lore,
        Special
    }

    public enum ItemQuality {
        Normal,
        Special,
    }

    /// <summary>
    /// Base items report Accessory; subclasses override this to place themselves in another
    /// category.
    /// </summary>
    public virtual Category getCategory { get { return Category.Accessory; } }
    public virtual Sprite getCategoryIcon { get { return categoryIcon; } }

    #endregion
    /// <summary>
    /// Loads CategoryIcon_&lt;name&gt; from Resources the first time a category is requested, then
    /// serves it from the cache. For example, Category.Weapon loads "Items Data/Category
    /// Icons/CategoryIcon_Weapon". A missing sprite is not cached, so each later call retries the
    /// load, logs again and returns null.
    /// </summary>
    public static Sprite GetCategorySprite(Category category) {
        if (!sprites.ContainsKey(category)) {
            Sprite sprite = Resources.Load<Sprite>("Items Data/Category Icons/CategoryIcon_" + category);
            if (sprite != null) {
                sprites.Add(category, sprite);
            } else {
                Debug.Log("Icon not found for " + category);
                return null;
            }
        }
        return sprites[category];
    }

    public void GiveItem(int amount) { PlayerData_Inventory.instance.GiveItem(this, amount); }
    public void RemoveItem(int amount) { PlayerData_Inventory.instance.RemoveItem(this, amount); }

    protected void OnEnable() { }
}
