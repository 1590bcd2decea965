/*
 * Drives the in-game inventory menu. It lists the player's unequipped items in paged bag slots,
 * lets the player move items into and out of equipment slots, and shows item details, attribute
 * stats and a rotatable character preview. Inventory and equipment change events only set a dirty
 * flag, and LateUpdate then rebuilds the bag at most once per frame from PlayerData_Inventory,
 * using the current filter and page. Clicks form a two-step selection: the first click stores
 * lastClickedItem and locks the preview, and the second click swaps the two slots through
 * SwapTwoInvItems. A coroutine started in OnEnable polls Rewired buttons every frame for filter,
 * page, preview and close actions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using Rewired;
using UnityEngine.EventSystems;
using I2.Loc;

public class GUI_Menu_InventoryHandler : MonoBehaviour {
    /// <summary>
    /// Set in Init rather than Awake, so it stays null until this component has been enabled or
    /// started once.
    /// </summary>
    public static GUI_Menu_InventoryHandler instance;
    
	/// <summary>
	/// The numeric order matters. SetItemBagFilter wraps indices using the member count, and it
	/// matches each value by index against the filterButtons array.
	/// </summary>
	public enum Filter {
		All,
		Weapons,
		Consumable,
		Wear,
		Misc
	}

	public enum SelectorType{
		Consumables,
		Weapons,
		Chest,
		Legs,
        Hands
	}




	[SerializeField] private TextMeshProUGUI currencyCounter;
	[SerializeField] private Animator currencyAnimator;



	[Space][SerializeField] private GUI_Menu_Inventory_Item_BagSlot[] bagItems;
	[SerializeField] private GUI_Menu_Inventory_Item_EquipmentSlot[] equipmentItems;
	[SerializeField] private CanvasGroup inventoryCanvasGroup;
	[SerializeField] private Animator fullSetIndicator;
	[SerializeField] private Animator fullSetActivateEffect;
	/// <summary>
	/// Multiplied by the RotateX axis value and by unscaled delta time. With a full stick
	/// deflection of 1 and the default of 30, the preview turns 30 degrees per second.
	/// </summary>
	[Space][SerializeField] private float playerPreview_rotationSpeedAxis = 30f;
	/// <summary>
	/// Applied to the mouse X delta after dividing it by Screen.width, so drag speed is relative to
	/// screen width rather than to raw pixels.
	/// </summary>
	[SerializeField] private float playerPreview_rotationSpeedDrag = 30f;


	[Space][SerializeField] private Animator[] filterButtons;
	[SerializeField] private GameObject playerPreviewCameraCarrier;
	[SerializeField] private GameObject playerPreview_carrier;
	[SerializeField] private GameObject playerPreview_characterCarrier;
	[SerializeField] private GameObject playerIsBusyIndicator;


	[Space][SerializeField] private GameObject itemDetailsShort_carrier;
	[SerializeField] private GameObject itemDetailsShort_infoCarrier;
	[SerializeField] private TextMeshProUGUI itemDetailsShort_nameText;
	[SerializeField] private TextMeshProUGUI itemDetailsShort_typeText;
	[SerializeField] private Image itemDetailsShort_icon;
	[SerializeField] private TextMeshProUGUI itemDetailsShort_weapon_scalingText;
	[SerializeField] private GameObject itemDetailsShort_weapon_dontHaveAttributes;
    [SerializeField] private GameObject itemDetailsShort_useageTooltip_default;
    [SerializeField] private GameObject itemDetailsShort_useageTooltip_currency;


	[Space][SerializeField] private GUI_Menu_ItemPreviewPanel itemPreviewPanel;


	[Space][SerializeField] private Transform selectorMenu;
	[SerializeField] private GameObject selectorInitialSelection;
	[SerializeField] private GameObject selectorTypeCarrier_consumables;
	[SerializeField] private GameObject selectorTypeCarrier_weapons;
	[SerializeField] private GameObject selectorTypeCarrier_chest;
	[SerializeField] private GameObject selectorTypeCarrier_legs;
	[SerializeField] private GameObject selectorTypeCarrier_hands;
	[SerializeField] private TextMeshProUGUI selectorHeaderText;
	[SerializeField] private Image selectorItemIcon;
	[SerializeField][TermsPopup] private string selectorHeaderTerm;


	[Space][SerializeField] private RectTransform nextPageButton;
	[SerializeField] private Image[] pageCountSprites;
	[SerializeField] private Sprite pageIcon_current;
	[SerializeField] private Sprite pageIcon_other;
	[SerializeField] private TextMeshProUGUI pagesText;
	[SerializeField] private GameObject nextControllerPageSelectable;
	[SerializeField] private GameObject previousControllerPageSelectable;



	[Space(20)][Header("Stats")]
	[SerializeField] private TextMeshProUGUI statsPanel_text_level;
	[Space][SerializeField] private TextMeshProUGUI statsPanel_text_attribute_health;
	[Space][SerializeField] private TextMeshProUGUI statsPanel_text_attribute_stamina;
	[Space][SerializeField] private TextMeshProUGUI statsPanel_text_attribute_strength;
	[Space][SerializeField] private TextMeshProUGUI statsPanel_text_attribute_dexterity;
	[Space][SerializeField] private TextMeshProUGUI statsPanel_text_attribute_intensity;
	[Space][SerializeField] private TextMeshProUGUI statsPanel_text_summary_totalHealth;
	[Space][SerializeField] private TextMeshProUGUI statsPanel_text_summary_breathHeal;
	[Space][SerializeField] private TextMeshProUGUI statsPanel_text_summary_totalStamina;
	[Space][SerializeField] private TextMeshProUGUI statsPanel_text_summary_regen;
    [Space][SerializeField] [TermsPopup] string term_level;
    [Space][SerializeField] [TermsPopup] string term_att_health;
    [Space][SerializeField] [TermsPopup] string term_att_breathHeal;
    [Space][SerializeField] [TermsPopup] string term_att_stamina;
    [Space][SerializeField] [TermsPopup] string term_att_strength;
    [Space][SerializeField] [TermsPopup] string term_att_dexterity;
    [Space][SerializeField] [TermsPopup] string term_att_intensity;
    [Space][SerializeField] [TermsPopup] string term_stat_totalHealth;
    [Space][SerializeField] [TermsPopup] string term_stat_totalStamina;
    [Space][SerializeField] [TermsPopup] string term_stat_regen;
    [Space][SerializeField] [TermsPopup] string term_stat_regenPerSec;



    private bool inSelectorMode = false;
    public bool isInSelectorMode { get { return inSelectorMode; } }

    private Filter currentFilter = Filter.All;
	private GUI_Menu_Inventory_Item lastClickedItem;
    /// <summary>
    /// Zero-based page index. It is clamped into range only by SetBagPage; SetItemBagFilter resets
    /// it to 0.
    /// </summary>
    private int currentPage = 0;
    private int totalPages = 0;
    /// <summary>
    /// Dirty flag. Events, page changes and filter changes set it, and LateUpdate consumes it, so
    /// several changes in one frame cause a single rebuild.
    /// </summary>
    private bool toUpdateBags = false;
    /// <summary>
    /// Captured once in OnEnable. The indicator does not update while the menu stays open.
    /// </summary>
    private bool isPlayerBusy = false;
    public bool getIsPlayerBusy { get { return isPlayerBusy; } }

    private PlayerData_Inventory inventory;

    /// <summary>
    /// Scratch lists that are filled and then emptied within each UpdateBagItems call. They are
    /// fields only so they can be reused, and they hold nothing between calls.
    /// </summary>
    private List<PlayerData_Inventory.ItemMeta> itemsToDisplay = new List<PlayerData_Inventory.ItemMeta>();
    private List<PlayerData_Inventory.ItemMeta> itemsToDisplay_consumables = new List<PlayerData_Inventory.ItemMeta>();
    private List<PlayerData_Inventory.ItemMeta> itemsToDisplay_weapons = new List<PlayerData_Inventory.ItemMeta>();
    private List<PlayerData_Inventory.ItemMeta> itemsToDisplay_armors = new List<PlayerData_Inventory.ItemMeta>();
    private List<PlayerData_Inventory.ItemMeta> itemsToDisplay_simples = new List<PlayerData_Inventory.ItemMeta>();



    private void Start()
    {
        Init();
    }



    void OnEnable()
    {
        // The player counts as busy while the game clock is still before the end time of the
        // current action.
        isPlayerBusy = Time.time < Character_CustomModule_PlayerController.playerCharacter.getCurrentActionEndTime;
        playerIsBusyIndicator.SetActive(isPlayerBusy);

        // OnEnable runs before Start, so on first activation this call does the subscription work,
        // and the later Start call returns early.
        Init();
        SetItemPreviewMode(false);
        SetItemPreview(null);
        SetItemBagFilter(currentFilter);
        UpdateStats();
        // Refresh waits for the end of the frame before filling the bag, so the slots are
        // populated after the rest of this enable pass has run.
        StartCoroutine(Refresh());
        StartCoroutine(UpdateRoutine());

        // Playing at normalized time 1 jumps the indicator straight to the final pose of Enter or
        // Exit without animating. The animated transition is reserved for equipment changes while
        // the menu is open.
        if (Character_CustomModule_PlayerController.playerCharacter.getEquipmentHandler.getCurrentlyEquippedArmorSet != null)
        {
            fullSetIndicator.Play("Enter", -1, 1f);
        }
        else
        {
            fullSetIndicator.Play("Exit", -1, 1f);
        }
    }




    void OnDisable()
    {
        // Closing the selector first restores canvas interactivity and clears the highlighted
        // slot, so the menu reopens in normal mode.
        if (inSelectorMode)
        {
            CloseSelectorMode();
        }

		// The lock is cleared before collapsing the preview, so a later SetItemPreview(null)
		// actually hides the details instead of falling back to the locked item.
		lockItemPreview = null;
		SetItemPreviewMode(false);

        if (lastClickedItem != null)
        {
            lastClickedItem.ToggleHighlight(false);
            lastClickedItem = null;
        }

        SetPlayerPreview(false);
    }






    private IEnumerator Refresh()
	{
		yield return new WaitForEndOfFrame();
		UpdateBagItems ();
        SetPlayerPreview(true);

        // A controller needs a focused element to navigate. The extra frame lets the freshly
        // filled slots settle before the first bag slot is selected.
        if (RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.KeyboardMouse)
        {
			yield return null;
            bagItems[0].OnSelect(null);
            EventSystem.current.SetSelectedGameObject(bagItems[0].gameObject);
        }
	}



    private void UpdateStats()
    {
        // ReverseTextIfNessesary is applied only to the numeric part. The translated label is
        // concatenated unchanged.
        statsPanel_text_level.text = LocalizationManager.GetTermTranslation(term_level, false) + " " + LocalizationManager.ReverseTextIfNessesary("" + PlayerData_Attributes.instance.getLevel);
        SetAttributeAmountText(statsPanel_text_attribute_health, GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Health));
        SetAttributeAmountText(statsPanel_text_attribute_stamina, GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Stamina));
        SetAttributeAmountText(statsPanel_text_attribute_strength, GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Strength));
        SetAttributeAmountText(statsPanel_text_attribute_dexterity, GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Dexterity));
        SetAttributeAmountText(statsPanel_text_attribute_intensity, GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Intensity));

        // Each summary value is cast to int, so it is truncated rather than rounded. For example,
        // 152.9 maximum hit points displays as 152.
        statsPanel_text_summary_totalHealth.text = LocalizationManager.GetTermTranslation(term_stat_totalHealth, false) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + (int)Character_CustomModule_PlayerController.playerCharacter.getCharacterData.maximumHitPoints);
        statsPanel_text_summary_breathHeal.text = LocalizationManager.GetTermTranslation(term_att_breathHeal, false) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + (int)Character_CustomModule_PlayerController.playerCharacter.getRegenHandler.getTotalHealAmount);
        statsPanel_text_summary_totalStamina.text = LocalizationManager.GetTermTranslation(term_stat_totalStamina, false) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + (int)Character_CustomModule_PlayerAttributesHandler.instance.getMaximumStaminaPoints);
        statsPanel_text_summary_regen.text = LocalizationManager.GetTermTranslation(term_stat_regen, false) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + (int)Character_CustomModule_PlayerAttributesHandler.instance.getStaminaRegenRate) + " " + LocalizationManager.GetTermTranslation(term_stat_regenPerSec, false);
    }


    private void SetAttributeAmountText(TextMeshProUGUI targetText, Data_Attribute attribute)
    {
        // The line starts with a TextMeshPro sprite tag for the attribute icon, followed by the
        // name, a colon and the player's rank in that attribute.
        targetText.text = "<sprite=" + attribute.getSpriteIndex + "> " + attribute.getAttributeName + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary("" + PlayerData_Attributes.instance.GetAttributeRank(attribute));

        // Armor Modifiers
        int percentage = Mathf.RoundToInt(attribute.GetArmorModifierAmount() * 100f);
        // The armor modifier is turned into a whole percentage. A modifier of 0.125 becomes 13 and
        // is shown as "(+13%)". A value that rounds to 0 adds nothing, and negative values keep
        // their own minus sign.
        if (percentage != 0)
        {
            targetText.text += "<size=9><color=green> " + LocalizationManager.ReverseTextIfNessesary("(" + (percentage > 0 ? "+" : "") + percentage + "%)") + "</color></size>";
        }
    }







    private IEnumerator UpdateRoutine()
	{
        // Real-time wait, so the initial delay still elapses if the game's time scale is zero. It
        // keeps input that opened the menu in the same instant from being read here.
        yield return new WaitForSecondsRealtime(0.1f);
		while (true)
		{
			// Input is polled once per frame at end of frame for as long as this coroutine runs.
			yield return new WaitForEndOfFrame();
			HandleInput();
		}
	}




	void LateUpdate()
	{
        // The flag is cleared before rebuilding. An event raised during the rebuild therefore
        // schedules another rebuild for the next frame instead of being lost.
        if (toUpdateBags)
        {
            toUpdateBags = false;
            UpdateBagItems();
        }
	}




	void HandleInput()
	{
        if (RewiredInputAdapter.GetButtonDown("NextCategory"))
		{
			SetNextItemBagFilter ();
		}
        if (RewiredInputAdapter.GetButtonDown("PreviousCategory"))
		{
			SetPreviousItemBagFilter ();
		}
        if (RewiredInputAdapter.GetButtonDown("Cancel"))
		{
			// Cancel backs out one level: it leaves selector mode if that mode is open, and only
			// otherwise closes the whole menu.
			if (inSelectorMode)
			{
				CloseSelectorMode ();
			}
			else
			{
				GUI_ControlPanel.instance.CloseMenu ();
			}
		}
        if (RewiredInputAdapter.GetButtonDown("Inventory"))
		{
            GUI_ControlPanel.instance.CloseMenu();
        }
		// ZoomOut and ZoomIn are reused as page forward and page back while this menu is open.
		if (RewiredInputAdapter.GetButtonDown("ZoomOut"))
		{
			NextBagPage ();
		}
		if (RewiredInputAdapter.GetButtonDown("ZoomIn"))
		{
			PreviousBagPage ();
		}
		if (RewiredInputAdapter.GetButtonDown("Info"))
		{
			SetItemPreviewMode(!itemPreviewExpanded);
		}


		if (RewiredInputAdapter.GetAxis("RotateX") != 0)
		{
			RotatePlayerPreview(RewiredInputAdapter.GetAxis("RotateX") * playerPreview_rotationSpeedAxis);
		}
        if (isPlayerPreviewDragging)
        {
            // While a drag is active, the raw Unity mouse axis is used instead of a Rewired
            // action.
            RotatePlayerPreview(Input.GetAxis("Mouse X") / Screen.width * playerPreview_rotationSpeedDrag);
        }
	}


    void RotatePlayerPreview(float rotationAmount)
    {
        // A zero amount returns early, so the transform is not touched on frames without rotation
        // input.
        if (rotationAmount == 0) return;

        // Rotates the camera carrier around its local Y axis. Unscaled delta time keeps rotation
        // working when the time scale is changed.
        playerPreviewCameraCarrier.transform.localEulerAngles += Vector3.up * rotationAmount * Time.unscaledDeltaTime;
    }


    private bool isPlayerPreviewDragging = false;
    public void PlayerPreviewDragToggle(bool isActive)
    {
        // Set by the preview's drag events. HandleInput reads it every frame to apply mouse
        // rotation.
        isPlayerPreviewDragging = isActive;

        // When auto-hide is on, the cursor is locked during a drag and released when the drag
        // ends.
        if (GameSettings.autoHideCursor)
            Cursor.lockState = isActive ? CursorLockMode.Locked : CursorLockMode.None;
    }








    void SetPlayerPreview(bool isActive)
    {
        // Returns before touching the character effects when no camera carrier is assigned.
        if (playerPreviewCameraCarrier == null) return;

        playerPreviewCameraCarrier.SetActive(isActive);
        // The yaw resets on both show and hide, so the preview always starts facing forward.
        playerPreviewCameraCarrier.transform.localEulerAngles = Vector3.zero;

        if (isActive)
        {
            Character_CustomModule_PlayerController.playerCharacter.getGraphicHandler.getCharacterEffectsHandler.EffectName("Headshafts UI");
        }
        else
        {
            Character_CustomModule_PlayerController.playerCharacter.getGraphicHandler.getCharacterEffectsHandler.EffectName("Headshafts Normal");
        }
    }




    private bool didInit = false;
    void Init()
    {
        // Guards against double subscription, because both Start and OnEnable call this method.
        if (didInit) return;
        didInit = true;

        instance = this;

        inventory = PlayerData_Inventory.instance;
        // The item-status delegate is accessed through the type, and the equipment delegate
        // through the singleton instance. OnDestroy removes both the same way.
        PlayerData_Inventory.delegate_itemStatusChanged += UpdateBagItemsOnItemStatusChange;
        PlayerData_Inventory.instance.delegate_equipmentChanged += UpdateBagItemsOnEquipChange;
    }
    void OnDestroy()
    {
        PlayerData_Inventory.delegate_itemStatusChanged -= UpdateBagItemsOnItemStatusChange;
        PlayerData_Inventory.instance.delegate_equipmentChanged -= UpdateBagItemsOnEquipChange;
    }
    void UpdateBagItemsOnItemStatusChange(Data_Item item, int newAmount, int deltaAmount)
    {
        // Only marks the bag dirty. The rebuild happens in LateUpdate.
        toUpdateBags = true;
    }
    void UpdateBagItemsOnEquipChange(PlayerData_Inventory.EquipmentSlot slotChanged, PlayerData_Inventory.ItemMeta itemOnSlot)
    {
        toUpdateBags = true;
        // Stats are refreshed immediately, because equipment can change attributes and the armor
        // modifier percentages shown in the stats panel.
        UpdateStats();

        // Trigger armor set check
        if (slotChanged == PlayerData_Inventory.EquipmentSlot.Chest ||
            slotChanged == PlayerData_Inventory.EquipmentSlot.Legs ||
            slotChanged == PlayerData_Inventory.EquipmentSlot.Hands)
        {
            if (Character_CustomModule_PlayerController.playerCharacter.getEquipmentHandler.getCurrentlyEquippedArmorSet != null)
            {
                fullSetIndicator.Play("Enter");
                // The burst effect restarts from time 0 on every set-completing change, even if a
                // set was already active.
                fullSetActivateEffect.Play("Play", -1, 0f);
            }
            else
            {
                fullSetIndicator.Play("Exit");
            }
        }
    }
	void UpdateBagItems()
	{
		// Compares against the displayed text to detect a currency change.
		if (currencyCounter.text != ("" + PlayerData_Inventory.instance.getCurrencyAmount))
		{
			// The ping animation is skipped when the counter is still empty, so the first fill of
			// an empty counter does not animate.
			if (currencyCounter.text != "")
			{
				currencyAnimator.Play("Ping", -1, 0f);
			}
			currencyCounter.text = "" + PlayerData_Inventory.instance.getCurrencyAmount;
		}



		// Items that pass the current filter are sorted into per-category lists.
		foreach (PlayerData_Inventory.ItemMeta itemMeta in inventory.getItemMetas)
		{
            if (itemMeta.getItem == null) continue;
            if (!ItemFilters(itemMeta.getItem)) continue;
			// Equipped equipables and consumables are left out of the bag, because the equipment
			// slots already show them. Simple items and currency are listed even when flagged as
			// equipped.
			if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Equipable)) || itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Consumable)))
			{
				if (itemMeta.getIsEquipped)
				{
					continue;
				}
			}
			if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Consumable)))
			{
				itemsToDisplay_consumables.Add (itemMeta);
			}
			else if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon)))
			{
				itemsToDisplay_weapons.Add (itemMeta);
			}
			else if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Armor)))
			{
				itemsToDisplay_armors.Add (itemMeta);
			}
			else if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Simple)) || itemMeta.getItem.GetType() == typeof(Data_Item_Currency))
			{
				itemsToDisplay_simples.Add (itemMeta);
            }
		}
        // Sorting is skipped for lists with fewer than two entries. Larger lists are replaced by a
        // new list ordered by the untranslated item name.
        if (itemsToDisplay_consumables.Count > 1)
        {
            itemsToDisplay_consumables = itemsToDisplay_consumables.OrderBy(meta => meta.getItem.getRawItemName).ToList();
        }
        if (itemsToDisplay_weapons.Count > 1)
        {
            itemsToDisplay_weapons = itemsToDisplay_weapons.OrderBy(meta => meta.getItem.getRawItemName).ToList();
        }
        if (itemsToDisplay_armors.Count > 1)
        {
            itemsToDisplay_armors = itemsToDisplay_armors.OrderBy(meta => meta.getItem.getRawItemName).ToList();
        }
        if (itemsToDisplay_simples.Count > 1)
        {
            itemsToDisplay_simples = itemsToDisplay_simples.OrderBy(meta => meta.getItem.getRawItemName).ToList();
        }





		// Fixes the order across categories: misc items first, then consumables, weapons and
		// armor, each block sorted alphabetically.
		itemsToDisplay.AddRange(itemsToDisplay_simples);
		itemsToDisplay.AddRange(itemsToDisplay_consumables);
		itemsToDisplay.AddRange(itemsToDisplay_weapons);
		itemsToDisplay.AddRange(itemsToDisplay_armors);




		for (int i = 0; i < bagItems.Length; i++)
		{
			// Maps a slot to an index into the combined list. With 20 slots on page 1, slot 0
			// shows item 20 and slot 19 shows item 39. Slots past the end are cleared.
			int realIndex = currentPage * bagItems.Length + i;
			if (itemsToDisplay.Count <= realIndex)
			{
				bagItems[i].CleanSlot ();
			}
			else
			{
				bagItems[i].SetSlot (itemsToDisplay[realIndex]);
			}
		}





        // Rounds up so a partial page counts. With 45 items and 20 slots this gives 3 pages, and
        // with 0 items it gives 0.
        totalPages = Mathf.CeilToInt((float)itemsToDisplay.Count / (float)bagItems.Length);
        for (int i = 0; i < pageCountSprites.Length; i++)
        {
            if (i < totalPages)
            {
                pageCountSprites[i].gameObject.SetActive(true);
                // Page dots beyond totalPages are hidden. Among the visible ones, only the dot at
                // currentPage gets the current icon.
                pageCountSprites[i].sprite = i == currentPage ? pageIcon_current : pageIcon_other;
            }
            else
            {
                pageCountSprites[i].gameObject.SetActive(false);
            }
        }
        // Fold page counters
        nextPageButton.anchoredPosition = new Vector2(0, totalPages * -10 - 10);


        // Always shows at least one page. An empty bag reads "1/1" rather than "1/0".
        pagesText.text = (currentPage + 1) + "/" + Mathf.Max(totalPages, 1);

        // The controller next-page target is active whenever any page exists. The previous-page
        // target is active only after the first page.
        nextControllerPageSelectable.SetActive(totalPages > 0);
        previousControllerPageSelectable.SetActive(currentPage > 0);




		// Clearing all five lists here is what lets the next call start from nothing.
		itemsToDisplay.Clear ();
		itemsToDisplay_weapons.Clear ();
		itemsToDisplay_consumables.Clear ();
		itemsToDisplay_armors.Clear ();
		itemsToDisplay_simples.Clear ();
	}


	public void NextBagPage()
	{
		SetBagPage(currentPage + 1);
	}

	public void PreviousBagPage()
	{
		SetBagPage(currentPage - 1);
	}


	public void SetBagPage(int page)
    {
        // With zero or one page there is nowhere to go, so no page change and no sound happen.
        if (totalPages == 0 || totalPages == 1) return;


		// Out-of-range requests stick to the ends. On page 2 of 3, asking for page 3 clamps back
		// to 2, equals the current page, and returns without playing the sound.
		page = Mathf.Clamp (page, 0, totalPages - 1);
		
		if (page == currentPage)
		{
			return;
		}
		currentPage = page;
		// Only marks the bag dirty. The slots show the new page after the next LateUpdate.
		toUpdateBags = true;
		GlobalParameters.instance.PlayUISep (GlobalParameters.UISepTypes.ChangePage);
	}




	bool ItemFilters(Data_Item item)
	{
		// With All selected, every item passes. Otherwise an item passes only if it matches the
		// branch of the selected filter, and everything else falls through to false.
		if ( currentFilter == Filter.All)
		{
			return true;
		}
		if (currentFilter == Filter.Consumable)
		{
			if (item is Data_Item_Consumable || item.GetType().IsSubclassOf(typeof(Data_Item_Consumable)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Consumable)))
			{
				return true;
			}
		}
		else if ( currentFilter == Filter.Weapons )
		{
			if (item is Data_Item_Equipable_Weapon || item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Weapon)))
			{
				return true;
			}
		}
		else if ( currentFilter == Filter.Wear)
		{
			if (item is Data_Item_Equipable_Armor || item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Armor)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Armor)))
			{
				return true;
			}
		}
		else if ( currentFilter == Filter.Misc)
		{
			if (item is Data_Item_Simple || item.GetType().IsSubclassOf(typeof(Data_Item_Simple)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Simple)))
			{
				return true;
			}
			else if (item is Data_Item_Currency)
			{
				return true;
			}
		}
		return false;
	}



	public void SetItemBagFilter(Filter filter)
	{
		SetItemBagFilter((int)filter);
	}

	public void SetItemBagFilter(int filterIndex)
    {
        // The value 9000 is handled as the first filter.
        if (filterIndex == 9000)
        {
            filterIndex = 0;
        }
        
        
        // Wraps in both directions. With five filters, index 5 becomes 0 (All) and index -1
        // becomes 4 (Misc), so next and previous cycle endlessly.
        if (filterIndex >= System.Enum.GetNames(typeof(Filter)).Length)
		{
			filterIndex = 0;
		}
		else if (filterIndex < 0)
		{
			filterIndex = System.Enum.GetNames(typeof(Filter)).Length - 1;
		}


		currentFilter = (Filter)filterIndex;

		for (int i = 0; i < filterButtons.Length; i++)
		{
			// Each button animator gets "Is In" true only when its array index equals the chosen
			// filter, so the button order must follow the Filter enum.
			filterButtons[i].SetBool("Is In", i == filterIndex);
		}


		// A new filter always starts on the first page, since the old page may not exist in the
		// filtered list.
		currentPage = 0;
		toUpdateBags = true;

        if (RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.KeyboardMouse)
        {
            EventSystem.current.SetSelectedGameObject(bagItems[0].gameObject);
        }
		GlobalParameters.instance.PlayUISep (GlobalParameters.UISepTypes.ChangePage);
	}


	public void SetNextItemBagFilter()
	{
		SetItemBagFilter ((int)currentFilter + 1);
	}

	public void SetPreviousItemBagFilter()
	{
		SetItemBagFilter ((int)currentFilter - 1);
	}



	public void OnLeftClick(GUI_Menu_Inventory_Item invItem)
	{
		// Clicking the already selected slot again cancels the selection: the lock is released,
		// the preview collapses and the highlight is removed.
		if (lastClickedItem != null && lastClickedItem == invItem)
		{
			lockItemPreview = null;
			SetItemPreviewMode(false);
			invItem.ToggleHighlight(false);
			lastClickedItem = null;
			return;
		}
		invItem.ToggleHighlight(true);
		if (lastClickedItem != null)
		{
			// A second click on another slot attempts a swap. Both highlights and the preview lock
			// are cleared whether or not the swap succeeds.
			bool success = SwapTwoInvItems(invItem, lastClickedItem);

			SetItemPreviewMode(false);

			lockItemPreview = null;
			invItem.ToggleHighlight(false);
			lastClickedItem.ToggleHighlight(false);
			lastClickedItem = null;



			// On a failed swap, for example between two bag slots, lastClickedItem is already
			// null, so the recursive call treats the new slot as a fresh first click and selects
			// it.
			if (!success)
			{
				OnLeftClick(invItem);
			}
		}
		else
		{
			// A first click remembers the slot, expands the preview and locks it to this item, so
			// hovering elsewhere does not replace the details.
			lastClickedItem = invItem;
			SetItemPreviewMode(true);
			lockItemPreview = invItem.getItemMeta;
		}
        
	}



	public void OnRightClick(GUI_Menu_Inventory_Item invItem)
	{
		// Removes the highlight from both the right-clicked slot and the stored selection, then
		// releases the lock and hides the short preview.
		invItem.ToggleHighlight(false);
		if (lastClickedItem != null)
		{
			lastClickedItem.ToggleHighlight(false);
		}
		lockItemPreview = null;
		SetItemPreview(null);
	}




	/// <summary>
	/// Opens the Selector Carrier, placing the label on the asked slot.
	/// </summary>
	/// <param name="targetSlot">Target slot.</param>
	public void OpenSelectorMode(GUI_Menu_Inventory_Item targetSlot, SelectorType type)
	{
		// The slot being changed becomes lastClickedItem, which FinishSelectorMode later swaps
		// with the chosen entry and CloseSelectorMode un-highlights.
		inSelectorMode = true;
		if (lastClickedItem != null)
		{
			lockItemPreview = null;
			lastClickedItem.ToggleHighlight(false);
		}
		lastClickedItem = targetSlot;
		lastClickedItem.ToggleHighlight(true);


		// Blocks interaction with the main inventory while the selector is open. CloseSelectorMode
		// restores it.
		inventoryCanvasGroup.interactable = false;

		// Exactly one carrier is shown: the one matching the requested type. The targetSlot must
		// hold an item, because its icon and name are read here.
		selectorTypeCarrier_consumables.gameObject.SetActive(type == SelectorType.Consumables);
		selectorTypeCarrier_weapons.gameObject.SetActive(type == SelectorType.Weapons);
		selectorTypeCarrier_chest.gameObject.SetActive(type == SelectorType.Chest);
		selectorTypeCarrier_legs.gameObject.SetActive(type == SelectorType.Legs);
        selectorTypeCarrier_hands.gameObject.SetActive(type == SelectorType.Hands);
        selectorItemIcon.sprite = targetSlot.getItemMeta.getItem.getIcon;
		selectorHeaderText.text = LocalizationManager.GetTermTranslation(selectorHeaderTerm, false) + " <color=orange>" + targetSlot.getItemMeta.getItem.getItemName + "<color=white>?";

		selectorMenu.gameObject.SetActive(true);

        if (RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.KeyboardMouse)
        {
            EventSystem.current.SetSelectedGameObject(selectorInitialSelection);
        }
	}



	public void FinishSelectorMode (GUI_Menu_Inventory_Item targetSlot)
	{
        // If the swap is refused, focus is returned to the original slot, and the selector still
        // closes below.
        if (!SwapTwoInvItems(targetSlot, lastClickedItem))
        {
			UISelectionUtilities.instance.LateSelect(lastClickedItem.gameObject);
        }

		// Choosing an empty entry in the selector unequips the item of the slot that opened it.
		if (targetSlot.getItemMeta == null)
		{
			PlayerData_Inventory.instance.getEquippedItems.UnequipItem(lastClickedItem.getItemMeta);
		}

		CloseSelectorMode ();
	}

	public void CloseSelectorMode()
	{
		inSelectorMode = false;

		inventoryCanvasGroup.interactable = true;

        if (RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.KeyboardMouse)
        {
            // The focus target is chosen before lastClickedItem is cleared below. Reversing the
            // order would always send focus to the first bag slot.
            EventSystem.current.SetSelectedGameObject(lastClickedItem != null ? lastClickedItem.gameObject : bagItems[0].gameObject);
        }

        if (lastClickedItem != null)
        {
            lastClickedItem.ToggleHighlight(false);
            lastClickedItem = null;
        }
        selectorMenu.gameObject.SetActive(false);
    }














	/// <summary>
	/// Swaps the items of two slots when at least one of them is an EquipmentSlot.
    /// Returns false if neither slot is an EquipmentSlot
    /// or if neither item can be equipped to the other slot.
	/// </summary>
	/// <param name="itemSlot1">Item slot1.</param>
	/// <param name="itemSlot2">Item slot2.</param>
	bool SwapTwoInvItems(GUI_Menu_Inventory_Item itemSlot1, GUI_Menu_Inventory_Item itemSlot2)
	{
        if (itemSlot1 == null || itemSlot2 == null)
		{
			return false;
		}

        // Exact type comparison: a swap needs at least one slot whose type is exactly the
        // equipment slot type. Two bag slots return false.
        if (itemSlot1.GetType() != typeof(GUI_Menu_Inventory_Item_EquipmentSlot) && itemSlot2.GetType() != typeof(GUI_Menu_Inventory_Item_EquipmentSlot))
		{
			return false;
		}

        var equippedItems = PlayerData_Inventory.instance.getEquippedItems;

		bool isSource1 = itemSlot1 is GUI_Menu_Inventory_Item_EquipmentSlot;
		bool isSource2 = itemSlot2 is GUI_Menu_Inventory_Item_EquipmentSlot;
		// Bag slots keep None as their target, which tells the code below that they cannot receive
		// an item.
		PlayerData_Inventory.EquipmentSlot target1 = PlayerData_Inventory.EquipmentSlot.None;
		PlayerData_Inventory.EquipmentSlot target2 = PlayerData_Inventory.EquipmentSlot.None;

        PlayerData_Inventory.ItemMeta source1Item = itemSlot1.getItemMeta;
        PlayerData_Inventory.ItemMeta source2Item = itemSlot2.getItemMeta;

		if (isSource1)
		{
			target1 = ((GUI_Menu_Inventory_Item_EquipmentSlot)itemSlot1).getEquipmentSlot;
		}
		if (isSource2)
		{
			target2 = ((GUI_Menu_Inventory_Item_EquipmentSlot)itemSlot2).getEquipmentSlot;
		}

        // When both slots are equipment slots holding items, the swap is rejected only if neither
        // item fits the other's slot. One valid direction is enough to continue.
        if (target1 != PlayerData_Inventory.EquipmentSlot.None && target2 != PlayerData_Inventory.EquipmentSlot.None)
        {
            if (source1Item != null && source1Item.getItem != null && source2Item != null && source2Item.getItem != null)
            {
                if (!equippedItems.CanEquipItemToSlot(source1Item.getItem, target2) && !equippedItems.CanEquipItemToSlot(source2Item.getItem, target1))
                {
                    return false;
                }
            }
        }
        // Same check on the metas, covering empty slots as well. This uses a separate
        // CanEquipItemToSlot overload that takes the meta.
        if (!equippedItems.CanEquipItemToSlot(source1Item, target2) && !equippedItems.CanEquipItemToSlot(source2Item, target1))
        {
            return false;
        }
        

        bool alreadyEquipped = false;

        // Item 1 is equipped into slot 2 when slot 2 is an equipment slot. Otherwise, if it came
        // from an equipment slot, that slot is emptied, which moves the item back to the bag.
        if (source1Item != null)
        {
            if (isSource2)
            {
                equippedItems.EquipItem(source1Item, target2);
                alreadyEquipped = true;
            }
            else if (isSource1)
            {
                equippedItems.UnequipSlot(target1);
            }
        }
        
        // Item 2 goes into slot 1 when slot 1 is an equipment slot. Slot 2 is emptied only if step
        // one did not just fill it. For a bag sword dropped on an equipped axe, the sword is
        // equipped and no unequip call is made for slot 2.
        if (source2Item != null)
        {
            if (isSource1)
            {
                equippedItems.EquipItem(source2Item, target1);
            }
            else if (isSource2 && !alreadyEquipped)
            {
                equippedItems.UnequipSlot(target2);
            }
        }



        // re-select selectables after swapping
        if (source1Item != null && !itemSlot1.getIsSelectorSlot)
        {
            UISelectionUtilities.instance.LateSelect(itemSlot1.gameObject);
        }
        else if (source2Item != null && !itemSlot2.getIsSelectorSlot)
        {
            UISelectionUtilities.instance.LateSelect(itemSlot2.gameObject);
        }

		return true;
	}


	public void HideItemPreview()
	{
		// The hide is delayed. A SetItemPreview call within 0.1 seconds stops this coroutine, so
		// moving between slots does not briefly blank the details.
		hideItemPreviewDelayCoroutine = StartCoroutine(SetItemPreviewDelay());
	}



	Coroutine hideItemPreviewDelayCoroutine;
	bool itemPreviewExpanded = false;
	public void SetItemPreviewMode(bool expanded)
	{
		// Expanded mode swaps the short details and the player preview for the full item panel. A
		// UI sound plays on every call, including the reset in OnEnable.
		itemPreviewExpanded = expanded;
		itemPreviewPanel.gameObject.SetActive(expanded);

		itemDetailsShort_carrier.SetActive(!expanded);

		playerPreview_carrier.SetActive(!expanded);
		playerPreview_characterCarrier.SetActive(!expanded);

		GlobalParameters.instance.PlayUISep (expanded ? GlobalParameters.UISepTypes.Inventory_ShowItemInfo : GlobalParameters.UISepTypes.Inventory_HideItemInfo);
	}


	/// <summary>
	/// The item whose details stay shown when nothing is hovered. OnLeftClick sets it, and clicks,
	/// selector actions and disabling the menu release it.
	/// </summary>
	PlayerData_Inventory.ItemMeta lockItemPreview;
	/// <summary>
	/// Unscaled time of the last shown preview, used to ignore a second show request in the same
	/// frame.
	/// </summary>
	float lastItemSetTime;
	public void SetItemPreview(PlayerData_Inventory.ItemMeta itemMeta)
	{
		// Any pending delayed hide is cancelled first, so an explicit call always wins over
		// HideItemPreview.
		if (hideItemPreviewDelayCoroutine != null)
		{
			StopCoroutine(hideItemPreviewDelayCoroutine);
			hideItemPreviewDelayCoroutine = null;
		}


		// Show
		if ((itemMeta != null && itemMeta.getItem != null) || (lockItemPreview != null && lockItemPreview.getItem != null))
		{
			// A second show request in the same frame returns here without changing anything.
			if (Time.unscaledTime == lastItemSetTime) return;
			lastItemSetTime = Time.unscaledTime;


            // expanded details
            var targetMeta = itemMeta != null ? itemMeta : lockItemPreview;
			// itemMeta falls back to the lock here, so the upgrade suffix and weapon checks below
			// read the same item as targetMeta.
			if (itemMeta == null && lockItemPreview != null)
			{
				itemMeta = lockItemPreview;
			}
            itemDetailsShort_infoCarrier.SetActive(true);
            itemPreviewPanel.SetItem(targetMeta.getItem, targetMeta.getUpgradeLevel, false);

			// The upgrade level is appended only when it is above zero. Level 2 turns "Sword" into
			// "Sword +2".
			if (itemMeta != null && itemMeta.getUpgradeLevel > 0)
			{
				itemDetailsShort_nameText.text = targetMeta.getItem.getItemName + " +" + itemMeta.getUpgradeLevel;
			}
			else
			{
				itemDetailsShort_nameText.text = targetMeta.getItem.getItemName;
			}
            
            if (targetMeta != null && targetMeta.getItem != null)
            {
                // Currency gets its own usage tooltip, and reagents and keys get none. These are
                // exact type checks, so subclasses of those types fall into the default case.
                if (targetMeta.getItem.GetType() == typeof(Data_Item_Currency))
                {
                    itemDetailsShort_useageTooltip_currency.SetActive(true);
                    itemDetailsShort_useageTooltip_default.SetActive(false);
                }
                else if (targetMeta.getItem.GetType() == typeof(Data_Item_Simple_Reagent) || targetMeta.getItem.GetType() == typeof(Data_Item_Simple_Key))
                {
                    itemDetailsShort_useageTooltip_currency.SetActive(false);
                    itemDetailsShort_useageTooltip_default.SetActive(false);
                }
                else
                {
                    itemDetailsShort_useageTooltip_currency.SetActive(false);
                    itemDetailsShort_useageTooltip_default.SetActive(true);
                }
            }
            itemDetailsShort_icon.sprite = targetMeta.getItem.getIcon;
			// The category label is looked up as the localization term "Item/Categories/" followed
			// by the item's type.
			itemDetailsShort_typeText.text = LocalizationManager.GetTranslation("Item/Categories/" + targetMeta.getItem.getItemType, false);
			if (itemMeta.getItem.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon)) || itemMeta.getItem.GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Weapon)))
			{
				Data_Item_Equipable_Weapon weapon = (Data_Item_Equipable_Weapon)itemMeta.getItem;


				// Scaling text is shown only for weapons whose power type is Damage.
				if (weapon.getPowerType == Data_Item_Equipable_Weapon.PowerType.Damage)
				{
					itemDetailsShort_weapon_scalingText.gameObject.SetActive(true);
					itemDetailsShort_weapon_scalingText.text = GUI_Menu_ItemPreviewPanel.GenerateScalingText(weapon, itemMeta.getUpgradeLevel);
				}
				else
				{
					itemDetailsShort_weapon_scalingText.gameObject.SetActive(false);
					itemDetailsShort_weapon_dontHaveAttributes.SetActive(false);
				}


                // This runs after the branch above, so the missing-attributes marker is finally
                // decided by hasAttributesRequired for every weapon.
                itemDetailsShort_weapon_dontHaveAttributes.SetActive(!weapon.hasAttributesRequired);
			}
			else
			{
				itemDetailsShort_weapon_scalingText.gameObject.SetActive(false);
				itemDetailsShort_weapon_dontHaveAttributes.SetActive(false);	
			}
		}
		// Hide
		else
		{
			// Empties the expanded panel and hides the short info, while the short-details carrier
			// itself stays as set by SetItemPreviewMode.
			itemPreviewPanel.Clear ();
			itemDetailsShort_infoCarrier.SetActive(false);
		}
	}


	IEnumerator SetItemPreviewDelay()
	{
		yield return new WaitForSeconds(0.1f);
		// The handle is cleared before hiding, so SetItemPreview does not try to stop the
		// coroutine that is calling it.
		hideItemPreviewDelayCoroutine = null;
		SetItemPreview (null);
	}


	public void ClearSelectionAndCollapseFullPreview()
	{
		// The lock must be cleared first. Otherwise SetItemPreview(null) would show the locked
		// item again instead of hiding.
		lockItemPreview = null;
		SetItemPreview (null);
		SetItemPreviewMode (false);
	}


	public void PreviousPageControllerSelectableSelected()
    {
        PreviousBagPage();

        // After paging back, focus lands on the last slot, so controller navigation continues from
        // the bottom of the previous page.
        UISelectionUtilities.instance.LateSelect(bagItems[bagItems.Length - 1].gameObject);
    }




	public void NextPageControllerSelectableSelected()
	{
        NextBagPage();

        // After paging forward, focus lands on the first slot, at the top of the new page.
        UISelectionUtilities.instance.LateSelect(bagItems[0].gameObject);
    }




	public void PlayItemSEP(Data_Item item)
	{
		// Picks the equip sound by item category in the order weapon, armor, consumable. Other
		// items play no sound.
		if (item is Data_Item_Equipable_Weapon || item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Weapon)))
		{
			GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.EquipWeapon);
		}
		else if (item is Data_Item_Equipable_Armor || item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Armor)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Armor)))
		{
			GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.EquipArmor);
		}
		else if (item is Data_Item_Consumable || item.GetType().IsSubclassOf(typeof(Data_Item_Consumable)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Consumable)))
		{
			GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.EquipConsumable);
		}
	}


	public void PlayItemUnequipSEP()
	{
		GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.Unequip);
	}


	public void SetEquipmentHighlightHint(Data_Item item)
	{
		PlayerData_Inventory.EquipmentSlot highlightSlot = PlayerData_Inventory.EquipmentSlot.None;
		// A null item maps to None, which turns every hint off in the loop below.
		if (item == null)
		{
			highlightSlot = PlayerData_Inventory.EquipmentSlot.None;
		}
		else if (item.GetType() == typeof(Data_Item_Equipable_Armor_Head))
		{
			highlightSlot = PlayerData_Inventory.EquipmentSlot.Head;
		}
		else if (item.GetType() == typeof(Data_Item_Equipable_Armor_Chest))
		{
			highlightSlot = PlayerData_Inventory.EquipmentSlot.Chest;
		}
		else if (item.GetType() == typeof(Data_Item_Equipable_Armor_Hands))
		{
			highlightSlot = PlayerData_Inventory.EquipmentSlot.Hands;
		}
		else if (item.GetType() == typeof(Data_Item_Equipable_Armor_Legs))
		{
			highlightSlot = PlayerData_Inventory.EquipmentSlot.Legs;
		}
		else if (item is Data_Item_Equipable_Weapon || item.GetType().IsSubclassOf(typeof(Data_Item_Equipable_Weapon)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Equipable_Weapon)))
		{
			highlightSlot = PlayerData_Inventory.EquipmentSlot.MainWeapon;
		}
		else if (item is Data_Item_Consumable || item.GetType().IsSubclassOf(typeof(Data_Item_Consumable)) || item.GetType().IsAssignableFrom(typeof(Data_Item_Consumable)))
		{
			highlightSlot = PlayerData_Inventory.EquipmentSlot.Consumable1;
		}




		// Each equipment slot gets its hint set on or off. Weapons light both weapon slots,
		// consumables light all four consumable slots, chest, legs and hands also light their
		// cosmetic slots, and head lights only the slot that matches exactly.
		foreach (GUI_Menu_Inventory_Item_EquipmentSlot item2 in equipmentItems)
		{
			if (highlightSlot == PlayerData_Inventory.EquipmentSlot.None)
			{
				item2.SetHighlightHintStatus(false);
			}
			else
			{
				if (highlightSlot == PlayerData_Inventory.EquipmentSlot.MainWeapon &&
					(item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.MainWeapon || item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.SecondWeapon))
				{
					item2.SetHighlightHintStatus(true);
				}
				else if (highlightSlot == PlayerData_Inventory.EquipmentSlot.Chest && (item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.Chest || item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.ChestCosmetic) ||
						 highlightSlot == PlayerData_Inventory.EquipmentSlot.Legs && (item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.Legs || item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.LegsCosmetic) ||
						 highlightSlot == PlayerData_Inventory.EquipmentSlot.Hands && (item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.Hands || item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.HandsCosmetic))
				{
					item2.SetHighlightHintStatus(true);
				}
				else if (highlightSlot == PlayerData_Inventory.EquipmentSlot.Consumable1 &&
					(item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.Consumable1 || item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.Consumable2 || item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.Consumable3 || item2.getEquipmentSlot == PlayerData_Inventory.EquipmentSlot.Consumable4))
				{
					item2.SetHighlightHintStatus(true);
				}
				else if (highlightSlot == item2.getEquipmentSlot)
				{
					item2.SetHighlightHintStatus(true);
				}
				else
				{
					item2.SetHighlightHintStatus(false);
				}
			}
		}
	}

}
