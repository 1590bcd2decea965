/*
 * Activate costs the owner a share of its maximum hit points as a self-inflicted hit. If the owner
 * survives, it then grants a timed buff and plays a combat effect.
 */
using System.Collections;
using UnityEngine;

public class Gameplay_Item_PryingSickle : MonoBehaviour
{
    [SerializeField] private float specialHpCost = 0.2f;
    [SerializeField] private int specialBuffDuration = 30;
    [SerializeField] private Profile_ModifierEffect specialBuffTME;
    [SerializeField] private Profile_CombatEffect specialEffect;

    private WeaponGraphicHandler graphicHandler;
    private CharacterHandler owner;

    private void Start()
    {
        graphicHandler = GetComponent<WeaponGraphicHandler>();
        StartCoroutine(Init());
    }
    private IEnumerator Init()
    {
        while (graphicHandler.getCharacterHandler == null)
            yield return null;

        owner = graphicHandler.getCharacterHandler;
    }

    public void Activate()
    {
        if (specialHpCost > 0f)
        {
            // The cost is maximumHitPoints * specialHpCost, e.g. 200 * 0.2 = 40, dealt as a hit
            // whose hitter is the owner itself.
            owner.TakeHit(new HitParameters(
                  new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, owner.getCharacterData.maximumHitPoints * specialHpCost),
                  new HitParametersConstructorArg(HitParametersConstructorEnum.Hitter, owner)));
        }
        // A cost that kills the owner cancels the buff and the effect.
        if (!owner.getIsAlive)
            return;

        owner.getModifierHandler.ApplyTimedModifier(specialBuffTME, specialBuffDuration, 0f, 1);
        owner.getGraphicHandler.CombatEffect(specialEffect);
    }
}
