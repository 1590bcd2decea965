/*
 * Registers itself as the static instance and spawns a drain effect parented to the owner. Each
 * frame while the owner is grounded, it calls Drain on every listed drainable closer than
 * drainRadius.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Player/Currency Draining")]
public class Character_CustomModule_Player_CurrencyDraining : Character_CustomModule
{
    public static Character_CustomModule_Player_CurrencyDraining instance;

    /// <summary>
    /// Only read here; nothing in this class adds to it.
    /// </summary>
    public List<Gameplay_Drainable> drainables = new List<Gameplay_Drainable>();

    [SerializeField]
    private float drainSpeed = 1.1f;
    [SerializeField]
    private float drainRadius = 2f;

    [SerializeField]
    private GameObject drainEffectPrefab;
    private Transform drainEffectCarrier;
    private ParticleSystem[] drainEffectParticles;

    public float getDrainSpeed { get { return drainSpeed; } }
    public Transform getDrainEffectCarrier { get { return drainEffectCarrier; } }
    public ParticleSystem[] getDrainEffectParticles { get { return drainEffectParticles; } }

    protected override void Start()
    {
        instance = this;

        GameObject drainEffect = GameObject.Instantiate(drainEffectPrefab, _transform.position, Quaternion.identity);
        drainEffect.transform.parent = _transform;
        drainEffectCarrier = drainEffect.transform;
        // Only active child particle systems are collected, since includeInactive is false.
        drainEffectParticles = drainEffect.GetComponentsInChildren<ParticleSystem>(false);
    }




    public override void Update()
    {
        if (_owner.onGround && drainables.Count > 0)
        {
            for (int i = 0; i < drainables.Count; i++)
            {
                if (Vector2.Distance(_transform.position, drainables[i].transform.position) < drainRadius)
                {
                    // When Drain returns true the index steps back, so if the drainable left the
                    // list, the item that shifted into its slot is not skipped.
                    if (drainables[i].Drain())
                    {
                        i--;
                    }
                }
            }
        }
    }
}
