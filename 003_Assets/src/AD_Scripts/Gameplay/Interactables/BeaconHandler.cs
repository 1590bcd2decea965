/*
 * Runs a beacon that the player activates once, then reveals a map group, raises a shared counter
 * and shows a message. Start waits for the Syncer to load; if the saved "Did Activate" flag is 1,
 * Activate(false) restores the active look without replaying the reveal. A live interaction calls
 * Activate(true), which plays the pull effect and starts RevealDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BeaconHandler : Interactable
{
    [Space(20)] [SerializeField] [Tooltip("The name of the groups can be found and defined under the MapHandler.")] private string revealGroup = "Group Name";
    [Space] [SerializeField] private GlobalSyncerFlag gsfCounter;
    [SerializeField] private Transform onActivateEnable;
    [SerializeField] private Volume_Message onActivateMessage;
    [SerializeField] private ParticleSystem playWhileBurrowed;
    [SerializeField] private float revealDelay = 2.0f;
   
    [SerializeField] private AudioSource playWhileBurrowedAudio;
    [SerializeField] private AudioSource playWhileActiveAudio;
    [SerializeField] private ParticleSystem playOnPull;
    [SerializeField] private Animator anim;

    private Syncer syncer;
    private bool isActive;
    
    protected override void OnInteract()
    {
        Activate(true);
    }

    void Start()
    {
        syncer = GetComponent<Syncer>();
        anim.keepAnimatorControllerStateOnDisable = true;
        // The Syncer may not have loaded yet, so the callback defers reading the saved flag until
        // its data exists.
        if (syncer.getIsLoaded) OnSyncerReady();
        else syncer.OnSyncerReady(OnSyncerReady);
    }

    void OnEnable()
    {
        // Keeps the burrowed particles stopped if the object is re-enabled after activation.
        if (isActive) playWhileBurrowed.Stop();
    }
    
    private void OnSyncerReady()
    {
        if (syncer.GetFlagValue("Did Activate") == 1) Activate(false);
    }
    
    private void Activate(bool reveal)
    {
        canInteract = false;
        isActive = true;
        onActivateEnable.gameObject.SetActive(true);
        // With reveal false the beacon jumps straight to Idle and skips the pull effect and the
        // delayed rewards.
        anim.Play(reveal ? "Activate" : "Idle");
        playWhileBurrowed.Stop();

        if (reveal)
        {
            playOnPull.Play();
            StartCoroutine(RevealDelay());
        }
        else
        {
            playWhileActiveAudio.gameObject.SetActive(true);
            playWhileBurrowedAudio.gameObject.SetActive(false);
        }
    }

    private IEnumerator RevealDelay()
    {
        yield return new WaitForSeconds(revealDelay);
        playWhileActiveAudio.gameObject.SetActive(true);
        playWhileBurrowedAudio.gameObject.SetActive(false);
        // Once this flag is saved, a reload takes the Activate(false) path, so the counter and map
        // reveal are not applied a second time.
        syncer.SetFlagValue("Did Activate", 1);
        MapHandler.instance.EnableMapReveal(revealGroup);
        gsfCounter.IncreaseFlagValue();
        yield return new WaitForSeconds(4.0f);
        onActivateMessage.Trigger();
    }

    public void RevealInMap()
    {
        SyncHandler.instance.UpdateMapMarker("Beacon: " + syncer.getSyncerID, transform.position);
    }
}
