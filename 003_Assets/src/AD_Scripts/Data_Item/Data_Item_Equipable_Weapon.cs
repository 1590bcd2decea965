/*
 * Weapon asset: combat numbers, animation and visual settings, attribute scaling with rank
 * requirements, and the main and secondary action lists the wielder can perform. Stagger power is
 * looked up from the global item parameters by weapon type. It is cached in a field that is reset
 * whenever the asset is edited. hasAttributesRequired compares each scaling entry's requirement
 * with the attribute's current rank, and canBeEquipped in the equippable base consults it.
 */
using UnityEngine;

public class Data_Item_Equipable_Weapon : Data_Item_Equipable {

    #region Getters
    public override Category getCategory { get { return Category.Weapon; } }
    public override string getItemType { get { return "Weapon"; } }
    bool isPlayerUseableItem { get { return getIsPlayerUseableItem; } }
    public CharacterScript_Character_IdleJointRotator.RotationPresets getRotationPreset { get { return rotationPreset; }}
    public PowerType getPowerType { get { return powerType; } }
    public GlobalParameters.ItemParameters.WeaponTypeEnum getWeaponType { get { return weaponType; } }
    public bool getIsMelee { get { return isMelee; } }

    /// <summary>
    /// Editor validation clears the cached stagger value, so a changed weaponType is looked up
    /// again on the next read.
    /// </summary>
    private void OnValidate() { newStaggerPower = -1; }

    /// <summary>
    /// Fills newStaggerPower lazily. While it holds the -1 sentinel, the value is fetched by
    /// weaponType from the global parameters; later reads return the cached number.
    /// </summary>
    public float getStaggerPower { 
        get {
            if (newStaggerPower == -1) newStaggerPower = GlobalParameters.instance.getItemParameters.getWeaponStaggerPower(weaponType);
            return newStaggerPower;
        } 
    }
    #region GraphcisStuct

    /// <summary>
    /// Pairs a prefab with the name of the socket it attaches to; a weapon can list several of
    /// these.
    /// </summary>
    [System.Serializable]
    public struct WeaponGraphics
    {
        public GameObject graphicPrefab;
        public string graphicSocketName;

        public WeaponGraphics(GameObject graphic, string socket)
        {
            graphicPrefab = graphic;
            graphicSocketName = socket;
        }
    }
    public WeaponGraphics[] weaponGraphics;
    #endregion
    public WeaponSpeed getWeaponSpeed { get { return weaponSpeed; } }

    #region Scaling
    /// <summary>
    /// One scaling entry: the attribute, its scaling factor, and the minimum rank of that attribute
    /// the weapon requires.
    /// </summary>
    [System.Serializable]
    public struct AttributeScaling {

        [SerializeField]
        Data_Attribute attribute;
        [SerializeField]
        GlobalParameters.ItemParameters.ScalingFactor scalingFactor;
        [SerializeField]
        int requirement;

        #region Getters
        public Data_Attribute getAttribute { get { return attribute; } }
        public GlobalParameters.ItemParameters.ScalingFactor getScalingFactor { get { return scalingFactor; } }
        public int getRequirement { get { return requirement; } }
        #endregion

    }
    #endregion

    #region Declarations
    [Space]
    [SerializeField]
    CharacterScript_Character_IdleJointRotator.RotationPresets rotationPreset;
    [SerializeField]
    PowerType powerType;
    [Space]
    [SerializeField]
    GlobalParameters.ItemParameters.WeaponTypeEnum weaponType;
    [SerializeField]
    bool isMelee = true;
    /// <summary>
    /// -1 marks the stagger cache as empty. The field is not serialized, since it is neither public
    /// nor marked SerializeField.
    /// </summary>
    float newStaggerPower = -1;

    [Space]
    [Tooltip("General power of the weapon. Defines the basis of damage or the percentage amount of resonance bonus given.")]
    public float weaponPower = 10;
    [Tooltip("Attack range of the weapon, in meters. This is used by the AutoHitFront mechanic and AI calculations.")]
    public float reachRange = 2;
    [Tooltip("Knockback \"power\" of the weapon's attack.")]
    public float impactPower = 1;
    [Tooltip("Animation speed multiplier.")]
    public float speedMultiplier = 1;
    [Tooltip("Actions stamina cost multiplier.")]
    public float staminaCostMultiplier = 1;

    [Space]
    [SerializeField]
    [Tooltip("This is for visual purposes only. No gameplay influence what so ever.")]
    WeaponSpeed weaponSpeed;

    [Space]
    [Tooltip("This is used to simply measure the 'weight' of the weapon.\nExample: The Bomber head will recieve bigger impact from weapons flagged as heavy.")]
    public bool isHeavy;
    [Tooltip("This sets the float field of the wielding character animator's Weapon Phase to the value.\nUse it in animation blend trees to play a different attack animation using the same state.")]
    public float weaponPhase;

    [Space]
    [SerializeField]
    [Tooltip("Used for weapons that use the same animation events but want to apply different effects like the lanterns.")]
    Profile_ModifierEffect defaultModifierEffect;
    [SerializeField] [Tooltip("Default Modifier Effect duration.")]
    float baseModifierEffectDuration = 10;

    [Space]
    public ActionData[] actionData_main;
    public ActionData[] actionData_second;
    [SerializeField]
    public AttributeScaling[] attributeScaling;
    #endregion

    public float getBaseModifierEffectDuration { get { return baseModifierEffectDuration; } }
    /// <summary>
    /// Returns false at the first entry whose requirement exceeds the attribute's current rank, and
    /// a rank equal to the requirement passes. For example, requirement 12 fails at rank 10 and
    /// passes at rank 12. A null or empty scaling array always passes.
    /// </summary>
    public bool hasAttributesRequired{
        get {
            if(attributeScaling != null && attributeScaling.Length != 0) {
                foreach(AttributeScaling attribute in attributeScaling) {

                    if(attribute.getRequirement > attribute.getAttribute.GetCurrentRank) return false;
                }
            }
            return true; }
    }
    public Profile_ModifierEffect getDefaultModifierEffect { get { return defaultModifierEffect; } }
    #endregion

    #region Action Data
    /// <summary>
    /// One entry of the main or secondary action list: the action to run, whether it is enabled,
    /// its priority, whether it needs direction input, and the flag strings it requires and
    /// provides.
    /// </summary>
    [System.Serializable]
    public class ActionData {
        [Space]
        public Data_Character_Action action;

        [Tooltip("For conveniences only.")]
        public string header = "Attack";
        public bool enabled = true;

        [Space]
        public int actionPriority;
        [Tooltip("Define this if you want to execute a different action per direction input by the player.")]
        public RequiredDirectionInput requiresDirectionInput;

        [Space]
        public string[] requiredActionFlags;
        public string[] providedActionFlags;

        /// <summary>
        /// Explicit values 0 and 1 keep stored assets mapped to the same members if the members are
        /// reordered.
        /// </summary>
        public enum RequiredDirectionInput {
            NotRequired = 0,
            Required = 1
        }
    }

    #endregion

    public enum PowerType {
        Damage,
        ResonanceBonus
    }

    public enum WeaponSpeed {
        VerySlow,
        Slow,
        Medium,
        Fast,
        VeryFast,
    }
}
