/*
 * ScriptableObject asset listing possible drops, each with an item, an amount range and a chance
 * from 0 to 1 that DropHandler compares against a random roll.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Item/Drop Table")]
public class DropTable : ScriptableObject
{
	[System.Serializable]
	public class Drop
	{
		public bool isEnabled = true;
        
        [SerializeField] private Data_Item item;

		/// <summary>
		/// DropHandler reads this with maxAmount as an inclusive range for the dropped amount.
		/// </summary>
		[SerializeField] private int minAmount = 1;
		bool isMinAmount(int value)
		{
			if(value <= 0)
			{
				return false;
			}
			else if(value <= maxAmount)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		[SerializeField] private int maxAmount = 1;
		bool isMaxAmount(int value)
		{
			if(value <= 0 || value > 10)
			{
				return false;
			}
			else if(minAmount <= value)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		[Range(0f, 1f)]
		[SerializeField] private float dropChance = .5f;





		public Data_Item GetItem
		{
			get { return item; }
		}
		public int GetMinAmount
		{
			get { return minAmount; }
		}
		public int GetMaxAmount
		{
			get { return maxAmount; }
		}
		public float GetDropChance
		{
			get { return dropChance; }
		}



		private string Name
		{
			get 
			{
				if(item == null)
				{
					return "New Drop";
				}
				return item.getItemName;
			}
		}
	}


	[SerializeField] private List<Drop> drops;



	public List<Drop> GetDrops
	{
		get { return drops; }
	}
}
