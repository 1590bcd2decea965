/*
 * Gathers item-related settings for the GlobalParameters asset: references to specific item
 * assets, upgrade presets with per-step requirements, and weapon scaling, stagger and speed
 * tables. It also holds default icons, the armor dissolve controller and armor stat multipliers.
 * The lookup methods all work the same way: a linear scan over a serialized array that returns the
 * first entry whose key matches. When nothing matches they fall back to a neutral value (null, 0,
 * Color.white or an empty string) instead of throwing. Because ItemParameters is a class,
 * getItemParameters hands every caller the same shared instance held by the asset.
 */
using UnityEngine;

public partial class GlobalParameters
{
    [System.Serializable]
    public class ItemParameters
    {
        [SerializeField]
        Data_Item advancedHuntPointItem;
        public Data_Item getAdvancedHuntPointItem
        {
            get
            {
                return advancedHuntPointItem;
            }
        }
        [SerializeField]
        Data_Item refundPointItem;
        public Data_Item getRefundPointItem
        {
            get
            {
                return refundPointItem;
            }
        }

        [SerializeField]
        Data_Item lantern_combustion;
        public Data_Item getLantern_combustion
        {
            get
            {
                return lantern_combustion;
            }
        }
        [SerializeField]
        Data_Item lantern_projectileBurst;
        public Data_Item getLantern_projectileBurst
        {
            get
            {
                return lantern_projectileBurst;
            }
        }
        [SerializeField]
        Data_Item lantern_talentBuffer;
        public Data_Item getLantern_talentBuffer
        {
            get
            {
                return lantern_talentBuffer;
            }
        }

        /// <summary>
        /// Read only by GetUpgradePreset and GetPresetUpgradesCount. If two entries share a preset
        /// type, the first in array order wins and the later one is never reached.
        /// </summary>
        [Space]
        [SerializeField]
        UpgradePresetData[] upgradePresetDatas;

        [Space]
        [SerializeField, Tooltip("In how much percent the power of the item will increase per upgrade?")]
        float itemUpgradeBonus = .1f;
        public float getItemUpgradeBonus
        {
            get
            {
                return itemUpgradeBonus;
            }
        }
        [SerializeField, Tooltip("In how much percent the power of the lantern will increase per upgrade?")]
        float lanternUpgradeBonus = .22f;
        public float lanternLanternUpgradeBonus
        {
            get
            {
                return lanternUpgradeBonus;
            }
        }

        /// <summary>
        /// One preset per UpgradePresetType. Its upgradeRequirements array is ordered by upgrade
        /// step, and its Length is the number of upgrades the preset allows, as returned by
        /// GetPresetUpgradesCount.
        /// </summary>
        [System.Serializable]
        public class UpgradePresetData
        {
            [SerializeField]
            UpgradePresetType presetType = UpgradePresetType.Normal;
            public UpgradePresetType getPresetType
            {
                get
                {
                    return presetType;
                }
            }

            [System.Serializable]
            public class UpgradeRequirements
            {
                /// <summary>
                /// requiredMass and requiredItems describe one upgrade step. They are public
                /// mutable fields, so anything holding the preset can change them on the shared
                /// asset data.
                /// </summary>
                public int requiredMass;
                [System.Serializable]
                public struct ItemRequirement
                {
                    public Data_Item item;
                    public int amount;
                }
                public ItemRequirement[] requiredItems;
            }
            [SerializeField]
            UpgradeRequirements[] upgradeRequirements = new UpgradeRequirements[0];
            public UpgradeRequirements[] getUpgradeRequirements
            {
                get
                {
                    return upgradeRequirements;
                }
            }
        }
        /// <summary>
        /// None is the sentinel value: both preset lookups return null or 0 for it immediately,
        /// without scanning the array.
        /// </summary>
        public enum UpgradePresetType
        {
            None,
            Normal,
            Special,
        }

        [Space]
        [SerializeField]
        WeaponScalingData[] weaponScalingDatas;
        [System.Serializable]
        public struct WeaponScalingData
        {
            [SerializeField]
            ScalingFactor factorType;
            public ScalingFactor getFactorType
            {
                get
                {
                    return factorType;
                }
            }
            [SerializeField]
            float factorAmount;
            public float getFactorAmount
            {
                get
                {
                    return factorAmount;
                }
            }
            [SerializeField]
            Color factorColor;
            public Color getFactorColor
            {
                get
                {
                    return factorColor;
                }
            }
        }
        /// <summary>
        /// The explicit integer values of this enum are not what GetScalingFactorValue returns.
        /// That method returns the factorAmount configured in weaponScalingDatas, so editing the
        /// table changes results while the enum values stay the same.
        /// </summary>
        public enum ScalingFactor
        {
            S = 65,
            A = 45,
            B = 30,
            C = 20,
            D = 10,
            E = 5,
            NONE = 0,
        }
        [Space]
        [SerializeField]
        WeaponTypesStagger[] weaponTypesStagger;
        /// <summary>
        /// Members have implicit values counting up from Default = 0, and Unity stores enum fields
        /// by their integer value. Inserting a member anywhere but the end would therefore shift
        /// what existing serialized entries refer to.
        /// </summary>
        public enum WeaponTypeEnum
        {
            Default,
            Club,
            DualDaggers,
            DualSwords,
            Fists,
            Glaive,
            Greatsword,
            Mace,
            Axe,
            GreatAxe,
            Scythe,
            Spear,
            Sword,
            Whip,
            Lantern,
            LesserClub,
        }
        /// <summary>
        /// Private struct, so the stagger table is only reachable through getWeaponStaggerPower.
        /// </summary>
        [System.Serializable]
        struct WeaponTypesStagger
        {
            public WeaponTypeEnum weaponType;
            public float staggerPower;
        }

        [SerializeField]
        WeaponSpeedTerms[] weaponSpeedTerms;
        [System.Serializable]
        struct WeaponSpeedTerms
        {
            public Data_Item_Equipable_Weapon.WeaponSpeed weaponSpeed;
            /// <summary>
            /// TermsPopup makes the inspector offer I2 Localization term names. speedTerm is
            /// therefore a term key, not display text, and getWeaponSpeedText translates it.
            /// </summary>
            [I2.Loc.TermsPopup]
            public string speedTerm;
        }

        [Space]
        [SerializeField]
        Data_Item referenceAlluringOre;
        public Data_Item getReferenceAlluringOre
        {
            get
            {
                return referenceAlluringOre;
            }
        }

        [Space(20)]
        [SerializeField]
        Sprite defaultItemIcon;
        public Sprite getDefaultItemIcon
        {
            get
            {
                return defaultItemIcon;
            }
        }
        [SerializeField]
        Sprite defaultCategoryIcon;
        public Sprite getDefaultCategoryIcon
        {
            get
            {
                return defaultCategoryIcon;
            }
        }
        /// <summary>
        /// Unlike its neighbours, this is a plain internal field without [SerializeField]. It is
        /// not filled in from the asset and holds only what code assigns at runtime, null
        /// otherwise.
        /// </summary>
        internal Sprite getDefaultConsumableSlotIcon;

        [Space(20)]
        [SerializeField]
        RuntimeAnimatorController armorDissolveController;
        public RuntimeAnimatorController getArmorDissolveController
        {
            get
            {
                return armorDissolveController;
            }
        }

        /// <summary>
        /// With the defaults of .5, .3 and .2, the chest, legs and hands multipliers add up to 1.0.
        /// Nothing enforces that sum, and the getters return the stored values as they are.
        /// </summary>
        [Space]
        [SerializeField]
        float armorStats_valueMultiplier_chest = .5f;
        public float getArmorStats_valueMultiplier_chest
        {
            get
            {
                return armorStats_valueMultiplier_chest;
            }
        }
        [SerializeField]
        float armorStats_valueMultiplier_legs = .3f;
        public float getArmorStats_valueMultiplier_legs
        {
            get
            {
                return armorStats_valueMultiplier_legs;
            }
        }
        [SerializeField]
        float armorStats_valueMultiplier_hands = .2f;
        public float getArmorStats_valueMultiplier_hands
        {
            get
            {
                return armorStats_valueMultiplier_hands;
            }
        }

        /// <summary>
        /// Returns the shared preset object itself, so changes made through it affect every later
        /// caller. The result is null both for None and for a type with no entry, so callers must
        /// null-check it.
        /// </summary>
        public UpgradePresetData GetUpgradePreset(UpgradePresetType type)
        {
            if (type == UpgradePresetType.None)
            {
                return null;
            }
            foreach (UpgradePresetData current in upgradePresetDatas)
            {
                if (current.getPresetType == type)
                {
                    return current;
                }
            }
            return null;
        }
        /// <summary>
        /// Counts the upgrade steps of a preset. For example, a Special preset with three
        /// requirement entries returns 3. None, a missing preset and a preset with an empty
        /// requirements array all return 0, so the result cannot tell these cases apart.
        /// </summary>
        public int GetPresetUpgradesCount(UpgradePresetType type)
        {
            if (type == UpgradePresetType.None)
            {
                return 0;
            }
            foreach (UpgradePresetData current in upgradePresetDatas)
            {
                if (current.getPresetType == type)
                {
                    return current.getUpgradeRequirements.Length;
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns factorAmount from the first weaponScalingDatas entry whose type matches. An
        /// unlisted factor, NONE included, yields 0f.
        /// </summary>
        public float GetScalingFactorValue(ScalingFactor factorType)
        {
            foreach (WeaponScalingData current in weaponScalingDatas)
            {
                if (current.getFactorType == factorType)
                {
                    return current.getFactorAmount;
                }
            }
            return 0f;
        }
        /// <summary>
        /// Falls back to Color.white when no entry matches, so unconfigured factors still get a
        /// visible colour.
        /// </summary>
        public Color GetScalingFactorColor(ScalingFactor factorType)
        {
            foreach (WeaponScalingData current in weaponScalingDatas)
            {
                if (current.getFactorType == factorType)
                {
                    return current.getFactorColor;
                }
            }
            return Color.white;
        }
        /// <summary>
        /// Weapon types missing from weaponTypesStagger, Default included unless it is listed, get
        /// a stagger power of 0f.
        /// </summary>
        public float getWeaponStaggerPower(WeaponTypeEnum weaponType)
        {
            foreach (WeaponTypesStagger current in weaponTypesStagger)
            {
                if (current.weaponType == weaponType)
                {
                    return current.staggerPower;
                }
            }
            return 0f;
        }
        /// <summary>
        /// The term is translated at call time through LocalizationManager.GetTranslation, so the
        /// text follows the currently selected language. It returns "" if no entry matches the
        /// speed.
        /// </summary>
        public string getWeaponSpeedText(Data_Item_Equipable_Weapon.WeaponSpeed weaponSpeed)
        {
            foreach (WeaponSpeedTerms current in weaponSpeedTerms)
            {
                if (current.weaponSpeed == weaponSpeed)
                {
                    return I2.Loc.LocalizationManager.GetTranslation(current.speedTerm);
                }
            }
            return "";
        }
    }
}
