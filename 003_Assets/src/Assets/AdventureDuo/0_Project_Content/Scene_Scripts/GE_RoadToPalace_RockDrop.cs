/*
 * Saves a rock puzzle's progress in the attached Syncer as an unlock count and a pulled flag.
 * Start waits for the Syncer to load before OnSyncerReady restores both values. IncrementUnlocks
 * and SetHasBeenPulled update and store the values during play. The restored values decide whether
 * the rock can be absorbed or is moved straight to its post-pull spot.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Syncer))]

public class GE_RoadToPalace_RockDrop: MonoBehaviour
{
    [SerializeField] Syncer syncer;
    [SerializeField] Prototype_CallEventOnAbsorb rock;
    [Tooltip("Events to perform if the rock has already been pulled before.")]
    [SerializeField] UnityEvent onSyncerLoad_HasBeenPulledEvents;
    [Tooltip("Target transform to teleport the rock to if it has already been pulled before.")]
    [SerializeField] Transform target_HasBeenPulled;
    [Tooltip("DEBUG - require only one lock to activate pulling on the rock.")]
    [Space]
    [SerializeField] bool debug_OneLockRequired;
    string key_LocksUnlocked = "Locks Unlocked";
    string key_HasBeenPulled = "Has Been Pulled?";

    int value_LocksUnlocked;
    int value_HasBeenPulled;

    /// <summary>
    /// Unity calls Reset in the editor, so this fills the syncer from the same GameObject.
    /// </summary>
    private void Reset()
    {
        syncer = GetComponent<Syncer>();
    }

    void Start()
    {
        // Flags are only read once the Syncer has loaded, either right away or through the
        // registered callback.
        if(syncer.getIsLoaded)
        {
            OnSyncerReady();
        }
        else
        {
            syncer.OnSyncerReady(OnSyncerReady);
        }
    }

    void OnSyncerReady()
    {
        //Locks unlocked int flag.
        if (syncer.HasFlag(key_LocksUnlocked))
        {
            value_LocksUnlocked = syncer.GetFlagValue(key_LocksUnlocked);
            value_HasBeenPulled = syncer.GetFlagValue(key_HasBeenPulled);
            // Passing true skips enabling absorb when the stored pulled flag is already 1.
            CheckIfShouldEnableAbsrob(true);
        }
        else
        {
            // On first load the flag is absent, so its default of 0 is written.
            syncer.SetFlagValue(key_LocksUnlocked, value_LocksUnlocked);
        }

        //Has Been Pulled int flag.
        if (syncer.HasFlag(key_HasBeenPulled))
        {
            value_HasBeenPulled = syncer.GetFlagValue(key_HasBeenPulled);
            CheckIfShouldDoPostPull();
        }
        else
        {
            syncer.SetFlagValue(key_LocksUnlocked, value_LocksUnlocked);
        }
    }

    void CheckIfShouldEnableAbsrob(bool syncerLoadCheck)
    {
        // Example: two IncrementUnlocks calls give a count of 2 with pulled at 0, so absorb turns
        // on. With the debug toggle, a count of 1 is enough.
        if(!syncerLoadCheck || value_HasBeenPulled != 1)
            if(value_LocksUnlocked == 2 && value_HasBeenPulled == 0)
            {
                rock.IsAbsorbEnabled = true;
            }
            else if(value_LocksUnlocked == 1 && debug_OneLockRequired)
            {
                rock.IsAbsorbEnabled = true;
            }
    }

    void CheckIfShouldDoPostPull()
    {
        if(value_HasBeenPulled == 1)
        {
            //Teleport rock to target transform.
            onSyncerLoad_HasBeenPulledEvents.Invoke();
            // This copies the target's local position, not its world position.
            rock.transform.localPosition = target_HasBeenPulled.localPosition;
        }
    }

    public void IncrementUnlocks()
    {
        value_LocksUnlocked += 1;
        syncer.SetFlagValue(key_LocksUnlocked, value_LocksUnlocked);
        CheckIfShouldEnableAbsrob(false);
    }

    public void SetHasBeenPulled()
    {
        // This only stores the flag. The rock moves to the target on the next Syncer load.
        value_HasBeenPulled = 1;
        syncer.SetFlagValue(key_HasBeenPulled, value_HasBeenPulled);
    }
}
