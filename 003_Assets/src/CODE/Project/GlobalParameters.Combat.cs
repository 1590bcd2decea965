/*
 * Holds combat tuning values edited in the Unity inspector: three prefab references, a
 * healing-shard drop amount pair, a dash-block duration, a stamina cost multiplier and a heavy-hit
 * threshold. Each private serialized field is exposed read-only through its matching get-prefixed
 * property, and IsMatchingHeavyHitEffectThreshold tests an amount against the threshold.
 */
using UnityEngine;

public partial class GlobalParameters
{
    /// <summary>
    /// Serializable lets Unity save and edit these fields as part of whatever object holds an
    /// instance.
    /// </summary>
    [System.Serializable]
    public class CombatParameters
    {
        [SerializeField]
        GameObject healingShardsPrefab;
        public GameObject getHealingShardsPrefab
        {
            get
            {
                return healingShardsPrefab;
            }
        }
        [SerializeField]
        GameObject currencyShardPrefab;
        public GameObject getCurrencyShardPrefab
        {
            get
            {
                return currencyShardPrefab;
            }
        }
        [SerializeField]
        GameObject huntPointPrefab;
        public GameObject getHuntPointPrefab
        {
            get
            {
                return huntPointPrefab;
            }
        }

        [Header("Healing Shards Configs")]
        [SerializeField]
        Vector2 defaultHealingShardsDropAmount = new Vector2(2f, 5f);
        public Vector2 getDefaultHealingShardsDropAmount
        {
            get
            {
                return defaultHealingShardsDropAmount;
            }
        }

        [Space]
        [Header("Others")]
        [SerializeField]
        float blockDashFromAnimationEventDuration = .4f;
        public float getBlockDashFromAnimationEventDuration
        {
            get
            {
                return blockDashFromAnimationEventDuration;
            }
        }
        [SerializeField]
        float actionStaminaCostMultiplier = 1;
        public float getActionStaminaCostMultiplier
        {
            get
            {
                return actionStaminaCostMultiplier;
            }
        }
        [SerializeField]
        float heavyHitEffectThreshold = .1f;
        public float getHeavyHitEffectThreshold
        {
            get
            {
                return heavyHitEffectThreshold;
            }
        }
        /// <summary>
        /// The comparison is inclusive: with the default 0.1, an amount of exactly 0.1 returns
        /// true, while 0.09 returns false.
        /// </summary>
        public bool IsMatchingHeavyHitEffectThreshold(float amount)
        {
            return amount >= getHeavyHitEffectThreshold;
        }
    }
}
