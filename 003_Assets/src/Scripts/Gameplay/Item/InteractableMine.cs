/*
 * Interacting with a mine pulls and stuns the player beside it, then either parents the mine to
 * the player's left hand or plays its animation. It then breaks the mine, gives the configured
 * item and releases the player. pickupDelay, breakDelay, sep_absorb_playDelay and
 * playerReleaseDelay set the timing, and the object is deactivated 10 s after release.
 */
using System.Collections;
using UnityEngine;

public class InteractableMine : Interactable
{
    [Space(20)]
    [SerializeField] private Data_Item itemGiven;
    [SerializeField] private int givenAmount = 1;
    [SerializeField] private float pickupDelay = 0.5f;
    [SerializeField] private float breakDelay = 2f;
    [SerializeField] private float playerReleaseDelay = 1f;
    [Space]
    [SerializeField] private float playerDistance = 1f;
    [SerializeField] private bool parentToSocket;
    [SerializeField] private Animator mineAnimator;
    [SerializeField] private string mineState;
    [SerializeField] private Transform mineGraphic;
    [SerializeField] private ParticleSystem mineBreakPS;
    [SerializeField] private ParticleSystem minePullPS;
    [SerializeField] private ControllerVibrationHandler.VibrationPresetEnum onBreakVibration;
    [Space]
    [SerializeField] private Profile_SoundEffect sep_break;
    [SerializeField] private Profile_SoundEffect sep_absorb;
    [SerializeField] private float sep_absorb_playDelay = 1f;
    protected override void OnInteract()
    {
        StartCoroutine(PickUp());
    }
    private IEnumerator PickUp()
    {
        CharacterHandler playerCharacter = Character_CustomModule_PlayerController.playerCharacter;

        // The player is placed on the side of the mine where they already stand: with the mine at
        // x 3 and the player at 5, the target x is 3 + playerDistance; with the player at 1, it is
        // 3 - playerDistance.
        playerCharacter.PullPosition(
            new Vector3(transform.position.x + playerDistance * (transform.position.x < playerCharacter.transform.position.x ? 1 : -1), transform.position.y, playerCharacter.transform.position.z),
            true, false, false, false, 1f);
        playerCharacter.FaceTowardsPoint(transform.position);
        playerCharacter.SetProtection();
        playerCharacter.Stun();
        minePullPS.Play();

        // Stored so the mine can be returned to its own parent after being held in the hand.
        Transform previousParent = transform.parent;
        if (parentToSocket) {
            yield return new WaitForSeconds(pickupDelay);
            transform.parent = playerCharacter.getGraphicHandler.GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.HandLeft).getSocketTransform;
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
        }
        else {
            mineAnimator.Play(mineState);
        }
        // Subtracting pickupDelay keeps the break sound at breakDelay - 0.05 s from the start
        // either way. E.g. pickupDelay 0.5 and breakDelay 2 give 0.5 + 1.45 = 1.95 s, with the
        // break itself 0.1 s later at 2.05 s.
        yield return new WaitForSeconds(parentToSocket ? breakDelay - pickupDelay - 0.05f : breakDelay - 0.05f);
        sep_break.Play();
        yield return new WaitForSeconds(0.1f);

        if (parentToSocket)
            transform.parent = previousParent;
        mineGraphic.gameObject.SetActive(false);
        GetComponent<Syncer>().SetFlagValue("Disabled", 1);
        canInteract = false;
        mineBreakPS.Play();
        ControllerVibrationHandler.instance.VibrateControllerPreset(onBreakVibration);
        PlayerData_Inventory.instance.GiveItem(itemGiven, givenAmount, true, 0);

        yield return new WaitForSeconds(sep_absorb_playDelay);
        sep_absorb.Play();
        yield return new WaitForSeconds(playerReleaseDelay);
        playerCharacter.RemoveProtection();
        playerCharacter.EndStun();

        yield return new WaitForSeconds(10f);
        gameObject.SetActive(false);
    }
}
