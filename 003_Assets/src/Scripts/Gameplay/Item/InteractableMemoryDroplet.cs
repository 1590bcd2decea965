/*
 * Interacting with the droplet runs two coroutines side by side. PickUp pulls, stuns and protects
 * the player, breaks the object into flying pieces after breakDelay, then shows messages and
 * releases the player after playerReleaseDelay. Meanwhile CameraWorkRoutine steps through three
 * camera volumes. The Syncer flag Disabled and canInteract = false mark the droplet as used, and
 * the whole object is deactivated 10 s after release.
 */
using System.Collections;
using UnityEngine;

public class InteractableMemoryDroplet : Interactable
{
    [Space(20)]
    [SerializeField] private Volume_Message.MessageSetting[] messages;
    [SerializeField] private float breakDelay = 2f;
    [SerializeField] private float playerReleaseDelay = 1f;
    [SerializeField] private GameObject baseCarrier;
    [SerializeField] private Transform brokenPiecesCarrier;
    [Space]
    [SerializeField] private float rigidbodiesForce = 2f;
    [SerializeField] private float playerDistance = 1f;
    [SerializeField] private string objectStateName;
    [SerializeField] private Transform objectGraphic;
    [SerializeField] private ParticleSystem objectBreakPS;
    [SerializeField] private ParticleSystem objectInitialPS;
    [SerializeField] private GameObject physicalColliderGO;
    [Space]
    [SerializeField] private GameObject cameraVol_first;
    [SerializeField] private float cameraDelay_second;
    [SerializeField] private GameObject cameraVol_second;
    [SerializeField] private float cameraDelay_third;
    [SerializeField] private GameObject cameraVol_third;
    [SerializeField] private float cameraDelay_clear;
    [Space]
    [SerializeField] private EZCameraShake.CameraShaker.ShakeParameters cameraShake_hit;
    [Space]
    [SerializeField] private GameObject SoundHolder;
    [SerializeField] private Profile_SoundEffect breakSEP;
    protected override void OnInteract()
    {
        StartCoroutine(PickUp());
        StartCoroutine(CameraWorkRoutine());
    }
    private IEnumerator PickUp()
    {
        CharacterHandler playerCharacter = Character_CustomModule_PlayerController.playerCharacter;

        // Places the player playerDistance units along +x from the droplet, keeping the player's
        // own y and z.
        playerCharacter.PullPosition(
            new Vector3(transform.position.x + playerDistance, playerCharacter.transform.position.y, playerCharacter.transform.position.z), 
            true, false, false, false, 1f);
        playerCharacter.SetFacingDirection(false);
        // Protection and stun set here stay on until the release step after playerReleaseDelay.
        playerCharacter.SetProtection();
        playerCharacter.Stun();
        objectInitialPS.Play();
        physicalColliderGO.SetActive(false);
        breakSEP.Play();

        yield return new WaitForSeconds(breakDelay);
        SoundHolder.SetActive(false);
        baseCarrier.SetActive(false);
        // Requires at least six Rigidbodies under brokenPiecesCarrier, taken in hierarchy order;
        // each of the first six gets its own impulse direction, and all of them get the same spin.
        Rigidbody[] rBodies = brokenPiecesCarrier.GetComponentsInChildren<Rigidbody>();
        rBodies[0].AddForce(new Vector3(0.8f, 1.5f, -0.4f) * rigidbodiesForce, ForceMode.Impulse);
        rBodies[1].AddForce(new Vector3(-0.8f, 1.5f, 0.4f) * rigidbodiesForce, ForceMode.Impulse);
        rBodies[2].AddForce(new Vector3(0f, 1.8f) * rigidbodiesForce, ForceMode.Impulse);
        rBodies[3].AddForce(new Vector3(0.4f, 1f, 0.8f) * rigidbodiesForce, ForceMode.Impulse);
        rBodies[4].AddForce(new Vector3(-0.4f, 1f, -0.8f) * rigidbodiesForce, ForceMode.Impulse);
        rBodies[5].AddForce(new Vector3(0f, 1.5f, 0.5f) * rigidbodiesForce, ForceMode.Impulse);
        foreach (var rBody in rBodies)
            rBody.AddTorque(Vector3.right * rigidbodiesForce * 50f, ForceMode.Impulse);
        Destroy(brokenPiecesCarrier.gameObject, 10f);

        EZCameraShake.CameraShaker.Instance.ShakeOnce(cameraShake_hit, transform.position, false, GlobalParameters.CameraShakeParameters.ShakePreset.None);

        objectGraphic.gameObject.SetActive(false);
        // Sets the Disabled flag through Syncer and turns interaction off, so the droplet can't be
        // used again.
        GetComponent<Syncer>().SetFlagValue("Disabled", 1);
        canInteract = false;
        objectBreakPS.Play();

        yield return new WaitForSeconds(playerReleaseDelay);
        UIMessageHandler.instance.WriteMessage(UIMessageHandler.MessageType.Kin, messages);
        playerCharacter.RemoveProtection();
        playerCharacter.EndStun();

        // Timeline from interaction with default delays: break at 2 s, release at 3 s,
        // deactivation at 13 s.
        yield return new WaitForSeconds(10f);
        gameObject.SetActive(false);
    }
    private IEnumerator CameraWorkRoutine()
    {
        // Each volume is turned off one frame before the next is turned on, so no two are active
        // together. With delays a, b and c, the volumes span 0 to a, a to a+b, and a+b to a+b+c
        // seconds, ignoring the frame gaps.
        cameraVol_first.SetActive(true);
        yield return new WaitForSeconds(cameraDelay_second);
        cameraVol_first.SetActive(false);
        yield return null;
        cameraVol_second.SetActive(true);
        yield return new WaitForSeconds(cameraDelay_third);
        cameraVol_second.SetActive(false);
        yield return null;
        cameraVol_third.SetActive(true);
        yield return new WaitForSeconds(cameraDelay_clear);
        cameraVol_third.SetActive(false);
    }
}
