/*
 * Reads the action bar's consumables from the inventory's consumable equipment slots. A static
 * instance is set in Awake.
 */
using UnityEngine;

public class UI_ActionBarHandler : MonoBehaviour
{
	public static UI_ActionBarHandler instance;

	private void Awake()
	{
		instance = this;
	}

	public Data_Item_Consumable GetConsumableAtIndex(int index)
	{
		// The index counts up from Consumable1, so index 0 reads that slot.
		PlayerData_Inventory.ItemMeta meta = PlayerData_Inventory.instance.GetItemMetaFromSlot(PlayerData_Inventory.EquipmentSlot.Consumable1 + index);
		// An empty slot or a non-consumable item gives null.
		return meta != null ? meta.getItem as Data_Item_Consumable : null;
	}
}
