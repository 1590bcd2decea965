/*
 * Holds the player's saved state as a single lazily created object that gathers four parts
 * (inventory, attributes, talents, hunt) into serialized fields, so JsonUtility can read and write
 * them as one JSON string kept in SyncHandler's general data. LoadData reads that string back into
 * the object and then calls PostLoadInit on each part. When no string exists, it builds a fresh
 * state from a preset asset instead. SaveData runs the pre-save delegate, points the four fields
 * at the live parts, serializes them and asks SyncHandler to save. Reset clears each part and the
 * init flag.
 */
using UnityEngine;

public class PlayerData
{
    static PlayerData _instance;
    /// <summary>
    /// The object is created on first access, so this getter never returns null.
    /// </summary>
    public static PlayerData instance { get { if (_instance == null) { _instance = new PlayerData(); } return _instance; } }

    /// <summary>
    /// These four fields exist only as the serialization surface. The get* properties below read
    /// the parts' own singletons and never read these fields, so the fields must be reassigned
    /// before every serialize and every deserialize.
    /// </summary>
    [SerializeField] private PlayerData_Inventory inventory;
    [SerializeField] private PlayerData_Attributes attributes;
    [SerializeField] private PlayerData_Talents talents;
    [SerializeField] private PlayerData_Hunt hunt;

    /// <summary>
    /// Invoked at the start of SaveData, before the parts are copied and serialized. Subscribers
    /// can therefore push current values into the parts so those values are included in the save.
    /// </summary>
    public Delegate_Simple delegate_onPreSave;

    /// <summary>
    /// Set to true by LoadData or ApplyDataPreset and set to false by Reset.
    /// </summary>
    private bool didInit;
    public PlayerData_Inventory getInventory { get { return PlayerData_Inventory.instance; } }
    public PlayerData_Attributes getAttributes { get { return PlayerData_Attributes.instance; } }
    public PlayerData_Talents getTalents { get { return PlayerData_Talents.instance; } }
    public PlayerData_Hunt getHunt { get { return PlayerData_Hunt.instance; } }
    public bool getDidInit { get { return didInit; } }

    public void LoadData()
    {
        // Load data from the saved player data JSON.
        if (SyncHandler.getGeneralData.playerDataJson != null && SyncHandler.getGeneralData.playerDataJson.Length > 0)
        {
            // The fields are pointed at the live parts before the overwrite, and PostLoadInit
            // below is then called on whatever these fields hold once the JSON has been applied.
            inventory = getInventory;
            attributes = getAttributes;
            talents = getTalents;
            hunt = getHunt;

            
            // Writes into the shared instance rather than into a new object, so every holder of
            // PlayerData.instance sees the loaded values.
            JsonUtility.FromJsonOverwrite(SyncHandler.getGeneralData.playerDataJson, instance);

            inventory.PostLoadInit();
            attributes.PostLoadInit();
            hunt.PostLoadInit();
            talents.PostLoadInit();
        }
        else
            ApplyDataPreset(null);
        // Set in both branches; ApplyDataPreset also sets it itself.
        didInit = true;
    }
    /// <summary>
    /// Builds a starting state in a fixed order: attributes, hunt points and per-family hunt and
    /// talent progress, inventory and equipment, extra breath, checkpoints, visited areas, intro
    /// flags, map markers, map reveals, then the data version. A null preset loads the default
    /// preset asset from Resources.
    /// </summary>
    public void ApplyDataPreset(PlayerDataPreset preset)
    {
        if (preset == null)
            preset = Resources.Load<PlayerDataPreset>("Internal/Player Data Presets/_Default");

        // Setup Attributes
        foreach (PlayerDataPreset.Attribute attribute in preset.getAttributesList)
            PlayerData_Attributes.instance.SetAttributeRank(attribute.getAttribute, attribute.getValue);


        // Setup Hunt & Talent
        PlayerData_Hunt.instance.ModifyHuntPoints(preset.getHuntPoints, false);
        // A null or empty hunt list skips this whole section.
        if (preset.getHuntData != null && preset.getHuntData.Length > 0)
        {
            foreach(PlayerDataPreset.Hunt huntData in preset.getHuntData)
            {
                if (huntData.getFamilyProfile == null)
                    continue;

                // For example, take a finished entry with value 3 whose family talent needs 5
                // hunts: the absorb count is set to 5 and the talent rank to 2. An unfinished
                // entry with value 3 only sets the absorb count to 3.
                int huntCount = huntData.getValue;
                if (huntData.getIsFinished && huntData.getFamilyProfile.linkedTalent != null)
                    huntCount = huntData.getFamilyProfile.linkedTalent.getHuntsRequired;

                PlayerData_Hunt.instance.SetAbsorbCount(huntData.getFamilyProfile, huntCount);

                if (huntData.getIsFinished && huntData.getFamilyProfile.linkedTalent != null)
                    PlayerData_Talents.instance.SetTalentRank(huntData.getFamilyProfile.linkedTalent, huntData.getValue - 1);
            }
        }


        // Setup Inventory
        UILootAquiredHandler.displayAquiredItems = false;
        // The acquired-items display was switched off just above and is switched back on after the
        // consumables. This stops the items granted from the preset from being shown as loot. A
        // currency amount of zero or less is skipped.
        if (preset.getInventory.getCurrencyAmount > 0)
            PlayerData_Inventory.instance.ModifyCurrency(preset.getInventory.getCurrencyAmount);
        foreach (PlayerDataPreset.Inventory.Item itemInInventory in preset.getInventory.getItemsInInventory)
            if (itemInInventory.getItem != null)
                getInventory.GiveItem(itemInInventory.getItem, itemInInventory.getQuantity, false, itemInInventory.getUpgradeLevel);
        
        // Each filled slot adds one copy of the item at the given upgrade level and equips it. An
        // empty equipment slot is left as it is, while an empty consumable slot below is actively
        // unequipped.
        EquipItemFromPreset(preset.getInventory.getMainWeapon, PlayerData_Inventory.EquipmentSlot.MainWeapon, preset.getInventory.getMainWeaponUpgradeLevel);
        EquipItemFromPreset(preset.getInventory.getSecondWeapon, PlayerData_Inventory.EquipmentSlot.SecondWeapon, preset.getInventory.getSecondWeaponUpgradeLevel);
        EquipItemFromPreset(preset.getInventory.getEquippedChest, PlayerData_Inventory.EquipmentSlot.Chest, preset.getInventory.getChestUpgradeLevel);
        EquipItemFromPreset(preset.getInventory.getEquippedLegs, PlayerData_Inventory.EquipmentSlot.Legs, preset.getInventory.getLegsUpgradeLevel);
        EquipItemFromPreset(preset.getInventory.getEquippedHands, PlayerData_Inventory.EquipmentSlot.Hands, preset.getInventory.getHandsUpgradeLevel);
      
        SetupConsumableFromPreset(preset.getInventory.getConsumableOne, PlayerData_Inventory.EquipmentSlot.Consumable1);
        SetupConsumableFromPreset(preset.getInventory.getConsumableTwo, PlayerData_Inventory.EquipmentSlot.Consumable2);
        SetupConsumableFromPreset(preset.getInventory.getConsumableThree, PlayerData_Inventory.EquipmentSlot.Consumable3);
        SetupConsumableFromPreset(preset.getInventory.getConsumableFour, PlayerData_Inventory.EquipmentSlot.Consumable4);
        UILootAquiredHandler.displayAquiredItems = true;


        // Setup Other Stuff
        PlayerData_Attributes.instance.IncreaseMaximumBreath(preset.getStartingMaxBreath);

        if (preset.getUnlockedCheckpoints != null && preset.getUnlockedCheckpoints.Length > 0)
            for (int i = 0; i < preset.getUnlockedCheckpoints.Length; i++)
                SyncHandler.getGeneralData.unlockedCheckpoints.Add(preset.getUnlockedCheckpoints[i]);

        if (preset.getVisitedAreas != null && preset.getVisitedAreas.Length > 0)
            for (int i = 0; i < preset.getVisitedAreas.Length; i++)
                SyncHandler.getGeneralData.visitedAreaNameTerms.Add(preset.getVisitedAreas[i]);

        // Each number n sets the global flag named "Special Intro n" to 1.
        if (preset.getSpecialIntrosPlayed != null && preset.getSpecialIntrosPlayed.Length > 0)
            for (int i = 0; i < preset.getSpecialIntrosPlayed.Length; i++)
                SyncHandler.instance._SetGlobalFlagValue("Special Intro " + preset.getSpecialIntrosPlayed[i], 1);

        // Each of the three marker keys ends up holding the preset's quantity, whether or not the
        // key already existed.
        if (SyncHandler.getGeneralData.mapData_customMarkers.ContainsKey("Custom Marker 1"))
            SyncHandler.getGeneralData.mapData_customMarkers["Custom Marker 1"] = preset.getMap.getcustomMarker1;
        else
            SyncHandler.getGeneralData.mapData_customMarkers.Add("Custom Marker 1", preset.getMap.getcustomMarker1);

        if (SyncHandler.getGeneralData.mapData_customMarkers.ContainsKey("Custom Marker 2"))
            SyncHandler.getGeneralData.mapData_customMarkers["Custom Marker 2"] = preset.getMap.getcustomMarker2;
        else
            SyncHandler.getGeneralData.mapData_customMarkers.Add("Custom Marker 2", preset.getMap.getcustomMarker2);

        
        if (SyncHandler.getGeneralData.mapData_customMarkers.ContainsKey("Custom Marker 3"))
            SyncHandler.getGeneralData.mapData_customMarkers["Custom Marker 3"] = preset.getMap.getcustomMarker3;
        else
            SyncHandler.getGeneralData.mapData_customMarkers.Add("Custom Marker 3", preset.getMap.getcustomMarker3);

        if (preset.getMap.getMapGroupsRevealed != null)
            foreach (string group in preset.getMap.getMapGroupsRevealed)
                MapHandler.instance.EnableMapReveal(group);

        // Marks the freshly built state with the most recent data version known to SyncHandler.
        SyncHandler.getGeneralData.dataVersion = SyncHandler.instance.getMostRecentDataVersion;

        didInit = true;
    }
    public void LoadCustomWorldPreset() { 
    
    }
    /// <summary>
    /// A missing entry or missing item unequips the slot. Otherwise the full quantity is granted
    /// without an upgrade level, and the slot equips the item meta looked up afterwards through
    /// GetItemMeta.
    /// </summary>
    private void SetupConsumableFromPreset(PlayerDataPreset.Inventory.Item consumable, PlayerData_Inventory.EquipmentSlot slot)
    {
        if (consumable == null || consumable.getItem == null)
        {
            getInventory.getEquippedItems.UnequipSlot(slot);
            return;
        }
        getInventory.GiveItem(consumable.getItem, consumable.getQuantity, false);
        getInventory.getEquippedItems.EquipItem(getInventory.GetItemMeta(consumable.getItem), slot);
    }
    /// <summary>
    /// Unlike consumables, the slot equips the meta returned by GiveItem.
    /// </summary>
    private void EquipItemFromPreset(Data_Item item, PlayerData_Inventory.EquipmentSlot slot, int upgradeLevel)
    {
        if (item == null) return;
        PlayerData_Inventory.ItemMeta meta = getInventory.GiveItem(item, 1, false, upgradeLevel);
        getInventory.getEquippedItems.EquipItem(meta, slot);
    }
        
    /// <summary>
    /// The order matters: subscribers update the parts first, then the fields are pointed at the
    /// live parts so ToJson writes current data, and only then is SyncHandler asked to persist it.
    /// </summary>
    public void SaveData()
    {
        if (instance == null)
            return;
        else
            delegate_onPreSave?.Invoke();

        inventory = getInventory;
        attributes = getAttributes;
        talents = getTalents;
        hunt = getHunt;

        // The second argument makes the stored JSON pretty-printed.
        SyncHandler.getGeneralData.playerDataJson = JsonUtility.ToJson(instance, true);
        SyncHandler.instance.Save();
    }

    /// <summary>
    /// Resets each part that exists and clears the init flag. The JSON string stored in SyncHandler
    /// is left untouched, so a later LoadData can still restore it.
    /// </summary>
    public void Reset()
    {
        didInit = false;

        inventory = getInventory;
        attributes = getAttributes;
        talents = getTalents;
        hunt = getHunt;

        if (inventory != null)
            inventory.Reset();
        if (attributes != null)
            attributes.Reset();
        if (hunt != null)
            hunt.Reset();
        if (talents != null)
            talents.Reset();
    }
    
}
