/*
 * Drives one notification row. Each display method fills in text and icons, chooses which
 * sub-objects are shown, resets the CanvasGroup alpha to zero and sets a lifetime. Update then
 * fades the row in, counts the lifetime down and fades it out. When alpha reaches zero, the row
 * deactivates itself, which also stops Update until the handler reuses it. The remaining lifetime
 * is exposed so the handler can pick the slot nearest to expiry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class UILootAquiredMessage : MonoBehaviour
{
	#region Refrences
	[SerializeField] private TextMeshProUGUI itemName;
	[SerializeField] private TextMeshProUGUI quantityAmount;
	[SerializeField] private Image itemIcon;
	[SerializeField] private GameObject huntCarrier;
	[SerializeField] private Image huntIcon;
	[SerializeField] private Image catagoryIcon;
	#endregion

	#region Term
	[SerializeField, TermsPopup] private string huntComplete_term;
	[SerializeField, TermsPopup] private string huntExpose_term;
	#endregion

	#region Sounds
	[SerializeField] private EffectHandler.CommonSoundData huntComplete_sound;
	#endregion

	#region Message variables
	[SerializeField] private GameObject isSpecialCarrier;
	/// <summary>
	/// Seconds left before the fade-out starts; at or below zero, the row is fading out or already
	/// finished.
	/// </summary>
	private float lifetime;
	#endregion

	#region Opening methods

	public float getLifetime
    {
		get
        {
			return lifetime;
        }
    }


	#endregion

	private CanvasGroup canvasGroup;
    private void Awake()
    {	
		canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// While lifetime is positive, alpha rises 5 per second, so a fresh row is fully opaque after
    /// 0.2 seconds; afterwards it falls 1 per second, so a fully shown row takes one second to
    /// vanish before deactivating.
    /// </summary>
    private void Update()
	{
		//Control alpha and lifetime
		if (lifetime > 0)
		{
			lifetime -= Time.deltaTime;

			if (canvasGroup.alpha < 1f)
				canvasGroup.alpha = Mathf.Min(canvasGroup.alpha + 5f * Time.deltaTime, 1f);
		}
		else
		{
			canvasGroup.alpha -= Time.deltaTime;
			if (canvasGroup.alpha <= 0f)
				gameObject.SetActive(false);
		}
	}
    #region Display methods
    public void DisplayItem(Data_Item item, int acquiredQuantity)
    {
        //Text
        itemName.text = item.getItemName;
        //Quantity
        if (item is Data_Item_Stackable)
        {
			quantityAmount.gameObject.SetActive(true);
            // Only stackable items reach here; the amount gained, not the new total, is shown, for
            // example x3.
            quantityAmount.text = "x" + acquiredQuantity;
        }
        else
			quantityAmount.gameObject.SetActive(false);
		isSpecialCarrier.SetActive(false);
		//Icon
		itemIcon.gameObject.SetActive(true);
		huntCarrier.SetActive(false);
        itemIcon.sprite = item.getIcon;
		// The category badge follows the item's own category, while the hunt and generic messages
		// always use the Lore badge.
		catagoryIcon.sprite = Data_Item.GetCategorySprite(item.getCategory);
		//Position
		transform.SetAsLastSibling();
		//Animation
		canvasGroup.alpha = 0f;
		// Goes through SetLifetime, so the seven seconds are scaled by the notification duration
		// setting.
		SetLifetime(7f);
	}
	#endregion

	#region Hunt methods
	public void DisplayHuntProgress(Profile_Family family)
	{
		if (family.linkedTalent == null)
			return;

		// When the linked talent already has a rank (above -1), this returns before anything on
		// the row changes, so the row keeps its previous contents.
		if (PlayerData_Talents.instance.GetTalentRank(family.linkedTalent) > -1)
			return;

		isSpecialCarrier.SetActive(false);

		// The title joins the translated family name, the shared colon and a count such as "3 /
		// 5"; the count may be reversed by the localization manager for languages that need it.
		int amountCurrent = family.getAbsorbCount;
		int amountMax = family.linkedTalent.getHuntsRequired;

		//New title
		itemName.text = LocalizationManager.GetTermTranslation(family.getNameTerm) + GlobalParameters.getColon + LocalizationManager.ReverseTextIfNessesary(amountCurrent + " / " + amountMax);

		quantityAmount.gameObject.SetActive(false);
		itemIcon.gameObject.SetActive(false);

		huntCarrier.SetActive(true);
		huntIcon.sprite = family.getIcon;
        // Icon scale and anchored position come from the family data and are set again on each
        // reuse, since rows are shared across families.
        huntIcon.transform.localScale = Vector3.one * family.getIconScale;
        huntIcon.rectTransform.anchoredPosition = family.getIconPosition;
		catagoryIcon.sprite = Data_Item.GetCategorySprite(Data_Item.Category.Lore);

		//Position
		transform.SetAsLastSibling();

		//Animation
		canvasGroup.alpha = 0f;
		SetLifetime(4f);
	}

	public void DisplayHuntFinished(Profile_Family family)
	{
		if (family.linkedTalent == null)
			return;

		// Only the completion message turns the special highlight on; every other display method
		// turns it off.
		isSpecialCarrier.SetActive(true);

		itemName.text = LocalizationManager.GetTermTranslation(huntComplete_term);

		quantityAmount.gameObject.SetActive(false);
		itemIcon.gameObject.SetActive(false);

		huntCarrier.SetActive(true);
		huntIcon.sprite = family.getIcon;
		huntIcon.transform.localScale = Vector3.one * family.getIconScale;
        huntIcon.rectTransform.anchoredPosition = family.getIconPosition;
        catagoryIcon.sprite = Data_Item.GetCategorySprite(Data_Item.Category.Lore);

		//Position
		transform.SetAsLastSibling();

		//Animation
		canvasGroup.alpha = 0f;
		SetLifetime(7f);

		//Sound
		EffectHandler.instance.PlayCommonSoundEffect(huntComplete_sound, null, 0f, true);
	}

	public void DisplayNewHuntEntry(Profile_Family family)
	{
		isSpecialCarrier.SetActive(false);

		itemName.text = LocalizationManager.GetTermTranslation(huntExpose_term);

		quantityAmount.gameObject.SetActive(false);
		itemIcon.gameObject.SetActive(false);

		huntCarrier.SetActive(true);
		huntIcon.sprite = family.getIcon;
        huntIcon.transform.localScale = Vector3.one * family.getIconScale;
        huntIcon.rectTransform.anchoredPosition = family.getIconPosition;
        catagoryIcon.sprite = Data_Item.GetCategorySprite(Data_Item.Category.Lore);

		//Position
		transform.SetAsLastSibling();

		//Animation
		canvasGroup.alpha = 0f;
		SetLifetime(4f);
	}
	#endregion

	#region Generic message methods
	public void Display(string text, Sprite icon, float lifetime)
	{
		//Text
		itemName.text = text;
		//Quantity
		quantityAmount.gameObject.SetActive(false);
		//Icon
		itemIcon.gameObject.SetActive(true);
		huntCarrier.SetActive(false);
        itemIcon.sprite = icon;
		catagoryIcon.sprite = Data_Item.GetCategorySprite(Data_Item.Category.Lore);
		//Position
		transform.SetAsLastSibling();
		//Animation
		canvasGroup.alpha = 0f;
		// Unlike the other display methods, the given lifetime is used as is, without the
		// notification duration scaling.
		this.lifetime = lifetime;
	}
	#endregion

	#region Lifetime method
	/// <summary>
	/// Scales a base duration by the notification setting: 0 halves it, 2 multiplies it by 1.5, and
	/// any other value leaves it, so the seven-second item message lasts 3.5, 7 or 10.5 seconds.
	/// </summary>
	private void SetLifetime(float duration)
    {
		if (GameSettings.notificationsDuration == 0)
			duration *= 0.5f;
		else if (GameSettings.notificationsDuration == 2)
			duration *= 1.5f;

		lifetime = duration;
    }
	#endregion
}
