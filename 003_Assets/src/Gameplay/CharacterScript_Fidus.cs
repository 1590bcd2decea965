/*
 * Runs a boss character's visual transitions, triggered from public methods. Several of those
 * methods only forward to the Gameplay_Boss_Fidus singleton. StartBurning swaps body pieces for
 * the third phase, hands the leg pieces to the shared effects carrier, starts a timed shockwave
 * sound sequence and grows the character. Start caches the parent transform as the carrier that
 * Enlarge scales, so Enlarge must not run before Start.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class CharacterScript_Fidus : MonoBehaviour {
    [SerializeField] Data_AnimationEvent_Special_ProjectileBurst constantProjectiles;

    [Space]
    [SerializeField] Transform cameraTarget;
    public Transform getCameraTarget { get { return cameraTarget; } }
    [SerializeField] Transform hipsJoint;
    [SerializeField] Transform handJoint;
    [SerializeField] GameObject legPiecesLeft;
    [SerializeField] GameObject legPiecesRight;

    [SerializeField] GameObject[] disableOnPhase3;
    [SerializeField] GameObject enableOnPhase3;

    [Space]
    [SerializeField] float enlargeSize = 1.5f;
    [SerializeField] float enlargeSpeed = 0.4f;

    [Space]
    [SerializeField] Profile_SoundEffect sep_onSeperation;
    [SerializeField] Profile_SoundEffect[] phase3_dyingShockwaveSEPs;
    CharacterGraphicHandler graphicHandler;
    CharacterHandler characterHandler;
    Transform graphicCarrier;

    void Start() {
        graphicCarrier = transform.parent;
        graphicHandler = GetComponent<CharacterGraphicHandler>();
        characterHandler = graphicHandler.getCharacterHandler;
    }

    public void DropArenaLamps() {
        Gameplay_Boss_Fidus.instance.DropArenaLamps();
    }

    public void StartBurning() {
        handJoint.localScale = Vector3.zero;
        handJoint.gameObject.SetActive(false);
        legPiecesLeft.SetActive(true);
        // Reparenting to the misc carrier lets the pieces stay in the scene and move independently
        // of this character; each piece is destroyed ten seconds later.
        legPiecesLeft.transform.parent = EffectHandler.instance.getMiscCarrier;
        Destroy(legPiecesLeft, 10);
        legPiecesRight.SetActive(true);
        legPiecesRight.transform.parent = EffectHandler.instance.getMiscCarrier;
        Destroy(legPiecesRight, 10);

        for (int i = 0; i < disableOnPhase3.Length; i++) {
            disableOnPhase3[i].SetActive(false);
        }
        enableOnPhase3.SetActive(true);

        hipsJoint.localScale = Vector3.zero;
        hipsJoint.gameObject.SetActive(false);

        graphicHandler.getCharacterEffectsHandler.EffectName("Start Burning");

        StartCoroutine(Phase3DyingShockwaveRoutine());
        sep_onSeperation.PlayAtOrigin(transform);

        Enlarge();
    }

    /// <summary>
    /// Waits 20 seconds, then plays the shockwave sounds in order with shrinking gaps: 1 s after
    /// indices 0–5, 0.5 s after 6–9 and 0.25 s after the rest. With 12 sounds, for example, the
    /// last one plays 6 + 2 + 0.25 = 8.25 s after the first.
    /// </summary>
    IEnumerator Phase3DyingShockwaveRoutine() {
        yield return new WaitForSeconds(20);

        for (int i = 0; i < phase3_dyingShockwaveSEPs.Length; i++) {
            phase3_dyingShockwaveSEPs[i].PlayAtOrigin(transform);

            if(i == 0 || i == 1 || i == 2 || i == 3 || i == 4 || i == 5) {
                yield return new WaitForSeconds(1);
            }
            else if (i == 6 || i == 7 || i == 8 || i == 9) {
                yield return new WaitForSeconds(.5f);
            }
            else {
                yield return new WaitForSeconds(.25f);
            }
        }
    }

    public void Enlarge() {
        StartCoroutine(HandleEnlarging());
    }

    IEnumerator HandleEnlarging() {
        Vector3 targetScale = Vector3.one * enlargeSize;
        float initialScale = graphicCarrier.localScale.x;
        // MoveTowards returns the target exactly once it is within one step, so this exact
        // comparison does end the loop.
        while (graphicCarrier.localScale != targetScale) {
            graphicCarrier.localScale = Vector3.MoveTowards(graphicCarrier.localScale, targetScale, enlargeSpeed * Time.deltaTime);
            yield return null;
        }

        // Width and height grow by the scale gained, measured on x only. Growing from 1 to an
        // enlargeSize of 1.5 multiplies each by 1.5, while starting from 1.2 gives a factor of
        // 1.3.
        characterHandler.getCharacterData.othersModule.characterWidth *= 1f + (enlargeSize - initialScale);
        characterHandler.getCharacterData.othersModule.characterHeight *= 1f + (enlargeSize - initialScale);
    }

    public void EnterPhase2Circle() {
        Gameplay_Boss_Fidus.instance.EnterPhase2Circle();
    }

    public void EnterPhase2Craters() {
        Gameplay_Boss_Fidus.instance.EnterPhase2Craters();
    }
}
