/*
 * Drives the boss creature's body once its character handler exists: it tracks the player to steer
 * an Animator blend value, adjusts and reacts to hits on the eye, and runs the timed windows in
 * which the eye can be pulled or hit. Start publishes the component as a static instance and
 * starts Init, which waits for the graphic handler, subscribes to the pre-hit and hit delegates
 * and then sets didInit. LateUpdate and the hit handlers depend on that setup. Both hit handlers
 * check one shared eye-hit cooldown first. Reactions are passed on to the boss handler and its
 * four hands.
 */
using System.Collections;
using UnityEngine;

public class CharacterScript_AmalCreature : MonoBehaviour
{
    public static CharacterScript_AmalCreature instance;
    
    /// <summary>
    /// Eye-hit tuning: damage is first multiplied, then raised to the minimum, and the cooldown in
    /// seconds blocks both hit handlers after an eye hit.
    /// </summary>
    [SerializeField] private float eyeHit_minimumDamage = 120.0f;
    [SerializeField] private float eyeHit_damageMultiplier = 4.0f;
    [SerializeField] private float eyeHit_pauseArmsDuration = 5.0f;
    [SerializeField] private float eyeHit_cooldown = 8.0f;
    [SerializeField] private Data_AIBehaviour_Intention eyeHit_amal_intention;
    [SerializeField] private Data_AIBehaviour_Intention eyeHit_arms_intention;
    [SerializeField] private Profile_SoundEffect eyeHitSound;
    [SerializeField] private string eyeHit_effectPlayed = "Eye Hit";
    [SerializeField] private GameObject eyeHitable;
    [SerializeField] private float eyeTurnOnTime = 1.0f;
    [SerializeField] private float eyeHitableDuration = 3.0f;
    [Space] [SerializeField] private float influenceDistance = 5.0f;
    /// <summary>
    /// Random range in seconds, from x to y, between picks of a new point near the player.
    /// </summary>
    [SerializeField] private Vector2 targetUpdateInterval = new Vector2(1.0f, 3.0f);
    [SerializeField] private float positionOffset = 2.0f;
    [SerializeField] private float turnSpeed = 0.1f;
    [Space] [SerializeField] private Transform handsTrackPoint;
    [SerializeField] private Transform handsCarrier;
    [Space] [SerializeField] private bool removeEyeOnDeath;
    [SerializeField] private GameObject eyeGameObject;
    [SerializeField] private Gameplay_SimplePullEvent eyePullEventHandler;
    [SerializeField] private ParticleSystem onPullableParticle;
    [SerializeField] private Data_AIBehaviour_Intention eyePull_retaliationIntention_close;
    [SerializeField] private Data_AIBehaviour_Intention eyePull_retaliationIntention_mid;
    [SerializeField] private Data_AIBehaviour_Intention eyePull_retaliationIntention_far;
    [SerializeField] private Data_AIBehaviour_Intention eyePullIntention;

    private Animator anim;
    private CharacterHandler characterHandler;
    private CharacterHandler playerCharacter;
    private Transform playerTransform;
    /// <summary>
    /// Set far in the past so the first hit is never inside the cooldown: at Time.time 0, 0 &lt;
    /// -9000 + 8 is false.
    /// </summary>
    private float lastEyeHitTime = -9000;
    private float nextTargetPositionUpdateTime;
    private Vector3 targetPosition = Vector3.zero;
    private bool didInit;
    private Gameplay_Boss_Amalgamation bossHandler;
    private bool didRemoveEye;

    public CharacterHandler getCharacterHandler { get { return characterHandler; } }

    void Start()
    {
        instance = this;
        bossHandler = Gameplay_Boss_Amalgamation.instance;
        anim = GetComponent<Animator>();
        eyeHitable.SetActive(false);
        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        CharacterGraphicHandler _graphicHandler = GetComponent<CharacterGraphicHandler>();
        while (_graphicHandler.getCharacterHandler == null) yield return null;
        characterHandler = _graphicHandler.getCharacterHandler;
        playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
        playerTransform = playerCharacter.transform;
        targetPosition = playerTransform.position;
        nextTargetPositionUpdateTime = Time.time;
        characterHandler.getDelegates.delegate_combat_preHitTaken_preNotes += OnPreNotes;
        characterHandler.getDelegates.delegate_combat_preHitTaken += OnPreHitTaken;
        characterHandler.getDelegates.delegate_combat_hitTaken += OnHitTaken;
        didInit = true;
    }

    void LateUpdate()
    {
        if (!didInit) return;
        
        // Re-acquires the player when the transform is missing, including when Unity reports a
        // destroyed object as null.
        if (playerTransform == null)
        {
            if (Character_CustomModule_PlayerController.playerCharacter != null)
            {
                playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
                targetPosition = playerTransform.position;
                nextTargetPositionUpdateTime = Time.time;
            }
        }
        else
        {
            if (Time.time > nextTargetPositionUpdateTime)
            {
                nextTargetPositionUpdateTime = Time.time + UnityEngine.Random.Range(targetUpdateInterval.x, targetUpdateInterval.y);
                // The new target is the player's position shifted along x by a random amount
                // within plus or minus positionOffset.
                targetPosition = playerTransform.position + new Vector3(UnityEngine.Random.Range(- positionOffset, positionOffset), 0.0f);
            }
    
            float _targetSide = 0.0f;
            // Signed x distance divided by influenceDistance, not clamped: with influenceDistance
            // 5, a target 2.5 units to the right gives 0.5 and one 10 units to the left gives -2.
            // SetFloat with turnSpeed as damp time eases the parameter toward this value.
            _targetSide = (targetPosition.x - transform.position.x) / influenceDistance;
            anim.SetFloat("Target Side", _targetSide, turnSpeed, Time.deltaTime);
        }
    }

    private void OnPreNotes(HitParameters hitParams)
    {
    }
    
    /// <summary>
    /// Runs before damage is applied, so changes made here to hitPower and hitNotes affect the hit.
    /// </summary>
    private void OnPreHitTaken(HitParameters hitParams)
    {
        if (Time.time < lastEyeHitTime + eyeHit_cooldown) return;
        // While the boss handler reports the eye as not enabled, every hit outside the cooldown
        // gets the Recoil note; during the cooldown hits pass unchanged.
        if (!Gameplay_Boss_Amalgamation.instance.temp_eyeEnabled) hitParams.hitNotes.Add("Recoil");
        else if (hitParams.hitNotes.Contains("Eye Hit"))
        {
            hitParams.hitPower *= eyeHit_damageMultiplier;
            // Example with the defaults: 20 becomes 80 and is raised to 120, while 50 becomes 200
            // and stays.
            if (hitParams.hitPower < eyeHit_minimumDamage) hitParams.hitPower = eyeHit_minimumDamage;
        }
    }
    
    private void OnHitTaken(HitParameters hitParams)
    {
        // Same cooldown gate as OnPreHitTaken, so during the cooldown the eye-removal check below
        // is skipped too.
        if (Time.time < lastEyeHitTime + eyeHit_cooldown) return;
        if (!Gameplay_Boss_Amalgamation.instance.temp_eyeEnabled)
        {
            hitParams.hitNotes.Add("Recoil");
            return;
        }
        if (hitParams.hitNotes.Contains("Eye Hit"))
        {
            characterHandler.getAiController.ForceExecuteIntention(eyeHit_amal_intention);
            bossHandler.ExecuteIntentionOnCreaturePhaseHands(eyeHit_arms_intention);
            bossHandler.CommitBothSidesForDuration(eyeHit_pauseArmsDuration);
            GetComponent<CharacterEffects>().PlayEffectName(eyeHit_effectPlayed);
            EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, eyeHitSound.getCommonSoundData);
            // Starting the cooldown here stops both handlers from reacting for eyeHit_cooldown
            // seconds.
            lastEyeHitTime = Time.time;
        }
        // Hides the eye once, when the hit points left after this hit would be 1 or less; for
        // example, 100 hit points and a hit of 99.
        if (removeEyeOnDeath && !didRemoveEye && characterHandler.getCharacterData.currentHitPoints - hitParams.hitPower <= 1)
        {
            didRemoveEye = true;
            eyeGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reacts like an eye hit but without the effect, sound or cooldown, then notifies the boss
    /// handler and starts the delayed counterattack.
    /// </summary>
    public void EyePulledEvent()
    {
        characterHandler.getAiController.ForceExecuteIntention(eyeHit_amal_intention);
        bossHandler.ExecuteIntentionOnCreaturePhaseHands(eyeHit_arms_intention);
        bossHandler.CommitBothSidesForDuration(eyeHit_pauseArmsDuration);
        bossHandler.EyePulledEvent();
        StartCoroutine(RetaliationDelay());
    }

    private IEnumerator RetaliationDelay()
    {
        // After 0.8 seconds the two bottom hands get the close intention and the two middle hands
        // get the mid intention.
        yield return new WaitForSeconds(0.8f);
        bossHandler.getAmalHands.left_bot.ForceExecuteIntention(eyePull_retaliationIntention_close);
        bossHandler.getAmalHands.left_mid.ForceExecuteIntention(eyePull_retaliationIntention_mid);
        bossHandler.getAmalHands.right_bot.ForceExecuteIntention(eyePull_retaliationIntention_close);
        bossHandler.getAmalHands.right_mid.ForceExecuteIntention(eyePull_retaliationIntention_mid);
    }

    public void TurnEyePullOnTimed()
    {
        // A pull window that is already open is neither restarted nor stacked.
        if (eyePullEventHandler.IsAbsorbEnabled) return;
        StartCoroutine(EyePullAbilityTimer());
    }
    
    private IEnumerator EyePullAbilityTimer()
    {
        TurnEyePullOn();
        yield return new WaitForSeconds(eyeTurnOnTime);
        TurnEyePullOff();
    }
    
    public void TurnEyePullOn()
    {
        eyePullEventHandler.IsAbsorbEnabled = true;
        onPullableParticle.Play();
        characterHandler.getGraphicHandler.getCharacterEffectsHandler.EffectName("Giggle");
        characterHandler.getAiController.ForceExecuteIntention(eyePullIntention);
    }

    public void TurnEyePullOff()
    {
        eyePullEventHandler.IsAbsorbEnabled = false;
        onPullableParticle.Stop();
    }

    public void EnableEyeForAWhile()
    {
        eyeHitable.SetActive(true);
        // Each call starts its own timer and none is cancelled, so an earlier timer can hide the
        // eye before a later call's full duration has passed.
        StartCoroutine(DisableEyeHitableDelay(eyeHitableDuration));
    }

    private IEnumerator DisableEyeHitableDelay(float time)
    {
        yield return new WaitForSeconds(time);
        eyeHitable.SetActive(false);
    }
}
