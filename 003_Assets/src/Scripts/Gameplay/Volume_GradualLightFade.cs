/*
 * Scales a set of lights between zero and their stored full intensity according to where the main
 * camera sits across this box volume along one axis. Awake computes the world-space edges of the
 * box collider and, if asked, switches the lights off. A player entering starts one per-frame
 * coroutine that maps the camera position to a 0–1 factor. That coroutine keeps running after the
 * player leaves and ends only once the factor settles at 0 or 1, so it does not stop while the
 * lights are at a partial brightness.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Volume_GradualLightFade : Volume_Base {
    private enum FadeDirection { LeftToRight, RightToLeft, UpToDown, DownToUp}

    [SerializeField] private Volume_GradualLightFade.FadeDirection fadeDirection;
    [SerializeField] private bool disableLightsOnStart = true;
    [SerializeField] private Light[] affectedLights;
    /// <summary>
    /// Full intensity for each light, matched by index to affectedLights; the fade multiplies this
    /// entry by the 0–1 factor.
    /// </summary>
    [ReadOnly] [SerializeField] float[] originalIntensity;

    bool didTrigger;
    Vector2 edgePoints, heightPoints;
    BoxCollider col;
    Coroutine fadeHandler;

    bool isPlayerIn;
    protected override void Awake() {
        base.Awake();

        col = GetComponent<BoxCollider>();
        // edgePoints holds the box's left (x) and right (y) world X, and heightPoints its bottom
        // and top world Y, built from the object position, the collider size times the local
        // scale, and the collider center; e.g. position.x 10, size.x 4, scale 1 and center 0 give
        // edges 8 and 12.
        edgePoints = new Vector2(transform.position.x - col.size.x / 2 * transform.localScale.x + col.center.x, transform.position.x + col.size.x / 2 * transform.localScale.x + col.center.x);
        heightPoints = new Vector2(transform.position.y - col.size.y / 2 * transform.localScale.y + col.center.y, transform.position.y + col.size.y / 2 * transform.localScale.y + col.center.y);

        for (int i = 0; i < affectedLights.Length; i++) {
            if (affectedLights[i] == null) {
                continue;
            }

            if (disableLightsOnStart) {
                affectedLights[i].intensity = 0;
                affectedLights[i].enabled = false;
            }
        }
    }

    protected override void OnCharacterEnter(CharacterHandler character) {
        if (!character.getIsPlayer) {
            return;
        }
        isPlayerIn = true;

        // fadeHandler is cleared only when the coroutine finishes, so re-entering while it runs
        // keeps the single running loop instead of starting a second one.
        if (fadeHandler == null) {
            fadeHandler = StartCoroutine(HandleGradualLightFade());
        }
    }

    protected override void OnCharacterExit(CharacterHandler character) {
        if (!character.getIsPlayer) {
            return;
        }

        isPlayerIn = false;
    }

    IEnumerator HandleGradualLightFade() {
        float intensityValue = 0;
        // The camera, not the entering character, drives the factor.
        Transform cameraTransform = Camera.main.transform;

        while (true) {
            if (fadeDirection == FadeDirection.LeftToRight) {
                // Each branch divides the camera's distance from the starting edge by the signed
                // width; with edges 8 and 12 and the camera at 9, LeftToRight gives (9-8)/4 = 0.25
                // and RightToLeft gives (9-12)/(8-12) = 0.75.
                intensityValue = (cameraTransform.position.x - edgePoints.x) / (edgePoints.y - edgePoints.x);
            }
            else if (fadeDirection == FadeDirection.RightToLeft) {
                intensityValue = (cameraTransform.position.x - edgePoints.y) / (edgePoints.x - edgePoints.y);
            }
            else if (fadeDirection == FadeDirection.DownToUp) {
                intensityValue = (cameraTransform.position.y - heightPoints.x) / (heightPoints.y - heightPoints.x);
            }
            else if (fadeDirection == FadeDirection.UpToDown) {
                intensityValue = (cameraTransform.position.y - heightPoints.y) / (heightPoints.x - heightPoints.y);
            }

            // Positions beyond either edge give values outside 0–1, which the clamp pins to dark
            // or full.
            intensityValue = Mathf.Clamp(intensityValue, 0, 1);
            for (int i = 0; i < affectedLights.Length; i++) {
                if (affectedLights[i] == null) {
                    continue;
                }

                affectedLights[i].intensity = originalIntensity[i] * intensityValue;
                // Lights are disabled at exactly zero and re-enabled as soon as the factor rises,
                // checking enabled first so the flag is written only on a change.
                if (intensityValue == 0 && affectedLights[i].enabled) {
                    affectedLights[i].enabled = false;
                }
                else if (intensityValue > 0 && !affectedLights[i].enabled) {
                    affectedLights[i].enabled = true;
                }                
            }

            // With the player gone the loop ends only at an extreme, clearing fadeHandler so the
            // next entry can start a fresh coroutine.
            if (!isPlayerIn) {
                if (intensityValue == 0 || intensityValue == 1) {
                    fadeHandler = null;
                    yield break;
                }
            }

            yield return null;
        }
    }
}
