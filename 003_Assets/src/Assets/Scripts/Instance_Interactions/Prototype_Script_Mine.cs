/*
 * A destructible deposit that loses health from hits. When health reaches zero or below, it spawns
 * shard prefabs, shows its break effect, writes a Disabled flag to its Syncer and deactivates
 * itself. TakeHit subtracts hit power and calls Kill before raising onTakeDamage, so the damage
 * event still fires on the killing hit, after onDestroy.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Prototype_Script_Mine
/// 
/// Script for a deposit that takes damage and spawns mine shards once it is destroyed.
/// </summary>
public class Prototype_Script_Mine : MonoBehaviour, IHitable
{
    [SpaceAttribute]
    [SerializeField, Tooltip("Amount of damage required to destroy this deposit.")] protected float hp = 30f;
    [SerializeField, Tooltip("Number of shards dropped by this rdeposit.")] private int shardsToDrop = 3;
    [SerializeField] private GameObject[] shards;

    [SerializeField, Tooltip("VFX to play when this deposit is destroyed (should be part of the prefab, turned off by default)")]
    private GameObject vfx;

    public UnityEvent onTakeDamage;
    public UnityEvent onDestroy;

    public Transform GetHitableTransform => transform;
    private Syncer syncer;

    private void Start()
    {
        syncer = GetComponent<Syncer>();
    }

    public virtual void Kill()
    {
        for (int i = 0; i < shardsToDrop; i++)
        {
            // Each shard is picked at random from the array, so the same prefab can repeat. With
            // integer arguments, Random.Range gives a sideways impulse from -4 to 3, and the
            // upward impulse is 4.5 to 6.
            GameObject shard = Instantiate(shards[Random.Range(0, shards.Length)], transform.position, Quaternion.identity);
            shard.GetComponent<Rigidbody>().AddForce(Random.Range(-4, 4), Random.Range(4.5f, 6f), 0, ForceMode.Impulse);
            shard.GetComponent<Rigidbody>().AddTorque(Vector3.right * 2, ForceMode.Impulse);
        }

        vfx.SetActive(true);
        vfx.transform.position = transform.position - Vector3.forward * 0.5f;
        vfx.GetComponent<ParticleSystem>().Play(true);
        syncer.SetFlagValue("Disabled");
        gameObject.SetActive(false);
        onDestroy.Invoke();
    }

    public void TakeHeal(float healAmount)
    {

    }

    public virtual void TakeHit(HitParameters hitParameters)
    {
        hp -= hitParameters.hitPower;
        if (hp <= 0)
        {
            Kill();
        }
        onTakeDamage.Invoke();
    }
}
