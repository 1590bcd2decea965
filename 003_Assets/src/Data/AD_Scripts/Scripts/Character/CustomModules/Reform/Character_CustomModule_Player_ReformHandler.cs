/*
 * Teleports the player character to a point through a hide, move and reappear sequence.
 * ReformToPoint stores the destination, cancels platform snapping, critical falls and dashing, and
 * starts the HandleReformToPoint coroutine on the owner only when isReforming is false. A call
 * made while a reform is running only overwrites teleportPoint, which the coroutine reads later
 * when it places the shards and moves the character. The coroutine stuns, protects and hides the
 * owner, loosens the ProCamera2D distance limits and height smoothing, moves the transform, eases
 * the camera back, restores those settings, knocks back nearby non-player characters, then shows
 * the character again and clears the flag.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/Player/Reform Handler")]
public class Character_CustomModule_Player_ReformHandler : Character_CustomModule
{

    /// <summary>
    /// Assigned in Start, so the most recently started instance is the one held here.
    /// </summary>
    public static Character_CustomModule_Player_ReformHandler instance;

    //host
    [SerializeField] private Profile_CombatEffect cep_reform_start;
    public Profile_CombatEffect getCep_reform_start { get { return cep_reform_start; } }
    [SerializeField] private Profile_CombatEffect cep_reform_shards;
    public Profile_CombatEffect getCep_reform_shards { get { return cep_reform_shards; } }
    [SerializeField] private Profile_CombatEffect cep_reform_end;
    public Profile_CombatEffect getCep_reform_end { get { return cep_reform_end; } }
    //runtime
    private bool isReforming = false;
    public bool getIsReforming { get { return isReforming; } }
    private Vector3 teleportPoint;


    protected override void Start()
    {
        instance = this;
    }

    public override void Update()
    {
        
    }



    public void ReformToPoint(Vector3 teleportToPoint)
    {
        if (!owner.getIsAlive)
            return;

        // Listeners on the stagger delegate are notified with a zero vector before the teleport
        // begins.
        owner.getDelegates.delegate_onStaggerTaken?.Invoke(Vector3.zero);

        teleportPoint = teleportToPoint;
        owner.getMovementHandler.UnsnapFromPlatform();
        owner.getMovementHandler.StopCriticalFallIfActive();
        owner.StopDashing();

        // Guards against a second overlapping coroutine; the new destination is still used by the
        // running one.
        if(!isReforming)
            owner.StartCoroutine(HandleReformToPoint());
    }
    IEnumerator HandleReformToPoint()
    {
        isReforming = true;

        owner.Stun();
        
        owner.SetProtection();

        ProCamera2D pCam = ProCamera2D.Instance;
        ProCamera2DLimitDistance pCamLimiter = pCam.gameObject.GetComponent<ProCamera2DLimitDistance>();
        pCamLimiter.LimitHorizontalCameraDistance = false;
        pCamLimiter.LimitVerticalCameraDistance = false;
        Character_CustomModule_Player_CameraHeightController heightController = Character_CustomModule_PlayerController.playerCharacter.getCustomModule<Character_CustomModule_Player_CameraHeightController>();
        heightController.enableHeightSmoothnessControl = false;

        owner.getCombatHandler.StopFlashEffect();
        Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);

        owner.SetKinematic(true);
        owner.getCharacterAnimator.Play("Idle");
        // Updating the animator with zero delta applies the Idle pose at once, before the graphic
        // is hidden on the next frame.
        owner.getCharacterAnimator.Update(0 );
        yield return null;
        owner.getGraphicCarrier.gameObject.SetActive(false);
            

        EffectHandler.instance.PlayCombatEffect(getCep_reform_start, transform.position);
        GameObject shardsGO = EffectHandler.instance.PlayCombatEffect(getCep_reform_shards, transform.position);
        // The shards spawn at the start position and are moved to the destination one frame later;
        // this is skipped when no object came back.
        yield return null;
        if (shardsGO != null)
            shardsGO.transform.position = teleportPoint; 
        yield return new WaitForSeconds(0.3f);

        pCam.ResetSmoothness();
        // Smoothness is reset and saved, then raised to 1.2 so the camera glides slowly toward the
        // new position set below.
        Vector2 initialSmoothness = new Vector2(pCam.HorizontalFollowSmoothness, pCam.VerticalFollowSmoothness);
        pCam.HorizontalFollowSmoothness = 1.2f;
        pCam.VerticalFollowSmoothness = 1.2f;
        transform.position = teleportPoint;

        float returnSpeed = 3;
        float targetSmoothness = 0.06f;
        float hardLimitTime = 3;
        // The loop ends once either axis reaches 0.06 or the 3-second cap runs out. Example:
        // returnSpeed falls from 3 to 0.5 in 0.5 s, covering about 0.875 of the 1.14 gap. The
        // remaining 0.265 at 0.5 per second takes about 0.53 s, roughly 1 s in total. The exact
        // equality holds because MoveTowards returns the target exactly once it is within one
        // step.
        while (pCam.HorizontalFollowSmoothness != targetSmoothness &&  pCam.VerticalFollowSmoothness != targetSmoothness && hardLimitTime != 0)
        {
            returnSpeed = Mathf.MoveTowards(returnSpeed, 0.5f, 5 * Time.deltaTime);
            hardLimitTime = Mathf.MoveTowards(hardLimitTime, 0, Time.deltaTime);
            pCam.HorizontalFollowSmoothness = Mathf.MoveTowards(pCam.HorizontalFollowSmoothness, targetSmoothness, returnSpeed * Time.deltaTime);
            pCam.VerticalFollowSmoothness = Mathf.MoveTowards(pCam.VerticalFollowSmoothness, targetSmoothness, returnSpeed * Time.deltaTime);
            yield return null; 
        }
        yield return null;
        pCam.HorizontalFollowSmoothness = initialSmoothness.x;
        pCam.VerticalFollowSmoothness = initialSmoothness.y;

        pCamLimiter.LimitHorizontalCameraDistance = true;
        pCamLimiter.LimitVerticalCameraDistance = true;
        heightController.enableHeightSmoothnessControl = true;


        EffectHandler.instance.PlayCombatEffect(getCep_reform_end, transform.position + Vector3.up * 0.5f);
        
        // Hits characters within 1.5 units of a point one unit above the owner.
        Collider[] col = Physics.OverlapSphere(owner.transform.position + Vector3.up, 1.5f, GlobalParameters.instance.getCharacterLayerMask);
        foreach (Collider c in col)
        {
            CharacterHandler ch = c.GetComponent<CharacterHandler>();

            // Characters currently running a TogglePractical intention are left untouched.
            if(ch != null && ch.getAiController.getCurrentIntention!=null && ch.getAiController.getCurrentIntention is Data_AIBehaviour_Intention_TogglePractical)
                continue;

            if (ch != null && !ch.getIsPlayer)
            {
                // Characters with unbreakable poise only get a 0.15 s hit freeze.
                if (ch.getCharacterData.combatModule.unbreakablePoise)
                {
                    ch.getCombatHandler.HitFreeze(0.15f);
                }

                else
                {
                    if (ch.getCharacterData.combatModule.canBePushed)
                    {
                        ch.getCombatHandler.TakeStagger(10f, Vector3.zero, owner.getFacingDirection);
                        // A target to the right gets 1 and any other gets -1, so the force is (10,
                        // 8) or (-10, 8).
                        int direction = ch.transform.position.x - owner.transform.position.x > 0 ? 1 : -1;
                        Vector3 force = new Vector3(direction * 10, 8);
                        ch.getCombatHandler.SetLastStaggerSide(direction);
                        ch.getCombatHandler.TakeImpact(force);
                        ch.getCombatHandler.TakeKnockdown(force);
                    }
                    else
                    {
                        ch.getCombatHandler.TakeStagger(10f, Vector3.zero, owner.getFacingDirection);
                    }
                }

                ch.getCombatHandler.ShowHPBar();
            }
        }

        // The character stays hidden for 0.6 s after the burst.
        yield return new WaitForSeconds(0.6f);

        owner.getGraphicCarrier.gameObject.SetActive(true);

        owner.getCharacterAnimator.Play("Reform");

        owner.Stun(1.6f, true);
        owner.SetProtection(1.6f, true);

        // Kinematic mode and the flag are released 0.5 s after reappearing, while the 1.6 s stun
        // and protection set above are still counting.
        yield return new WaitForSeconds(0.5f);

        owner.SetKinematic(false);
        owner.getMovementHandler.ResetFallStartHeight();

        isReforming = false;
    }

}
