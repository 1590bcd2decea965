/*
 * Sets idle rotations on eight arm joints from a preset chosen by the equipped main weapon, and
 * keeps cloth colliders following their original parents. On enable it starts Init, which waits
 * until the CharacterGraphicHandler on the same object reports it is initialised, then moves the
 * cloth colliders under a shared carrier and applies the current weapon's preset. Equipment
 * changes arrive through the inventory delegate, and OnItemEquip passes on only main weapon
 * changes. ApplyRotationPreset then looks the preset up in GlobalParameters and writes its
 * influence, blending speed and joint quaternions. FixedUpdate does nothing until Init has set
 * didInit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterScript_Character_IdleJointRotator : MonoBehaviour
{
	public enum RotationPresets
	{
		None,
		HeavyRightShoulder,
		MediumRightHand,
		MediumRightShoulder,
		Lantern
	}

	/// <summary>
	/// Inspector entry holding one preset's joint targets; ApplyRotationPreset reads these entries
	/// from GlobalParameters, not from fields on this component.
	/// </summary>
	[System.Serializable]
	public class RotationPresetData
	{
		public RotationPresets preset;
		string presetName
		{
			get { return preset.ToString("G"); }
		}
		/// <summary>
		/// Handed to the graphic handler as the idle joint influence; the Range attribute keeps it
		/// within 0 to 1 in the inspector.
		/// </summary>
		[Space, Range(0,1)] public float influenceAmount;
		[Tooltip("5 is the default")] public float blendingSpeed = 5f;
		[Space(), Header("Keep at 0 for no effect.")]
		public Quaternion rightClawRotation = Quaternion.identity;
		public Quaternion rightShoulderRollRotation = Quaternion.identity;
		public Quaternion rightElbowRotation = Quaternion.identity;
		public Quaternion rightWirstRotation = Quaternion.identity;
		[Space(5)]
		public Quaternion leftClawRotation = Quaternion.identity;
		public Quaternion leftShoulderRollRotation = Quaternion.identity;
		public Quaternion leftElbowRotation = Quaternion.identity;
		public Quaternion leftWirstRotation = Quaternion.identity;
	}




	public CharacterGraphicHandler_JointOffset rightClaw;
	public CharacterGraphicHandler_JointOffset rightShoulderRoll;
	public CharacterGraphicHandler_JointOffset rightElbow;
	public CharacterGraphicHandler_JointOffset rightWirst;

	[Space]
	public CharacterGraphicHandler_JointOffset leftClaw;
	public CharacterGraphicHandler_JointOffset leftShoulderRoll;
	public CharacterGraphicHandler_JointOffset leftElbow;
	public CharacterGraphicHandler_JointOffset leftWirst;

	/// <summary>
	/// Detached from their parents in Init and moved every physics step in FixedUpdate;
	/// clothCollidersParents holds each original parent at the same index.
	/// </summary>
	[Space, SerializeField] private Transform[] clothColliders;
	private Transform[] clothCollidersParents;

	private CharacterHandler characterHandler;
	private CharacterGraphicHandler graphicHandler;

	private bool didInit;
    private RotationPresets lastAppliedPreset;



	void OnEnable()
	{
		if(!didInit)
		{
			// Init runs synchronously up to its first yield, so graphicHandler is already assigned
			// when the code below runs.
			StartCoroutine(Init());
		}
		
		if(lastAppliedPreset == RotationPresets.None && PlayerData_Inventory.instance.GetItemMetaFromSlot(PlayerData_Inventory.EquipmentSlot.MainWeapon) != null)
		{
			OnItemEquip(PlayerData_Inventory.EquipmentSlot.MainWeapon, PlayerData_Inventory.instance.GetItemMetaFromSlot(PlayerData_Inventory.EquipmentSlot.MainWeapon));
		}

		// Added on each enable and removed in OnDisable, so repeated enable and disable cycles do
		// not stack duplicate handlers.
		PlayerData_Inventory.instance.delegate_equipmentChanged += OnItemEquip;
	}

    void OnDisable()
    {
		PlayerData_Inventory.instance.delegate_equipmentChanged -= OnItemEquip;
    }



    void FixedUpdate()
    {
    	if(!didInit)
    	{
    		return;
    	}

    	// Copies world position and rotation from each original parent, so the collider tracks it
    	// while sitting under the misc carrier.
    	for(int i = 0; i < clothColliders.Length; i++)
    	{
    		clothColliders[i].position = clothCollidersParents[i].position;
			clothColliders[i].eulerAngles = clothCollidersParents[i].eulerAngles;
    	}
    }



    private IEnumerator Init()
    {
    	graphicHandler = GetComponent<CharacterGraphicHandler>();
    	// Yields one frame per loop until the graphic handler has finished its own setup.
    	while(!graphicHandler.getDidInit)
    	{
    		yield return null;
    	}
    	didInit = true;
    	characterHandler = graphicHandler.getCharacterHandler;

    	clothCollidersParents = new Transform[clothColliders.Length];
    	for(int i = 0; i < clothColliders.Length; i++)
    	{
    		clothCollidersParents[i] = clothColliders[i].parent;
    		// The old parent is recorded before reparenting, because FixedUpdate relies on both
    		// arrays sharing indices.
    		clothColliders[i].parent = EffectHandler.instance.getMiscCarrier;
    	}

    	// Applies the weapon already held once setup is complete, covering an item equipped before
    	// this component finished initialising.
    	if(lastAppliedPreset == RotationPresets.None && PlayerData_Inventory.instance.GetItemMetaFromSlot(PlayerData_Inventory.EquipmentSlot.MainWeapon) != null)
    	{
			OnItemEquip(PlayerData_Inventory.EquipmentSlot.MainWeapon, PlayerData_Inventory.instance.GetItemMetaFromSlot(PlayerData_Inventory.EquipmentSlot.MainWeapon));
    	}
    }

    private void OnItemEquip(PlayerData_Inventory.EquipmentSlot slotChanged, PlayerData_Inventory.ItemMeta itemOnSlot)
    {
    	if(slotChanged != PlayerData_Inventory.EquipmentSlot.MainWeapon)
    	{
    		return;
    	}
		// An emptied main weapon slot falls back to the None preset.
		if(itemOnSlot == null)
		{
			ApplyRotationPreset(RotationPresets.None);
			return;
		}

		// Expects every main weapon item to be a Data_Item_Equipable_Weapon; any other type makes
		// this cast throw InvalidCastException.
		var metaData = (Data_Item_Equipable_Weapon)itemOnSlot.getItem;
		ApplyRotationPreset(metaData.getRotationPreset);
    }

	private void ApplyRotationPreset(RotationPresets preset)
	{
		RotationPresetData targetPresetData = null;

		// The first matching entry wins; every preset used, None included, needs an entry, because
		// the fields below are read without a null check.
		foreach(var data in GlobalParameters.instance.getRotationPresetDatas)
		{
			if(data.preset == preset)
			{
				targetPresetData = data;
				break;
			}
		}

		graphicHandler.setIdleJointInfluenceAmount = targetPresetData.influenceAmount;
		graphicHandler.setIdleJointBlendingSpeed = targetPresetData.blendingSpeed;
		rightClaw.idleQuaternion = targetPresetData.rightClawRotation;
		rightShoulderRoll.idleQuaternion = targetPresetData.rightShoulderRollRotation;
		rightElbow.idleQuaternion = targetPresetData.rightElbowRotation;
		rightWirst.idleQuaternion = targetPresetData.rightWirstRotation;
		leftClaw.idleQuaternion = targetPresetData.leftClawRotation;
		leftShoulderRoll.idleQuaternion = targetPresetData.leftShoulderRollRotation;
		leftElbow.idleQuaternion = targetPresetData.leftElbowRotation;
		leftWirst.idleQuaternion = targetPresetData.leftWirstRotation;
	}
}
