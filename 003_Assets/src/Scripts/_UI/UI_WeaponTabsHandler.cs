/*
 * Mirrors the main and second weapon slots into two icons whenever the inventory reports an
 * equipment change; other slots are ignored. An empty slot hides its icon, while a filled one
 * swaps the sprite, shows it and restarts that slot's swap effect. The handler subscribes in Start
 * and unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_WeaponTabsHandler : MonoBehaviour {

	[SerializeField] private Image mainWeaponIcon;
	[SerializeField] private Image secondWeaponIcon;
	[SerializeField] private Animator mainWeaponSwapEffect;
	[SerializeField] private Animator secondWeaponSwapEffect;
	
	private void Start()
	{
		PlayerData_Inventory.instance.delegate_equipmentChanged += OnEquipmentChange;
	}
	private void OnDestroy()
	{
		PlayerData_Inventory.instance.delegate_equipmentChanged -= OnEquipmentChange;
	}
	private void OnEquipmentChange(PlayerData_Inventory.EquipmentSlot slotChanged, PlayerData_Inventory.ItemMeta itemOnSlot)
	{
		switch(slotChanged)
		{
			case PlayerData_Inventory.EquipmentSlot.MainWeapon:

				// An emptied slot hides the icon without playing the swap effect.
				if (itemOnSlot == null)
				{
					mainWeaponIcon.gameObject.SetActive(false);
					break;
				}

				mainWeaponIcon.sprite = itemOnSlot.getItem.getIcon;
				mainWeaponIcon.gameObject.SetActive(true);
				mainWeaponSwapEffect.Play("Play", 0, 0f);
				break;

			case PlayerData_Inventory.EquipmentSlot.SecondWeapon:

				if (itemOnSlot == null)
				{
					secondWeaponIcon.gameObject.SetActive(false);
					break;
				}

				secondWeaponIcon.sprite = itemOnSlot.getItem.getIcon;
				secondWeaponIcon.gameObject.SetActive(true);
				secondWeaponSwapEffect.Play("Play", 0, 0f);
				break;
		}
	}
}
