/*
 * Runs a one-shot pickup sequence when the player interacts. The player is pulled beside the
 * object, protected and stunned. After breakDelay the object breaks, the player's maximum breath
 * grows and breath is refilled. The player is released after playerReleaseDelay, and the object
 * deactivates itself ten seconds later. A parallel coroutine activates three camera objects in
 * turn, each for its own delay, while OnEnable can snap the object onto the ground under a linked
 * transform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EZCameraShake;

/// <summary>
/// Breath booster the player can pick up.
/// On pick up the player is held in place while the booster breaks,
/// the player's maximum breath is increased and breath is refilled.
/// The booster disables itself after a while.
/// </summary>
public class InteractableBreathBooster : Interactable
{
    [Space(20)]
    [SerializeField]
    private float breathGranted = 0.75f;

    [Space(20)]
    [SerializeField]
    private float breakDelay = 2;
    [SerializeField]
    private float playerReleaseDelay = 1;

    [Space]
    [SerializeField]
    private float playerDistance = 1;

    [SerializeField]
    [Tooltip("Where should this booster appear on enable?Use this if you want to spawn the booster over a dying character.")]
    private Transform linkedToTransform;

    [SerializeField]
    private Animator objectAnimator;
    [SerializeField]
    private string objectStateName;
    [SerializeField]
    private Transform objectGraphic;
    [SerializeField]
    private ParticleSystem objectBreakPS;
    [SerializeField]
    private ParticleSystem objectInitialPS;
    [SerializeField]
    private GameObject physicalColliderGO;

    [Space]
    [SerializeField]
    private GameObject cameraVol_first;
    [SerializeField]
    private float cameraDelay_second;
    [SerializeField]
    private GameObject cameraVol_second;
    [SerializeField]
    private float cameraDelay_third;
    [SerializeField]
    private GameObject cameraVol_third;
    [SerializeField]
    private float cameraDelay_clear;

    [Space]
    [SerializeField]
    private CameraShaker.ShakeParameters cameraShake_hit;
    [SerializeField]
    private CameraShaker.ShakeParameters cameraShake_absorb;


    private void OnEnable()
    {
        //position adjustment
        if (this.linkedToTransform != null)
        {
            Vector3 position = this.linkedToTransform.position;
            // The ray starts half a unit above the linked point and reaches 10 units down, so a
            // point slightly inside the ground still finds it; on a miss the linked position is
            // used unchanged.
            if (Physics.Raycast(position + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 10, GlobalParameters.instance.getAllGroundMask))
            {
                position = hit.point;
            }
            this.transform.position = position;
        }
    }


    protected override void OnInteract()
    {
        // Both coroutines start in the same frame and run independently, so camera timing is not
        // tied to breakDelay or playerReleaseDelay.
        StartCoroutine(PickUp());
        StartCoroutine(CameraWorkRoutine());
    }

    private IEnumerator PickUp()
    {
        CharacterHandler playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
        // Only x comes from the booster, while y and z stay the player's; with this object at x=5
        // and playerDistance 1, the player is pulled to x=6.
        Vector3 position = new Vector3(this.transform.position.x + playerDistance, playerCharacter.transform.position.y, playerCharacter.transform.position.z);
        playerCharacter.PullPosition(position, ignorePullImmunity: true);
        playerCharacter.SetFacingDirection(false);
        playerCharacter.SetProtection();
        playerCharacter.Stun();
        if (this.objectAnimator != null)
        {
            this.objectAnimator.Play(objectStateName);
        }
        this.objectInitialPS.Play();
        this.physicalColliderGO.SetActive(false);

        yield return new WaitForSeconds(this.breakDelay);
        Vector3 explosionOrigin = this.transform.position;
        CameraShaker.Instance.ShakeOnce(cameraShake_hit, explosionOrigin);
        CameraShaker.Instance.ShakeOnce(cameraShake_absorb, explosionOrigin);

        this.objectGraphic.gameObject.SetActive(false);
        // The Syncer flag and canInteract are set only after breakDelay, together with hiding the
        // graphic.
        this.GetComponent<Syncer>().SetFlagValue("Disabled", 1);
        this.canInteract = false;
        this.objectBreakPS.Play();

        PlayerData_Attributes.instance.IncreaseMaximumBreath(this.breathGranted);
        // Breath is set to the overall maximum read after the increase, so the refill includes the
        // newly granted amount.
        Character_CustomModule_PlayerAttributesHandler.instance.breath = Character_CustomModule_PlayerAttributesHandler.instance.getOverallMaxBreath;
        SyncHandler.getGeneralData.count_breathHeartsConsumed++;

        yield return new WaitForSeconds(this.playerReleaseDelay);
        playerCharacter.RemoveProtection();
        playerCharacter.EndStun();
        // Deactivating the object also stops any coroutine still running on it, so a camera
        // sequence longer than the pickup's total time is cut off here.
        yield return new WaitForSeconds(10);
        this.gameObject.SetActive(false);
    }

    private IEnumerator CameraWorkRoutine()
    {
        this.cameraVol_first.SetActive(true);
        yield return new WaitForSeconds(this.cameraDelay_second);
        this.cameraVol_first.SetActive(false);
        // Each yield return null leaves one frame between turning the previous camera object off
        // and the next one on.
        yield return null;
        this.cameraVol_second.SetActive(true);
        yield return new WaitForSeconds(this.cameraDelay_third);
        this.cameraVol_second.SetActive(false);
        yield return null;
        this.cameraVol_third.SetActive(true);
        yield return new WaitForSeconds(this.cameraDelay_clear);
        this.cameraVol_third.SetActive(false);
    }
}
