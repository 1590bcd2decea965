/*
 * Plays a camera cinematic while the player character is grabbed, shaking the camera at most every
 * 0.35 s. Update ends the cinematic as soon as the player is no longer grabbed.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class Gameplay_GrabCinematic : MonoBehaviour
{
    public static Gameplay_GrabCinematic instance;

    [SerializeField] ProCamera2DShake shakeHandler;
    Transform followTarget;
    CharacterCombatHandler playerCombatHandler;
    ProCamera2DCinematics cinematicHandler;

    bool isRunning;
    void Start()
    {
        // The instance is assigned only in Start, so it stays null until this component has
        // started.
        instance = this;
        cinematicHandler = GetComponent<ProCamera2DCinematics>();
    }

    float lastShake;

    void Update()
    {
        if (!isRunning)
        {
            return;
        }

        // This check is the only place in this file where the cinematic stops without an outside
        // call.
        if (!playerCombatHandler.isBeingGrabbed)
        {
            EndGrabCinematic();
            return;
        }

        if (Time.time - lastShake > 0.35f)
        {
            lastShake = Time.time;
            shakeHandler.Shake();
        }
    }

    public void StartGrabCinematic()
    {
        isRunning = true;
        // Resetting the timer here delays the first shake by at least 0.35 s after the start.
        lastShake = Time.time;
        playerCombatHandler = Character_CustomModule_PlayerController.playerCharacter.getCombatHandler;
        followTarget = Character_CustomModule_PlayerController.playerCharacter.getGraphicCarrier.transform;


        cinematicHandler.Play();
    }

    public void EndGrabCinematic()
    {
        isRunning = false;
        cinematicHandler.Stop();
    }
}
