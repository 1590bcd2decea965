/*
 * Drives the visual and gameplay side of one boss character's attacks, mostly through public
 * methods that animation events call at fixed points in each move. Start records the static
 * instance and waits for the graphic handler to finish before caching the character handler, AI
 * controller and animator, which most methods depend on. Grenades, darts and crystals each keep
 * their own state (held grenade list, alternating pullable side, which hand sockets hold the
 * crystals) between calls, so each attack's calls must come in order. Several events simply
 * forward to the fight controller singleton.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class CharacterScript_Shidra : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so the most recently started instance wins and the field stays null until
    /// then.
    /// </summary>
    public static CharacterScript_Shidra instance;

    #region Grenades
    [Space]
    [Header("Grenades")]
    [SerializeField] private Transform[] grenadeSockets = null;
    /// <summary>
    /// Indexed by the same position as the held grenade list in ThrowGrenades, so it needs at least
    /// one entry per grenade socket.
    /// </summary>
    [SerializeField] private Vector3[] grenadeThrowVelocity = null;
    [SerializeField] private GameObject grenadePrefab = null;
    /// <summary>
    /// Filled by CreateGrenades and emptied by ThrowGrenades; Prepare and Activate act only on what
    /// is in it at the time.
    /// </summary>
    private List<CharacterScript_Shidra_Grenade> heldGrenades = new List<CharacterScript_Shidra_Grenade>();
    #endregion

    #region Darts
    [Space(20)]
    [Header("Darts")]
    [SerializeField] private Transform[] dartSockets_first = null;
    [SerializeField] private Transform[] dartSockets_second = null;

    [SerializeField] private GameObject dartPrefab = null;

    /// <summary>
    /// Chosen by HandleDartsCreation when the socket index is 0; each side is read by pair index,
    /// so a side needs at least half as many entries as there are sockets, rounded up.
    /// </summary>
    [SerializeField] private DartsFormationPattern[] dartsFormationPatterns_first = null;
    [SerializeField] private DartsFormationPattern[] dartsFormationPatterns_second = null;

    /// <summary>
    /// Per-side rotation pairs for one dart layout; entry n of a side is used by the n-th dart on
    /// that side.
    /// </summary>
    [System.Serializable]
    private struct DartsFormationPattern
    {
        public PatternObject[] patternObjects_right;
        public PatternObject[] patternObjects_left;

        [System.Serializable]
        public class PatternObject
        {
            public float firstRotation;
            public float secondRotation;
        }
    }

    [Space]
    [SerializeField] private GameObject[] darts_held_bases = null;
    [SerializeField] private GameObject[] darts_held_firstBatch = null;
    [SerializeField] private GameObject[] darts_held_secondBatch = null;

    #endregion

    #region Light Party

    [Space(20)]
    [Header("Lazor Party")]
    [SerializeField] private float crystalLaserHitInterval = 0.3f;
    [SerializeField] private AffectTargets crystalLaserAffectedTargets = null;
    [SerializeField] private CommonHitParameters crystalLaserHitParameters = null;

    #endregion

    #region Crystals Shower

    [Space]
    [SerializeField] private Animator crystal_left = null;
    [SerializeField] private Animator crystal_right = null;
    [SerializeField] private Gameplay_LaserHandler crystal_laserHandlerLeft = null;
    [SerializeField] private Gameplay_LaserHandler crystal_laserHandlerRight = null;
    [SerializeField] private Vector3 crystal_topHandOffset_posLeft;
    [SerializeField] private Quaternion crystal_topHandOffset_rotLeft;
    [SerializeField] private Vector3 crystal_topHandOffset_posRight;
    [SerializeField] private Quaternion crystal_topHandOffset_rotRight;

    [Space(20)]
    [Header("Crystals Shower")]
    [SerializeField] private Transform crystalsShower_crystalLeft = null;
    [SerializeField] private Transform crystalsShower_crystalRight = null;
    private AudioSource crystalsShower_crystalLeft_loopAudioSource = null;
    private AudioSource crystalsShower_crystalRight_loopAudioSource = null;
    [SerializeField] private Gameplay_Prop_SelfPullingObject crystalsShower_selfPullerLeft = null;
    [SerializeField] private Gameplay_Prop_SelfPullingObject crystalsShower_selfPullerRight = null;

    [SerializeField] private Data_AnimationEvent_Special_ProjectileBurst crystalsShower_projectilesLeftFirst = null;
    [SerializeField] private Data_AnimationEvent_Special_ProjectileBurst crystalsShower_projectilesLeftFirst2 = null;
    [SerializeField] private Data_AnimationEvent_Special_ProjectileBurst crystalsShower_projectilesRightFirst = null;
    [SerializeField] private Data_AnimationEvent_Special_ProjectileBurst crystalsShower_projectilesRightFirst2 = null;
    [SerializeField] private Data_AnimationEvent_Special_ProjectileBurst crystalsShower_projectilesLeftSecond = null;
    [SerializeField] private Data_AnimationEvent_Special_ProjectileBurst crystalsShower_projectilesLeftSecond2 = null;
    [SerializeField] private Data_AnimationEvent_Special_ProjectileBurst crystalsShower_projectilesRightSecond = null;
    [SerializeField] private Data_AnimationEvent_Special_ProjectileBurst crystalsShower_projectilesRightSecond2 = null;
    [SerializeField] private GameObject crystalsShower_burrowedDartPrefab = null;

    [Space]
    [SerializeField] private Vector3 crystalsShower_topHandOffset_posLeft;
    [SerializeField] private Quaternion crystalsShower_topHandOffset_rotLeft;
    [SerializeField] private Vector3 crystalsShower_topHandOffset_posRight;
    [SerializeField] private Quaternion crystalsShower_topHandOffset_rotRight;
    [SerializeField] private ParticleSystem crystalsShower_ActivePseLeft = null;
    [SerializeField] private ParticleSystem crystalsShower_ActivePseRight = null;
    [SerializeField] private ParticleSystem crystalsShower_pullablePseLeft = null;
    [SerializeField] private ParticleSystem crystalsShower_pullablePseRight = null;

    /// <summary>
    /// True while the shower crystals sit on the lower hand sockets; SwapHands flips it and
    /// reparents to match.
    /// </summary>
    private bool crystalsHandsAreBot = true;

    #endregion

    #region Spear Hammer

    [SerializeField] private GameObject spearGameObject = null;
    [SerializeField] private Animator spearLaserAnim = null;
    [SerializeField] private GameObject rockGameObject = null;
    [SerializeField] private GameObject[] stonesGameObject = null;

    #endregion

    [Space(20)]
    [Header("Others")]
    [SerializeField] private float healPerTick = 10.0f;

    [SerializeField] private float staggerDuration = 3.5f;
    [SerializeField] private GameObject headDamager = null;
    [SerializeField] private float dartsCreationInterval = 0.3f;


    #region Component References

    private CharacterGraphicHandler graphicHandler = null;
    private CharacterHandler characterHandler = null;
    private AIController aiController = null;
    private Animator characterAnimator = null;

    #endregion

    /// <summary>
    /// Any pattern side whose length is not exactly 3 is replaced with a fresh 3-slot array, and
    /// those new slots are null until filled. Because the patterns are structs, the assignment goes
    /// through the array element so the stored pattern is changed in place.
    /// </summary>
    private void ValidateFormations()
    {
        for (int x = 0; x < dartsFormationPatterns_first.Length; x++)
        {
            if (dartsFormationPatterns_first[x].patternObjects_right.Length != 3)
            {
                dartsFormationPatterns_first[x].patternObjects_right = new DartsFormationPattern.PatternObject[3];
            }
            if (dartsFormationPatterns_first[x].patternObjects_left.Length != 3)
            {
                dartsFormationPatterns_first[x].patternObjects_left = new DartsFormationPattern.PatternObject[3];
            }
        }
        for (int x = 0; x < dartsFormationPatterns_second.Length; x++)
        {
            if (dartsFormationPatterns_second[x].patternObjects_right.Length != 3)
            {
                dartsFormationPatterns_second[x].patternObjects_right = new DartsFormationPattern.PatternObject[3];
            }
            if (dartsFormationPatterns_second[x].patternObjects_left.Length != 3)
            {
                dartsFormationPatterns_second[x].patternObjects_left = new DartsFormationPattern.PatternObject[3];
            }
        }
    }

    #region Properties

    public CharacterHandler getCharacterHandler { get {return characterHandler; } }

    #endregion

    #region Main Methods

    /// <summary>
    /// Disables the head damager until EnableHeadDamager turns it on, then defers reference lookup
    /// to Init.
    /// </summary>
    private void Start()
    {
        instance = this;
        graphicHandler = GetComponent<CharacterGraphicHandler>();
        headDamager.SetActive(false);
        StartCoroutine(Init());
    }

    /// <summary>
    /// Polls once per frame until the graphic handler reports it has initialised, because the
    /// character handler comes from it. Until this finishes, methods that use characterHandler,
    /// aiController or characterAnimator would hit null.
    /// </summary>
    private IEnumerator Init()
    {
        while (!graphicHandler.getDidInit)
        {
            yield return null;
        }
        characterHandler = graphicHandler.getCharacterHandler;
        aiController = characterHandler.getAiController;
        characterAnimator = characterHandler.getCharacterAnimator;
    }

    #endregion

    #region Spear

    /// <summary>
    /// Takes an int so it can be called from an animation event; any nonzero value shows the spear.
    /// </summary>
    private void ToggleSpear(int isOn)
    {
        spearGameObject.SetActive((isOn == 0) ? false : true);
    }

    private void SpearLaserAnim()
    {
        // Restarts the "Play" state on layer 0 from normalised time 0, so repeated calls replay it
        // from the beginning.
        spearLaserAnim.Play("Play", 0, 0.0f);
    }

    #endregion

    #region Hammer

    private void ToggleRock(int isOn)
    {
        rockGameObject.SetActive((isOn == 0) ? false : true);
    }

    /// <summary>
    /// Any nonzero value shows every stone and 0 hides them all.
    /// </summary>
    private void ToggleStones(int isOn)
    {
        foreach (GameObject stone in stonesGameObject)
        {
            stone.SetActive((isOn == 0) ? false : true);
        }
    }

    #endregion

    #region Grenades

    /// <summary>
    /// Spawns one grenade per socket, parented to the socket so it follows the hand, and replaces
    /// any earlier list. The two tilt lines index 0 and 1 directly, so there must be at least two
    /// sockets.
    /// </summary>
    public void CreateGrenades()
    {
        heldGrenades.Clear();
        foreach (Transform socket in grenadeSockets)
        {
            GameObject newGrenade = Instantiate(grenadePrefab, socket.position, Quaternion.identity);
            newGrenade.transform.parent = socket;
            heldGrenades.Add(newGrenade.GetComponent<CharacterScript_Shidra_Grenade>());
        }
        heldGrenades[0].transform.localEulerAngles = Vector3.right * -68.0f;
        heldGrenades[1].transform.localEulerAngles = Vector3.right * 48.0f;
    }

    private bool pullableSide = false;

    /// <summary>
    /// Does nothing if no grenades are held.
    /// </summary>
    public void PrepareGrenades()
    {
        foreach (CharacterScript_Shidra_Grenade heldGrenade in heldGrenades)
        {
            heldGrenade.Prepare();
        }
    }

    /// <summary>
    /// Hands out alternating pullable flags, then flips once more, so with two grenades the first
    /// call gives false,true and leaves the flag true, and the next call gives true,false. With an
    /// odd count the extra flip cancels out and each call starts from the same value.
    /// </summary>
    public void ActivateGrenades()
    {
        foreach (CharacterScript_Shidra_Grenade heldGrenade in heldGrenades)
        {
            heldGrenade.Activate(pullableSide);
            pullableSide = !pullableSide;
        }
        pullableSide = !pullableSide;
    }

    /// <summary>
    /// Throws each grenade with the velocity at its own index, then forgets them, so later Prepare
    /// or Activate calls do nothing until CreateGrenades runs again.
    /// </summary>
    public void ThrowGrenades()
    {
        for (int x = 0; x < heldGrenades.Count; x++)
        {
            heldGrenades[x].Throw(grenadeThrowVelocity[x]);
        }
        heldGrenades.Clear();
    }

    #endregion

    #region Darts

    /// <summary>
    /// Runs as a coroutine so the darts appear in timed pairs instead of all at once.
    /// </summary>
    public void CreateDarts(int position)
    {
        StartCoroutine(HandleDartsCreation(position));
    }

    /// <summary>
    /// Index 0 selects the first sockets and patterns and any other value the second set; one
    /// formation is picked at random for the whole volley. Sockets alternate right, left, right,
    /// left, and x/2 gives the pair number, so sockets 0 to 5 read pattern slots 0,0,1,1,2,2.
    /// </summary>
    private IEnumerator HandleDartsCreation(int dartSocketsIndex)
    {
        DartsFormationPattern[] targetFormationPattern = (dartSocketsIndex == 0) ? dartsFormationPatterns_first : dartsFormationPatterns_second;
        int formationIndex = Random.Range(0, targetFormationPattern.Length);

        Transform[] targetSockets = (dartSocketsIndex == 0) ? dartSockets_first : dartSockets_second;

        int darSocketIndex = Random.Range(0, targetSockets.Length);

        int dartIndex = 0;

        bool rightSide = true;

        for (int x = 0; x < targetSockets.Length; x++)
        {
            GameObject newDart = Instantiate(dartPrefab, targetSockets[x].position, Quaternion.identity);
            // Parented to the character's parent rather than the character, so the darts do not
            // move with the character's own transform.
            newDart.transform.parent = characterHandler.transform.parent;

            float firstRotation;
            float secondRotation;

            int trueX = Mathf.FloorToInt(x / 2);

            if (rightSide)
            {
                firstRotation = targetFormationPattern[formationIndex].patternObjects_right[trueX].firstRotation;
                secondRotation = targetFormationPattern[formationIndex].patternObjects_right[trueX].secondRotation;
            }
            else
            {
                firstRotation = targetFormationPattern[formationIndex].patternObjects_left[trueX].firstRotation;
                secondRotation = targetFormationPattern[formationIndex].patternObjects_left[trueX].secondRotation;
            }
            // Both rotations are negated before being passed on; the dart index is shared by both
            // darts of a pair.
            newDart.GetComponent<CharacterScript_Shidra_Dart>().SetDartIndex(dartIndex, false, -firstRotation, -secondRotation);

            // Prepare for next
            rightSide = !rightSide;
            // The index advances and the wait happens only after a left dart, i.e. after each
            // pair; with six sockets and the default 0.3 s interval the pairs spawn at 0, 0.3 and
            // 0.6 s with indexes 0, 1 and 2.
            if (rightSide)
            {
                dartIndex++;
                yield return new WaitForSeconds(dartsCreationInterval);
            }
        }
    }

    /// <summary>
    /// 0 shows only the bases and leaves the batches as they are; 1 hides the bases and shows both
    /// batches; 2 and 3 hide one batch each. Any other value changes nothing.
    /// </summary>
    public void SetHeldDartsStatus(int status)
    {
        if (status == 0) //Off
        {
            foreach (GameObject darts_held_base in darts_held_bases)
            {
                darts_held_base.SetActive(true);
            }
        }
        else if (status == 1) //On
        {
            foreach (GameObject darts_held_base in darts_held_bases)
            {
                darts_held_base.SetActive(false);
            }
            foreach (GameObject darts_held_first in darts_held_firstBatch)
            {
                darts_held_first.SetActive(true);
            }
            foreach (GameObject darts_held_second in darts_held_secondBatch)
            {
                darts_held_second.SetActive(true);
            }
        }
        else if (status == 2) // Burst first
        {
            foreach (GameObject darts_held_first in darts_held_firstBatch)
            {
                darts_held_first.SetActive(false);
            }
        }
        else if (status == 3) // Burst second
        {
            foreach (GameObject darts_held_second in darts_held_secondBatch)
            {
                darts_held_second.SetActive(false);
            }
        }
    }

    #endregion

    #region Laser Ammo

    /// <summary>
    /// Ends the AI intention and current action before stopping hits, so nothing resumes after the
    /// 0.2 s crossfade into the stagger state.
    /// </summary>
    public void TakeBossStagger()
    {
        aiController.FinishCurrentIntention(false);
        characterHandler.FinishCurrentAction();
        characterHandler.StopHitting();
        characterAnimator.CrossFadeInFixedTime("Stagger", 0.2f);

        characterHandler.Stun(staggerDuration, true);
        // Setting commit time to the stun length keeps the AI from choosing a new intention while
        // the stun lasts.
        aiController.commitTime = staggerDuration;

        characterHandler.getDelegates.delegate_onStaggerTaken?.Invoke(Vector3.zero);
    }



    #endregion

    #region Crystals Shower

    /// <summary>
    /// Moves the crystals back to the lower hands if they were left on the top ones, then shows
    /// them. Their looping audio sources are looked up once and cached here, and Fire, End and
    /// StopEffects use that cache, so this must run first.
    /// </summary>
    public void CrystalsShower_Start()
    {
        if (!crystalsHandsAreBot)
        {
            CrystalsShower_SwapHands();
        }

        crystalsShower_crystalLeft.gameObject.SetActive(true);
        crystalsShower_crystalRight.gameObject.SetActive(true);

        if (crystalsShower_crystalLeft_loopAudioSource == null)
        {
            crystalsShower_crystalLeft_loopAudioSource = crystalsShower_crystalLeft.gameObject.GetComponentInChildren<AudioSource>();
        }
        if (crystalsShower_crystalRight_loopAudioSource == null)
        {
            crystalsShower_crystalRight_loopAudioSource = crystalsShower_crystalRight.gameObject.GetComponentInChildren<AudioSource>();
        }
    }

    /// <summary>
    /// Leaves a burrowing dart at each crystal's current world position, under the character's
    /// parent, before stopping the loop audio and hiding the crystals.
    /// </summary>
    public void CrystalsShower_End()
    {
        GameObject burrowedDartLeft = Instantiate(crystalsShower_burrowedDartPrefab, crystalsShower_crystalLeft.position, Quaternion.identity);
        burrowedDartLeft.transform.parent = characterHandler.transform.parent;
        burrowedDartLeft.GetComponent<CharacterScript_Shidra_Dart>().burrowingManualOverride = true;

        GameObject burrowedDartRight = Instantiate(crystalsShower_burrowedDartPrefab, crystalsShower_crystalRight.position, Quaternion.identity);
        burrowedDartRight.transform.parent = characterHandler.transform.parent;
        burrowedDartRight.GetComponent<CharacterScript_Shidra_Dart>().burrowingManualOverride = true;

        crystalsShower_crystalLeft_loopAudioSource.Stop();
        crystalsShower_crystalRight_loopAudioSource.Stop();
        crystalsShower_crystalLeft.gameObject.SetActive(false);
        crystalsShower_crystalRight.gameObject.SetActive(false);
    }

    /// <summary>
    /// Wave 1 fires the four first-wave bursts; every other wave number fires the four second-wave
    /// bursts. Effects and loop audio start on each call whatever the wave.
    /// </summary>
    public void CrystalsShower_Fire(int waveNumber)
    {
        crystalsShower_ActivePseLeft.Play();
        crystalsShower_ActivePseRight.Play();
        crystalsShower_crystalLeft_loopAudioSource.Play();
        crystalsShower_crystalRight_loopAudioSource.Play();

        if (waveNumber == 1)
        {
            crystalsShower_projectilesLeftFirst.Execute(characterHandler);
            crystalsShower_projectilesLeftFirst2.Execute(characterHandler);
            crystalsShower_projectilesRightFirst.Execute(characterHandler);
            crystalsShower_projectilesRightFirst2.Execute(characterHandler);
        }
        else
        {
            crystalsShower_projectilesLeftSecond.Execute(characterHandler);
            crystalsShower_projectilesLeftSecond2.Execute(characterHandler);
            crystalsShower_projectilesRightSecond.Execute(characterHandler);
            crystalsShower_projectilesRightSecond2.Execute(characterHandler);
        }
    }

    public void Crystals_StopEffects()
    {
        crystalsShower_ActivePseLeft.Stop();
        crystalsShower_ActivePseRight.Stop();
        crystalsShower_crystalLeft_loopAudioSource.Stop();
        crystalsShower_crystalRight_loopAudioSource.Stop();
    }

    #endregion

    #region Fusion

    /// <summary>
    /// Flips the flag first, then reparents by the new value: lower hand sockets use a zero local
    /// offset, top hand sockets use the serialized offsets.
    /// </summary>
    public void CrystalsShower_SwapHands()
    {
        crystalsHandsAreBot = !crystalsHandsAreBot;

        if (crystalsHandsAreBot)
        {
            crystalsShower_crystalLeft.transform.parent = graphicHandler.GetGraphicSocket("HandLeft").getSocketTransform;
            crystalsShower_crystalRight.transform.parent = graphicHandler.GetGraphicSocket("HandRight").getSocketTransform;
            crystalsShower_crystalLeft.transform.localPosition = Vector3.zero;
            crystalsShower_crystalLeft.transform.localRotation = Quaternion.identity;
            crystalsShower_crystalRight.transform.localPosition = Vector3.zero;
            crystalsShower_crystalRight.transform.localRotation = Quaternion.identity;
        }
        else
        {
            crystalsShower_crystalLeft.transform.parent = graphicHandler.GetGraphicSocket("HandLeft Top").getSocketTransform;
            crystalsShower_crystalRight.transform.parent = graphicHandler.GetGraphicSocket("HandRight Top").getSocketTransform;
            crystalsShower_crystalLeft.transform.localPosition = crystalsShower_topHandOffset_posLeft;
            crystalsShower_crystalLeft.transform.localRotation = crystalsShower_topHandOffset_rotLeft;
            crystalsShower_crystalRight.transform.localPosition = crystalsShower_topHandOffset_posRight;
            crystalsShower_crystalRight.transform.localRotation = crystalsShower_topHandOffset_rotRight;
        }
    }

    #endregion

    #region Boss Agression Loss

    /// <summary>
    /// Turns on absorbing for both pullers together with the pullable particle effects; DisablePull
    /// reverses both.
    /// </summary>
    public void CrystalsShower_EnablePull()
    {
        crystalsShower_selfPullerLeft.IsAbsorbEnabled = true;
        crystalsShower_selfPullerRight.IsAbsorbEnabled = true;
        crystalsShower_pullablePseLeft.Play();
        crystalsShower_pullablePseRight.Play();
    }

    public void CrystalsShower_DisablePull()
    {
        crystalsShower_selfPullerLeft.IsAbsorbEnabled = false;
        crystalsShower_selfPullerRight.IsAbsorbEnabled = false;
        crystalsShower_pullablePseLeft.Stop();
        crystalsShower_pullablePseRight.Stop();
    }

    #endregion

    #region Animation Events

    public void SummonPuppets()
    {
        // Forwards to the fight controller singleton, which must exist by the time this event
        // fires.
        Gameplay_Boss_Shidra.instance.SummonPuppets();
    }

    public void EnableHeadDamager()
    {
        headDamager.SetActive(true);
    }

    public void ShidraFight_MoveToBackground()
    {
        Gameplay_Boss_Shidra.instance.ShidraFight_MoveToBackground();
    }

    public void ShidraFight_MoveToForeround()
    {
        Gameplay_Boss_Shidra.instance.ShidraFight_MoveToForeround();
    }

    /// <summary>
    /// Heals by healPerTick first, so the fight controller's check sees the updated health.
    /// </summary>
    public void HealTick()
    {
        characterHandler.TakeHeal(healPerTick, true);
        Gameplay_Boss_Shidra.instance.CheckCanFinishHealPart();
    }

    #endregion

    #region Retreat

    /// <summary>
    /// Forwards to the fight controller singleton, like the other retreat event below.
    /// </summary>
    public void MoveGemsOut()
    {
        Gameplay_Boss_Shidra.instance.MoveGemsOut();
    }

    public void PlayRetreatEffects()
    {
        Gameplay_Boss_Shidra.instance.PlayRetreatEffects();
    }

    #endregion
}
