using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Com.LuisPedroFonseca.ProCamera2D;

public class Cinematic_FirstIntroHandler : MonoBehaviour
{
    public static Cinematic_FirstIntroHandler instance;

    [SerializeField]
    private float reformSoundLoopFadeSpeed = 0.35f;

    [SerializeField]
    private Transform playerSkipPoint;

    [Space, Header("Part 1")]
    [SerializeField]
    private GameObject part1Carrier;
    [SerializeField]
    private Animator part1Anim;
    [SerializeField]
    private Animator[] titanAnimators;

    [Header("Part 2")]
    [SerializeField]
    private GameObject part2Carrier;
    [SerializeField]
    private Animator additionalTimeline;
    [SerializeField]
    private ParticleSystem[] introParticles;
    [SerializeField]
    private RuntimeAnimatorController cameraAnimController;
    [SerializeField]
    private Animator eggAnim;
    [SerializeField]
    private Transform intro_cameraTarget;
    [SerializeField]
    private Transform playerStartingPoint;
    [SerializeField]
    private Transform playerDropPoint;
    [SerializeField]
    private Transform introCrawlPoint;
    [SerializeField]
    private Transform introCrouchPoint;
    [SerializeField]
    private ParticleSystem pse_hiccup;
    [SerializeField]
    private AudioSource reformSoundLoop;
    [SerializeField]
    private GameObject movementMessageVolume;
    [SerializeField]
    private EffectHandler.CommonSoundData introSound_part1;
    [SerializeField]
    private EffectHandler.CommonSoundData introSound_part2;

    private bool isPlayingReformSoundLoop;
    private float reformSoundLoopVolume;

    private int currentTitanAnimationIndex;

    private int currentIntroPart; // 1 or 2
    private Coroutine inputRoutine;

    private CameraTarget assignedCameraTarget;

    private Animator camAnim;
    private ProCamera2D camHandler;
    private CharacterHandler player;

    #region Custom Methods

    void Awake()
    {
        instance = this;

        reformSoundLoopVolume = reformSoundLoop.volume;
    }

    public void Play()
    {
        StartCoroutine(PlayIntro_Part1());
    }

    private IEnumerator PlayIntro_Part1()
    {
        currentIntroPart = 1;

        var lm = LevelManager.instance;
        lm.SetEncounterScenes(new List<string> { "_01_Tutorial_00", "_01_Tutorial_01", "_01_Tutorial_CP_BG" });

        player = Character_CustomModule_PlayerController.playerCharacter;

        part1Carrier.SetActive(false);
        part2Carrier.SetActive(false);

        Character_CustomModule_PlayerController.instance.hardBlockInput = true;

        player.moveOrderDirection = 0;

        while (!player.didInit) yield return null;
        yield return null;

        if (GUIHandler.instance.isHudIn) GUIHandler.instance.FadeHudOut(true, true);
        yield return new WaitForSeconds(0.5f);

        inputRoutine = StartCoroutine(HandleInput());
        
        GUI_FadeScreenHandler.instance.FadeScreenIn(0.1f);
        Character_CustomModule_PlayerAttributesHandler.instance.breath = 0.75f;

        player.getCharacterData.currentHitPoints = player.getCharacterData.maximumHitPoints * 0.5f;

        player.SetKinematic(true);
        player.constrainZ = false;
        player.blockAutoRotation = true;
        player.transform.position = playerStartingPoint.position;

        player.SetFacingDirectionInstant(1);

        CharacterScript_Player_Blackhole.instance.ToggleFootstepMechanic(false);

        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_arm_L").gameObject.SetActive(false);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_arm_R").gameObject.SetActive(false);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_body_01").gameObject.SetActive(false);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_leg_L").gameObject.SetActive(false);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_leg_R").gameObject.SetActive(false);

        Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);

        camHandler = ProCamera2D.Instance;
        camHandler.enabled = false;
        camAnim = camHandler.GetComponent<Animator>();
        camAnim.runtimeAnimatorController = cameraAnimController;

        camAnim.Play("Play Intro 1");
        camAnim.Update(0);

        NextCinematicPart();

        part1Carrier.SetActive(true);
        part1Anim.Play("Play");

        EffectHandler.instance.PlayCommonSoundEffect(introSound_part1, null, 0, true);

        yield return new WaitForSeconds(camAnim.GetCurrentAnimatorStateInfo(0).length - 4f);
        GUI_FadeScreenHandler.instance.FadeScreenOut(false, 0.25f, true);
        yield return new WaitForSeconds(4f);

        part1Carrier.SetActive(false);
        part2Carrier.SetActive(true);

        GUI_FadeScreenHandler.instance.FadeScreenIn(0.03f);

        camAnim.Play("Play Intro 2");

        eggAnim.Play("Play");

        additionalTimeline.Play("Play");

        foreach (var part in introParticles) part.Play();

        EffectHandler.instance.PlayCommonSoundEffect(introSound_part2, null, 0f, true);

        player.getGraphicHandler.getCharacterEffectsHandler.PlayEffectName("Instant Fade Out");

        yield return new WaitForSeconds(67f);

        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_arm_L").gameObject.SetActive(true);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_arm_R").gameObject.SetActive(true);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_body_01").gameObject.SetActive(true);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_leg_L").gameObject.SetActive(true);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_leg_R").gameObject.SetActive(true);

        player.getGraphicHandler.getCharacterEffectsHandler.PlayEffectName("Slow Fade In");
        player.getCharacterAnimator.Play("Intro Egg Birth");
        yield return new WaitForSeconds(11f);

        StopCoroutine(inputRoutine);
        StartCoroutine(PlayIntro_Part2());
    }

    private IEnumerator PlayIntro_Part2()
    {
        currentIntroPart = 2;

        player.getMovementHandler.enabled = false;

        player.SetKinematic(false);
        player.constrainZ = true;
        player.blockAutoRotation = false;
        player.transform.position = playerDropPoint.position;
        player.getGraphicCarrier.gameObject.SetActive(true);

        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_arm_L").gameObject.SetActive(true);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_arm_R").gameObject.SetActive(true);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_body_01").gameObject.SetActive(true);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_leg_L").gameObject.SetActive(true);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_leg_R").gameObject.SetActive(true);

        player.getCharacterAnimator.Play("Intro Birth");
        player.getCharacterAnimator.Update(0);

        // Fade out
        GUI_FadeScreenHandler.instance.FadeScreenOut(true, 1f, true);

        // Camera zoom
        CameraZoomer.instance.SetNewZoom(4f, 20f, 1f);

        // Create target for the cutscene
        assignedCameraTarget = ProCamera2D.Instance.AddCameraTarget(intro_cameraTarget, 1f, 1f, 3f, Vector2.zero, 0f, true, false);

        // Set intro camera target to player float spawn
        intro_cameraTarget.position = new Vector3(player.transform.position.x, intro_cameraTarget.position.y, intro_cameraTarget.position.z);

        // Resume camera handler but set animator to null
        camAnim.runtimeAnimatorController = null;
        camHandler.enabled = true;

        StartCoroutine(HandleReformSoundLoop());

        yield return new WaitForSeconds(0.5f);

        player.getGraphicHandler.getCharacterEffectsHandler.PlayEffectName("Slow Fade In");
        player.getGraphicHandler.getCharacterEffectsHandler.PlayEffectName("Dissolve Effects 1");
        GUI_FadeScreenHandler.instance.FadeScreenIn(0.5f);

        CameraZoomer.instance.SetNewZoom(8f, 0.1f, 1f);
        
        yield return new WaitForSeconds(4f);

        player.getMovementHandler.enabled = true;

        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_leg_L").gameObject.SetActive(false);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_leg_R").gameObject.SetActive(false);
        
        yield return new WaitForSeconds(2f);

        StartCoroutine(PlayMovementMessageDelayed());
        StopCoroutine(inputRoutine);
        
        var introPhase = 0;

        while (introPhase == 0)
        {
            player.getCharacterAnimator.SetFloat("Movement Order", RewiredInputAdapter.GetAxis("MoveDirection") > 0 ? 1 : 0);

            if (player.transform.position.x > introCrawlPoint.position.x) introPhase = 1;

            // Set intro camera target to player position
            intro_cameraTarget.position = new Vector3(player.transform.position.x, intro_cameraTarget.position.y, intro_cameraTarget.position.z);

            yield return null;
        }

        player.getCharacterAnimator.SetFloat("Movement Order", 0);
        player.getCharacterAnimator.CrossFadeInFixedTime("Intro Crawl Into Crouch", 0.3f);

        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_leg_L").gameObject.SetActive(true);
        player.getGraphicHandler.transform.Find("Main_char_Source:Player_body_02/Main_char_Source:Player_leg_R").gameObject.SetActive(true);
        player.getGraphicHandler.getCharacterEffectsHandler.StopEffectName("Dissolve Effects 1");
        player.getGraphicHandler.getCharacterEffectsHandler.PlayEffectName("Dissolve Effects 2");
        CameraZoomer.instance.SetNewZoom(6f, 0.2f, 1f);

        while (introPhase == 1)
        {
            player.getCharacterAnimator.SetFloat("Movement Order", RewiredInputAdapter.GetAxis("MoveDirection") > 0 ? 1 : 0);

            if (player.transform.position.x > introCrouchPoint.position.x) introPhase = 2;

            // Set intro camera target to player position
            intro_cameraTarget.position = new Vector3(player.transform.position.x, intro_cameraTarget.position.y, intro_cameraTarget.position.z);

            yield return null;
        }

        player.getCharacterAnimator.SetFloat("Movement Order", 0);
        player.getCharacterAnimator.CrossFadeInFixedTime("Intro Crouch Into Default", 0.3f);

        CameraZoomer.instance.SetNewZoom(0f, 0.28f, 1f);
        ProCamera2D.Instance.RemoveCameraTarget(assignedCameraTarget, 5f);

        StopCoroutine(inputRoutine);

        yield return new WaitForSeconds(1f);

        player.getGraphicHandler.getCharacterEffectsHandler.StopEffectName("Dissolve Effects 2");
        isPlayingReformSoundLoop = false;

        pse_hiccup.Play();
        CharacterScript_Player_Blackhole.instance.ToggleFootstepMechanic(true);
        yield return new WaitForSeconds(4.5f);

        CameraZoomer.instance.ResetZoom(false, false, 1f);

        Character_CustomModule_PlayerController.instance.hardBlockInput = false;
        GUIHandler.instance.FadeHudIn(false, true);

        SyncHandler.SetGlobalFlagValue("Special Intro 0", 1);

        LevelManager.instance.ClearEncounterScenes(false);
    }

    private IEnumerator PlayMovementMessageDelayed()
    {
        var originalPos = player.transform.position;

        yield return new WaitForSeconds(5f);

        if(Vector3.Distance(player.transform.position, originalPos) < 0.1f) movementMessageVolume.SetActive(true);
    }
    
    private IEnumerator HandleInput()
    {
        while (true)
        {
            if(RewiredInputAdapter.GetAnyButton() && GUI_SkipTimer.instance.CanSkip())
            {
                SkipIntro();
            }

            yield return null;
        }
    }
    
    private void SkipIntro()
    {
        StopAllCoroutines();

        EffectHandler.instance.StopAllCurrentAudioSources();

        part1Carrier.SetActive(false);
        part2Carrier.SetActive(true);

        StartCoroutine(PlayIntro_Part2());
    }

    private IEnumerator HandleReformSoundLoop()
    {
        isPlayingReformSoundLoop = true;
        reformSoundLoop.volume = 0;
        reformSoundLoop.Play();

        while (isPlayingReformSoundLoop)
        {
            if (reformSoundLoop.volume < reformSoundLoopVolume)
            {
                reformSoundLoop.volume = Mathf.Min(reformSoundLoop.volume + reformSoundLoopFadeSpeed * Time.deltaTime, reformSoundLoopVolume);
            }

            yield return null;
        }

        while(reformSoundLoop.volume > 0)
        {
            reformSoundLoop.volume = Mathf.Max(reformSoundLoop.volume - reformSoundLoopFadeSpeed * Time.deltaTime, 0);
            yield return null;
        }

        reformSoundLoop.Stop();
    }

    public void NextCinematicPart()
    {
        for (int i = 0; i < titanAnimators.Length; i++) titanAnimators[i].Play((i + 1) + "_" + currentTitanAnimationIndex);

        currentTitanAnimationIndex++;
    }
    #endregion
}
