/*
 * Applies a consumable's restores when its animation event fires. Breath goes to the player's
 * attributes handler and also spawns shard pickups that fly out from a hand socket. Stamina and
 * hit points are given as fractions of their maxima. A combat effect and a controller vibration
 * finish the use.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Items/Consumable/Shatter Shard (Breath)")]
public class Data_AnimationEvent_Special_Consumable_ShatterShard : Data_AnimationEvent_Special
{
    [SerializeField] float breathPointsAmount = 1;
    [SerializeField] float velocityBurst = 10;
    [SerializeField]
    [Tooltip("The point where shards will be created at.")]
    CharacterGraphicHandler.CommonSocketNames graphicSocket = CharacterGraphicHandler.CommonSocketNames.HandLeft;

    [SerializeField][Range(0, 1)][Tooltip("Percentage of the maximum.")] float hitPointsAmount;
    [SerializeField][Range(0, 1)][Tooltip("Percentage of the maximum.")] float staminaAmount;
    [Space]
    [SerializeField] int breathGraphicsAmount;
    [Space]
    [SerializeField] [Tooltip("Shard prefab")] GameObject shatters;
    [SerializeField] Profile_CombatEffect shatterCEP;

    public CharacterGraphicHandler.CommonSocketNames getGraphicSocket { get { return graphicSocket; } }
    bool givesBreath { get { return breathPointsAmount > 0f; } }

    public override void Execute(CharacterHandler caster)
    {
        // Breath and the shard visuals only happen when breathPointsAmount is above zero. A
        // breathGraphicsAmount of 0 adds breath but spawns no shards.
        if (givesBreath)
        {
            Character_CustomModule_PlayerAttributesHandler.instance.breath += breathPointsAmount;
            GameObject[] created = new GameObject[breathGraphicsAmount];

            Vector3 creationPos = caster.transform.position;
            // Falls back to the caster's position when the socket has no transform.
            Transform socketTr = caster.getGraphicHandler.GetGraphicSocket(graphicSocket).getSocketTransform;
            if (socketTr != null)
                creationPos = socketTr.position;


            for (int i = 0; i < breathGraphicsAmount; i++)
            {
                created[i] = Instantiate(shatters, creationPos, Quaternion.identity);
                created[i].transform.parent = EffectHandler.instance.transform;
                // Random direction within x ±0.5, y 0.2 to 0.4, z ±0.9, scaled by velocityBurst.
                // With 10, the upward part is 2 to 4.
                Vector3 launchForce = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0.2f, 0.4f), Random.Range(-0.9f, 0.9f)) * velocityBurst;

                created[i].GetComponent<Gameplay_CurrencyDrop>().Launch(launchForce);
            }
        }

        // Stamina is a fraction of the maximum and is applied with no regeneration delay. It is
        // added to the player's handler, not the caster's.
        if (staminaAmount > 0f) Character_CustomModule_PlayerAttributesHandler.instance.AdjustStamina(staminaAmount * Character_CustomModule_PlayerAttributesHandler.instance.getMaximumStaminaPoints, Character_CustomModule_PlayerAttributesHandler.RegenerationDelay.None);

        // With hitPointsAmount 0.25 and 200 maximum hit points, the caster is healed 50.
        if (hitPointsAmount > 0f)
            caster.TakeHeal(hitPointsAmount * caster.getCharacterData.maximumHitPoints);

        if (shatterCEP != null)
        {
            EffectHandler.instance.PlayCharacterCombatEffect(shatterCEP, caster);
        }

        // Vibrates on every use, whatever was restored.
        ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.Crush_Consumable);
    }
}
