using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Volume_LightFadeController : MonoBehaviour
{
    public List<Light> affectedTargets = new List<Light>();
    [SerializeField] private bool turnOffOnStart = true;
    
    bool didFade;

    private void Start() {
        // to ensure nothing wrong was placed
        if (affectedTargets.Count == 0) {
            Debug.LogError("Light Fade Volume is not set up properly.");
            gameObject.SetActive(false);
            return;
        }

        GetComponent<BoxCollider>().isTrigger = true;

        // e.g.: To allow preview in editor but disable it at play time.
        if (turnOffOnStart) {
            foreach (Light affectedTarget in affectedTargets) {
                // if it was not destroyed or had something wrong
                if (affectedTarget == null || !affectedTarget.isActiveAndEnabled) {
                    continue;
                }

                // disables it
                affectedTarget.gameObject.SetActive(false);
            }
        }
    }

    public void FadeInCall() {
        if (didFade) {
            return;
        }

        foreach (Light affectedTarget in affectedTargets) {
            affectedTarget.gameObject.SetActive(true);
            affectedTarget.intensity = 0;
        }

        StartCoroutine("FadeIn");
    }

    IEnumerator FadeIn() {
        foreach (Light affectedTarget in affectedTargets) {
        }

        yield return null;
    }

    private void OnTriggerEnter(Collider col) {
        // doesn't need to re-check, obviously, and also only check for player.
        if (!col.CompareTag("Character") || didFade) {
            return;
        }

        if (col.transform.GetComponent<CharacterHandler>() != Character_CustomModule_PlayerController.instance.getCharacter) {
            return;
        }

        FadeInCall();
    }
}
