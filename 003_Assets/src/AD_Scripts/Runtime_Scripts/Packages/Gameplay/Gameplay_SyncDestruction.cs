/*
 * Restores a destroyed state from the Syncer's saved flags: once the Syncer is loaded, a nonzero
 * "IsDestroyed" flag hides the disable targets and shows the enable targets. SetDestroyed only
 * writes the flag, so the swap is applied when OnSyncerReady next runs.
 */
using UnityEngine;

[RequireComponent(typeof(Syncer))]
public class Gameplay_SyncDestruction : MonoBehaviour
{
    [SerializeField] private Transform[] disableTargets, enableTargets;

    private Syncer syncer;

    private void Awake()
    {
        syncer = GetComponent<Syncer>();

        // Covers both orders: runs at once if the Syncer is already loaded, otherwise waits for
        // its callback.
        if (syncer.getIsLoaded)
        {
            OnSyncerReady();
        }
        else
        {
           syncer.OnSyncerReady(OnSyncerReady);
        }
    }

    private void OnSyncerReady()
    {
        if (syncer.GetFlagValue("IsDestroyed") != 0)
        {
            foreach (var target in disableTargets)
            {
                target.gameObject.SetActive(false);
            }
            foreach (var target in enableTargets)
            {
                target.gameObject.SetActive(true);
            }
        }
    }

    public void SetDestroyed()
    {
        syncer.SetFlagValue("IsDestroyed",1);
    }
}
