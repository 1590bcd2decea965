/*
 * Links a boss character's animation-side calls to the encounter singleton and to its own body
 * parts. Most public methods forward directly to Gameplay_Boss_Vulture.instance. The rest hide the
 * head or leg joints, turn on snake animators, reposition a facing player, or play glide sounds
 * picked by encounter phase. Start caches the handlers and subscribes OnEffectPlay, so methods
 * that use encounterHandler or characterHandler rely on Start having run first.
 */
using UnityEngine;
using EZCameraShake;

public class CharacterScript_Vulture : MonoBehaviour
{
    public Transform getCameraTarget{get{return cameraTarget;}}

    [SerializeField] private Transform headJoint;
    [SerializeField] private GameObject[] headGraphics;
    [SerializeField] private Transform legJoint;
    [SerializeField] private Animator[] snakes;
    [SerializeField] private Transform cameraTarget;

    [Space]
    [SerializeField] private Profile_SoundEffect sep_glideWoosh;
    [SerializeField] private Profile_SoundEffect sep_glide;
    [SerializeField] private Profile_SoundEffect sep_glideHeadless;

    private bool isDead;
    private CharacterHandler characterHandler;
    private CharacterGraphicHandler graphicHandler;
    private Gameplay_Boss_Vulture encounterHandler;
    private void Start() 
    {
        graphicHandler = GetComponent<CharacterGraphicHandler>();
        characterHandler = graphicHandler.getCharacterHandler;
        encounterHandler = Gameplay_Boss_Vulture.instance;

        this.graphicHandler.getCharacterEffectsHandler.onEffectName += this.OnEffectPlay;

    }

    public void EnableTooth()
    {
        Gameplay_Boss_Vulture.instance.TogglePullableTooth(true);
    }
    public void DisableTooth()
    {
        Gameplay_Boss_Vulture.instance.TogglePullableTooth(false);
    }
    public void DestroyHead()
    {
        // Scaling to zero and deactivating both hide the joint, and every extra head graphic is
        // turned off as well.
        headJoint.localScale = Vector3.zero;
        headJoint.gameObject.SetActive(false);
        for (int i = 0; i < headGraphics.Length; i++)
        {
            headGraphics[i].SetActive(false);
        }
    }

    public void DestroyLeg()
    {
        legJoint.localScale = Vector3.zero;
        legJoint.gameObject.SetActive(false);
    }

    public void SummonSnakes()
    {
        encounterHandler.SummonSnakes();
    }

    public void PlaySnakesDrop()
    {
        // The encounter decides the count, and it must not exceed snakes.Length or the indexing
        // below throws; snakes from index 0 upward are enabled.
        int amount = encounterHandler.GetNextSnakesSummonAmount();
        for (int i = 0; i < amount; i++)
        {
            snakes[i].gameObject.SetActive(true);
        }
    }

    public void PlayFallingRocks()
    {
       Gameplay_Boss_Vulture.instance.PlayFallingRocks();
    }

    private void OnEffectPlay(CharacterEffects.EffectData effectData)
    {
        // effectData is ignored, so every effect the handler raises triggers roof particles with
        // the argument 1.
        Gameplay_Boss_Vulture.instance.PlayRoofParticles(1);
    }

    private void DropFallingBoulders()
    {
        Gameplay_Boss_Vulture.instance.DropFallingBoulders();
    }

    public void SpecialDistancing_On()
    {
        Gameplay_Boss_Vulture.instance.SpecialDistancing_On();
    }

    public void SpecialDistancing_Off()
    {
        Gameplay_Boss_Vulture.instance.SpecialDistancing_Off();
    }

    private void LandingPlayerPositionFix()
    {
        // Runs only when the boss faces the player; otherwise the player is left untouched.
        if(!this.characterHandler.IsFacingTowardsPoint(Character_CustomModule_PlayerController.playerCharacter.transform.position)) return;
        Character_CustomModule_PlayerController.playerCharacter.StopDashing();
        // Places the player half a body width back along the facing axis; for example, boss at
        // x=10 facing 1 with width 4 puts the player at x=8.
        Character_CustomModule_PlayerController.playerCharacter.transform.position = transform.position - Vector3.right * (float)characterHandler.getFacingDirection * (characterHandler.getCharacterData.othersModule.characterWidth*0.5f);
        Character_CustomModule_PlayerController.playerCharacter.Stun(1);
    }

    public void BurrowSnakes()
    {
        Gameplay_Boss_Vulture.instance.BurrowSnakes();
    }
    public void UnburrowSnakes()
    {
        Gameplay_Boss_Vulture.instance.UnburrowSnakes();
    }

    public void Sound_FlightGlide()
    {
        sep_glideWoosh.Play();
        // Phase 0 plays the normal glide, and any other phase plays the headless variant, on top
        // of the woosh.
        if (encounterHandler.getCurrentPhase == 0)
        {
            sep_glide.Play();
        }
        else
        {
            sep_glideHeadless.Play();
        }
    }
}
