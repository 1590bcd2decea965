/*
 * Immutable pair of an item and a count, produced by DropHandler.SortDrop.
 */
using UnityEngine;

public class ItemStack
{
	private Data_Item item;
	private int amount;

	public Data_Item getItem
	{
		get { return item; }
	}
	public int GetAmount
	{
		get { return amount; }
	}


	public ItemStack(Data_Item item, int amount)
	{
		this.item = item;
		this.amount = amount;
	}
}
