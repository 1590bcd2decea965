/*
 * Shows a nervepass as active or inactive from a synced owner flag, and can activate it. Start
 * runs UpdateStatus right away, or waits for SyncHandler to become ready when a flag is set.
 * Activate dissolves the locked roots, switches the visuals, enables interaction, writes 1 to the
 * flag and reports an achievement event. RevealInMap places a map marker named after the flag.
 */
using UnityEngine;

/* This is a simple script to handle the nervepass behaviour */
public class Gameplay_Nervepass : MonoBehaviour
{
	[SerializeField]
	NpcHandler npcHandler;
    [SerializeField]
    Transform lockedRootsCarrier;
    [SerializeField]
    GameObject isActiveCarrier;
    [SerializeField]
    GameObject isInactiveCarrier;
    [SerializeField]
    GlobalSyncerFlag ownerFlag;
    [SerializeField]
    Animator nervepassAnimator;
    [SerializeField]
    ParticleSystem ps_inactive;
    [SerializeField]
    Syncer puppetSyncer; //Get the syncer on the puppet when the nervepass is falled

	void Start()
	{
		//If the flag is set to use global syncer (if your IMPORTANT FLAG is set up)
		if (ownerFlag != null && !SyncHandler.instance.getIsReady) {
			StartCoroutine (WaitForSyncHandler ());
			return;
		}
		UpdateStatus ();
	}

	System.Collections.IEnumerator WaitForSyncHandler()
	{
		while (!SyncHandler.instance.getIsReady)
			yield return null;
		// Two extra frames pass after SyncHandler reports ready before the status is read.
		yield return null;
		yield return null;
		UpdateStatus ();
	}

    void UpdateStatus()
    {
        // Three cases. A disabled puppet syncer with flag 0 activates now. A missing flag or flag
        // 1 shows the active state. Anything else shows the inactive state.
        if (puppetSyncer != null && puppetSyncer.getIsDisabled && ownerFlag != null && ownerFlag.GetFlagValue() == 0)
        {
            lockedRootsCarrier.gameObject.SetActive(false);
            Activate();
        } else if (ownerFlag == null || ownerFlag.GetFlagValue() == 1)
        {
            isActiveCarrier.SetActive(true);
            isInactiveCarrier.SetActive(false);
            nervepassAnimator.Play("Active");
            lockedRootsCarrier.gameObject.SetActive(false);
            npcHandler.SetCanInteract(true);
            ps_inactive.Stop();
        } else
        {
            isActiveCarrier.SetActive(false);
            isInactiveCarrier.SetActive(true);
            nervepassAnimator.Play("Inactive");
            npcHandler.SetCanInteract(false);
            ps_inactive.Play();
        }
    }

    public void Activate()
    {
        Animator[] lockedAnimators = lockedRootsCarrier.GetComponentsInChildren<Animator>();
        foreach (Animator anim in lockedAnimators)
        {
            // Random speeds between 0.5 and 1 make the roots dissolve out of step.
            anim.speed = Random.Range(0.5f, 1f);
            anim.Play("Dissolve");
            anim.keepAnimatorControllerStateOnDisable = true;
        }
        npcHandler.SetCanInteract(true);

        isActiveCarrier.SetActive(true);
        isInactiveCarrier.SetActive(false);
        ps_inactive.Stop();
        nervepassAnimator.Play("Active");
        // Activate expects ownerFlag to be set. Writing 1 makes later UpdateStatus calls take the
        // active branch.
        ownerFlag.SetFlagValue(1);

        AchievementsManager.instance.GameEvent_NervepassActivate();
    }

    public void RevealInMap()
    {
		// When no flag is assigned, the marker is named Hub.
		SyncHandler.instance.UpdateMapMarker ("Nervepass: " + (ownerFlag != null ? ownerFlag.name : "Hub"), transform.position);
    }
}
