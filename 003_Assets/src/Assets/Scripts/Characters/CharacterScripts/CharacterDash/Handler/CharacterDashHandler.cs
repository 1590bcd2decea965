/*
 * Runs the character's dash: Dash() checks whether a dash is currently allowed, and ExecuteDash()
 * starts it by picking forward or backward, paying stamina, applying stun and protection, and
 * starting the dash animation. Two coroutines then run side by side. HandleDashMovement moves the
 * transform along a fixed distance over a fixed duration, stopping at walls, following the ground
 * and turning back from characters that cannot be crossed. HandleDashVisuals runs only for forward
 * dashes; it switches between ground and air dash animations, breaks props and ends the dash
 * through StopDashing. Init must run first, and it finishes setting up only after LateInit's
 * end-of-frame wait.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.SceneManagement;

public class CharacterDashHandler : MonoBehaviour
{
    /// <summary>
    /// Air dashes are refused unless the player has acquired this talent.
    /// </summary>
    [SerializeField] private Data_Talent airDashTalentRequired;
    [Space]
    [SerializeField] private float dashDistance_forward = 3.0f;
    [SerializeField] private float dashDistance_backward = 2.4f;
    [SerializeField] private float dashMovementDuration_forward = 0.15f;
    [SerializeField] private float dashMovementDuration_backward = 0.1f;
    [SerializeField] private float dashStun_forward = 0.6f;
    [SerializeField] private float dashStun_backward = 0.4f;
    /// <summary>
    /// Protection length applied at the start of a forward dash; backward dashes apply none.
    /// </summary>
    [SerializeField] private float dashProtectionTime = 0.2f;
    [Space]
    [SerializeField] private bool breaksProps = true;
    [Space]
    [SerializeField] private EffectHandler.CommonSoundData dashSound_forward;
    [SerializeField] private EffectHandler.CommonSoundData dashSound_backward;
    [SerializeField] private EZCameraShake.CameraShaker.ShakeParameters dashShake_forward;
    [SerializeField] private EZCameraShake.CameraShaker.ShakeParameters dashShake_backward;
    [Space(20)]
    public Delegate_Bool delegate_OnDashStart;
    public Delegate_Simple delegate_OnDashEnd;

    private CharacterHandler characterHandler;
    private CharacterMovementHandler movementHandler;
    private CharacterCombatHandler combatHandler;
    private Data_Character characterData;
    private Animator characterAnimator;
    private Transform characterTransform;

    /// <summary>
    /// Shared hit buffer for the raycasts in both coroutines and the box cast in HandleDashVisuals.
    /// </summary>
    private RaycastHit hit;
    private Coroutine handleDashVisualsCoroutine;
    private Coroutine handleDashMovementCoroutine;
    private LayerMask allGroundLayerMask;
    /// <summary>
    /// Frontal ground layers with the "Default (Ignore Ghost)" layer bit cleared; this mask limits
    /// the wall and ground rays used for movement.
    /// </summary>
    private LayerMask dashMovementMask;

    private CharacterScript_Player_Dash playerDashHandler;

    //Dash Data
    private bool isDashing;
    /// <summary>
    /// Set to +1 or -1 by ExecuteDash; HandleDashVisuals reads it to place prop breaking and to
    /// push props.
    /// </summary>
    private int dashDirection = 0;
    /// <summary>
    /// Time the last accepted dash started; used for the player cooldown and for
    /// dashProgressPercentage.
    /// </summary>
    private float lastDashTime = 0.0f;
    /// <summary>
    /// Number of dashes started while not ground-eligible; it goes back to zero on the character's
    /// enter-ground delegate.
    /// </summary>
    private int dashAirTimes = 0;
    public bool getIsDashing { get { return isDashing; } }
    /// <summary>
    /// Elapsed time since the dash started, divided by the length of the current layer-0 animator
    /// state. For example, 0.1 s into a 0.5 s clip gives 0.2; the value is not clamped at 1.
    /// </summary>
    public float dashProgressPercentage
    {
        get
        {
            if (!getIsDashing)
                return 0.0f;

            return (Time.time - lastDashTime) / characterAnimator.GetCurrentAnimatorStateInfo(0).length;
        }
    }
    public int getDashDirection
    {
        get
        {
            if (!getIsDashing)
                return 0;

            return dashDirection;
        }
    }
    public float getLastDashTime { get { return lastDashTime; } }
    public bool canDashAir { get { return dashAirTimes == 0; } }
    /// <summary>
    /// True on the ground, on a ladder, or within 0.05 s after leaving the ground, so a dash
    /// pressed just after walking off a ledge still counts as a ground dash.
    /// </summary>
    private bool groundDashEligible
    {
        get
        {
            return movementHandler.getOnGround || (Time.time - movementHandler.getEnterAirTime < .05f) || movementHandler.currentLadder != null;
        }
    }
    /// <summary>
    /// Caches the owner's components and subscribes ResetAirDashCount to landing. movementHandler
    /// is not set here, so Dash must not be called until LateInit has finished.
    /// </summary>
    public void Init(CharacterHandler owner)
    {
        characterHandler = owner;
        characterAnimator = owner.getCharacterAnimator;
        combatHandler = owner.getCombatHandler;

        characterData = owner.getCharacterData;

        characterTransform = characterHandler.transform;

        allGroundLayerMask = GlobalParameters.instance.getAllGroundMask;
        dashMovementMask = GlobalParameters.instance.getFrontalGroundMask & ~(1 << LayerMask.NameToLayer("Default (Ignore Ghost)"));

        characterHandler.getDelegates.delegate_onEnterGround += ResetAirDashCount;

        StartCoroutine(LateInit());
    }
    /// <summary>
    /// Waits until the end of the frame before reading the movement handler and the dash graphic
    /// component, so the owner has time to create them first.
    /// </summary>
    private IEnumerator LateInit()
    {
        yield return new WaitForEndOfFrame();

        movementHandler = characterHandler.getMovementHandler;
        playerDashHandler = characterHandler.getGraphicHandler.GetComponent<CharacterScript_Player_Dash>();
    }
    #region Dash Mechanics

    /// <summary>
    /// Returns true only if a dash started. The checks run in order, and ending hit freeze happens
    /// before any of them, so it takes effect even when the dash is refused.
    /// </summary>
    public bool Dash()
    {
        if (combatHandler.isHitFrozen)
            combatHandler.StopHitFreeze();

        // Ordinary stuns do not block a dash, and ExecuteDash replaces them with its own stun; a
        // stun duration of -1 or a hard stun refuses it.
        if (characterHandler.getIsStunned)
        {
            if (characterHandler.getStunDuration == -1.0f || characterHandler.getIsHardStun)
                return false;
        }

        if (combatHandler.justGotInterrupted)
            return false;

        if (characterHandler.getCombatHandler.getIsParrying)
            return false;

        if (Character_CustomModule_Player_Absorb.instance.isAbsorbActive)
            return false;

        if (!groundDashEligible)
        {
            //Trying to air dash
            if (!PlayerData_Talents.instance.IsTalentAquired(airDashTalentRequired))
                return false;
        }

        // Only one air dash is allowed between landings: after one is used, dashAirTimes stays
        // above zero until ResetAirDashCount runs.
        if (!groundDashEligible && dashAirTimes > 0)
            return false;
        
        if (!characterHandler.getIsAlive)
            return false;

        if (characterHandler.getIsClimbing)
            return false;

        // Player cooldown of 0.45 s, measured from the start of the previous accepted dash.
        if (characterHandler.getIsPlayer && Time.time < lastDashTime + .45f)
            return false;

        // A lack of stamina is reported to the controller as well as refusing the dash; the cost
        // itself is charged later in ExecuteDash.
        if (Character_CustomModule_PlayerAttributesHandler.instance.currentStaminaPoints < Character_CustomModule_PlayerAttributesHandler.instance.getStaminaDashRequirement)
        {
            Character_CustomModule_PlayerController.instance.NotifyInsuficientStamina();

            return false;
        }
    
        lastDashTime = Time.time;

        ExecuteDash();

        return true;
    }

    /// <summary>
    /// Ends any running dash and current action, chooses direction and type from the move axis, and
    /// starts the animation and the two coroutines.
    /// </summary>
    private void ExecuteDash()
    {
        if (getIsDashing)
            StopDashing();

        if (characterHandler.getCurrentCharacterAction != null)
            characterHandler.FinishCurrentAction();

        characterHandler.StopHitting();

        int animatorDashState = 0;
        bool dashForward = true;

        // The axis is reduced to its sign. With no input, the dash uses the facing direction.
        float movementDirection = RewiredInputAdapter.GetAxis("MoveDirection");

        if (movementDirection > 0)
            movementDirection = 1.0f;
        else if (movementDirection < 0)
            movementDirection = -1.0f;

        dashDirection = (movementDirection != 0) ? (int)movementDirection : characterHandler.getFacingDirection;

        //Dashing forward
        if (movementDirection != 0 || !groundDashEligible || !GameSettings.enableSlidingBackwards)
        {
            characterHandler.SetFacingDirectionInstant(dashDirection);
            characterHandler.SetProtection(dashProtectionTime, false, true, false);

            characterHandler.Stun(dashStun_forward);

            EffectHandler.PlayCommonSoundEffectAtPosition(characterHandler.transform.position, dashSound_forward, characterHandler);
            Character_CustomModule_PlayerAttributesHandler.instance.StaminaCost(Character_CustomModule_PlayerAttributesHandler.instance.getStaminaDashCost, Character_CustomModule_PlayerAttributesHandler.RegenerationDelay.Full);
            Character_CustomModule_PlayerController.instance.SetActionAutoRotationTime(Time.time + .8f);
            Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);

            EZCameraShake.CameraShaker.Instance.ShakeOnce(dashShake_forward, transform.position, characterHandler);
        }
        //Dashing backward
        else if (characterHandler.onGround)
        {
            // A backward dash goes opposite to facing: with facing +1 and no input, dashDirection
            // becomes -1 and the character keeps facing right.
            dashDirection *= -1;

            animatorDashState = 1;
            dashForward = false;

            characterHandler.Stun(dashStun_backward);
            Character_CustomModule_PlayerAttributesHandler.instance.StaminaCost(Character_CustomModule_PlayerAttributesHandler.instance.getStaminaDashBackCost, Character_CustomModule_PlayerAttributesHandler.RegenerationDelay.Full);

            EffectHandler.PlayCommonSoundEffectAtPosition(characterHandler.transform.position, dashSound_backward, characterHandler);

            Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.SmoothnessSnap(.03f, .6f);
            EZCameraShake.CameraShaker.Instance.ShakeOnce(dashShake_backward, transform.position);
        }

        // "Dash State" 0 selects the forward blend and 1 the backward one. Update(0) applies the
        // Play call right away, so the state checks that follow see "Dash".
        characterHandler.getCharacterAnimator.SetFloat("Dash State", animatorDashState);
        characterHandler.getCharacterAnimator.Play("Dash", 0, 0.0f);
        characterHandler.getCharacterAnimator.Update(0.0f);

        characterHandler.getDelegates.delegate_onDashExecution?.Invoke();

        // Velocity is zeroed on the ground and on short falls. After a fall longer than the dash
        // limit, the existing velocity is kept and the dash follows the body's vertical motion.
        bool freezeVelocity = true;

        if(!movementHandler.getOnGround)
        {
            if (movementHandler.getFallDistance > GlobalParameters.instance.getFallingParameters.getMaxAirFreezeDistance_dash)
                freezeVelocity = false;
        }

        if (freezeVelocity)
            characterHandler.getRigidBody.velocity = new Vector3(0.0f, 0.0f);

        isDashing = true;

        if(dashForward)
        {
            playerDashHandler.Dash_FadeOut();

            if (handleDashVisualsCoroutine != null)
                StopCoroutine(handleDashVisualsCoroutine);

            handleDashVisualsCoroutine = StartCoroutine(HandleDashVisuals(freezeVelocity));
        }

        // The ground check runs again here, after the velocity change, to count this dash as an
        // air dash when needed.
        if(!groundDashEligible)
        {
            dashAirTimes++;
        }

        delegate_OnDashStart?.Invoke(dashForward);

        // Clearing the movement vector and position pulling keeps other movement from fighting the
        // dash, since the dash coroutine sets the transform directly.
        movementHandler.currentMovementVector = Vector3.zero;
        movementHandler.StopPullingPosition();

        characterHandler.getCharacterAnimator.ResetTrigger("AnyState_Movement");

        handleDashMovementCoroutine = StartCoroutine(HandleDashMovement(dashForward, freezeVelocity));
    }
    /// <summary>
    /// Moves the transform once per physics step, interpolating from start to end until progress
    /// reaches 1. Forward dashes cover 3.0 units in 0.15 s; with a 0.02 s step, progress rises by
    /// about 0.133 per step and reaches 1 after eight steps, with the clamp to 1 on the last.
    /// </summary>
    private IEnumerator HandleDashMovement(bool dashForward, bool doFreezeVelocity)
    {
        float dashProgress = 0.0f;

        float dashDist = dashForward ? dashDistance_forward : dashDistance_backward;

        float dashDuration = dashForward ? dashMovementDuration_forward : dashMovementDuration_backward;

        // A local direction recomputed from the facing, separate from the field of the same name.
        // It can flip mid-dash when a character blocks the way.
        int dashDirection = (dashForward) ? characterHandler.getFacingDirection : -characterHandler.getFacingDirection;

        Vector3 dashStartPosition = characterTransform.position;
        Vector3 dashEndPosition = characterTransform.position + (Vector3.right * dashDist * dashDirection);

        bool didReverseDash = false;

        // With a fixed step of 0.02 and a vertical velocity of -10, this is 0.08. It is added to
        // the current height on each step of an unfrozen air dash.
        float startingVelocityY = characterHandler.getRigidBody.velocity.y * -0.4f * Time.fixedDeltaTime;

        while(dashProgress < 1.0f)
        {
            dashProgress = Mathf.Min(dashProgress + (Time.fixedDeltaTime * (1.0f / dashDuration)), 1.0f);

            // In an unfrozen air dash, start and end are moved to the current height each step, so
            // the dash moves only horizontally while falling continues.
            if (!movementHandler.getOnGround && !doFreezeVelocity)
            {
                dashStartPosition = new Vector3(dashStartPosition.x, characterTransform.position.y + startingVelocityY, dashStartPosition.z);
                dashEndPosition = new Vector3(dashEndPosition.x, dashStartPosition.y, dashEndPosition.z);
            }    

            Vector3 targetPosition = Vector3.Lerp(dashStartPosition, dashEndPosition, dashProgress);

            // A wall ahead within this step's travel ends the dash half a unit short of the hit
            // point, keeping the current height.
            if (Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.right * dashDirection, out hit, Vector3.Distance(characterTransform.position, targetPosition), dashMovementMask))
            {
                targetPosition = new Vector3(hit.point.x - (0.5f * dashDirection), characterTransform.position.y, characterTransform.position.z);

                dashEndPosition = targetPosition;
                dashProgress = 1.0f;
            }
            else if (Physics.Raycast(targetPosition + Vector3.up, Vector3.down, out hit, 1.5f, dashMovementMask))
            {
                targetPosition = new Vector3(targetPosition.x, hit.point.y, targetPosition.z);
                dashEndPosition = new Vector3(dashEndPosition.x, hit.point.y, dashEndPosition.z);
            }

            // The box is centred one unit ahead and one unit up, with half extents of 0.5, 1 and
            // 3, and only looks at character layers.
            Collider[] collidersInFront = Physics.OverlapBox(characterTransform.position + Vector3.up + Vector3.right * dashDirection, new Vector3(.5f, 1.0f, 3.0f), Quaternion.identity, GlobalParameters.instance.getCharacterLayerMask);

            if(collidersInFront.Length != 0)
            {
                for(int i = 0; i < collidersInFront.Length; i++)
                {
                    if (collidersInFront[i] == characterHandler.getCharacterCollider)
                        continue;

                    // Colliders behind the dasher's x position are skipped, so only characters
                    // ahead can block the dash.
                    if(dashDirection == 1 && collidersInFront[i].transform.position.x < characterTransform.position.x)
                        continue;

                    if (dashDirection == -1 && collidersInFront[i].transform.position.x > characterTransform.position.x)
                        continue;

                    CharacterHandler otherCharacterHandler = collidersInFront[i].GetComponent<CharacterHandler>();

                    if (otherCharacterHandler != null)
                    {
                        if (!otherCharacterHandler.getIsPlayer)
                        {
                            // A non-player character that cannot be dashed across, and is not on
                            // the CharacterGhost layer, reverses the dash one unit back the way it
                            // came. didReverseDash makes sure this happens at most once per dash.
                            if (!didReverseDash)
                            {
                                if(!otherCharacterHandler.getCharacterData.combatModule.canDashAcross)
                                {
                                    if (otherCharacterHandler.gameObject.layer != LayerMask.NameToLayer("CharacterGhost"))
                                    {
                                        //Dash won't be able to cross character
                                        targetPosition = characterTransform.position;
                                        dashEndPosition = targetPosition + Vector3.right * dashDirection * -1;

                                        dashDirection *= -1;
                                        didReverseDash = true;

                                        characterHandler.getMovementHandler.SetOtherMovementSourcesMultiplier(-.5f, 1.2f);
                                    }
                                }
                            }
                        }
                    }
                }

                if (collidersInFront.Length > 1)
                    characterTransform.position += (Vector3.right * 10.0f * dashDirection * Time.fixedDeltaTime);
            }

            characterTransform.position = targetPosition;

            yield return new WaitForFixedUpdate();
        }

        // Snapping to the end position removes any gap left between the last lerp step and the end
        // point.
        characterTransform.position = dashEndPosition;

        // Only backward dashes end here. Forward dashes end when HandleDashVisuals calls
        // StopDashing.
        if (!dashForward)
        {
            isDashing = false;

            delegate_OnDashEnd?.Invoke();
        }

        handleDashMovementCoroutine = null;
    }
    /// <summary>
    /// Waits one frame, then loops each physics step while the animator stays in "Dash" or "Dash
    /// Air" with no transition pending (a next-state hash of zero). It then hands control back
    /// through StopDashing.
    /// </summary>
    private IEnumerator HandleDashVisuals(bool freezeVelocity)
    {
        yield return null;

        if(freezeVelocity)
        {
            characterHandler.getRigidBody.useGravity = false;
            characterHandler.getRigidBody.isKinematic = false;
        }

        bool onGround = characterHandler.onGround;
        var stateInfoCurrent = characterHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0);

        // Props are checked at most once every 0.06 s instead of on every physics step.
        float nextPropDestructionTime = Time.time + .06f;

        while ((stateInfoCurrent.IsName("Dash") || stateInfoCurrent.IsName("Dash Air")) && characterHandler.getCharacterAnimator.GetNextAnimatorStateInfo(0).shortNameHash == 0)
        {
            stateInfoCurrent = characterHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0);

            if (freezeVelocity)
                characterHandler.getRigidBody.velocity = Vector3.zero;

            if (breaksProps)
            {
                if (Time.time > nextPropDestructionTime)
                {
                    nextPropDestructionTime = Time.time + .06f;

                    // The sphere sits half a unit behind the dash direction and checks only the
                    // "Effects" layer. Each prop it finds is pushed along the dash direction and
                    // upward, with a random strength from 0.5 to 2 on each axis.
                    Collider[] colliders = Physics.OverlapSphere(transform.position - Vector3.right * dashDirection * 0.5f, 1f, (1 << LayerMask.NameToLayer("Effects")));

                    foreach (var collider in colliders)
                    {
                        if (collider.CompareTag("Prop"))
                        {
                            var propHandler = collider.GetComponent<PropHandler>();
                            if (propHandler != null)
                            {
                                propHandler.Kill(new Vector3(UnityEngine.Random.Range(.5f, 2f) * dashDirection, UnityEngine.Random.Range(.5f, 2f)), false, null);
                            }
                        }
                    }
                }
            }

            // A short box cast of 0.5 units below the feet decides whether the dash counts as
            // grounded on this step.
            if (Physics.BoxCast(characterTransform.position + Vector3.up * 0.5f, Vector3.one * 0.1f, Vector3.down, out hit, Quaternion.identity, 0.5f, allGroundLayerMask))
            {
                if (!onGround)
                {
                    // Landing mid-air-dash switches back to the ground clip at a reduced point; a
                    // normalized time of 0.5 resumes "Dash" at 0.15, and it never resumes past
                    // 0.75.
                    characterHandler.getCharacterAnimator.Play("Dash", 0, Mathf.Min(stateInfoCurrent.normalizedTime * 0.3f, .75f));
                    characterHandler.getCharacterAnimator.Update(0.0f);

                    onGround = true;
                }

                // Ground steeper than the character's maximum ground angle ends the dash and adds
                // a stun of 0.15 s.
                if (Vector3.Angle(hit.normal, Vector3.up) > characterData.movementModule.maximumGroundAngle)
                {
                    StopDashing();

                    characterHandler.Stun(0.15f);
                }
            }
            else
            {
                // The switch to the air clip is only made early in the clip. At a normalized time
                // of 0.1, "Dash Air" starts at 0.3.
                if (stateInfoCurrent.normalizedTime / stateInfoCurrent.length < 0.41f)
                {
                    characterHandler.getCharacterAnimator.Play("Dash Air", 0, Mathf.Min(stateInfoCurrent.normalizedTime * 3, .75f));
                    characterHandler.getCharacterAnimator.Update(0.0f);

                    onGround = false;
                }
            }

            yield return new WaitForFixedUpdate();
        }

        // After a grounded dash with movement input, an automatic change to "Movement Start" is
        // replaced by a 0.5 s crossfade straight into "Movement".
        if(onGround)
        {
            if (characterHandler.getMovementHandler.moveOrderDirection != 0)
            {
                if(characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Dash"))
                {
                    if (characterAnimator.GetNextAnimatorStateInfo(0).IsName("Movement Start"))
                    {
                        characterAnimator.CrossFadeInFixedTime("Movement", 0.5f);
                    }
                }
            }
        }

        // A frozen dash that ends in the air unfreezes the body and applies an impulse of (3 ×
        // move direction, 3). With input to the right this is (3, 3), followed by a stun of 0.2 s.
        if (!onGround & freezeVelocity)
        {
            combatHandler.UnfreezeRigidbody();

            characterHandler.getRigidBody.velocity = Vector3.zero;
            characterHandler.getRigidBody.AddForce(new Vector3(3.0f * characterHandler.getMovementHandler.moveOrderDirection, 3.0f), ForceMode.Impulse);

            characterHandler.Stun(0.2f);
        }

        handleDashVisualsCoroutine = null;

        characterHandler.getRigidBody.useGravity = true;

        StopDashing();
    }

    /// <summary>
    /// Does nothing unless a dash is active. Otherwise it restores gravity, goes to Idle when there
    /// is no action or movement input, stops both coroutines and fires OnDashEnd. Because of the
    /// early return, OnDashEnd fires only once even when the movement coroutine has already ended a
    /// backward dash.
    /// </summary>
    public void StopDashing()
    {
        if (!getIsDashing)
            return;

        characterHandler.getRigidBody.useGravity = true;

        if (characterHandler.getCurrentCharacterAction == null && movementHandler.moveOrderDirection == 0)
            characterHandler.getCharacterAnimator.Play("Idle");

        if (handleDashVisualsCoroutine != null)
        {
            StopCoroutine(handleDashVisualsCoroutine);

            handleDashVisualsCoroutine = null;
        }

        if (handleDashMovementCoroutine != null)
        {
            StopCoroutine(handleDashMovementCoroutine);
            handleDashMovementCoroutine = null;
        }

        isDashing = false;

        delegate_OnDashEnd?.Invoke();
    }

    /// <summary>
    /// Subscribed to the enter-ground delegate in Init, so landing makes an air dash available
    /// again.
    /// </summary>
    public void ResetAirDashCount()
    {
        dashAirTimes = 0;
    }
    #endregion Dash Mechanics
}
