/*
 * Picks at most one item from a list of drops and either gives it straight to the player's
 * inventory, when the item is special, or spawns it as a pickable object. The first instance to
 * run Awake is kept in a static field, and the static CreateDrop calls read its prefab through
 * that field, so one must be awake in the scene before any drop.
 */
using System.Collections.Generic;
using UnityEngine;

public class DropHandler : MonoBehaviour
{
	private static DropHandler instance;

	[SerializeField] private GameObject pickablePrefab;




	void Awake()
	{
		if(instance == null)
		{
			instance = this;
		}
	}



	public static void CreateDrop(DropTable dropTable, Vector3 position, Transform parent)
	{
		CreateDrop(dropTable.GetDrops, position, parent);
	}

	public static void CreateDrop(List<DropTable.Drop> dropList, Vector3 position, Transform parent)
	{
		ItemStack itemStackToDrop = instance.SortDrop(dropList);
		if(itemStackToDrop == null || itemStackToDrop.getItem == null)
		{
			return;
		}

		if(itemStackToDrop.getItem.getIsSpecial)
		{
			PlayerData_Inventory.instance.GiveItem(itemStackToDrop.getItem, itemStackToDrop.GetAmount, true);
			return;
		}

		var pickablesCarrier = EffectHandler.instance.transform.Find("Item Drops Carrier");
		var pickableInstantiated = Instantiate(instance.pickablePrefab, position, Quaternion.identity, pickablesCarrier).GetComponent<PickableItemHandler>();
        // Re-parents the spawned object from the carrier to the given parent.
        pickableInstantiated.gameObject.transform.parent = parent;
		pickableInstantiated.SetStack(itemStackToDrop);
		pickableInstantiated.GetComponent<Syncer>().enabled = false;
	}

	private void SortDropByChance(List<DropTable.Drop> dropList)
	{
		dropList.Sort(delegate(DropTable.Drop drop1, DropTable.Drop drop2)
		{
			return drop1.GetDropChance.CompareTo(drop2.GetDropChance);
		});
	}

	/// <summary>
	/// Sorts the caller's list in place by ascending chance, rolls once and returns the first
	/// enabled entry whose chance reaches the roll. For example, chances 0.1 and 0.5 with a roll of
	/// 0.3 give the 0.5 entry, and a roll above every chance returns null.
	/// </summary>
	public ItemStack SortDrop(List<DropTable.Drop> dropList)
	{
		SortDropByChance(dropList);

		float randomValue = Random.value;
		for(int i = 0; i < dropList.Count; i++)
		{
			if(dropList[i].isEnabled && dropList[i].GetDropChance >= randomValue)
			{
				Data_Item itemToDrop =  dropList[i].GetItem;
				int amount = Mathf.RoundToInt(Random.Range(dropList[i].GetMinAmount, dropList[i].GetMaxAmount + 1));
				return new ItemStack(itemToDrop, amount);
			}
		}

		return null;
	}
}
