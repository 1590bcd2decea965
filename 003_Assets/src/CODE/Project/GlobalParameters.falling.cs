/*
 * Holds the fall and mid-air tuning values that designers set in the inspector on the
 * GlobalParameters asset. It covers three tiers of player fall damage (each a height paired with a
 * damage amount), a reforming fall with its own damage and an automatic-reform distance,
 * air-freeze distances, and enemy fall thresholds. Every value is a private serialized float with
 * a read-only property that returns it unchanged, so the numbers can only change through the
 * inspector or serialization. Nothing here compares a fall against them; the struct only stores
 * them for whoever reads it from GlobalParameters.
 */
using UnityEngine;

public partial class GlobalParameters
{
    /// <summary>
    /// [System.Serializable] lets Unity store this struct's private [SerializeField] fields inside
    /// the GlobalParameters asset. Because it is a struct, getFallingParameters returns a copy, but
    /// the fields have getters only, so a copy cannot be edited anyway.
    /// </summary>
    [System.Serializable]
    public struct FallingParameters
    {
        /// <summary>
        /// The three height fields and their damage amounts are returned exactly as entered. No
        /// ordering between the tiers (height, height2, height3) and no range is enforced here, so
        /// zero or negative values pass straight through to callers.
        /// </summary>
        [SerializeField, Tooltip("Use this to control the height a character needs to fall to take damage. Non-player characters will die instantly.")]
        float criticalFall_damagingHeight;
        public float getCriticalFall_damagingHeight
        {
            get
            {
                return criticalFall_damagingHeight;
            }
        }
        [SerializeField, Tooltip("The amount of damage done to the player from a damaging fall.")]
        float criticalFall_damageHeight_damageAmount;
        public float getCriticalFall_damageHeight_damageAmount
        {
            get
            {
                return criticalFall_damageHeight_damageAmount;
            }
        }

        [Space]
        [SerializeField, Tooltip("Use this to control the height a character needs to fall to take damage. Non-player characters will die instantly.")]
        float criticalFall_damagingHeight2;
        public float getCriticalFall_damagingHeight2
        {
            get
            {
                return criticalFall_damagingHeight2;
            }
        }
        [SerializeField, Tooltip("The amount of damage done to the player from a damaging fall (higher distance).")]
        float criticalFall_damageHeight2_damageAmount;
        public float getCriticalFall_damageHeight2_damageAmount
        {
            get
            {
                return criticalFall_damageHeight2_damageAmount;
            }
        }

        [Space]
        [SerializeField, Tooltip("Use this to control the height a character needs to fall to take damage. Non-player characters will die instantly.")]
        float criticalFall_damagingHeight3;
        public float getCriticalFall_damagingHeight3
        {
            get
            {
                return criticalFall_damagingHeight3;
            }
        }
        [SerializeField, Tooltip("The amount of damage done to the player from a damaging fall (even higher distance).")]
        float criticalFall_damageHeight3_damageAmount;
        public float getCriticalFall_damageHeight3_damageAmount
        {
            get
            {
                return criticalFall_damageHeight3_damageAmount;
            }
        }

        /// <summary>
        /// [Space(20)] and [Space] only add gaps between groups in the inspector; they change
        /// neither the stored values nor the serialized layout.
        /// </summary>
        [Space(20)]
        [SerializeField, Tooltip("Use this to control the height the player needs to fall to reform.")]
        float criticalFall_reformingHeight;
        public float getCriticalFall_reformingHeight
        {
            get
            {
                return criticalFall_reformingHeight;
            }
        }
        [SerializeField, Tooltip("The amount of damage done to the player from a reforming fall.")]
        float criticalFall_reformingHeight_damageAmount;
        public float getCriticalFall_reformingHeight_damageAmount
        {
            get
            {
                return criticalFall_reformingHeight_damageAmount;
            }
        }
        [SerializeField, Tooltip("After how much height will the player automatically reform?")]
        float criticalFall_autoReformFromDistance;
        public float getCriticalFall_autoReformFromDistance
        {
            get
            {
                return criticalFall_autoReformFromDistance;
            }
        }

        /// <summary>
        /// The three air-freeze distances share one tooltip text but are separate values, each read
        /// through its own getter, so changing one never changes the others.
        /// </summary>
        [Space]
        [SerializeField, Tooltip("How far can the player get from his air-enter-point before his weapon actions wont stop him mid air?")]
        float maxAirFreezeDistance_action;
        public float getMaxAirFreezeDistance_action
        {
            get
            {
                return maxAirFreezeDistance_action;
            }
        }
        [SerializeField, Tooltip("How far can the player get from his air-enter-point before his weapon actions wont stop him mid air?")]
        float maxAirFreezeDistance_actionExtension;
        public float getMaxAirFreezeDistance_actionExtension
        {
            get
            {
                return maxAirFreezeDistance_actionExtension;
            }
        }
        [SerializeField, Tooltip("How far can the player get from his air-enter-point before his weapon actions wont stop him mid air?")]
        float maxAirFreezeDistance_dash;
        public float getMaxAirFreezeDistance_dash
        {
            get
            {
                return maxAirFreezeDistance_dash;
            }
        }

        /// <summary>
        /// enemyFallDistanceToDamage and enemyFallDistanceToKill carry no tooltip. Like every field
        /// in this struct they default to 0 when the asset leaves them unset, and no relation
        /// between the two distances is checked here.
        /// </summary>
        [Space(20)]
        [SerializeField]
        float enemyFallDistanceToDamage;
        public float getEnemyFallDistanceToDamage
        {
            get
            {
                return enemyFallDistanceToDamage;
            }
        }
        [SerializeField, Tooltip("Use this to control how much damage enemies falling will take.")]
        float enemyFallDamageAmount;
        public float getEnemyFallDamageAmount
        {
            get
            {
                return enemyFallDamageAmount;
            }
        }
        [SerializeField]
        float enemyFallDistanceToKill;
        public float getEnemyFallDistanceToKill
        {
            get
            {
                return enemyFallDistanceToKill;
            }
        }
    }
}
