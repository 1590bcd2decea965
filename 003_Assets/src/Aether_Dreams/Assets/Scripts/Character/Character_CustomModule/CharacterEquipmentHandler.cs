using System;
using System.Collections.Generic;
using UnityEngine;
using static PlayerData_Inventory;

/// <summary>
/// Handles the character's equipments. This script houses both the player's and the AI enemies. Mostly this script controls the graphics aspects of equipment.
/// </summary>
public class CharacterEquipmentHandler : MonoBehaviour
{
    #region Essentials
    /// <summary>
    /// InitAiEquipment reads these only for non-player characters, and they take priority over the
    /// character data's defaults.
    /// </summary>
    [SerializeField] StartingItems startingItems;
    public StartingItems getStartingItems { get { return startingItems; } }
    CharacterHandler characterHandler;
    CharacterModifierHandler modifierHandler;
    EquippedItems equippedItems = new EquippedItems();
    public EquippedItems getEquippedItems { get { return equippedItems; } }
    Data_Character characterData;
    CharacterGraphicHandler graphicHandler;
    Animator characterAnimator;
    ParticleSystem weaponSwingEffect;

    Data_Item_Consumable currentConsumable;
    public Data_Item_Consumable getCurrentConsumable { get { return currentConsumable; } }
    ConsumableGraphicHandler currentConsumableGraphicHandler;
    public ConsumableGraphicHandler getCurrentConsumableGraphicHandler { get { return currentConsumableGraphicHandler; } }

    /// <summary>
    /// Guards against taking more than one charge for a single use.
    /// </summary>
    bool didConsumedCurrentConsumable;

    /// <summary>
    /// In-world weapon handlers; the preview list below holds the player's preview copies
    /// separately.
    /// </summary>
    List<WeaponGraphicHandler> currentlyEquippedWeaponGraphicHandlers = new List<WeaponGraphicHandler>();
    public List<WeaponGraphicHandler> getCurrentlyEquippedWeaponGraphicHandlers { get { return currentlyEquippedWeaponGraphicHandlers; } }
    List<WeaponGraphicHandler> currentlyEquippedPreviewWeaponGraphicHandlers = new List<WeaponGraphicHandler>();
    Data_Item_Equipable_Weapon currentWeaponData;
    public Data_Item_Equipable_Weapon getCurrentWeaponData { get { return currentWeaponData; } }
    bool isPlayer;
    /// <summary>
    /// Taken from the player's inventory when the main weapon is equipped; always 0 for other
    /// characters.
    /// </summary>
    int weaponUpgradeLevel;

    Data_ArmorSet currentlyEquippedArmorSet;
    public Data_ArmorSet getCurrentlyEquippedArmorSet { get { return currentlyEquippedArmorSet; } }

    /// <summary>
    /// Calculates the weapon ultimate reach range and give the result. Will also take into account the character width and the currently equipped weapon.
    /// </summary>
    public float getWeaponReachRange
    {
        get
        {
            // For example, a width of 1.0 gives 0.5 - 0.2 = 0.3 before the weapon or fist reach is
            // added.
            var totalReach = characterData.othersModule.characterWidth / 2 - 0.2f;
            // If no weapon on character, then add the reach of fist. Else add the reach of currently equipped weapon.
            if (equippedItems.mainWeapon.itemData == null)
            {
                totalReach += characterData.combatModule.weaponlessReach;
            }
            else
            {
                // Assumes the main slot only ever holds a weapon. For example, a reach of 2 at a
                // graphic scale of 1.5 adds 3, giving 3.3 total with the width above; without the
                // scale flag it adds 2.
                totalReach += ((Data_Item_Equipable_Weapon)equippedItems.mainWeapon.itemData).reachRange * (reachRangeAffectByScale ? characterHandler.getGraphicScaleMultiplier : 1);
            }
            return totalReach;
        }
    }
    /// <summary>
    /// Set in Init from the character data and read only by getWeaponReachRange.
    /// </summary>
    bool reachRangeAffectByScale;
    /// <summary>
    /// Runs when load finished. This should runs after CharacterHandler.LoadFinish is called.
    /// </summary>
    public void Init()
    {
        characterHandler = GetComponent<CharacterHandler>();
        modifierHandler = GetComponent<CharacterModifierHandler>();
        characterData = characterHandler.getCharacterData;
        characterAnimator = characterHandler.getCharacterAnimator;
        graphicHandler = characterHandler.getGraphicHandler;

        // Instantiate empty equipments to avoid null errors whenever the game tries to grab the equipment but it was null.
        equippedItems.mainWeapon = new EquippedItems.EquippedItemData();
        equippedItems.secondWeapon = new EquippedItems.EquippedItemData();
        equippedItems.head = new EquippedItems.EquippedItemData();
        equippedItems.chest = new EquippedItems.EquippedItemData();
        equippedItems.chestCosmetic = new EquippedItems.EquippedItemData();
        equippedItems.legs = new EquippedItems.EquippedItemData();
        equippedItems.legsCosmetic = new EquippedItems.EquippedItemData();
        equippedItems.hands = new EquippedItems.EquippedItemData();
        equippedItems.handsCosmetic = new EquippedItems.EquippedItemData();

        // If this character isn't player, grab their default equipment.
        InitAiEquipment();
        // Adding delegates.
        graphicHandler.delegate_onAnyAnimationEvent += OnAnyAnimationEvent;

        reachRangeAffectByScale = characterHandler.getCharacterData.othersModule.scaleAffectsReachRange;

        isPlayer = characterHandler.getIsPlayer;

        // The subscription is made only for the player and is paired with the removal in OnDestroy
        // under the same isPlayer test. If Init never ran, isPlayer stays false and nothing is
        // removed.
        if (isPlayer)
        {
            PlayerData_Attributes.instance.delegate_onAttributeRankChange += PlayerOnAttributeChange;
        }

        // UnequipSlot does nothing until this is set.
        didInit = true;
    }
    // Every time a character spawns this function will run
    void Awake()
    {
        // Resets the guard so UnequipSlot ignores calls made before Init.
        didInit = false;
    }
    // Every time a character gets despawned, this function will run
    void OnDestroy()
    {
        if (isPlayer)
        {
            PlayerData_Attributes.instance.delegate_onAttributeRankChange -= PlayerOnAttributeChange;
        }
    }
    bool didInit;
    
    #endregion

    #region AI Methods
    /// <summary>
    /// This function is only executed for AI characters. Grabs its default equipment and applies it to its default item slots. "AI" here actually means NPCs.
    /// </summary>
    void InitAiEquipment()
    {
        if (characterHandler.getIsPlayer)
        {
            return;
        }
        // Apply default weapons.
        if (startingItems.weaponMain != null) // If this character has main weapon preset on their current character handler.
        {
            EquipItem(startingItems.weaponMain, EquipmentSlot.MainWeapon); // Take the main weapon preset. This preset usually used by unique enemies that are a special case.
        }
        else if (characterHandler.getCharacterData.aiParameters.defaultWeaponMain != null) // If their character data is tell whats their default main weapon.
        {
            EquipItem(characterHandler.getCharacterData.aiParameters.defaultWeaponMain, EquipmentSlot.MainWeapon); // Simply equip the weapon on their data.
        }
        else
        {
            // The main slot stays empty, so getWeaponReachRange falls back to weaponlessReach.
            Debug.LogError(characterHandler.name + " has no default weapon set.");
        }

        if (startingItems.weaponSecond != null) // If this character has its secondary weapon preset.
        {
            EquipItem(startingItems.weaponSecond, EquipmentSlot.SecondWeapon); // Apply the secondary weapon from their preset.
        }
        else if (characterHandler.getCharacterData.aiParameters.defaultWeaponSecond) // Else check if there is default secondary weapon.
        {
            EquipItem(characterHandler.getCharacterData.aiParameters.defaultWeaponSecond, EquipmentSlot.SecondWeapon); // Equip it.
        }
    }

    #endregion
    #region Equipment Methods
    /// <summary>
    /// Init fills all nine slots with empty entries, so after Init this never returns null for
    /// them. Any other value falls through to null.
    /// </summary>
    public EquippedItems.EquippedItemData GetEquipmentSlotData(EquipmentSlot slot) // Get item data from specific slot. This is mostly used for the inventory system.
    {
        switch (slot)
        {
            case EquipmentSlot.MainWeapon:
                return equippedItems.mainWeapon;
            case EquipmentSlot.SecondWeapon:
                return equippedItems.secondWeapon;
            case EquipmentSlot.Head:
                return equippedItems.head;
            case EquipmentSlot.Chest:
                return equippedItems.chest;
            case EquipmentSlot.ChestCosmetic:
                return equippedItems.chestCosmetic;
            case EquipmentSlot.Legs:
                return equippedItems.legs;
            case EquipmentSlot.LegsCosmetic:
                return equippedItems.legsCosmetic;
            case EquipmentSlot.Hands:
                return equippedItems.hands;
            case EquipmentSlot.HandsCosmetic:
                return equippedItems.handsCosmetic;
        }
        return null;
    }
    /// <summary>
    /// Will equip (and apply graphics if needed) an armor or a weapon.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="equipmentSlot"></param>
    public void EquipItem(Data_Item_Equipable item, EquipmentSlot equipmentSlot = EquipmentSlot.MainWeapon)
    {
        // A null item is ignored and leaves the slot unchanged.
        if (item == null)
        {
            return;
        }
        var equippedItemData = GetEquipmentSlotData(equipmentSlot);
        // The old item's graphics and set bonus are torn down before the new item is recorded.
        if (equippedItemData.itemData != null) // If this slot currently filled with an item then unequip it before equipping new one
        {
            UnequipSlot(equipmentSlot);
        }
        equippedItemData.itemData = item; // Apply item's data to its corresponding equipment slot!

        // This holds for the weapon type and its subclasses, and the cast in ApplyWeaponGraphics
        // depends on it.
        if (item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Weapon)))
        {
            // if it is a weapon then !
            if (equipmentSlot == EquipmentSlot.MainWeapon) // if it is the main weapon slot then !
            {
                // Only the main weapon slot gets graphics. A second weapon is only recorded in its
                // slot.
                ApplyWeaponGraphics(item, equippedItemData, equipmentSlot, graphicHandler, false); // apply the graphics !
                if (isPlayer)
                {
                    ApplyWeaponGraphics(item, equippedItemData, equipmentSlot, GUI_ControlPanel.instance.getPlayerPreviewGraphicHandler, true);
                }
            }
        }

        // Both armor checks depend on cosmetic slots masking base slots. A base piece equipped
        // while its cosmetic slot is filled is recorded but gets no graphics. A cosmetic piece
        // equipped over a worn base piece first strips the base piece's graphics. The cosmetic
        // then shows until it is removed.
        if (item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Armor)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Armor)))
        {
            Data_Item_Equipable_Armor armor = (Data_Item_Equipable_Armor)item;
            var isThisCosmetic = equipmentSlot == EquipmentSlot.ChestCosmetic || equipmentSlot == EquipmentSlot.LegsCosmetic || equipmentSlot == EquipmentSlot.HandsCosmetic; // Get current slot, is it a cosmetic slot ?
            var isOtherSlotFilled = (equipmentSlot == EquipmentSlot.Chest && GetEquipmentSlotData(EquipmentSlot.ChestCosmetic).itemData != null) || (equipmentSlot == EquipmentSlot.Legs && GetEquipmentSlotData(EquipmentSlot.LegsCosmetic).itemData != null) || (equipmentSlot == EquipmentSlot.Hands && GetEquipmentSlotData(EquipmentSlot.HandsCosmetic).itemData != null); // Get other slot, is it filled ?

            if (isThisCosmetic || !isOtherSlotFilled) // If current slot is a cosmetic slot or the other slot is not filled...
            {
                // If current equipping slot is cosmetic one and other slots is occupied - (Note: the "Other slot" here means the latter between cosmetic slot or the base slot)

                if (equipmentSlot == EquipmentSlot.ChestCosmetic && GetEquipmentSlotData(EquipmentSlot.Chest).itemData != null) // If trying to equip cosmetic chest while chest armor is still worn.
                {
                    RemoveArmorGraphics(armor, GetEquipmentSlotData(EquipmentSlot.Chest));
                }
                else if (equipmentSlot == EquipmentSlot.LegsCosmetic && GetEquipmentSlotData(EquipmentSlot.Legs).itemData != null) // If trying to equip cosmetic legs while leg armor is still worn.
                {
                    RemoveArmorGraphics(armor, GetEquipmentSlotData(EquipmentSlot.Legs));
                }
                else if (equipmentSlot == EquipmentSlot.HandsCosmetic && GetEquipmentSlotData(EquipmentSlot.Hands).itemData != null) // If trying to equip cosmetic hands while hands armor is still worn.
                {
                    RemoveArmorGraphics(armor, GetEquipmentSlotData(EquipmentSlot.Hands));
                }
                ApplyArmorGraphics(armor, equippedItemData, graphicHandler, false); // apply the graphics !
            }
            // Only base slots drive set bonuses and the armorChanged event; cosmetic slots are
            // visual only.
            if (!isThisCosmetic)
            {
                RefreshArmorSet(false); // Check whether a full armor set is now worn.
                characterHandler.getDelegates.delegate_equipment_armorChanged?.Invoke();
            }
        }
    }
    /// <summary>
    /// A function to refresh the player armor set bonuses.
    /// </summary>
    /// <param name="toRemove"></param>
    private void RefreshArmorSet(bool toRemove)
    {
        //All it does right now is to check the equipped armors then check the item data set.
        if (toRemove) // If toRemove is activated, simply remove all buff from the current worn set. Used when take one or more item off.
        {
            // Any base piece coming off drops the whole active set. Equipping a different piece
            // first unequips the old one, so switching sets always passes through removal before
            // the new set is checked.
            if (currentlyEquippedArmorSet != null)
            {
                ApplyNewArmorSetEffect(null);
            }
        }
        else
        {
            Data_Item_Equipable_Armor headArmor = (Data_Item_Equipable_Armor)GetEquipmentSlotData(EquipmentSlot.Chest).itemData;
            Data_Item_Equipable_Armor legsArmor = (Data_Item_Equipable_Armor)GetEquipmentSlotData(EquipmentSlot.Legs).itemData;
            Data_Item_Equipable_Armor handsArmor = (Data_Item_Equipable_Armor)GetEquipmentSlotData(EquipmentSlot.Hands).itemData;
            // A set bonus needs the chest, legs and hands slots to hold pieces of one non-null
            // set; the head slot is not read here. The last test stops the same set from being
            // applied twice when a piece of that set is re-equipped.
            if (headArmor != null && legsArmor != null && handsArmor != null
                && headArmor.getArmorSet != null && headArmor.getArmorSet == legsArmor.getArmorSet && headArmor.getArmorSet == handsArmor.getArmorSet
                && currentlyEquippedArmorSet != headArmor.getArmorSet) // If all of the equipped armor has a set, are of the same set, and that set is not already applied.
            {
                ApplyNewArmorSetEffect(headArmor.getArmorSet); // This means the player wears a fucking full set of armor for Christ sake !!!
            }
        }
    }
    /// <summary>
    /// Affect the player with specific bonuses and stats from an equipped set. If null is given for set, will remove the bonus instead.
    /// </summary>
    /// <param name="set"></param>
    private void ApplyNewArmorSetEffect(Data_ArmorSet set)
    {
        bool toRemove = false;
        // A null set with no active set leaves set null. RefreshArmorSet only passes null while a
        // set is active.
        if (set == null && currentlyEquippedArmorSet != null) // If the set is null, then it must be because the set is going to be removed. In that case take the current worn set.
        {
            set = currentlyEquippedArmorSet;
            toRemove = true;
        }
        bool talentTempIncluded = false;
        // First remove current talent.
        if (set != null) // If the set is not null then proceed. If the set is still null, then this function way too expensive by searching through the set currently haven't even found set. Just skip the foreach thingy.
        {
            // This loop reads talent ranks before currentlyEquippedArmorSet is changed below, and
            // the reapply loop reads them after. The withdraw and grant therefore sit on either
            // side of the set change, and the two loops must stay around that assignment.
            foreach (var bonus in set.getSetBonuses)
            {
                if (bonus.getBonusType == Data_ArmorSet.SetBonus.BonusType.TalentModifier) // if the bonus is talent buff. Maybe later also get the attribute bonus
                {
                    talentTempIncluded = true;
                    // If this bonus is meant to remove [toRemove = true] then apply -1 to adjust the value.
                    Character_CustomModule_PlayerAttributesHandler.instance.OnTalentAcquire(bonus.getModifiedTalent, -1, PlayerData_Talents.instance.GetTalentRank(bonus.getModifiedTalent)); // Simply call the existing function that handles new talent acquired.
                }
            }
        }

        if (toRemove)
        {
            currentlyEquippedArmorSet = null;
        }
        else
        {
            currentlyEquippedArmorSet = set;
        }




        // Then reapply new talent.
        if (talentTempIncluded)
        {
            foreach (var bonus in set.getSetBonuses)
            {
                if (bonus.getBonusType == Data_ArmorSet.SetBonus.BonusType.TalentModifier) // if the bonus is talent buff. Maybe later also get the attribute bonus
                {
                    Character_CustomModule_PlayerAttributesHandler.instance.OnTalentAcquire(bonus.getModifiedTalent, PlayerData_Talents.instance.GetTalentRank(bonus.getModifiedTalent), -1); // Simply call the existing function that handles new talent acquired.
                }
            }
        }

        foreach (var bonus in set.getSetBonuses)
        {
            if (bonus.getBonusType == Data_ArmorSet.SetBonus.BonusType.StatsModifier)
            {
                foreach (var stats in bonus.getModifiedStats)
                {
                    // Removal uses the same values with the sign flipped, so an apply followed by
                    // a removal nets to zero. For example, +5 on apply and -5 on removal.
                    modifierHandler.ChangeModifierStat(stats.Key, stats.Value * (toRemove ? -1 : 1));
                }
            }
        }
    }
    /// <summary>
    /// Function that handles equipping weapon graphics. 
    /// </summary>
    private void ApplyWeaponGraphics(Data_Item item, EquippedItems.EquippedItemData equippedItemData, EquipmentSlot equipmentSlot, CharacterGraphicHandler targetGraphicHandler, bool isPreview)
    {
        var equippedWeapon = (Data_Item_Equipable_Weapon)item;

        if(isPreview)
        {
            // A new list is assigned rather than cleared, so a list already handed out by the
            // getter keeps its old contents.
            currentlyEquippedPreviewWeaponGraphicHandlers = new List<WeaponGraphicHandler>();
        }
        else
        {
            currentlyEquippedWeaponGraphicHandlers = new List<WeaponGraphicHandler>();
        }
        List<WeaponGraphicHandler> currentlyHandled = new List<WeaponGraphicHandler>();
        // Parent the weapon graphics to the character's.
        if (!isPreview)
        {
            // Weapon preview copies are never put in the slot's graphics list. They are reached
            // only through currentlyEquippedPreviewWeaponGraphicHandlers, which UnequipSlot
            // destroys for the player.
            equippedItemData.getItemGraphics.Clear();
        }
        for (int i = 0; i < equippedWeapon.weaponGraphics.Length; i++)
        {
            var weaponGraphic = equippedWeapon.weaponGraphics[i];
            var weaponSocket = targetGraphicHandler.GetGraphicSocket(weaponGraphic.graphicSocketName).getSocketTransform;
            if (weaponSocket == null)
            {
                weaponSocket = transform; // A just in case if a weapon requires AttachSocket while its HandSocket is also null, cause it's basically a one handed weapon.
            }
            GameObject graphicObject = null;
            if (weaponGraphic.graphicPrefab != null)
            {
                graphicObject = Instantiate(weaponGraphic.graphicPrefab, weaponSocket.position, weaponSocket.rotation);

            }
            else // if prefab is null just create a new game object lol.
            {
                graphicObject = new GameObject("Weapon Placeholder");
                graphicObject.AddComponent<WeaponGraphicHandler>();
            }
            if (!isPreview)
            {
                equippedItemData.getItemGraphics.Add(graphicObject); // Add this part of item graphic to equipped item data graphic's list.
            }
            else if (graphicObject.GetComponent<WeaponGraphicHandler>() == null)
            {
                graphicObject.AddComponent<WeaponGraphicHandler>(); // The preview copy is only destroyed through its handler on unequip.
            }
            graphicObject.transform.parent = weaponSocket; // Parenthode -ing
            // Exactly one entry is added per loop pass, even when the prefab has no
            // WeaponGraphicHandler and GetComponent gives null. That keeps currentlyHandled[i]
            // lined up with weaponGraphics[i] for the Init call below.
            currentlyHandled.Add(graphicObject.GetComponent<WeaponGraphicHandler>()); // Add the graphic handler to currently equipped gfx handler list. I don't know why I decide to make 2 separate lists.
            if (!isPreview)
            {
                if (!isPreview)
                { 
                    if (currentlyHandled[i] != null)
                    {
                        currentlyHandled[i].Init(characterHandler, targetGraphicHandler, equippedWeapon, isPreview, i);
                    }                  
                }
                if (item is Data_Item_Equipable_Weapon_Melee) // If the given weapon is a melee, also add a weapon swing effect
                {
                    // Spawn weapon swing effect.
                    var weapon = (Data_Item_Equipable_Weapon_Melee)equippedWeapon; // First typecast it to retrieve the specific data.
                    GameObject swingEffectObj = weapon.swingParticlePrefab; // Grab the particle object.
                    if (swingEffectObj != null)
                    {
                        swingEffectObj = Instantiate(weapon.swingParticlePrefab, transform.position, Quaternion.identity); // Instantiate it in the world
                        swingEffectObj.transform.parent = transform; // And parent it to the equipment handler. If parented to weapon, it will get destroyed if the weapon gets removed.
                        weaponSwingEffect = swingEffectObj.GetComponent<ParticleSystem>(); // Reference it for future use.
                    }
                }
            }
        }

        if (!isPreview)
        {
            if (equipmentSlot == EquipmentSlot.MainWeapon) // This means that no other weapon slot will be allowed except the main one. Fuck you.
            {
                currentWeaponData = equippedWeapon;
                if (characterHandler.getIsPlayer)
                {
                    // Non-player weapons always use level 0, so GetWeaponDamage applies no upgrade
                    // multiplier to them.
                    weaponUpgradeLevel = PlayerData_Inventory.instance.GetItemMetaFromSlot(equipmentSlot).getUpgradeLevel;
                }
                else
                {
                    weaponUpgradeLevel = 0;
                }
                // Power is recomputed after currentWeaponData and weaponUpgradeLevel are set and
                // before weaponChanged fires, so listeners see the new value.
                RefreshWeaponPowerStats();
                characterHandler.getDelegates.delegate_equipment_weaponChanged?.Invoke();
            }
            // Weapon phase removed from equipmentSlot.MainWeapon only, so multiple weapons with different phase can exist in multiple sockets.
            characterAnimator.SetFloat("Weapon Phase", equippedWeapon.weaponPhase);
        }
        if (isPreview)
        {
            currentlyEquippedPreviewWeaponGraphicHandlers.AddRange(currentlyHandled);
        }
        else
        {
            currentlyEquippedWeaponGraphicHandlers.AddRange(currentlyHandled);
        }
    }
    /// <summary>
    /// Function that handles equipping armor graphics.
    /// </summary>
    private void ApplyArmorGraphics(Data_Item_Equipable_Armor armor, EquippedItems.EquippedItemData equippedItemData, CharacterGraphicHandler targetGraphicHandler, bool isPreview)
    {
        HideBodyMeshBasedOnArmor(targetGraphicHandler, armor, false);
        if (!isPreview)
        {
            // Clearing is skipped for the preview pass, so preview copies are appended to the same
            // slot list after the world copies. RemoveArmorGraphics later destroys both from that
            // one list.
            equippedItemData.getItemGraphics.Clear();
        }
        if (armor.getItemGraphics != null && armor.getItemGraphics.Length > 0)
        {
            foreach (var graphics in armor.getItemGraphics)
            {
                var socket = targetGraphicHandler.GetGraphicSocket(graphics.socketName);
                Transform graphicEquippingSocket = socket.getSocketTransform;
                if (graphicEquippingSocket == null)
                {
                    Debug.LogError(characterHandler + " dont have a Body Socket labeled as " + graphics.socketName + ".");
                    continue;
                }
                GameObject itemGraphics = Instantiate(graphics.graphicPrefab, graphicEquippingSocket.position, graphicEquippingSocket.rotation);
                itemGraphics.transform.parent = graphicEquippingSocket;
                // Parenting keeps the world scale, so the local scale is reset to one after it.
                itemGraphics.transform.localScale = Vector3.one; // Set all scale to default after parented
                if (socket.getInverse)
                {
                    // An inverted socket flips all three axes, giving a local scale of (-1, -1,
                    // -1).
                    itemGraphics.transform.localScale = new Vector3(itemGraphics.transform.localScale.x * -1, itemGraphics.transform.localScale.y * -1, itemGraphics.transform.localScale.z * -1);
                }
                equippedItemData.getItemGraphics.Add(itemGraphics); // Store the actual GameObject handle.
                foreach (var meshes in itemGraphics.GetComponentsInChildren<Renderer>(true))
                {
                    meshes.gameObject.layer = LayerMask.NameToLayer("Character"); // Set the meshes layer to character. This is really bad practice but I need to do so cause there's no other way to "check and swap" the character layers and sublayers when instantiating a new body parts. Worst come to worst I'll move all the layer setting to edit-time so I won't need to deal with this kind of run - time stuff.

                    targetGraphicHandler.RegisterNewGraphic(meshes);
                }
            }
        }

        if (armor.getSkinnedGraphicPrefab != null && armor.getSkinnedGraphicPrefab.Length > 0)
        {
            // Claiming the skinned mesh renderer and animator to align it with the character's armature and animator.
            foreach (var c in armor.getSkinnedGraphicPrefab)
            {
                var itemGraphicsSkinned = Instantiate(c, targetGraphicHandler.transform.position, targetGraphicHandler.transform.rotation);
                itemGraphicsSkinned.transform.parent = targetGraphicHandler.transform;
                foreach (var meshes in itemGraphicsSkinned.GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    meshes.gameObject.layer = LayerMask.NameToLayer("Character"); // Set the meshes layer to character. This is really bad practice but I need to do so cause there's no other way to "check and swap" the character layers and sublayers when instantiating a new body parts. Worst come to worst I'll move all the layer setting to edit-time so I won't need to deal with this kind of run - time stuff.
                    // Skinned armor is bound to the character's own armature, so it deforms with
                    // the character's animation.
                    meshes.rootBone = targetGraphicHandler.getSkinnedMeshRootBone;
                    meshes.bones = targetGraphicHandler.getSkinnedMeshBones;
                    // The renderer's bounds follow the borrowed bones even when off screen, so it
                    // is not culled by bounds from the prefab's own rig.
                    meshes.updateWhenOffscreen = true;

                }
                equippedItemData.getItemGraphics.Add(itemGraphicsSkinned);
                foreach (var meshes in itemGraphicsSkinned.GetComponentsInChildren<Renderer>(true))
                {
                    meshes.gameObject.layer = LayerMask.NameToLayer("Character"); // Set the meshes layer to character. This is really bad practice but I need to do so cause there's no other way to "check and swap" the character layers and sublayers when instantiating a new body parts. Worst come to worst I'll move all the layer setting to edit-time so I won't need to deal with this kind of run - time stuff.
                    targetGraphicHandler.RegisterNewGraphic(meshes);

                    //add the dissolve controller to each body/head part
                    if (!isPreview && !meshes.GetComponent<Animator>())
                        (meshes.gameObject.AddComponent(typeof(Animator)) as Animator).runtimeAnimatorController = GlobalParameters.instance.getItemParameters.getArmorDissolveController;
                }
                // The dissolve Animators added above, and any already on the prefab, are linked on
                // index 0 for the world copy only.
                if (!isPreview)
                {
                    foreach (var t in itemGraphicsSkinned.GetComponentsInChildren<Animator>())
                    {
                        targetGraphicHandler.getCharacterEffectsHandler.RegisterNewAnimatorLink(0, t);
                    }
                }
            }

        }

        // Apply the visual to the item preview of player.
        if (isPlayer)
        {
            // The preview pass calls with isPreview true, so recursion stops after one level and
            // only the player gets a preview copy.
            if (!isPreview)
            {
                ApplyArmorGraphics(armor, equippedItemData, GUI_ControlPanel.instance.getPlayerPreviewGraphicHandler, true);
            }
        }
    }

    /// <summary>
    /// Function to unequip an item from its specified slot. Instead of item name, its slot is used as input.
    /// </summary>
    /// <param name="equipmentSlot"></param>
    public void UnequipSlot(EquipmentSlot equipmentSlot)
    {
        var equippedItemData = GetEquipmentSlotData(equipmentSlot);
        // Returns early before Init, for a slot value GetEquipmentSlotData does not map, and for
        // an empty slot. Unequipping an empty slot is therefore a no-op.
        if(!didInit || equippedItemData == null || equippedItemData.itemData == null)
        {
            return;
        }
        var item = equippedItemData.itemData;

        if (item is Data_Item_Equipable_Weapon) // If the item is a weapon
        {
            //First check how many weapon meshes available on its equipped list. Because there is could be more than one weapon meshed presented from a single equipment.
            if (equipmentSlot == EquipmentSlot.MainWeapon) // This means that no other weapon slot will be allowed except the main one. Fuck you.
            {
                foreach(var meshParts in equippedItemData.getItemGraphics) // Iterate through all the GameObject elements in itemData
                {
                    // Destroy takes effect at the end of the frame, so this object's renderers can
                    // still be read and unregistered in the loop below.
                    Destroy(meshParts);
                    foreach (var meshes in meshParts.GetComponentsInChildren<Renderer>(true)) // Iterate through all the meshes in one element
                    {
                        graphicHandler.RemoveGraphic(meshes); // Unregister them from the character meshes data.
                    }                  
                }
                if (weaponSwingEffect != null)
                {
                    Destroy(weaponSwingEffect.gameObject);
                }
                foreach (var weaponMesh in currentlyEquippedWeaponGraphicHandlers)
                {
                    if (weaponMesh != null)
                    {
                        Destroy(weaponMesh.gameObject);
                    }
                }
                currentlyEquippedWeaponGraphicHandlers.Clear();
                if (isPlayer)
                {
                    foreach(var previewWeaponMesh in currentlyEquippedPreviewWeaponGraphicHandlers)
                    {
                        if (previewWeaponMesh != null)
                        {
                            Destroy(previewWeaponMesh.gameObject);
                        }
                    }
                    currentlyEquippedPreviewWeaponGraphicHandlers.Clear();
                }
                currentWeaponData = null;
                RefreshWeaponPowerStats();
            }
        }

        if(item is Data_Item_Equipable_Armor) // if the item is an armor
        {
            Data_Item_Equipable_Armor armor = (Data_Item_Equipable_Armor)item;
            var isThisCosmetic = equipmentSlot == EquipmentSlot.ChestCosmetic || equipmentSlot == EquipmentSlot.LegsCosmetic || equipmentSlot == EquipmentSlot.HandsCosmetic; // Get current slot, is it a cosmetic slot ?
            var isOtherSlotFilled = (equipmentSlot == EquipmentSlot.Chest && GetEquipmentSlotData(EquipmentSlot.ChestCosmetic).itemData != null) || (equipmentSlot == EquipmentSlot.Legs && GetEquipmentSlotData(EquipmentSlot.LegsCosmetic).itemData != null) || (equipmentSlot == EquipmentSlot.Hands && GetEquipmentSlotData(EquipmentSlot.HandsCosmetic).itemData != null); // Get other slot, is it filled ?
                                                                                                                                                                                                                                            // This became confusing but this condition is only met if it is either not cosmetic, or it is cosmetic and the other isn't filled yet.
                                                                                                                                                                                                                                            // Essentially we don't want to remove the base armor if we are tampering with the cosmetic one. We do want to remove the base if we are not.
            var isOtherSlotPresent = (equipmentSlot == EquipmentSlot.ChestCosmetic && GetEquipmentSlotData(EquipmentSlot.Chest).itemData != null) || (equipmentSlot == EquipmentSlot.LegsCosmetic && GetEquipmentSlotData(EquipmentSlot.Legs).itemData != null) || (equipmentSlot == EquipmentSlot.HandsCosmetic && GetEquipmentSlotData(EquipmentSlot.Hands).itemData != null); // Check Is other's still left behind. If true then recover cosmetic slot.
            // This mirrors EquipItem. A base piece under a filled cosmetic slot never had graphics
            // applied, so there is nothing to remove.
            if (!isThisCosmetic && !isOtherSlotFilled || isThisCosmetic)
            {
                RemoveArmorGraphics(armor, equippedItemData); // Just a function.
            }
            // Removing a cosmetic piece while the base piece is still worn reapplies the base
            // piece's graphics.
            if (isThisCosmetic && isOtherSlotPresent)
            {
                EquipmentSlot s = default;
                // Only cosmetic slots reach this switch, so s is always set to the matching base
                // slot.
                switch (equipmentSlot)
                {
                    case EquipmentSlot.ChestCosmetic:
                        s = EquipmentSlot.Chest;
                        break;
                    case EquipmentSlot.LegsCosmetic:    
                        s = EquipmentSlot.Legs;
                        break;
                    case EquipmentSlot.HandsCosmetic:
                        s = EquipmentSlot.Hands;
                        break;
                }
                var itemDataTarget = GetEquipmentSlotData(s); 
                ApplyArmorGraphics((Data_Item_Equipable_Armor)itemDataTarget.itemData, itemDataTarget, graphicHandler, false); // Apply the "Unmasked" model back to the player after cosmetic slot filled.
            }
            if (!isThisCosmetic)
            {
                RefreshArmorSet(true); //Then Refresh the armor set bonus. In this case the refresh is parameter is on, because we want to check if after we removed the item.
                characterHandler.getDelegates.delegate_equipment_armorChanged?.Invoke();
            }
         }
        // The slot list is emptied after its objects were destroyed above. itemData is nulled
        // last, after RefreshArmorSet has run.
        equippedItemData.getItemGraphics.Clear();  
        equippedItemData.itemData = null;
    }

    private void RemoveArmorGraphics(Data_Item_Equipable_Armor armor, EquippedItems.EquippedItemData targetSlot)
    {
        // Renderers are unregistered from the graphic handler before their objects are destroyed
        // at the end of this method.
        foreach (var meshParts in targetSlot.getItemGraphics) // Iterate through all the item's GameObject elements.
        {
            foreach (var meshes in meshParts.GetComponentsInChildren<Renderer>(true)) // Iterate through all the meshes in one element
            {
                graphicHandler.RemoveGraphic(meshes); // Unregister them from the character meshes data.
            }
        }
        // Passing true shows the body parts that ApplyArmorGraphics hid, on both the world
        // character and the player preview.
        HideBodyMeshBasedOnArmor(graphicHandler, armor, true);
        if (isPlayer)
        {
            HideBodyMeshBasedOnArmor(GUI_ControlPanel.instance.getPlayerPreviewGraphicHandler, armor, true);
        }
        foreach (var meshAnimated in targetSlot.getItemGraphics) // Iterate through all the meshes in one element
        {
            foreach (var animators in meshAnimated.GetComponentsInChildren<Animator>())
            {
                // Uses the same index 0 that ApplyArmorGraphics registered with.
                graphicHandler.getCharacterEffectsHandler.UnregisterAnimatorLink(0, animators);
            }
            Destroy(meshAnimated);
        }
    }
    /// <summary>
    /// isEnabled is the active state given to the body mesh: false hides the parts the armor
    /// covers, true shows them again. The named sockets must exist on targetHandler.
    /// </summary>
    private void HideBodyMeshBasedOnArmor(CharacterGraphicHandler targetHandler, Data_Item_Equipable_Armor armor, bool isEnabled)
    {
        // This function is ass but armor needs casts. fuck runtime inspection !!!
        if (armor is Data_Item_Equipable_Armor_Chest)
        {
            if (((Data_Item_Equipable_Armor_Chest)armor).getHideChest)
            {
                targetHandler.GetGraphicSocket("Mesh-Chest").getSocketTransform.gameObject.SetActive(isEnabled);
            }
        }
        else if (armor is Data_Item_Equipable_Armor_Legs)
        {
            var castedArmorLegs = (Data_Item_Equipable_Armor_Legs)armor;
            if (castedArmorLegs.getHideLegRight)
            {
                targetHandler.GetGraphicSocket("Mesh-Leg-Right").getSocketTransform.gameObject.SetActive(isEnabled);
            }
            if (castedArmorLegs.getHideLegLeft)
            {
                targetHandler.GetGraphicSocket("Mesh-Leg-Left").getSocketTransform.gameObject.SetActive(isEnabled);
            }
        }
        else if (armor is Data_Item_Equipable_Armor_Hands)
        {
            var castedArmorHands = (Data_Item_Equipable_Armor_Hands)armor;
            if (castedArmorHands.getHideHandRight)
            {
                targetHandler.GetGraphicSocket("Mesh-Hand-Right").getSocketTransform.gameObject.SetActive(isEnabled);
            }
            if (castedArmorHands.getHideHandLeft)
            {
                targetHandler.GetGraphicSocket("Mesh-Hand-Left").getSocketTransform.gameObject.SetActive(isEnabled);
            }
        }
        else if (armor is Data_Item_Equipable_Armor_Head)
        {
            var castedArmorHead = (Data_Item_Equipable_Armor_Head)armor;
            if (castedArmorHead.getHideHeadEffects)
            {
                targetHandler.GetGraphicSocket("Head Effects").getSocketTransform.gameObject.SetActive(isEnabled);
            }
        }
    }
    #endregion
    #region Consumable handling
    public bool UseConsumable(Data_Item_Consumable consumable)
    {
        if (consumable == null)
        {
            Debug.LogError("You have tried to consume an already consumed consumable. Try to consume a non consumed consumable to consume a consumable. *pukes*");
            return false;
        }
        if (!characterHandler.canControl)
        {
            return false;
        }
        // Both early returns above leave the current consumable state untouched. From here each
        // use starts with the charge not yet taken.
        currentConsumable = consumable;
        didConsumedCurrentConsumable = false;
        characterHandler.ExecuteAction(consumable.getAction);
        // Pre Activation
        if (currentConsumable is Data_Item_Consumable_Simple) //if the current consumable is a simple clone, then spawn the consumable graphic.
        {
            var castedSimpleConsumable = (Data_Item_Consumable_Simple)currentConsumable;
            // The visual is spawned with world identity rotation and then aligned to the socket by
            // zeroing its local angles after parenting.
            currentConsumableGraphicHandler = Instantiate(castedSimpleConsumable.getConsumableGraphicPrefab, graphicHandler.GetGraphicSocket(castedSimpleConsumable.getGraphicSocket).getSocketTransform.position, Quaternion.identity).GetComponent<ConsumableGraphicHandler>(); // Spawn the visual.
            currentConsumableGraphicHandler.transform.parent = graphicHandler.GetGraphicSocket(castedSimpleConsumable.getGraphicSocket).getSocketTransform; // Parent the visual.
            currentConsumableGraphicHandler.transform.localEulerAngles = Vector3.zero;
        }
        else if (currentConsumable is Data_Item_Consumable_Throwable) // If the consumable was throwalbe, enable the projectile.
        {
            var castedThrowableConsumable = (Data_Item_Consumable_Throwable)currentConsumable;
            characterHandler.getCombatHandler.PrepareProjectile(castedThrowableConsumable.getThrowProjectile, castedThrowableConsumable.getGraphicSocket);
        }
        // For consumables there might be a moment where before we cut the charge after X event happen (for example healing items only spends 1 charge after the animation has ended) or instantly.
        if (consumable.getConsumedOnUse && consumable.getRemovesAChargeInstantly)
        {
            // When a charge is not taken instantly, the first animation event after the use takes
            // it in OnAnyAnimationEvent.
            PlayerData_Inventory.instance.RemoveConsumableCharge(currentConsumable, 1); // Cut the charge. Since consume mechanic are centered on itemID row, it doesn't need which slot the consumable belong.
            didConsumedCurrentConsumable = true; // This boolean is used to avoid applying the consume multiple times to the same consumable in one "use". (a.k.a once a consumable is consumed, any future delegate that will consume this consumable, will be blocked by this boolean. Until they get reset to false first.
        }
        return true;
    }
    /// <summary>
    /// This function is to remove the currenct graphic that is being held. Mostly executed on consumable effect activation or death.
    /// </summary>
    public void CleanCurrentConsumableGraphic(bool triggeringEffect = false)
    {
        if (currentConsumableGraphicHandler == null)
        {
            return;
        }
        if (triggeringEffect)
        {
            // If consuming effect, just trigger the destruction function as it plays its speacial VFX first then disappear.
            currentConsumableGraphicHandler.DestroyGraphic();
        }
        else
        {
            // If this is not an effect triggering one, just disappear.
            Destroy(currentConsumableGraphicHandler.gameObject);
        }
        // Clearing the reference makes a second call return early.
        currentConsumableGraphicHandler = null;
    }
    /// <summary>
    /// Any character animation (not just the player's) will be fired whenever their current weapon swings, cast a spell, or use a consumable. il'll be used for things like cutting off charges on consumption.
    /// </summary>
    void OnAnyAnimationEvent()
    {
        // Consumables with getConsumedOnUse false are never charged. The flag limits charging to
        // one per UseConsumable call.
        if (currentConsumable != null && currentConsumable.getConsumedOnUse && !didConsumedCurrentConsumable)
        {
            PlayerData_Inventory.instance.RemoveConsumableCharge(currentConsumable, 1); // Cut the charge. Since consume mechanic are centered on itemID row, it doesn't need which slot the consumable belong.
            didConsumedCurrentConsumable = true; // This boolean is used to avoid applying the consume multiple times to the same consumable in one "use". (a.k.a once a consumable is consumed, any future delegate that will consume this consumable, will be blocked by this boolean. Until they get reset to false first.
        }
    }
    #endregion
    #region Calculation
    /// <summary>
    /// A function to get the final damage of any weapon.
    /// </summary>
    /// <param name="weapon"></param>
    /// <param name="isPlayer"></param>
    /// <returns></returns>
    public static float GetWeaponDamage(Data_Item_Equipable_Weapon weapon, int upgradeLevel, bool isPlayer)
    {
        // Non-player damage is the raw weapon power; upgradeLevel and attribute scaling are
        // ignored.
        float totalDamage = weapon.weaponPower;
        if (isPlayer)
        {
            if (weapon.attributeScaling != null && weapon.attributeScaling.Length > 0) // if there is any attribute bonus affecting weapon power
            {
                // Each bonus is based on the base weaponPower, not the running total, so scaling
                // bonuses add rather than compound.
                foreach (var attribute in weapon.attributeScaling)
                {
                    // Add damage based on its attribute.
                    totalDamage += GetAttributeScalingBonus(attribute.getAttribute, PlayerData_Attributes.instance.GetAttributeRank(attribute.getAttribute), attribute.getScalingFactor, weapon.weaponPower);
                }
            }
            if (weapon.getPowerType == Data_Item_Equipable_Weapon.PowerType.ResonanceBonus) // Lanterns are unique
            {
                // The upgrade multiplier comes after the scaling bonuses. For example, power 100
                // plus bonuses of 20 gives 120, and a bonus of 0.1 at level 3 gives 120 * 1.3 =
                // 156.
                totalDamage *= 1 + (GlobalParameters.instance.getItemParameters.lanternLanternUpgradeBonus * upgradeLevel);
            }
            else
            {
                totalDamage *= 1 + (GlobalParameters.instance.getItemParameters.getItemUpgradeBonus * upgradeLevel);
            }
        }
        return totalDamage;
    }
    /// <summary>
    /// A function to get the final damage of a weapon that scales with attribute.
    /// </summary>
    /// <param name="attribute"></param>
    /// <param name="attributeRank"></param>
    /// <param name="scalingFactor"></param>
    /// <param name="weaponPower"></param>
    /// <returns></returns>
    public static float GetAttributeScalingBonus(Data_Attribute attribute, int attributeRank, GlobalParameters.ItemParameters.ScalingFactor scalingFactor, float weaponPower)
    {
        // For example, power 100, modifier value 2 and scaling factor value 10 give 100 * (2 * 10
        // / 100) = 20.
        return weaponPower * (attribute.GetModifierValue(attributeRank) * GlobalParameters.instance.getItemParameters.GetScalingFactorValue(scalingFactor) / 100); // How much attribute influence the weapon power.
    }
    /// <summary>
    /// Refreshes the weapon power based on the output of the current weapon damage function.
    /// </summary>
    public void RefreshWeaponPowerStats()
    {
        if (currentWeaponData != null)
        {
            // With no main weapon the power is set to 0, which UnequipSlot relies on after
            // clearing currentWeaponData.
            characterData.SetWeaponPower(GetWeaponDamage(currentWeaponData, weaponUpgradeLevel, isPlayer));
        }
        else
        {
            characterData.SetWeaponPower(0);
        }
    }
    private void PlayerOnAttributeChange(Data_Attribute attribute, int newRank)
    {
        // The attribute and rank are not used; the whole weapon power is recomputed.
        RefreshWeaponPowerStats();
    }

    #endregion

    [System.Serializable]
    /// <summary>
    /// A carrier data stack that stores all of the current item that is equipped on a character.
    /// </summary>
    public class EquippedItems
    {
        public EquippedItemData mainWeapon;
        public EquippedItemData secondWeapon;
        public EquippedItemData head;
        public EquippedItemData chest;
        public EquippedItemData chestCosmetic;
        public EquippedItemData legs;
        public EquippedItemData legsCosmetic;
        public EquippedItemData hands;
        public EquippedItemData handsCosmetic;

        [System.Serializable]
        /// <summary>
        /// Stores the data of an equipped item (each slot has its own).
        /// </summary>
        public class EquippedItemData
        {
            public Data_Item_Equipable itemData;
            private List<GameObject> itemGraphics = new List<GameObject>();
            public List<GameObject> getItemGraphics { get { return itemGraphics; } }
            /// <summary>
            /// Throws when the list is empty, as it is for an empty slot or a base piece masked by
            /// its cosmetic slot.
            /// </summary>
            public GameObject getMainGraphic { get { return itemGraphics[0]; } }
        }
    }
    [System.Serializable]
    public struct StartingItems
    {
        public Data_Item_Equipable_Weapon weaponMain;
        public Data_Item_Equipable_Weapon weaponSecond;
    }
}
