/*
 * Lets a boss arm pass damage on to the main boss. A parry on the arm deals a fixed amount to the
 * boss and may put the arm to sleep, and any other hit on the arm is forwarded at full power while
 * the arm itself takes none. The remaining public methods relay calls to the creature and
 * encounter singletons, using the arm's facing direction to pick a side.
 */
using System.Collections;
using UnityEngine;

public class CharacterScript_AmalCreatureArm : MonoBehaviour
{
    [SerializeField] private Data_AIBehaviour_Intention_TogglePractical sleepIntention;
    [SerializeField] private float amalDamage = 140.0f;
    [SerializeField] private float sleepDuration = 5.0f;
    [SerializeField] private string effectName;
    [SerializeField] private bool introHand;
    [SerializeField] private Profile_SoundEffect onHitSound;

    private CharacterHandler owner;
    private CharacterEffects characterEffects;
    
    void Start()
    {
        // Expects the graphic handler to already know its character handler when Start runs, since
        // there is no waiting here.
        owner = GetComponent<CharacterGraphicHandler>().getCharacterHandler;
        owner.getDelegates.delegate_onParryHitTaken += OnParryTaken;
        owner.getDelegates.delegate_combat_preHitTaken += OnPreHitTaken;
        characterEffects = GetComponent<CharacterEffects>();
    }

    private void OnParryTaken()
    {
        characterEffects.PlayEffectName(effectName);

        // True when the boss has amalDamage hit points or fewer left. With 140, a boss at 100
        // keeps the arm awake and gets its hit freeze stopped; a boss at 500 sends the arm to
        // sleep.
        bool _doHitFreeze = Gameplay_Boss_Amalgamation.instance.getCharacter.getCharacterData.currentHitPoints <= amalDamage;
        
        if (!_doHitFreeze) owner.getAiController.ForceExecuteIntention(sleepIntention);

        if (introHand)
        {
            // Intro hands only count the parry by side and skip the damage, the sleep timer and
            // the sound below.
            Gameplay_Boss_Amalgamation.instance.Phase1_ParryCountIncrease(owner.getFacingDirection == 1);
            return;
        }
        if (_doHitFreeze) Gameplay_Boss_Amalgamation.instance.getCharacter.getCombatHandler.StopHitFreeze();
        else StartCoroutine(PutToSleep());
        
        Gameplay_Boss_Amalgamation.instance.getCharacter.TakeHit(new HitParameters(new HitParametersConstructorArg[] { new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, amalDamage) }));
        
        EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, onHitSound.getCommonSoundData);
    }

    private void OnPreHitTaken(HitParameters hitParams)
    {
        Gameplay_Boss_Amalgamation.instance.getCharacter.TakeHit(new HitParameters(new HitParametersConstructorArg[] { new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, hitParams.hitPower) }));
        // Zeroed after forwarding so the arm takes no damage from the hit it just passed on.
        hitParams.hitPower = 0;
    }

    private IEnumerator PutToSleep()
    {
        owner.getAiController.ForceExecuteIntention(sleepIntention);
        yield return new WaitForSeconds(sleepDuration);
        // WakeCall ends the sleep after sleepDuration seconds.
        owner.getAiController.WakeCall();
    }

    public void TurnEyePullOnTimed()
    {
        CharacterScript_AmalCreature.instance.TurnEyePullOnTimed();
    }

    public void EnableEyeForAWhile()
    {
        CharacterScript_AmalCreature.instance.EnableEyeForAWhile();
    }

    public void Roar()
    {
        CharacterScript_AmalCreature.instance.getCharacterHandler.getGraphicHandler.getCharacterEffectsHandler.EffectName("Yell");
    }

    public void MassiveSlam()
    {
        Gameplay_Boss_Amalgamation_Encounter2.instance.MassiveSlam(owner.getFacingDirection == 1 ? true : false);
    }

    public void RiseOpositePlatforms()
    {
        Gameplay_Boss_Amalgamation_Encounter2.instance.RiseOpositePlatforms(owner.getFacingDirection == 1 ? true : false);
    }
}
