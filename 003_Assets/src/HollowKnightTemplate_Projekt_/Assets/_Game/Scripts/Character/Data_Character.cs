/*
 * Holds one character type's authored settings (identity, graphic prefab, drops, AI parameters)
 * and groups gameplay values into nested combat, movement, sound and others modules plus module
 * packages. The copy constructor deep-copies each module twice, once as the live copy and once as
 * a snapshot, so ResetModule can later rebuild a module from the snapshot while carrying over
 * selected runtime values. Init binds the owning CharacterHandler, which the hit-point and poise
 * setters and the collider methods dereference, so it must run before those are used. Runtime
 * stats such as current hit points live in CombatModule and are reached through the pass-through
 * properties here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(menuName = "Data/Character/Base")]
public class Data_Character : SerializedScriptableObject
{
	//----------------Enums----------------
	public enum Classification { Ground, Airborne }
	/// <summary>
	/// Switches for which standard modules a character gets, plus any custom module assets.
	/// Movement and edge distancer are on by default and the rest are off.
	/// </summary>
	[System.Serializable]
	public class ModulePackages
	{
		public bool dashModule;
		public bool climbModule;
		public bool healingModule;
		public bool movementModule = true;
		public bool edgeDistancerModule = true;

		[Space]
		public Character_CustomModule[] customModules = new Character_CustomModule[0];

		public ModulePackages() { }
		public ModulePackages(ModulePackages other)
		{
			movementModule = other.movementModule;
			edgeDistancerModule = other.edgeDistancerModule;
			dashModule = other.dashModule;
			climbModule = other.climbModule;
			healingModule = other.healingModule;
			// Assigns the array reference, so the copy and the source share one array, and
			// replacing an element in either is seen by both.
			customModules = other.customModules;
		}
	}

	//-------------------------------------
	public string characterName = "";
	bool isEnabled;
	public CharacterGraphicHandler characterGraphicHandlerPrefab;
	[Tooltip("The classification of the character. Select Airborne for flying creatures. Only ground characters gain the full weight of impacts (other recieve only a portion of it), can be launch with combo launchers and be pulled by an attack.")]
	public Classification classification;
	public Profile_Family family;
	[Space][SerializeField]
	private bool info;
	[Space][SerializeField]
	private DropTable dropTable;
	[SerializeField]
	private int currencyDropAmount;
	[SerializeField]
	private int huntPointsGiven;
	[SerializeField]
	private Dictionary<Data_Item, int> itemsGivenInstantly = new Dictionary<Data_Item, int>();
	public Data_AIBehaviour_State aiStartingState;

	public AIParameters aiParameters = new AIParameters();
	/// <summary>
	/// Tuning values read by AI code. The copy constructor copies every field, with weapon and
	/// intention assets shared by reference rather than duplicated.
	/// </summary>
	[System.Serializable]
	public class AIParameters
	{
		[Tooltip("The weapon that will be assign to the character if he has no startingItem.weapon_main set.")]
		public Data_Item_Equipable_Weapon defaultWeaponMain;
		public Data_Item_Equipable_Weapon defaultWeaponSecond;
		public float shootingMissRate = 0.25f;
		[Tooltip("Sight Range is measured from the character graphic's sight point and counts only towards it's looking direction.")]
		public float sightRange = 6;
		[Tooltip("How high can this AI look up based on it's default sight range.")]
		[Range(0.1f, 1)] public float sightHeightMultiplier = 0.5f;
		[Tooltip("Blindside line of sight range.")]
		public float hearingRange = 2;
		[Tooltip("Uncheck this and the Ai could hear it's target as long as its within distance.")]
		public bool hearingRequiresLineOfSight = true;
		[Tooltip("If this is unchecked, the AI can not lose its target due to lack of sight or hearing.")]
		public bool targetingRequresSightOrHearing = true;
		[Tooltip("The distance the the AI will chase it's target. After leaving it's Leashing distance, the AI will lose it's target more easily and attempt to return to it's starting point. ")]
		public float softLeashDistance = 10;
		[Tooltip("If the AI leaves the softLeashDistance limit plus this value, then it will attempt to return back more relentlessly.")]
		public float hardLeashDistance = 5;
		[Tooltip("If defined, this character will cast ShiftMovement towards it's starting point on Leash.")]
		public Data_AIBehaviour_Intention_ShiftMovement onLeashShiftToStart;
		[Tooltip("By default, if the character is standing in front of a ledge it will get leashed. Unchecked to disable this behaviour.")]
		public bool leashOnLedge = true;
		[Tooltip("If checked, this AI could queue intention only while disabled so it will react on being attacked better.\nIf unchecked, the AI will queue intentions any time while busy to better cycle through time-critical intentions.")]
		public bool queueIntentionsWhileDisabled = true;

		public AIParameters() { }

		public AIParameters(AIParameters other)
		{
			defaultWeaponMain = other.defaultWeaponMain;
			defaultWeaponSecond = other.defaultWeaponSecond;
			shootingMissRate = other.shootingMissRate;
			sightRange = other.sightRange;
			sightHeightMultiplier = other.sightHeightMultiplier;
			hearingRange = other.hearingRange;
			hearingRequiresLineOfSight = other.hearingRequiresLineOfSight;
			targetingRequresSightOrHearing = other.targetingRequresSightOrHearing;
			softLeashDistance = other.softLeashDistance;
			hardLeashDistance = other.hardLeashDistance;
			onLeashShiftToStart = other.onLeashShiftToStart;
			leashOnLedge = other.leashOnLedge;
			queueIntentionsWhileDisabled = other.queueIntentionsWhileDisabled;
		}
	}

	//Info tooltip functions:
	bool InfoTooltip_ParryDamageImmune()
	{
		return combatModule.getParryPoints == 0;
	}
	bool InfoTooltip_ParryImmune()
	{
		return !combatModule.canBeParried;
	}
	bool InfoTooltip_UnbreakablePoise()
	{
		return combatModule.unbreakablePoise;
	}
	bool InfoTooltip_ImmuneToKnockdownTooltip()
	{
		// True only when poise can break and canBePushed is off; unbreakable poise makes it false
		// regardless of pushing.
		return !combatModule.unbreakablePoise && !combatModule.canBePushed;
	}
	bool InfoTooltip_NoDropTable()
	{
		return dropTable == null;
	}

	public DropTable GetDropTable { get { return dropTable; } }
	public Dictionary<Data_Item, int> getItemsGivenInstantly { get { return itemsGivenInstantly; } }
	public int getCurrencyDropAmount { get { return currencyDropAmount; } }
	public int getHuntPointsGiven { get { return huntPointsGiven; } }

	/// <summary>
	/// Pass-throughs to combatModule. Setting currentHitPoints here still goes through its clamping
	/// and change event, and setting maximumHitPoints rescales current hit points.
	/// </summary>
	public float currentHitPoints { get { return combatModule.currentHitPoints; } set { combatModule.currentHitPoints = value; } }
	public float maximumHitPoints { get { return combatModule.maximumHitPoints; } set { combatModule.maximumHitPoints = value; } }
	public float maximumPoisePoints { get { return combatModule.maximumPoisePoints; } set { combatModule.maximumPoisePoints = value; } }
	public float currentPoisePoints { get { return combatModule.currentPoisePoints; } set { combatModule.currentPoisePoints = value; } }
	public int getParryPoints { get { return combatModule.getParryPoints; } }

	//------------------------------------CombatModule------------------------------------
	[System.Serializable]
	public class CombatModule
	{
		[SerializeField]
		float _maximumHitPoints = 100;
		/// <summary>
		/// Has no SerializeField, so it is runtime state: Init and ResetModule fill it through the
		/// currentHitPoints setter.
		/// </summary>
		float _currentHitPoints;
		[Space]
		[Tooltip("How much less damage does this character takes over all?")]
		public float damageReduction;
		[Tooltip("How much less damage does this character takes from Lantern Combustion?")]
		public float resistance;
		[Space]
		public float physicalPower = 10;
		public float weaponlessReach = 1.5f;

		[Space]
		public bool canBeParried = true;
		[SerializeField]
		int parryPoints;
		[SerializeField]
		[Tooltip("Damage to be dealt when no health segments damage is available.")]
		float damageOnParry = 50;
		[SerializeField]
		private ParryPointData[] parryPointData;
		[System.Serializable]
		public class ParryPointData
		{
			public enum PointType { Normal, ParryImmune }

			[SerializeField]
			private PointType pointType;
			[SerializeField]
			private int hpValue;

			/// <summary>
			/// Defaults hpValue to 1, the same floor that CorrectParryValues enforces.
			/// </summary>
			public ParryPointData()
			{
				hpValue = 1;
			}

			public PointType getPointType { get { return pointType; } }
			public int getHpValue { get { return hpValue; } }

			/// <summary>
			/// Raises any hpValue below 1 back to 1, so 0 or -2 both become 1.
			/// </summary>
			void CorrectParryValues()
			{
				if (hpValue < 1)
				{
					hpValue = 1;
				}
			}
		}
		[SerializeField]
		float unparryableEmission = 1;

		[Space]

		[SerializeField]
		public bool unbreakablePoise;
		[SerializeField]
		public float maximumPoisePoints = 100;
		[SerializeField]
		[Tooltip("Poise regenerated per second.")]
		public float poiseRegenSpeed = 50;
		float _currentPoise;
		[SerializeField]
		[Tooltip("Time after taking poise damage before the regeneration kicks in.")]
		public float poiseRegenDelay = 2;
		[SerializeField]
		public float staggerThreshold = 10;

		[Space]
		[Tooltip("Common sources of pushing wont affect this character.\nCharacters not flagged by this are immune to Knockdown effects as well.")]
		public bool canBePushed = true;
		public bool canBeLaunched;
		[Tooltip("If this is checked, this character will automatically turn towards the attack when their poise is broken.\nExample: Turn off for shielded characters so they wont automatically turn and protect against an attack behind.\nThis is also useful for characters that play impact via root motion and you want them to always play the animation according to the impact direction.")]
		public bool autoTurnAgainstPoiseBreak = true;
		[Tooltip("If checked this character wont be pulled by non-persistant Position Pulling.\nUse this for characters that play a root-moving impact animation and you dont want the pulling to ruin that (Claw Hound for example).")]
		public bool immuneToNonPersistantPulling;

		[Tooltip("If unchecked, the player could not dash through this character.")]
		public bool canDashAcross = true;

		[Space]
		[Tooltip("If this is checked, this character can be locked-uppon on pull and recieved OnAbsorb singal. Use this for custom character scripts that build uppon that.")]
		public bool canBePulled;
		[Tooltip("If this is checked, this character will recieve a Pull-Protected message on being targeted by a Pull.")]
		public bool isPullProtected = true;
		[Tooltip("Use this to define how much emission characters will have while are pullable and not protected.")]
		public float onPullableEmission = 2;

		CharacterHandler characterHandler;

		public CombatModule() { }
		public CombatModule(CombatModule other)
		{
			_maximumHitPoints = other._maximumHitPoints;
			_currentHitPoints = other._currentHitPoints;
			damageReduction = other.damageReduction;
			resistance = other.resistance;
			physicalPower = other.physicalPower;
			weaponlessReach = other.weaponlessReach;
			unbreakablePoise = other.unbreakablePoise;
			maximumPoisePoints = other.maximumPoisePoints;
			poiseRegenSpeed = other.poiseRegenSpeed;
			poiseRegenDelay = other.poiseRegenDelay;
			staggerThreshold = other.staggerThreshold;
			canBeParried = other.canBeParried;
			parryPoints = other.parryPoints;
			damageOnParry = other.damageOnParry;
			// Array reference copy: the new module shares the source's ParryPointData entries.
			parryPointData = other.parryPointData;
			unparryableEmission = other.unparryableEmission;
			canBePushed = other.canBePushed;
			canBeLaunched = other.canBeLaunched;
			autoTurnAgainstPoiseBreak = other.autoTurnAgainstPoiseBreak;
			immuneToNonPersistantPulling = other.immuneToNonPersistantPulling;
			canDashAcross = other.canDashAcross;
			canBePulled = other.canBePulled;
			isPullProtected = other.isPullProtected;
			onPullableEmission = other.onPullableEmission;
		}

		/// <summary>
		/// Setting a new maximum rescales current hit points by the ratio new/old: a max of 100
		/// with 50 current, set to 200, gives 100 current. It writes the backing field directly, so
		/// it neither clamps nor raises delegate_onHpChange.
		/// </summary>
		public float maximumHitPoints
		{
			get { return _maximumHitPoints; }
			set
			{
				float prev = _maximumHitPoints;
				_maximumHitPoints = value;
				_currentHitPoints *= (_maximumHitPoints / prev);
			}
		}
		public float currentHitPoints
		{
			get { return _currentHitPoints; }
			set
			{
				// Unchanged values return early and raise no event. Otherwise the value is clamped
				// to 0..maximumHitPoints (150 with a max of 100 becomes 100, and -5 becomes 0). If
				// the handler is invincible, the stored value stays as it was, but
				// delegate_onHpChange still fires with it.
				if (_currentHitPoints == value) return;

				if (!characterHandler.invincible)
				{
					_currentHitPoints = Mathf.Clamp(value, 0, maximumHitPoints);
				}

				characterHandler.getDelegates.delegate_onHpChange?.Invoke(_currentHitPoints, maximumHitPoints);
			}
		}
		public int getParryPoints { get { return parryPoints; } }
		public float getDamageOnParry { get { return damageOnParry; } }
		public void SetDamageOnParry(float value)
		{
			damageOnParry = value;
		}
		public float getUnparryableEmission { get { return unparryableEmission; } }
		public ParryPointData[] getParryPointData { get { return parryPointData; } }
		/// <summary>
		/// True only when there is at least one parry point.
		/// </summary>
		bool showParryPointData
		{
			get
			{
				if (getParryPoints <= 0)
					return false;
				return true;
			}
		}

		public float currentPoisePoints
		{
			get { return _currentPoise; }
			set
			{
				// Unlike hit points, there is no unchanged-value check or invincibility check: the
				// value is clamped to 0..maximumPoisePoints and delegate_onPoiseChange fires on
				// every set.
				_currentPoise = Mathf.Clamp(value, 0, maximumPoisePoints);
				characterHandler.getDelegates.delegate_onPoiseChange?.Invoke(_currentPoise, maximumPoisePoints);
			}
		}

		public CharacterHandler setCharacter
		{
			set { characterHandler = value; }
		}

		/// <summary>
		/// Clamps a negative count to 0, then replaces parryPointData with a fresh array of that
		/// length whose elements are all null, discarding any configured entries. For example, -3
		/// gives an empty array.
		/// </summary>
		void UpdateParryPointsData()
		{
			parryPoints = Mathf.Max(parryPoints, 0);
			parryPointData = new ParryPointData[parryPoints];
		}
	}

	//Reset module to default values:
	public void ResetModule(Module module)
	{
		switch (module)
		{
			case Module.Combat:
				// Combat saves the runtime max HP, current HP and max poise, then rebuilds. It
				// reattaches the handler before any setter that needs it, and restores max HP
				// before current HP so the clamp uses the runtime maximum. For example, with a
				// runtime max of 200 and current HP of 180 over a snapshot max of 100, restoring
				// current first would clamp it to 100; this order keeps 180.
				float maxHp = combatModule.maximumHitPoints;
				float currHp = combatModule.currentHitPoints;
				float maxPoise = combatModule.maximumPoisePoints;
				combatModule = new CombatModule(originalCombatModule);
				combatModule.setCharacter = characterHandler;
				combatModule.maximumHitPoints = maxHp;
				combatModule.currentHitPoints = currHp;
				// Poise is refilled to the old runtime maximum, but maximumPoisePoints now holds
				// the snapshot value, so the setter clamps to that: an old max of 150 over a
				// snapshot of 100 gives 100.
				combatModule.currentPoisePoints = maxPoise;
				break;
			case Module.Movement:
				movementModule = new MovementModule(originalMovementModule);
				break;
			case Module.Sound:
				// Assigns the snapshot object itself rather than a copy, so after this the live
				// sound module and originalSoundModule are the same instance.
				soundModule = originalSoundModule;
				break;
			case Module.Others:
				// Size and collider offset are kept across the reset; the collider itself is not
				// re-applied here.
				float width = othersModule.characterWidth;
				float height = othersModule.characterHeight;
				Vector3 colliderOffset = othersModule.colliderOffset;
				othersModule = new OthersModule(originalOthersModule);
				othersModule.characterWidth = width;
				othersModule.characterHeight = height;
				othersModule.colliderOffset = colliderOffset;
				break;
		}
	}
	/// <summary>
	/// Snapshots assigned only in the copy constructor and read only by ResetModule.
	/// </summary>
	private CombatModule originalCombatModule;
	private MovementModule originalMovementModule;
	private SoundModule originalSoundModule;
	private OthersModule originalOthersModule;
	public enum Module { Movement, Combat, Others, Sound }

	//---------------------------------Gameplay Settings---------------------------------
	public CombatModule combatModule;

	//About movement
	[System.Serializable]
	public class MovementModule
	{
		[Tooltip("If checked, this character wont be moved while standing on ground by the default CharacterMovementHandler mechanic.\nUse this to enable characters to move with root motion only.")]
		public bool rootMovementOnly;
		[Tooltip("If checked, extra raycasts will be fired to generate more data around the character.\nUse this if you need an AI intention marked with (EX).")]
		public bool extraRaycasts;
		[Tooltip("If checked, the layer of this character will be set to CharacterGhost.")]
		public bool isGhost;
		public float movementSpeed = 3.5f;
		public float movementAccelerationSpeed = 5;
		public float movementBrakeSpeed = 1f;
		public float jumpPowerGround = 9.5f;
		public float maximumGroundAngle = 40f;
		[Tooltip("If unchecked, this character could no interact with Passthrough grounds.")]
		public bool interactingWithPassthroughGrounds = true;
		[Tooltip("If unchecked, this character root motion will move it backwards if there is another character in front of him. Use this to spread hordes of enemies.")]
		public bool overlapRootSpreading = true;

		public MovementModule() { }

		public MovementModule(MovementModule other)
		{
			movementSpeed = other.movementSpeed;
			movementAccelerationSpeed = other.movementAccelerationSpeed;
			movementBrakeSpeed = other.movementBrakeSpeed;
			rootMovementOnly = other.rootMovementOnly;
			jumpPowerGround = other.jumpPowerGround;
			maximumGroundAngle = other.maximumGroundAngle;
			interactingWithPassthroughGrounds = other.interactingWithPassthroughGrounds;
			overlapRootSpreading = other.overlapRootSpreading;
			extraRaycasts = other.extraRaycasts;
			isGhost = other.isGhost;
		}
	}
	public MovementModule movementModule = new MovementModule();
	[System.Serializable]
	public class SoundModule
	{
		[SerializeField]
		public EffectHandler.CommonSoundData takeDamage;
		[SerializeField]
		public EffectHandler.CommonSoundData death;
		[SerializeField]
		public EffectHandler.CommonSoundData targetAquired;

		public SoundModule() { }

		public SoundModule(SoundModule other)
		{
			takeDamage = other.takeDamage;
			death = other.death;
			targetAquired = other.targetAquired;
		}
	}
	//About sound
	public SoundModule soundModule = new SoundModule();
	[System.Serializable]
	public class OthersModule
	{
		public UnityEngine.Texture2D icon;
		public float rotationOffset;
		public float uiYOffset;
		public bool dontAffectCamera;
		[Space] [Tooltip("Min/Max values.")]
		public Vector2 randomScale = Vector2.one;
		[Tooltip("If this is checked, the character's weapon reach distance will be multiplied by this value.")]
		public bool scaleAffectsReachRange = true;
		[Tooltip("This multiplies the size of the marker that is based on the bounds of it's mesh renderer.")]
		public float pullMarkerSize = 1;
		[Tooltip("Scale multiplier for the unparryable and pullable hints.")]
		public float hintScaleMultiplier = 1;

		[Space][Tooltip("Set to 0 for no use of Rigidbody.")]
		public float rigidbodyMass = 1;
		public float characterHeight = 1.3f;
		public float characterWidth = 0.3f;
		public Vector3 colliderOffset = Vector3.zero;
		[Tooltip("If set to false, this character will not be spread by other characters.\n -Use this to define characters as large.")]
		public bool canBeSpread = true;
		[Tooltip("If set to false, this character will not spread other character.")]
		public bool canSpreadOthers = true;
		public bool canTriggerCrumblingPlatforms = true;

		[Space]
		[Tooltip("Does this character rotates towards it's target or its always facing one direction. The character will still technically face towards directions but it wont update it's graphic while doing that.")]
		public bool isDirectional = true;
		public float graphicRotationSpeed = 10;
		[Space]
		public HpBarLength hpBarLength = HpBarLength.Normal;
		public enum HpBarLength
		{
			None = 0,
			Normal = 64,
			Big = 100,
			Huge = 260,
		}
		[Space]
		[Tooltip("Positional offset to the hit effect this character emit when taking a hit.")]
		public Vector3 hitEffectOffset = Vector3.zero;

		public OthersModule() { }

		public OthersModule(OthersModule other)
		{
			icon = other.icon;
			randomScale = other.randomScale;
			scaleAffectsReachRange = other.scaleAffectsReachRange;
			pullMarkerSize = other.pullMarkerSize;
			hintScaleMultiplier = other.hintScaleMultiplier;
			rigidbodyMass = other.rigidbodyMass;
			characterHeight = other.characterHeight;
			characterWidth = other.characterWidth;
			colliderOffset = other.colliderOffset;
			canBeSpread = other.canBeSpread;
			canSpreadOthers = other.canSpreadOthers;
			canTriggerCrumblingPlatforms = other.canTriggerCrumblingPlatforms;
			isDirectional = other.isDirectional;
			graphicRotationSpeed = other.graphicRotationSpeed;
			rotationOffset = other.rotationOffset;
			hpBarLength = other.hpBarLength;
			uiYOffset = other.uiYOffset;
			hitEffectOffset = other.hitEffectOffset;
			dontAffectCamera = other.dontAffectCamera;
		}
	}
	//About visual
	public OthersModule othersModule = new OthersModule();
	public ModulePackages modulePackages = new ModulePackages();

	private CharacterHandler characterHandler;

	//------------------------------------Copy------------------------------------
	public Data_Character(Data_Character other)
	{
		characterName = other.characterName;
		characterGraphicHandlerPrefab = other.characterGraphicHandlerPrefab;
		classification = other.classification;
		family = other.family;
		dropTable = other.dropTable;
		itemsGivenInstantly = other.itemsGivenInstantly;
		currencyDropAmount = other.currencyDropAmount;
		huntPointsGiven = other.huntPointsGiven;
		aiStartingState = other.aiStartingState;
		aiParameters = new AIParameters(other.aiParameters);

		combatModule = new CombatModule(other.combatModule);
		originalCombatModule = new CombatModule(other.combatModule);
		movementModule = new MovementModule(other.movementModule);
		originalMovementModule = new MovementModule(other.movementModule);
		soundModule = new SoundModule(other.soundModule);
		originalSoundModule = new SoundModule(other.soundModule);
		othersModule = new OthersModule(other.othersModule);
		originalOthersModule = new OthersModule(other.othersModule);
		modulePackages = new ModulePackages(other.modulePackages);
	}

	//------------------------------------Code------------------------------------
	float weaponPower = 0;
	public void SetWeaponPower(float power)
	{
		weaponPower = power;
	}
	public float getCurrentPhysicalAttackPower
	{
		get
		{
			return combatModule.physicalPower + weaponPower;
		}
	}
	public float getCurrentImpactPower
    {
		get
        {
			// Returns 0 before Init binds a handler or when no weapon is equipped; otherwise it
			// returns the equipped weapon's impactPower alone.
			float final = 0;
			if (characterHandler != null)
            {
				Data_Item_Equipable_Weapon w = characterHandler.getCurrentWeaponEquipped;
				if (w != null)
                {
					final += w.impactPower;
                }
            }
			return final;
		}
    }

	/// <summary>
	/// Must run before hit-point or collider changes. It stores the owner for getCurrentImpactPower
	/// and the collider methods, binds it into combatModule, and fills hit points and poise to
	/// their maximums. It then applies width before height to the capsule.
	/// </summary>
	public void Init(CharacterHandler owner)
	{
		characterHandler = owner;

		combatModule.setCharacter = owner;
		combatModule.currentHitPoints = combatModule.maximumHitPoints;
		combatModule.currentPoisePoints = combatModule.maximumPoisePoints;
		// Width comes before height. With an upright capsule of width 0.3 and height 1.3, the
		// radius step leaves the center alone (0.3 < 0.65), and the height step then sets it to
		// 0.65 up plus colliderOffset.
		SetNewColliderRadius(othersModule.characterWidth);
		SetNewColliderHeight(othersModule.characterHeight);
	}

	#region Collider
	/// <summary>
	/// Sets the radius and stores the width. Direction 1 is Unity's Y axis. An upright capsule's
	/// center moves to the radius only once the radius reaches half the height, when it has become
	/// a sphere resting at the origin. A capsule along X or Z is raised by its radius so it rests
	/// on the origin. colliderOffset is added after either case.
	/// </summary>
	public void SetNewColliderRadius(float newWidth)
	{
		CapsuleCollider cc = characterHandler.getCharacterCollider;
		othersModule.characterWidth = newWidth;

		cc.radius = newWidth;
		if (cc.direction == 1)
		{
			if (newWidth >= othersModule.characterHeight / 2)
			{
				cc.center = Vector3.up * newWidth;
			}
		}
		else
		{
			cc.center = Vector3.up * newWidth;
		}
		cc.center += othersModule.colliderOffset;

		// Disabling and re-enabling removes the collider from the physics scene and adds it back
		// with its new shape; a disabled collider stays disabled.
		if (cc.enabled)
		{
			cc.enabled = false;
			cc.enabled = true;
		}
	}
	/// <summary>
	/// Sets the height and stores it. For an upright capsule, the center goes to half the height
	/// when that is at least the radius (height 1.3 and width 0.3 give 0.65 up); otherwise the
	/// center is left unchanged. Sideways capsules keep their center one radius up. colliderOffset
	/// is then added.
	/// </summary>
	public void SetNewColliderHeight(float newHeight)
	{
		CapsuleCollider cc = characterHandler.getCharacterCollider;
		othersModule.characterHeight = newHeight;

		cc.height = newHeight;
		if (cc.direction == 1)
		{
			if (newHeight / 2 >= othersModule.characterWidth)
			{
				cc.center = Vector3.up * newHeight / 2;
			}
		}
		else
		{
			cc.center = Vector3.up * othersModule.characterWidth;
		}
		cc.center += othersModule.colliderOffset;

		if (cc.enabled)
		{
			cc.enabled = false;
			cc.enabled = true;
		}
	}
	#endregion
}
