/*
 * Places a brief collider at the player and, when it takes a melee hit that has a hitter during
 * its active window, sends "Trigger" to the player's first equipped weapon graphic handler.
 * Activate moves and orients it, enables the collider and sets the window end, and it relies on
 * Init having found the player. A watcher coroutine disables the collider when the window passes.
 * A successful trigger ends the window at once, so it fires at most once per activation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gameplay_Item_WeaponEchoTrigger : MonoBehaviour, IHitable
{
    /// <summary>
    /// Assigned in Start, so the last instance to start is the one kept.
    /// </summary>
    public static Gameplay_Item_WeaponEchoTrigger instance;

    [Header("Sends a 'Trigger' message to the first weapon graphic handler held by the caster.")]
    [SerializeField]
    private float echoDuration = .5f;

    private float activeUntilTime;

    private CharacterHandler playerCharacter;
    private Collider col;
    private Coroutine colDisabledRoutine;

    public Transform GetHitableTransform { get { return transform; } }
    private void Start()
    {
        instance = this;
        col = GetComponent<Collider>();
        col.enabled = false;
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        while (Character_CustomModule_PlayerController.playerCharacter == null) { yield return null; }

        playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
    }

    public void Activate()
    {
        activeUntilTime = Time.time + echoDuration;
        transform.position = playerCharacter.transform.position;
        // A facing of 1 gives 0°, -1 gives 180°, and any other value gives 90° about the Y axis.
        transform.eulerAngles = Vector3.up * (playerCharacter.getFacingDirection == 1 ? 0 : playerCharacter.getFacingDirection == -1 ? 180 : 90);
        col.enabled = true;
        // Only one watcher runs at a time. A repeated Activate just moves activeUntilTime later,
        // and the running loop picks that up.
        colDisabledRoutine ??= StartCoroutine(DisableColliderDelay());
    }

    IEnumerator DisableColliderDelay()
    {
        while (Time.time < activeUntilTime) { yield return null; }
        col.enabled = false;
        colDisabledRoutine = null;
    }

    void Trigger(HitParameters hitParams)
    {
        if (Time.time > activeUntilTime) { return; }
        if (hitParams.hitter == null || !hitParams.isMeleeHit) { return; }
        // Setting -1 fails the window check for later hits and lets the watcher finish on its next
        // frame.
        activeUntilTime = -1;
        playerCharacter.getCurrentlyEquippedWeaponGraphicHandlers[0].SendMessage("Trigger");

        col.enabled = false;
    }

    public void Kill() { }
    public void TakeHeal(float healAmount) { }

    public void TakeHit(HitParameters hitParameters)
    {
        Trigger(hitParameters);
    }
}
