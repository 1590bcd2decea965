/*
 * Makes a hammer-carrying enemy react to staggers and to being pulled. A coroutine waits for the
 * graphic handler to initialize, then hooks stagger events and, when a hammer body is assigned,
 * absorb events. A pull throws the hammer off as a physics object, forces the AI into the
 * hammer-drop state and action, and arms a one-shot hook that kills the character on its next
 * damage.
 */
using System.Collections;
using EZCameraShake;
using UnityEngine;

public class CharacterScript_Servant : MonoBehaviour
{
    [SerializeField]
    private Rigidbody hammerRigidbody;
    [SerializeField]
    private Data_AIBehaviour_State hammerDropState;
    [SerializeField]
    private Data_Character_Action hammerDropAction;
    [SerializeField]
    private Vector3 hammerForceOnDestroy;
    [SerializeField]
    private Vector3 hammerTorqueOnDestroy;
    [SerializeField]
    private Renderer[] hammerRenderers;

    private CharacterHandler characterHandler;
    private CharacterGraphicHandler graphicHandler;
    private Animator characterAnimator;
    private bool didDropHammer;
    void Start()
    {
        graphicHandler = GetComponent<CharacterGraphicHandler>();

        StartCoroutine(Init());
    }
    private IEnumerator Init() 
    {
        // Polls once per frame, so the character handler and animator are read only after the
        // graphic handler reports it has initialized.
        while (!graphicHandler.getDidInit)
        {
            yield return null;
        }
        
        characterHandler = graphicHandler.getCharacterHandler;
        characterAnimator = characterHandler.getCharacterAnimator;
        characterHandler.getDelegates.delegate_onStaggerTaken += OnStaggerTaken;

        // Absorb is hooked only when a hammer exists, because DropHammer uses hammerRigidbody
        // without checking it.
        if (hammerRigidbody != null)
        {
            characterHandler.getDelegates.delegate_onAbsorb += OnPull;
        }
    }

    /// <summary>
    /// -1 marks that no stagger has been recorded yet.
    /// </summary>
    private float lastStaggerTakenTime = -1f;
    private void OnStaggerTaken(Vector3 impactVector)
    {
        if (impactVector == Vector3.zero) return;
        // The first stagger backdates the timestamp by 3 seconds so the window check fails: at
        // Time.time 10 it becomes 7, and 10 - 7 = 3 is not below 3, so stagger state stays 0.
        if(lastStaggerTakenTime == -1f)
            lastStaggerTakenTime = Time.time - 3f;

        characterAnimator.SetFloat("Stagger State", 0f);

        // A repeat stagger within 3 seconds whose impact has no upward component switches the
        // animator to stagger state 1.
        if (Time.time - lastStaggerTakenTime < 3f && impactVector.y <= 0f)
        {
            characterAnimator.SetFloat("Stagger State", 1f);
        }

        // Under hyperarmor the timestamp is not refreshed, so the window keeps counting from the
        // last unarmored stagger.
        if (!characterHandler.hasHyperarmor)
            lastStaggerTakenTime = Time.time;
    }
    private void OnPull(CharacterHandler absorber, Vector3 absorbPoint)
    {
        DropHammer();
    }
    public void DropHammer() 
    {
        // Ensures the hammer is released only once even if absorb fires repeatedly.
        if (didDropHammer) return;
        didDropHammer = true;

        // Reparenting before enabling physics frees the hammer from the character's movement; the
        // X force is mirrored by facing direction, and the hammer is destroyed after 5 seconds.
        hammerRigidbody.transform.parent = EffectHandler.instance.transform;
        hammerRigidbody.isKinematic = false;
        hammerRigidbody.AddForce(new Vector3(hammerForceOnDestroy.x * characterHandler.getFacingDirection, hammerForceOnDestroy.y, hammerForceOnDestroy.z), ForceMode.Impulse);
        hammerRigidbody.AddTorque(hammerTorqueOnDestroy, ForceMode.Impulse);
        Destroy(hammerRigidbody.gameObject, 5f);

        // The current intention is finished before forcing the new state so it does not continue
        // afterwards.
        characterHandler.getAiController.FinishCurrentIntention(false);
        characterHandler.getAiController.TransitToState(hammerDropState);

        characterHandler.ExecuteAction(hammerDropAction, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);

        foreach (Renderer rend in hammerRenderers)
        {
            graphicHandler.RemoveGraphic(rend);
        }

        characterHandler.SetProtection(.5f, false, true, false);
        characterHandler.getDelegates.delegate_combat_onDamageTaken += KillOnNextDamage;
    }

    private void KillOnNextDamage(float damageAmount)
    {
        // Unsubscribes before killing so the handler runs once.
        characterHandler.getDelegates.delegate_combat_onDamageTaken -= KillOnNextDamage;
        characterHandler.Kill();
    }
}
