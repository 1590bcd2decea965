/*
 * Handles the visual side of the player's dash and the stamina warnings. Dash_FadeOut moves the
 * character to the CharacterGhost layer for 0.15 s, plays a poof and hides visible body sockets
 * and listed items; Dash_FadeIn restores them at end of frame. Fade-in is triggered by the dash
 * handler's end event or by FadeInFixer, whichever comes first. Init caches the handler references
 * only after the graphic handler has initialised, so fading out before that would hit null
 * references.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class CharacterScript_Player_Dash : MonoBehaviour
{
    [SerializeField] private ParticleSystem ps_poof_out = null;
    [SerializeField] private ParticleSystem ps_poof_in = null;
    [SerializeField] private Transform[] onDashHiddenItems = null;
  
    [Space]

    [SerializeField] private ParticleSystem pse_lowStaminaWarning = null; 
    /// <summary>
    /// Played when trying to act with no stamina points available.
    /// </summary>
    [SerializeField] private ParticleSystem pse_noStaminaWarning = null; 

    /// <summary>
    /// Collection of items that were unparented during this class operations. Used to reassign transform parents after it is over.
    /// </summary>
    private List<Transform> itemsHidden = new List<Transform>();
    private CharacterHandler characterHandler;
    private CharacterGraphicHandler graphicHandler;
    private CharacterDashHandler dashHandler;
    private CharacterMovementHandler movementHandler;
    private Transform characterTransform;
    private bool isFaded;



    private void Start()
    {
        graphicHandler = GetComponent<CharacterGraphicHandler>();
        StartCoroutine(Init());
    }

    private void Update()
    {
        // Polled every frame rather than driven by a stamina event.
        UpdateLowStaminaPS(Character_CustomModule_PlayerAttributesHandler.instance.currentStaminaPoints);
    }

    private IEnumerator Init()
    {
        while (!graphicHandler.getDidInit) yield return null;


        dashHandler = graphicHandler.getCharacterHandler.getDashHandler;
        characterHandler = graphicHandler.getCharacterHandler;
        movementHandler = characterHandler.getMovementHandler;
        characterTransform = graphicHandler.getCharacterHandler.transform;

        Character_CustomModule_PlayerController.instance.delegate_onFailedToActDueToLowStamina += OnFailToActDueToLowStamina;
    }

    private void OnDashAbort()
    {
        // Hooked to the dash end event during a fade-out, so a dash that ends early still restores
        // the visuals.
        Dash_FadeIn();
    }

    public void Dash_FadeOut()
    {
        // Re-entry guard: a second fade-out would subscribe OnDashAbort twice and record the
        // sockets again.
        if (isFaded) return;

        // In case the component cant start coroutines
        if (!gameObject.activeInHierarchy) return;

        // Restores the Character layer after 0.15 s whether or not the dash has ended.
        StartCoroutine(ResumeLayerDelay());

        characterTransform.gameObject.layer = LayerMask.NameToLayer("CharacterGhost");


        isFaded = true;

        ps_poof_out.Play();

        // LateFadeIn clears isFaded before waiting for end of frame, so a fade-out can arrive
        // while its items are still listed; they are re-shown and dropped here first.
        if (itemsHidden.Count != 0)
        {
            foreach (Transform item in itemsHidden)
            {
                item.gameObject.SetActive(true);
            }

            itemsHidden.Clear();
        }

        dashHandler.delegate_OnDashEnd += OnDashAbort;

        // Plaayer effects
        characterHandler.getGraphicHandler.getCharacterEffectsHandler.EffectName("On Dash");

        foreach (CharacterGraphicHandler.BodySocket item in graphicHandler.getBodySockets)
        {
            // Special case for healing effect socket
            if (item.getSocketName == "Heal Socket") continue;

            // Only sockets visible now are hidden and recorded, so fade-in re-enables exactly what
            // was turned off.
            if (item.getSocketTransform != null && item.getSocketTransform.gameObject.activeSelf)
            {
                item.getSocketTransform.gameObject.SetActive(false);
                itemsHidden.Add(item.getSocketTransform);
            }
        }


        foreach (Transform item in onDashHiddenItems)
        {
            item.gameObject.SetActive(false);
        }


        // Fallback fade-in for when the dash end event comes late.
        StartCoroutine(FadeInFixer());
    }

    public void Dash_FadeIn()
    {
        if (!isFaded) return;


        dashHandler.delegate_OnDashEnd -= OnDashAbort;

        StartCoroutine(LateFadeIn());

        
    }

    private IEnumerator LateFadeIn()
    {
        // Cleared before the wait so further Dash_FadeIn calls in this frame stop at the guard.
        isFaded = false;

        yield return new WaitForEndOfFrame();

        ps_poof_in.Play();


        foreach (Transform item in itemsHidden)
        {
            item.gameObject.SetActive(true);
        }

        itemsHidden.Clear();


        foreach (Transform item in onDashHiddenItems)
        {
            item.gameObject.SetActive(true);
        }
    }

    private IEnumerator ResumeLayerDelay()
    {
        yield return new WaitForSeconds(0.15f);
        characterTransform.gameObject.layer = LayerMask.NameToLayer("Character");
    }

    /// <summary>
    /// Workaround to a transition issue when the dodge anim is somehow slower than the dash itself. Importantly, sometimes the dodge animatio is perpetually destroyed by the speed factor changes.
    /// </summary>
    private IEnumerator FadeInFixer ()
    {
        // Base-layer state at fade-out; the loop below waits at least 0.1 s, then until this state
        // changes or the animator speed is 0.
        int intendedAnimation = graphicHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;

        yield return new WaitForSeconds(0.1f);

        while (graphicHandler.getCharacterAnimator.speed != 0 && graphicHandler.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == intendedAnimation) yield return null;

        // Does nothing if the end event already faded in, because Dash_FadeIn checks isFaded.
        Dash_FadeIn();

    }

    public void SlideEffect()
    {
        if (!characterHandler.onGround) return;

        Data_EnvironmentalData.EffectGroup slideEffectGroup = EffectHandler.instance.GetEffectGroup(movementHandler.getFlag_currentGroundMaterial, Data_EnvironmentalData.EffectType.Slide);

        if (slideEffectGroup != null && slideEffectGroup.effectParticleSystem != null)
        {
            // A new copy per slide, parented here to follow the player and destroyed after the
            // system's main duration.
            GameObject particleObject = Instantiate(slideEffectGroup.effectParticleSystem.gameObject);

            particleObject.transform.position = transform.position;
            particleObject.transform.parent = transform;

            ParticleSystem ps = particleObject.GetComponent<ParticleSystem>();
            ps.Play();

            Destroy(particleObject, ps.main.duration);
        }
    }

    /// <summary>
    /// Toggle low stamina pse based on the provided stamina value.
    /// </summary>
    /// <param name="current"></param>
    private void UpdateLowStaminaPS(float current)
    {
        // Below 25 starts the warning, above 25 stops it, and exactly 25 keeps its current state.
        if (!pse_lowStaminaWarning.isPlaying && current < 25)
        {
            pse_lowStaminaWarning.Play();
        }
        else if (pse_lowStaminaWarning.isPlaying && current > 25)
        {
            pse_lowStaminaWarning.Stop();
        }
    }

    /// <summary>
    /// Called by the player controller when the player tries to act with no stamina available.
    /// </summary>
    private void OnFailToActDueToLowStamina()
    {
        // Stopping first makes a repeated failure restart the effect, children included.
        pse_noStaminaWarning.Stop(true);
        pse_noStaminaWarning.Play();
    }
}
