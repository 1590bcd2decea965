/*
 * Shows pickup and hunt notifications in a fixed pool of child message slots. Start collects the
 * slots, including inactive ones, and a coroutine subscribes to the inventory and hunt events one
 * frame later; OnDestroy removes those subscriptions only if that registration ran. Each handler
 * asks getBestMessageSlot for a slot, activates it and calls one of its display methods, after
 * which the slot runs its own fade and lifetime. Special items skip the pool and go to
 * UIMessageHandler instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class UILootAquiredHandler : MonoBehaviour
{
	/// <summary>
	/// Static switch shared by every instance; when false, no item pickups are announced, but hunt
	/// messages still are.
	/// </summary>
	public static bool displayAquiredItems = true;

	#region Refrences
	[SerializeField] private Sprite mapRevealIcon;
	[SerializeField] private Sprite maxBreathIncreaseIcon;
	#endregion

	#region Term
	[SerializeField, TermsPopup] private string termp_maxBreathIncreaseTerm;
	[SerializeField, TermsPopup] private string huntPointsTerm;
	#endregion

	#region Message variables
	private UILootAquiredMessage[] lootAquiredMessages;
	#endregion

	#region Setup methods
	void Start()
	{
		lootAquiredMessages = gameObject.GetComponentsInChildren<UILootAquiredMessage>(true);

		StartCoroutine(LateDelegatesRegistration());
	}

	private bool registeredDelegates;
	private void OnDestroy()
	{
		// Skips unsubscribing when the object is destroyed before the one-frame delay ends, since
		// nothing was added yet.
		if (registeredDelegates)
		{
			PlayerData_Inventory.delegate_itemStatusChanged -= ItemStatusChanged;
			PlayerData_Hunt.instance.delegate_onAbsorbCountChange -= HuntProgress;
			PlayerData_Hunt.instance.delegate_onNewFamilyExpose -= NewFamilyExpose;
		}
	}

	/// <summary>
	/// Register events with one frame after start up to prevent any infinite loops caused by load game method (which creates items when first ran)
	/// </summary>
	private IEnumerator LateDelegatesRegistration()
	{
		yield return null;

		PlayerData_Inventory.delegate_itemStatusChanged += ItemStatusChanged;
		PlayerData_Hunt.instance.delegate_onAbsorbCountChange += HuntProgress;
		PlayerData_Hunt.instance.delegate_onNewFamilyExpose += NewFamilyExpose;

		registeredDelegates = true;
	}
	#endregion

	#region Subscribed loot methods
	private void ItemStatusChanged(Data_Item item, int newAmount, int deltaAmount)
	{
		//Ignore if no new item or getting less items
		if (deltaAmount <= 0)
			return;
		if (!displayAquiredItems)
			return;

		// Special items go to the central banner as a six-second Sequence message; the icon rides
		// along as extra info, which UIMessageHandler casts back to a Sprite.
		if (item.getIsSpecial)
		{
            UIMessageHandler.instance.WriteMessage(UIMessageHandler.MessageType.SpecialItem,
				new Volume_Message.MessageSetting(item.getItemName, 6f, UIMessageHandler.WriteMode.Sequence, item.getIcon));
            return;
        }
			
		//Get blank text message
		UILootAquiredMessage messageSlot = getBestMessageSlot;
		messageSlot.gameObject.SetActive(true);

		messageSlot.DisplayItem(item, deltaAmount);
	}

	/// <summary>
	/// With huntsRequired 5, a newCount of 3 shows progress, 5 shows the completion message, and 6
	/// or more is ignored, so completion is shown only at the exact count.
	/// </summary>
	private void HuntProgress(Profile_Family family, int newCount)
	{
		//Ignore if never recorded an absorb or already max
		if (family.linkedTalent == null || family.linkedTalent != null && newCount > family.linkedTalent.getHuntsRequired)
			return;
		
		//Get message slot
		UILootAquiredMessage messageSlot = getBestMessageSlot;
		messageSlot.gameObject.SetActive(true);

		if (newCount == family.linkedTalent.getHuntsRequired)
			messageSlot.DisplayHuntFinished(family);
		else
			messageSlot.DisplayHuntProgress(family);
	}

	private void NewFamilyExpose(Profile_Family family)
	{
		if (family.linkedTalent == null)
			return;
		
		//Get message slot
		UILootAquiredMessage messageSlot = getBestMessageSlot;
		messageSlot.gameObject.SetActive(true);

		messageSlot.DisplayNewHuntEntry(family);
	}

	private void HuntPointsGained(int pointsGained)
	{
        UIMessageHandler.instance.WriteMessage(UIMessageHandler.MessageType.HuntPoint, 
			new Volume_Message.MessageSetting(pointsGained + " " + LocalizationManager.GetTranslation(huntPointsTerm), 6f, UIMessageHandler.WriteMode.Override));
    }

	/// <summary>
	/// Joins the group name with a fixed English sentence; the generic Display path keeps its five
	/// seconds unscaled by the notification duration setting.
	/// </summary>
	private void OnMapReveal(string revealGroup)
	{
		//Get message slot
		UILootAquiredMessage messageSlot = getBestMessageSlot;
		messageSlot.gameObject.SetActive(true);

		//Display
		messageSlot.Display(revealGroup + " is now being mapped.", mapRevealIcon, 5f);
	}
	#endregion

	#region Loot message methods
	/// <summary>
	/// Picks the slot with the lowest remaining lifetime. Finished slots sit at zero or below, so
	/// they are reused first; when all are busy, the one closest to expiring is taken. Ties keep
	/// the earliest child, and an empty pool returns null.
	/// </summary>
	private UILootAquiredMessage getBestMessageSlot
	{
		get
		{
			float lowestLife = 9000f;
            UILootAquiredMessage bestMatch = null;

			foreach (UILootAquiredMessage message in lootAquiredMessages)
			{
				if (bestMatch == null || message.getLifetime < lowestLife)
                {
					lowestLife = message.getLifetime;
					bestMatch = message;
				}
			}
			
			return bestMatch;
        }
	}
	#endregion

	/// <summary>
	/// Shows the translated max-breath term with its own icon through the same generic slot path.
	/// </summary>
	private void MaxBreathIncreased(int newAmount)
	{
		//Get message slot
		UILootAquiredMessage messageSlot = getBestMessageSlot;
		messageSlot.gameObject.SetActive(true);

		//Display
		messageSlot.Display(LocalizationManager.GetTermTranslation(termp_maxBreathIncreaseTerm), maxBreathIncreaseIcon, 5f);
	}
}
