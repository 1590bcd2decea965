/*
 * Drives a boss arena's platforms by playing named states on their Animators. Platforms are
 * grouped by phase and by side. DropPhasePlatforms makes a phase's platforms fall and removes them
 * from both side lists, so later slams and rises no longer move them. MassiveSlam plays the slam
 * particle effects, instantly drops one side, waits, then raises that same side again, while
 * RiseOpositePlatforms raises the other side. The static instance and the effect array are set
 * only once the Syncer reports loaded, so MassiveSlam depends on that setup having run.
 */
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Gameplay_Boss_Amalgamation_Encounter2 : MonoBehaviour {
    public static Gameplay_Boss_Amalgamation_Encounter2 instance;

    [SerializeField] List<Animator> phase1Platforms = new List<Animator>();
    [SerializeField] List<Animator> phase2Platforms = new List<Animator>();
    [SerializeField] List<Animator> phase3Platforms = new List<Animator>();

    [Space] [SerializeField] float massiveSlamPlatformsDropDuration = 10;

    [Space] [SerializeField] Transform arenaMassiveSlamEffectsCarrier;
    ParticleSystem[] arenaMassiveSlamEffects;

    [SerializeField] List<Animator> rightSidePlatforms = new List<Animator>();
    [SerializeField] List<Animator> leftSidePlatforms = new List<Animator>();

    #region Initialize
        Syncer syncer;
    #endregion

    void Start() {
        // This "syncer" is just to ensure that everything is loaded before doing anything with it
        syncer = GetComponent<Syncer>();
        // Runs setup at once if loading is already done; otherwise it registers the same method as
        // a callback.
        if(syncer.getIsLoaded) OnSyncerReady();
        else syncer.OnSyncerReady(OnSyncerReady);
    }

    /// <summary>
    /// Each enable restores normal playback speed on every platform still in a side list.
    /// </summary>
    void OnEnable() {
        for (int i = 0; i < rightSidePlatforms.Count; i++) {
            rightSidePlatforms[i].speed = 1;
        }
        for (int i = 0; i < leftSidePlatforms.Count; i++) {
            leftSidePlatforms[i].speed = 1;
        }
    }

    void OnSyncerReady() {
        // An inactive object neither claims the static instance nor gathers its effects.
        if(gameObject.activeSelf) {
            instance = this;
            arenaMassiveSlamEffects = arenaMassiveSlamEffectsCarrier.GetComponentsInChildren<ParticleSystem>();
        }
    }

    public void DropPhasePlatforms(int phase) {
        List<Animator> platformAnims = new List<Animator>();
        // Only 1 and 2 have their own lists; any other value, including 0 or negatives, uses the
        // phase 3 list.
        switch (phase) {
            case 1:
                platformAnims = phase1Platforms;
                break;
            case 2:
                platformAnims = phase2Platforms;
                break;
            default:
                platformAnims = phase3Platforms;
                break;
        }

        for (int i = 0; i < platformAnims.Count; i++) {
            Animator anim = platformAnims[i];
            // Platforms already in Fall are skipped, so repeated calls don't restart the
            // crossfade.
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Fall")) continue;

            anim.CrossFadeInFixedTime("Fall", 0.2f);
            // Dropping a platform out of both side lists stops slam drops and rises from moving it
            // again.
            rightSidePlatforms.Remove(anim);
            leftSidePlatforms.Remove(anim);
        }
    }

    /// <summary>
    /// True raises the left list and false the right, the opposite of the list
    /// HandleMassiveSlamPlatformsDrop drops for the same value.
    /// </summary>
    public void RiseOpositePlatforms(bool slamSide) {
        List<Animator> platformAnims = new List<Animator>();
        if (slamSide) platformAnims = leftSidePlatforms;
        else platformAnims = rightSidePlatforms;

        for (int i = 0; i < platformAnims.Count; i++) {
            Animator anim = platformAnims[i];
            // Only platforms in some other state, such as a fallen one, are sent back to Rise.
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle")) continue;
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Rise")) continue;
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Shake")) continue;

            anim.speed = 1;
            anim.Play("Rise");
        }
    }

    public void MassiveSlam(bool slamSide) {
        for(int i = 0; i < arenaMassiveSlamEffects.Length; i++) {
            arenaMassiveSlamEffects[i].Play();
        }
        StartCoroutine(HandleMassiveSlamPlatformsDrop(slamSide));
    }

    IEnumerator HandleMassiveSlamPlatformsDrop(bool slamSide) {
        List<Animator> platformsToFall;
        // True drops the right list and false the left.
        if (slamSide) platformsToFall = rightSidePlatforms;
        else platformsToFall = leftSidePlatforms;

        for (int i = 0; i < platformsToFall.Count; i++) {
            Animator anim = platformsToFall[i];

            anim.speed = 1;
            anim.Play("Fall Instant");
        }

        // With the default of 10, the dropped side stays down for 10 seconds before the rise pass.
        yield return new WaitForSeconds(massiveSlamPlatformsDropDuration);

        List<Animator> platformsToRise;
        // The same list is picked again, so the side that fell is the side that rises, minus any
        // platform a phase drop removed during the wait.
        if (slamSide) platformsToRise = rightSidePlatforms;
        else platformsToRise = leftSidePlatforms;

        for (int i = 0; i < platformsToRise.Count; i++) {
            Animator anim = platformsToRise[i];
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle")) continue;
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Rise")) continue;
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Shake")) continue;

            anim.speed = 1;
            anim.Play("Rise");
        }
    }
}
