/*
 * Tracks the player's owned items, currency, death statistics and equipment slots in one lazily
 * created shared instance that Unity can serialize. Owned items are ItemMeta entries in a list: a
 * stackable item keeps one entry whose quantity changes, while any other item gets a new entry on
 * each gift. The nested EquippedItems maps each slot to an entry, and every slot object registers
 * itself in a static list that slot lookups and unequips scan. Equipped entries are saved only by
 * instance ID, so after loading, PostLoadInit must run to re-equip by ID, prune entries without an
 * item and republish the currency. Changes are announced through events and a static delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerData_Inventory
{
	/// <summary>
	/// Backing field for the shared instance, built on first access to instance.
	/// </summary>
	static PlayerData_Inventory _instance;
	public static PlayerData_Inventory instance
	{
		get
		{
			if (_instance == null)
			{
				var newInstance = new PlayerData_Inventory();
				// The EquippedItems constructor builds its slots only when passed "items"; with
				// any other string every slot stays null.
				newInstance.equippedItems = new EquippedItems("items");
				_instance = newInstance;
			}
			return _instance;
		}
	}

	[SerializeField] EquippedItems equippedItems;
	/// <summary>
	/// One entry per stackable item, but possibly several entries for the same non-stackable item,
	/// each with its own instance ID.
	/// </summary>
	[SerializeField] List<ItemMeta> itemMetas = new List<ItemMeta>();
    [SerializeField] int currencyAmount;

	// Statistics
    [SerializeField] int totalCurrencyEverAcquired;
    [SerializeField] int totalCurrencyLostOnDeath;
	[SerializeField] int totalTimesDied;
	public int getCurrencyAmount {get{return currencyAmount;}}
	public int getTotalCurrencyEverAcquired {get{return totalCurrencyEverAcquired;}}
	public int getTotalCurrencyLostOnDeath {get{return totalCurrencyLostOnDeath;}}
	public int getTotalTimesDied {get{return totalTimesDied;}}

	public int getAdvancedHuntPointsCount
	{
		get
		{
			// Returns 0 when the item isn't owned; otherwise the count is the single stack entry's
			// quantity, which can itself be 0 after removals.
			if (HasItem(GlobalParameters.instance.getItemParameters.getAdvancedHuntPointItem) == false) return 0;
			return GetItemMeta(GlobalParameters.instance.getItemParameters.getAdvancedHuntPointItem).quantity;
		}
	}

	public int getRefundPointsCount
	{
		get
		{
			if (HasItem(GlobalParameters.instance.getItemParameters.getRefundPointItem) == false) return 0;
			return GetItemMeta(GlobalParameters.instance.getItemParameters.getRefundPointItem).quantity;
		}
	}

	public event Delegate_EquipmentChanged delegate_equipmentChanged;
	public event Delegate_CurrencyChanged delegate_currencyChanged;
	public event Delegate_Simple delegate_onWeaponSwap;
	/// <summary>
	/// Static, so it is shared by every ItemMeta and raised from the quantity setter, including the
	/// one ItemMeta's constructor uses.
	/// </summary>
	public static Delegate_ItemStatusChanged delegate_itemStatusChanged;

	public List<ItemMeta> getItemMetas
	{
		get{return itemMetas;}
	}

	public EquippedItems getEquippedItems
	{
		get{return equippedItems;}
	}

	public void ModifyCurrency(int amount, bool countsTowardsTotalAquired = true)
	{
		// A zero amount returns here, so neither the total nor the currency event changes.
		if (amount == 0) return;
		// Currency never goes below zero: with 5 held and amount -8 the result is 0.
		currencyAmount = Mathf.Max(currencyAmount + amount, 0);
		if (countsTowardsTotalAquired)
			EditTotalCurrencyEverAcquired(amount);
		if (delegate_currencyChanged != null)
			delegate_currencyChanged(currencyAmount);
	}

	public void EditTotalCurrencyEverAcquired(int amount)
	{
		totalCurrencyEverAcquired += amount;
	}

	public ItemMeta GiveItem(Data_Item item, int amount = 1, bool autoAssign = true, int upgradeLevel = 0)
	{
		if (item == null)
		{
			Debug.Log("Undefined item to give.");
			return null;
		}

		ItemMeta meta = null;
		// Amounts below 1 are raised to 1, so GiveItem(item, 0) still gives one.
		amount = Math.Max(amount, 1);

		//Logic for Stackable items.
		if (item is Data_Item_Stackable)
		{
			// Stackable items merge into their existing entry instead of creating a new one.
			meta = ModifyStackableItem(item as Data_Item_Stackable, amount);
			return meta;
		}

		//If we got here, then it's not a stackable item.
		meta = new ItemMeta(item, amount, upgradeLevel);
		itemMetas.Add(meta);
		return meta;
	}

	public void RemoveItem(Data_Item item, int amount = 1)
	{
		if (item == null){Debug.Log("Undefined item to remove."); return;}

		// Removing an item that isn't owned does nothing.
		if (HasItem(item) == false) return;

		//Logic for Stackable items.
		if (item is Data_Item_Stackable)
		{
			amount = Math.Max(amount, 1);
			// The amount is negated so ModifyStackableItem subtracts it; the stack entry stays in
			// the list even at quantity 0, so HasItem still returns true afterwards.
			ModifyStackableItem(item as Data_Item_Stackable, -amount);
			return;
		}

		//Logic for non-stackable items.
		for (int i=0; i<itemMetas.Count; i++)
		{
			if (itemMetas[i].getItem != item) continue;
			// The entry is unequipped before removal so no slot keeps pointing at it; only the
			// first entry matching the item is removed.
			equippedItems.UnequipItem(itemMetas[i]);
			itemMetas.RemoveAt(i); return;
		}
	}

	public void RemoveItemByInstanceID(string instanceID)
	{
		for (int i=0; i<itemMetas.Count; i++)
		{
			if (itemMetas[i].getInstanceID != instanceID) continue;
			// Matches on the unique instance ID and removes the first match from the list.
			itemMetas.RemoveAt(i); return;
		}
	}

	ItemMeta ModifyStackableItem(Data_Item_Stackable item, int amount)
	{
		if (item == null) return null;

		//If we do not have that item,add a new entry.
		if (HasItem(item) == false && amount > 0)
		{
			ItemMeta meta = new ItemMeta(item, amount, 0);
			itemMetas.Add(meta);
			return meta;
		}

		//If we got here, update the quantity by adding the amount.
		//Just use -amount to remove if needed.
		for (int i=0; i<itemMetas.Count; i++)
		{
			if (itemMetas[i].getItem != item) continue;
			// Quantity is clamped at zero: 3 held and amount -5 gives 0, and the quantity setter
			// then reports a delta of -3.
			itemMetas[i].quantity = Mathf.Max(itemMetas[i].quantity + amount, 0);
			return itemMetas[i];
		}
		return null;
	}

	// Simple methods. ---------------------------------
	public bool HasItem(Data_Item item)
	{
		// Compares Data_Item references through getItem, which may load the item from the
		// hashtable on first access.
		foreach(var meta in itemMetas){ if (meta.getItem == item) return true; }
		return false;
	}

	public ItemMeta GetItemMeta(Data_Item item)
	{
		foreach(var meta in itemMetas){ if (meta.getItem == item) return meta; }
		return null;
	}

	public ItemMeta GetItemMeta(string instanceID)
	{
		foreach(var meta in itemMetas) { if (meta.getInstanceID == instanceID) return meta; }
		return null;
	}

	public ItemMeta GetItemMetaFromSlot(EquipmentSlot slot)
	{
		return equippedItems.GetItemMetaFromSlot(slot);
	}

	// Special methods. --------------------------------

	public int GetAlluringOresCount()
	{
		int quantity = 0;
		foreach(var meta in itemMetas)
		{
			// Exact type equality, so subclasses of the ore type are not counted; the quantities
			// of all matching entries are summed.
			if (meta.getItem.GetType() == typeof(Data_Item_Simple_Reagent_AlluringOre))
				quantity += meta.quantity;
		}
		return quantity;
	}

	public ItemMeta GetNextAlluringOreMeta()
	{
		foreach(var meta in itemMetas)
		{
			if (meta.getItem.GetType() == typeof(Data_Item_Simple_Reagent_AlluringOre))
				return meta;
		}
		return null;
	}

	public void RemoveConsumableCharge(Data_Item_Consumable consumable, int amount = 1)
	{
		// Consumables not consumed on use keep their charges.
		if (consumable.getConsumedOnUse == false) return;
		RemoveItem(consumable, amount);
	}

	public void RemoveStackableharge(Data_Item_Stackable stackable, int amount = 1)
	{
		RemoveItem(stackable, amount);
	}

	public void SwapWeapons()
	{
		var mainWeaponMeta = equippedItems.getMainWeapon.getItemMeta;
		var secondaryWeaponMeta = equippedItems.getSecondaryWeapon.getItemMeta;
		// With a main weapon but no secondary there is nothing to swap, so the method returns
		// without touching actions or raising the swap event.
		if (mainWeaponMeta != null && secondaryWeaponMeta == null) return;

		// Both weapons are unequipped before either is re-equipped, so neither EquipItem call
		// finds the other weapon still sitting in its target slot.
		if (mainWeaponMeta != null)
			equippedItems.UnequipItem(mainWeaponMeta);

		if (secondaryWeaponMeta != null)
			equippedItems.UnequipItem(secondaryWeaponMeta);

		if (mainWeaponMeta != null)
			equippedItems.EquipItem(mainWeaponMeta, EquipmentSlot.SecondWeapon);

		if (secondaryWeaponMeta != null)
			equippedItems.EquipItem(secondaryWeaponMeta, EquipmentSlot.MainWeapon);

		// The player's current action is finished and its flags are cleared even when both slots
		// were empty and nothing moved.
		Character_CustomModule_PlayerController.playerCharacter.FinishCurrentAction();
		Character_CustomModule_PlayerController.instance.ClearActionFlags();

		if (delegate_onWeaponSwap != null) delegate_onWeaponSwap();
	}

	//System used during demo time only.
	public void DemoAutoEquip(ItemMeta equipable)
	{
		//This is very simplified and will use two main types of logic.
		//Either handle the item as a weapon or as anything else, therefore
		//any equipable item that is not a weapon will be handled to the
		//generic slot.

		Data_Item item = equipable.getItem;
		// IsSubclassOf is false for the class itself, so only types derived from
		// Data_Item_Equipable get past this check.
		if (item.GetType().IsSubclassOf(typeof(Data_Item_Equipable)) == false) return;

		//Weaponry.
		if (item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Weapon)))
		{
			//If we do not have a Main weapon, then equip it to Main weapon slot.
			if (equippedItems.getMainWeapon.getItemMeta == null)
			{
				equippedItems.EquipItem(equipable, EquipmentSlot.MainWeapon); return;
			}

			//If we have a main weapon but no secondary weapon, equip it to Secondary weapon slot.
			if (equippedItems.getSecondaryWeapon.getItemMeta == null)
			{
				equippedItems.EquipItem(equipable, EquipmentSlot.SecondWeapon); return;
			}

			//If we are here it means that we are full for weapons. In that case swap and
			//replace the Main weapon slot with the new one, as shuffling the 2. It's weird
			//I know but for demo content it's ok.
			SwapWeapons();
			equippedItems.UnequipItem(equippedItems.getMainWeapon.getItemMeta);
			equippedItems.EquipItem(equipable, EquipmentSlot.MainWeapon);
			return;
		}

		//If we got here, we can only handle armor, which is fine for this demo function.
		if (item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Armor)) == true || item.GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Armor)) == true)
		{
			// The single-argument EquipItem picks an armor slot from the item's exact type.
			equippedItems.EquipItem(equipable);
		}
	}

	/// <summary>
	/// Puts a consumable into the first empty loadout slot unless it already sits in one; when all
	/// four slots are full, nothing changes.
	/// </summary>
	void AssignConsumableToFreeSlot(ItemMeta itemMeta)
	{
		if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Consumable)) == false
		&& itemMeta.getItem.GetType().IsAssignableFrom(typeof(Data_Item_Consumable)) == false) return;

		//If we already have it equipped then that's enough.
		for (int i=0; i<equippedItems.getLoadoutConsumables.Length; i++)
		{
			if (equippedItems.getLoadoutConsumables[i].getItemMeta == itemMeta) return;
		}

		//Find a consumable item slot with no item atribute.
		for (int i=0; i<equippedItems.getLoadoutConsumables.Length; i++)
		{
			if (equippedItems.getLoadoutConsumables[i].getItemMeta == null)
			{
				equippedItems.EquipItem(itemMeta, equippedItems.getLoadoutConsumables[i].getSlot);
				return;
			}
		}
	}

	// Statistics. ----
	public void AddToTotalCurrencyLost(int amount)
	{
		// Adds the amount as given; no clamping is applied.
		totalCurrencyLostOnDeath += amount;
	}

	public void AddToTotalTimesDied()
	{
		totalTimesDied ++;
	}
	//------


	public void PostLoadInit()
	{
		// Equip back the equipment slots. ------
		if (equippedItems.getMainWeapon.getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getMainWeapon.getInstanceID), EquipmentSlot.MainWeapon);

		// Like the main weapon above, each slot looks up its saved instance ID among the entries;
		// an unknown ID gives null, which EquipItem ignores, and a found entry gets its equipped
		// flag set and fires an equipment event.
		if (equippedItems.getSecondaryWeapon.getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getSecondaryWeapon.getInstanceID), EquipmentSlot.SecondWeapon);

		if (equippedItems.getHead.getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getHead.getInstanceID), EquipmentSlot.Head);

		if (equippedItems.getChest.getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getChest.getInstanceID), EquipmentSlot.Chest);
		
		if (equippedItems.getChestCosmetic.getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getChestCosmetic.getInstanceID), EquipmentSlot.ChestCosmetic);

		if (equippedItems.getHands.getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getHands.getInstanceID), EquipmentSlot.Hands);

		if (equippedItems.getHandsCosmetic.getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getHandsCosmetic.getInstanceID), EquipmentSlot.HandsCosmetic);

		if (equippedItems.getLegs.getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getLegs.getInstanceID), EquipmentSlot.Legs);

		if (equippedItems.getLegsCosmetic.getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getLegsCosmetic.getInstanceID), EquipmentSlot.LegsCosmetic);

		// Loadout array indices 0 to 3 correspond to Consumable1 to Consumable4, which assumes the
		// array holds four slots as Reset builds it.
		if (equippedItems.getLoadoutConsumables[0].getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getLoadoutConsumables[0].getInstanceID), EquipmentSlot.Consumable1);

		if (equippedItems.getLoadoutConsumables[1].getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getLoadoutConsumables[1].getInstanceID), EquipmentSlot.Consumable2);

		if (equippedItems.getLoadoutConsumables[2].getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getLoadoutConsumables[2].getInstanceID), EquipmentSlot.Consumable3);

		if (equippedItems.getLoadoutConsumables[3].getInstanceID != "")
			equippedItems.EquipItem(GetItemMeta(equippedItems.getLoadoutConsumables[3].getInstanceID), EquipmentSlot.Consumable4);
		//------
		
		//Failsafe: Prune item metas that for some odd reason have a null reference in the Item member
		for (int i=0; i<itemMetas.Count; i++)
		{
			// Stepping i back after RemoveAt keeps the entry that shifted into position i from
			// being skipped.
			if (itemMetas[i] == null || itemMetas[i].getItem == null) {itemMetas.RemoveAt(i); i--; continue;}
		}

		//Notify features that depend on currency amount.
		if (delegate_currencyChanged != null)
			delegate_currencyChanged(currencyAmount);
	}

	public void Reset()
	{
        totalCurrencyEverAcquired = 0;
        currencyAmount = 0;
        totalCurrencyLostOnDeath = 0;
        totalTimesDied = 0;
        // The equipment reset also clears and rebuilds the static slot list; event subscribers are
        // left as they are.
        equippedItems.Reset();
		itemMetas.Clear();
	}
	#region Classes
	/// <summary>
	/// Holds the nine single slots and four consumable slots. EquipItem moves entries between
	/// slots, and every change goes through UnequipSlot or SetValues followed by an
	/// equipment-changed event.
	/// </summary>
	[System.Serializable]
	public class EquippedItems
	{
		[SerializeField] EquippedItem head;
		[SerializeField] EquippedItem mainWeapon;
		[SerializeField] EquippedItem secondWeapon;
		[SerializeField] EquippedItem chest;
		[SerializeField] EquippedItem chestCosmetic;
		[SerializeField] EquippedItem legs;
		[SerializeField] EquippedItem legsCosmetic;
		[SerializeField] EquippedItem hands;
		[SerializeField] EquippedItem handsCosmetic;
		[SerializeField] EquippedItem[] loadoutConsumables;

		/// <summary>
		/// Shared by all EquippedItems objects: each EquippedItem constructor adds itself, and
		/// Reset clears the list first, so right after a Reset it holds the thirteen slots just
		/// built.
		/// </summary>
		static List<EquippedItem> allSlots = new List<EquippedItem>();

		public EquippedItem getHead {get{return head;}}
		public EquippedItem getMainWeapon {get{return mainWeapon;}}
		public EquippedItem getSecondaryWeapon {get{return secondWeapon;}}
		public EquippedItem getChest {get{return chest;}}
		public EquippedItem getChestCosmetic {get{return chestCosmetic;}}
		public EquippedItem getLegs {get{return legs;}}
		public EquippedItem getLegsCosmetic {get{return legsCosmetic;}}
		public EquippedItem getHands {get{return hands;}}
		public EquippedItem getHandsCosmetic {get{return handsCosmetic;}}
		public EquippedItem[] getLoadoutConsumables {get{return loadoutConsumables;}}

		public EquippedItems(string test)
		{
			// Only the "items" argument builds the slots; any other value leaves all slot fields
			// null.
			if (test != "items") return;
			Reset();
		}

		public void Reset()
		{
			allSlots.Clear();
			head = new EquippedItem(EquipmentSlot.Head);
			mainWeapon = new EquippedItem(EquipmentSlot.MainWeapon);
			secondWeapon = new EquippedItem(EquipmentSlot.SecondWeapon);
			chest = new EquippedItem(EquipmentSlot.Chest);
			hands = new EquippedItem(EquipmentSlot.Hands);
			legs = new EquippedItem(EquipmentSlot.Legs);
			chestCosmetic = new EquippedItem(EquipmentSlot.ChestCosmetic);
			legsCosmetic = new EquippedItem(EquipmentSlot.LegsCosmetic);
			handsCosmetic = new EquippedItem(EquipmentSlot.HandsCosmetic);
			loadoutConsumables = new EquippedItem[4];
			loadoutConsumables[0] = new EquippedItem(EquipmentSlot.Consumable1);
			loadoutConsumables[1] = new EquippedItem(EquipmentSlot.Consumable2);
			loadoutConsumables[2] = new EquippedItem(EquipmentSlot.Consumable3);
			loadoutConsumables[3] = new EquippedItem(EquipmentSlot.Consumable4);
		}

		//Picks a slot on its own depending on the item type.
		public void EquipItem(ItemMeta itemMeta)
		{
			if (itemMeta == null) return;
			if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Equipable)) == false
			&& itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Consumable)) == false) return;

			// Chest is the fallback: an equipable item that matches none of the branches below
			// keeps Chest, and CanEquipItemToSlot then rejects it unless it is chest armor.
			// Cosmetic slots are never picked here.
			EquipmentSlot slot = EquipmentSlot.Chest;
			Data_Item item = itemMeta.getItem;

			if (item.GetType() == typeof(Data_Item_Equipable_Armor_Head)) slot = EquipmentSlot.Head;
			else if (item.GetType() == typeof(Data_Item_Equipable_Armor_Chest)) slot = EquipmentSlot.Chest;
			else if (item.GetType() == typeof(Data_Item_Equipable_Armor_Hands)) slot = EquipmentSlot.Hands;
			else if (item.GetType() == typeof(Data_Item_Equipable_Armor_Legs)) slot = EquipmentSlot.Legs;
			else if (item is Data_Item_Equipable_Weapon || item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Weapon)))
			{
				// A weapon goes to the first empty weapon slot; when both are full it replaces the
				// main weapon.
				if (GetItemMetaFromSlot(EquipmentSlot.MainWeapon) == null) slot = EquipmentSlot.MainWeapon;
				else if (GetItemMetaFromSlot(EquipmentSlot.SecondWeapon) == null) slot = EquipmentSlot.SecondWeapon;
				else slot = EquipmentSlot.MainWeapon;
			}
			else if (item is Data_Item_Consumable || item.GetType().IsSubclassOf(typeof(Data_Item_Consumable)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Consumable)))
			{
				// A consumable takes the first empty of slots 1 to 4; if all four are full,
				// Consumable1 stays selected and its current item is replaced.
				slot = EquipmentSlot.Consumable1;
				if (GetItemMetaFromSlot(EquipmentSlot.Consumable1) != null)
				{
					if (GetItemMetaFromSlot(EquipmentSlot.Consumable2) == null) slot = EquipmentSlot.Consumable2;
					else if (GetItemMetaFromSlot(EquipmentSlot.Consumable3) == null) slot = EquipmentSlot.Consumable3;
					else if (GetItemMetaFromSlot(EquipmentSlot.Consumable4) == null) slot = EquipmentSlot.Consumable4;
				}
			}

			EquipItem(itemMeta, slot);
		}

		public void EquipItem(ItemMeta itemMeta, EquipmentSlot slot)
		{
			if (itemMeta == null) return;
			if (itemMeta.getItem == null)
			{
				Debug.Log("Item meta with a null item? " + itemMeta.getInstanceID);
				return;
			}

			// Only types derived from Data_Item_Equipable or Data_Item_Consumable pass;
			// IsSubclassOf excludes the base classes themselves.
			if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Equipable)) == false
			&& itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Consumable)) == false) return;

			// An equipable item flagged as not equippable is refused silently.
			if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Equipable)) && ((Data_Item_Equipable)itemMeta.getItem).canBeEquipped == false) return;

			if (CanEquipItemToSlot(itemMeta.getItem, slot) == false) return;

			//An item can only sit in one slot at a time.
			if (itemMeta.getIsEquipped) UnequipItem(itemMeta);

			EquippedItem equippedItem = GetEquippmentSlot(slot);
			if (equippedItem == null)
			{
				Debug.LogError("Failed to find " + slot + " equipment slot.");
				return;
			}

			// The current occupant is unequipped first, so one call can raise up to three events:
			// one for leaving the old slot, one for the displaced occupant and one for the new
			// placement.
			if (equippedItem.getItemMeta != null) UnequipSlot(slot);

			itemMeta.SetIsEquippedFlag(true);
			equippedItem.SetValues(itemMeta);
			NotifyEquipChange(slot, itemMeta);
		}

		public void UnequipSlot(EquipmentSlot slot)
		{
			EquippedItem equippedItem = GetEquippmentSlot(slot);
			// Empty or unknown slots are ignored, so no event fires for them.
			if (equippedItem == null || equippedItem.getItemMeta == null) return;

			equippedItem.getItemMeta.SetIsEquippedFlag(false);
			equippedItem.SetValues(null);
			NotifyEquipChange(slot, null);
		}

		public void UnequipItem(ItemMeta itemMeta)
		{
			// Matches the entry by reference and clears every slot holding it, using the static
			// slot list instead of the fields.
			foreach(var equippedItem in allSlots)
			{
				if (equippedItem.getItemMeta != null && equippedItem.getItemMeta == itemMeta)
					UnequipSlot(equippedItem.getSlot);
			}
		}

		public ItemMeta GetItemMetaFromSlot(EquipmentSlot slot)
		{
			// Returns from the first registered slot with this enum value; an empty slot, or one
			// whose entry has no item, gives null.
			foreach(var equippedItem in allSlots)
			{
				if (equippedItem.getSlot != slot) continue;
				if (equippedItem.getItemMeta == null || equippedItem.getItemMeta.getItem == null) return null;
				return equippedItem.getItemMeta;
			}
			return null;
		}

		/// <summary>
		/// Maps the enum to the slot fields; None and any unlisted value return null.
		/// </summary>
		EquippedItem GetEquippmentSlot(EquipmentSlot slot)
		{
			switch (slot)
			{
				case EquipmentSlot.Head: return head;
				case EquipmentSlot.Chest: return chest;
				case EquipmentSlot.ChestCosmetic: return chestCosmetic;
				case EquipmentSlot.Legs: return legs;
				case EquipmentSlot.LegsCosmetic: return legsCosmetic;
				case EquipmentSlot.Hands: return hands;
				case EquipmentSlot.HandsCosmetic: return handsCosmetic;
				case EquipmentSlot.MainWeapon: return mainWeapon;
				case EquipmentSlot.SecondWeapon: return secondWeapon;
				case EquipmentSlot.Consumable1: return loadoutConsumables[0];
				case EquipmentSlot.Consumable2: return loadoutConsumables[1];
				case EquipmentSlot.Consumable3: return loadoutConsumables[2];
				case EquipmentSlot.Consumable4: return loadoutConsumables[3];
				default: return null;
			}
		}

		public bool CanEquipItemToSlot(ItemMeta itemMeta, EquipmentSlot slot)
		{
			if (itemMeta == null) return false;
			return CanEquipItemToSlot(itemMeta.getItem, slot);
		}

		public bool CanEquipItemToSlot(Data_Item item, EquipmentSlot slot)
		{
			// Weapon slots accept any type derived from the weapon class, while the armor slots
			// below require exact types.
			if (slot == EquipmentSlot.MainWeapon || slot == EquipmentSlot.SecondWeapon)
				return item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon));

			if (slot == EquipmentSlot.Head)
				return item.GetType() == typeof(Data_Item_Equipable_Armor_Head);

			// Each cosmetic slot accepts the same armor type as its regular counterpart.
			if (slot == EquipmentSlot.Chest || slot == EquipmentSlot.ChestCosmetic)
				return item.GetType() == typeof(Data_Item_Equipable_Armor_Chest);

			if (slot == EquipmentSlot.Hands || slot == EquipmentSlot.HandsCosmetic)
				return item.GetType() == typeof(Data_Item_Equipable_Armor_Hands);

			if (slot == EquipmentSlot.Legs || slot == EquipmentSlot.LegsCosmetic)
				return item.GetType() == typeof(Data_Item_Equipable_Armor_Legs);

			// Consumable slots are recognized by the enum name containing "Consumable", so None
			// and all other slots return false here.
			return slot.ToString().Contains("Consumable") && item.GetType().IsSubclassOf(typeof(Data_Item_Consumable));
		}

		void NotifyEquipChange(EquipmentSlot slotChanged, ItemMeta itemOnSlot)
		{
			// The event is always raised on the shared instance, whichever inventory owns these
			// slots.
			var inventory = PlayerData_Inventory.instance;
			if (inventory.delegate_equipmentChanged != null)
				inventory.delegate_equipmentChanged(slotChanged, itemOnSlot);
		}

		/// <summary>
		/// Only instanceID is serialized; the slot and the entry reference are rebuilt at runtime,
		/// and PostLoadInit uses the saved ID to find the entry again.
		/// </summary>
		[System.Serializable]
		public class EquippedItem
		{
			EquipmentSlot slot;
			ItemMeta itemMeta;
			[SerializeField] string instanceID = "";

			public EquippedItem(EquipmentSlot equipmentSlot)
			{
				slot = equipmentSlot;
				// Registration in the static list is what makes this slot visible to UnequipItem
				// and GetItemMetaFromSlot.
				allSlots.Add(this);
			}

			public EquipmentSlot getSlot {get{return slot;}}
			public string getInstanceID {get{return instanceID;}}
			public ItemMeta getItemMeta {get{return itemMeta;}}

			public void SetValues(ItemMeta itemMeta)
			{
				if (itemMeta != null)
				{
					this.itemMeta = itemMeta;
					instanceID = itemMeta.getInstanceID;
					return;
				}
				this.itemMeta = null;
				// The empty string is the marker PostLoadInit treats as an empty slot.
				instanceID = "";
			}
		}
	}

	/// The class ID in the hash is the class name ID only. 'Data_' is omitted automatically. So it will save Spear_Basic as 'Spear_Basic'.
	/// Item instance can include a quantity, this is mostly used for stackable items (which can't have more than one copy of same ItemMeta).
	/// The item instance can include an instance ID too, sometimes needed when we want the player to save the instance (customized weapon for example).
	[System.Serializable]
	public class ItemMeta
	{
		public ItemMeta(Data_Item item, int quantity = 1, int upgradeLevel = 0)
		{
			this.item = item;
			// Assigning through the quantity property raises the static status delegate, with a
			// delta equal to the full starting quantity.
			this.quantity = quantity;

			//Sanity check on upgrade levels.
			if (upgradeLevel > 0 && item.getUpgradePreset != GlobalParameters.ItemParameters.UpgradePresetType.None && upgradeLevel > GlobalParameters.instance.getItemParameters.GetPresetUpgradesCount(item.getUpgradePreset)) upgradeLevel = GlobalParameters.instance.getItemParameters.GetPresetUpgradesCount(item.getUpgradePreset);
			this.upgradeLevel = upgradeLevel;
			itemID = item.getItemID;

			string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			string rndStr = "";
			for (int i = 0; i < 16; i++){ rndStr += chars[UnityEngine.Random.Range(0, chars.Length)]; }
			// The ID is the current tick count, a dash and 16 random characters drawn from the 62
			// letters and digits.
			string newID = System.DateTime.Now.Ticks.ToString() + "-" + rndStr;
			instanceID = newID;
		}

		[SerializeField] [ReadOnly][Tooltip("This is the item ID used by the Hashtable_Items to save and load owned items from a file.")]
		string itemID = "";

		[SerializeField] [ReadOnly][Tooltip("This is a unique instance ID of that item, so the player could have and manage several items of the same kind.This is irrelevant for Stackable items since they can not have a multiple instances of the same kind, instead they use the Quantity parameter to keep count.")]
		string instanceID;

		/// <summary>
		/// Quantity, upgrade level and the two IDs are serialized; the item reference and the
		/// equipped flag are not, so they must be rebuilt after loading.
		/// </summary>
		[SerializeField]private int _quantity;
		[SerializeField]private int upgradeLevel;
		private Data_Item item;
		private bool isEquipped;
		public string getInstanceID {get{return instanceID;}}
		/// <summary>
		/// Any assignment reports the new value and its difference from the previous one, even when
		/// the value is unchanged.
		/// </summary>
		public int quantity{get{return _quantity;}set{int previous = _quantity; _quantity = value; if (delegate_itemStatusChanged != null) delegate_itemStatusChanged(item, _quantity, _quantity - previous);}}
		public int getUpgradeLevel {get{return upgradeLevel;}}
		public Data_Item getItem
		{get
			{
				if (item != null) return item; //Inventory items have this reference usually created during runtime and following addItem calls by the system or dev.
				// After loading, the item field is empty, so it is resolved once from itemID and
				// cached for later calls.
				item = Hashtable_Items.getHashtable.GetItemByID(itemID); //Have to use ItemID to load item information as this is how the inventory behaves when LOADING a character. Note that if the hash does not contain the item ID, it will throw an exception.
				return item;
			}
		}
		public bool getIsEquipped {get{return isEquipped;}}
		public void SetIsEquippedFlag(bool value){isEquipped = value;}
		/// <summary>
		/// The level rises by one but never above the preset's upgrade count, so at the cap it
		/// stays put.
		/// </summary>
		public void IncreaseUpgradeLevel()
		{
			upgradeLevel ++;
			int max = GlobalParameters.instance.getItemParameters.GetPresetUpgradesCount(item.getUpgradePreset);
			if (upgradeLevel > max) upgradeLevel = max;
		}
	}
	#endregion
	#region Enums
	/// <summary>
	/// CanEquipItemToSlot relies on the four loadout slots having "Consumable" in their names; None
	/// is placed before the cosmetic slots.
	/// </summary>
	public enum EquipmentSlot
	{
		MainWeapon, SecondWeapon,
		Head, Chest, Legs, Hands,
		Consumable1, Consumable2, Consumable3, Consumable4,
		None, ChestCosmetic, LegsCosmetic, HandsCosmetic
	}
	#endregion
	#region Delegates
	public delegate void Delegate_EquipmentChanged(EquipmentSlot slotChanged, ItemMeta itemOnSlot);
	public delegate void Delegate_CurrencyChanged(int newAmount);
	/// <summary>
	/// Receives the new quantity together with how much it changed.
	/// </summary>
	public delegate void Delegate_ItemStatusChanged(Data_Item item, int newAmount, int deltaAmount);
	#endregion
}
