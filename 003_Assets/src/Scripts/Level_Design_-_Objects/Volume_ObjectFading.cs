/*
 * Hands a list of objects to ObjectFadingHandler while the player stands in the volume and takes
 * them back when the player leaves. Entries while the objects are already faded are ignored. When
 * a Syncer is attached, the first exit instead hides the objects and the volume for good and
 * records a flag on the Syncer, which Start reads to repeat that disable. OnDestroy returns any
 * objects still faded to the handler.
 */
using UnityEngine;

public class Volume_ObjectFading : Volume_Base
{
    /// <summary>
    /// Flag name stored on the Syncer; value 1 means permanently disabled.
    /// </summary>
    string permanentlyDisabledString = "Is Permanently Disabled";

    [Header("Frontal objects layer should be set to Frontal,")]
    [Header("This way you can hide them easily from the Editor View.")]
    [Space(20)]
    [SerializeField] private Transform[] fadedObjects;
    /// <summary>
    /// True between a player entry and exit; guards against adding the same objects twice.
    /// </summary>
    bool fadedOut;

    Syncer syncer;

    void Start() {
        if (TryGetComponent<Syncer>(out Syncer s)) {
            syncer = s;
        }

        if (syncer && syncer.GetFlagValue(permanentlyDisabledString) == 1) {
            PermanentlyDisable();
        }
    }

    protected override void OnCharacterEnter(CharacterHandler character) {
        if (fadedOut) {
            return;
        }

        if (!character.getIsPlayer) {
            return;
        }

        fadedOut = true;
        foreach (Transform t in fadedObjects) {
            if (t == null) {
                continue;
            }

            // An object with its own Renderer is faded directly; otherwise every Transform from
            // GetComponentsInChildren, the parent included, is added one by one.
            if (t.GetComponent<Renderer>() != null) {
                ObjectFadingHandler.instance.AddFadingObject(t);
            }
            else {
                foreach (var child in t.GetComponentsInChildren<Transform>()) {
                    ObjectFadingHandler.instance.AddFadingObject(child);
                }
            }
        }
    }

    protected override void OnCharacterExit(CharacterHandler character) {
        if (!fadedOut) {
            return;
        }
        if (!character.getIsPlayer) {
            return;
        }

        // With a Syncer the exit ends the volume instead of undoing the fade, leaving fadedOut
        // set.
        if (syncer) {
            PermanentlyDisable();
            return;
        }

        fadedOut = false;
        foreach (Transform t in fadedObjects) {
            if (t == null) {
                continue;
            }

            if (t.GetComponent<Renderer>() != null) {
                ObjectFadingHandler.instance.RemoveFadingObject(t);
            }
            else {
                foreach (var child in t.GetComponentsInChildren<Transform>()) {
                    ObjectFadingHandler.instance.RemoveFadingObject(child);
                }
            }
        }
    }

    /// <summary>
    /// Releases objects still held by the handler when the volume goes away mid-fade.
    /// </summary>
    void OnDestroy() {
        if (!fadedOut) {
            return;
        }
        
        foreach (Transform t in fadedObjects) {
            if (t == null) {
                continue;
            }

            if (t.GetComponent<Renderer>() != null) {
                ObjectFadingHandler.instance.RemoveFadingObject(t);
            }
            else {
                foreach (var child in t.GetComponentsInChildren<Transform>()) {
                    ObjectFadingHandler.instance.RemoveFadingObject(child);
                }
            }
        }
    }

    public void PermanentlyDisable() {
        // can't function without a syncer.
        if (syncer) {
            // disables all the things it faded, 'permantently'.
            foreach (Transform t in fadedObjects) {
                if (t == null) {
                    continue;
                }
                t.gameObject.SetActive(false);
            }

            // Saved before deactivating this object, so a later Start reading value 1 repeats this
            // disable.
            syncer.SetFlagValue(permanentlyDisabledString, 1);
            gameObject.SetActive(false);

            return;
        }
        Debug.LogError(name + " was ordered to be permanently disabled, but has no syncer. Operation canceled.");
    }
}
