/*
 * Shows the vessel dropped at the player's death point, read from shared general data, and lets
 * the player collect it by hitting it. A hit from the player character hides the vessel, clears
 * the active flag, plays pickup effects and starts a delayed heal. After healDelay, that heal
 * restores a fraction of maximum hit points and returns part of the stored ardor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gameplay_Player_DroppedCurrency : Volume_Base, IHitable
{
    
    public static Gameplay_Player_DroppedCurrency instance;
    
    new public Transform GetHitableTransform => transform;

    [SerializeField] private Data_Talent fullArdorReturnTalent;

    [Space,SerializeField] private ParticleSystem psOnEnabled;
    [SerializeField] private ParticleSystem psOnPick;

    [SerializeField] private GameObject vesselGameObject;
    
    [Space,SerializeField] private EffectHandler.CommonSoundData destroySound;

    [SerializeField] private float healAmount = 0.3f;
    
    [SerializeField] private float healDelay = 0.5f;
    
    private Collider col;
    
    private void Start()
    {
        instance = this;
        col = GetComponent<Collider>();

        UpdateDroppedCurrency();
    }

    public void UpdateDroppedCurrency()
    {
        if (!SyncHandler.getGeneralData.deadVessel_isActive)
        {
            // It only hides when the collider is still on, so repeated calls with no active vessel
            // change nothing.
            if (col.enabled)
            {
                col.enabled = false;
                vesselGameObject.SetActive(false);
            }
            return;
        }

        transform.position= SyncHandler.getGeneralData.deadVessel_point;
        col.enabled = true;
        vesselGameObject.SetActive(true);
        psOnEnabled.Play();
    }
    
    public void TakeHit(HitParameters hitParameters)
    {
        if(hitParameters.hitter != Character_CustomModule_PlayerController.playerCharacter) return;
        
        vesselGameObject.SetActive(false);
        
        
        SyncHandler.getGeneralData.deadVessel_isActive = false;
        
        psOnEnabled.Stop();
        psOnPick.Play();
        col.enabled = false;
        EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, destroySound);
        
        // Started on GameHandler's instance, so the coroutine's lifetime is tied to that object
        // rather than to this one.
        GameHandler.instance.StartCoroutine(HealDelay());
    }

    private IEnumerator HealDelay()
    {
        // healAmount is a fraction of maximum hit points: with 100 max HP and the default 0.3,
        // both the predicted and the final heal are 30.
        var amount = Character_CustomModule_PlayerController.playerCharacter.getCharacterData.maximumHitPoints * healAmount;
        // The same key pairs the predicted heal shown on the HUD with its removal once the heal
        // lands.
        UI_PlayerHud.instance.SetPredictedHeal("Vessel Heal", amount);
        
        yield return new WaitForSeconds(healDelay);

        Character_CustomModule_PlayerController.playerCharacter.TakeHeal(amount,true);
        var talent = PlayerData_Talents.instance.IsTalentAquired(fullArdorReturnTalent);
        // Without the talent only half the stored ardor comes back, truncated: 25 stored gives
        // (int)12.5 = 12, while with the talent all 25 return.
        Character_CustomModule_PlayerAttributesHandler.instance.ardor += 
            (int)(SyncHandler.getGeneralData.deadVessel_ardorAmount * (talent ? 1f : 0.5f));
        
        UI_PlayerHud.instance.RemovePredictedHeal("Vessel Heal");
    }
    
    public void TakeHeal(float healAmount)
    {
    }

    public void Kill()
    {
    }
}
