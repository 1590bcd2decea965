/*
 * Runs a channeled self-heal. StartChannel checks a series of gates, then stuns the character,
 * zooms the camera and starts a coroutine. After a startup delay, the coroutine trades breath for
 * hit points on a fixed tick until breath runs short or health is full. StopChannel lifts the
 * stun, applies the negative zoom and stops the looping particles and the coroutine. It is reached
 * from the coroutine's own end, from a stagger, or from death, and the isChanneling flag keeps
 * start and stop from running twice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterHealingHandler : MonoBehaviour
{
    [Space]
    [SerializeField] ParticleSystem ps_channelStart;
    [SerializeField] ParticleSystem ps_channelAction;
    [SerializeField] ParticleSystem ps_channelTick;

    [SerializeField] EffectHandler.CommonSoundData[] sound_channelParts;
    [SerializeField] EffectHandler.CommonSoundData sound_channelTick;

    [SerializeField] float channelStartupTime = 0.7f;

    /// <summary>
    /// Breath spent per tick, and also the least breath needed to begin, so a channel never starts
    /// without at least one tick's worth.
    /// </summary>
    [SerializeField] int channelTickCost = 8;
    [SerializeField] float channelTickRate = 0.45f;
    [SerializeField] int channelTickHeal = 1;

    public int getChannelTickCost { get { return channelTickCost; } }

    [Space]
    [Header("Camera effect")]
    [SerializeField] float zoom = 0.5f;
    [SerializeField] float zoomInSpeed = 1f;
    [SerializeField] float zoomOutSpeed = 5f;
    [SerializeField] float easeOut = 2f;

    [SerializeField] EZCameraShake.CameraShaker.ShakeParameters shakeParameters = new EZCameraShake.CameraShaker.ShakeParameters(0.4f, 0.1f, 0.1f, 0.5f);

    CharacterHandler characterHandler;
    Data_Character characterData;

    Animator characterAnimator;

    public bool getIsChanneling { get { return isChanneling; } }

    Coroutine channelCoroutine;
    bool isChanneling;

    public void Init(CharacterHandler owner)
    {
        characterHandler = owner;
        characterData = characterHandler.getCharacterData;
        characterAnimator = characterHandler.getCharacterAnimator;
    }

    public void StartChannel()
    {
        if (isChanneling)
        {
            return;
        }

        if (characterHandler.getIsClimbing || characterHandler.getIsDashing)
        {
            return;
		}

        if (!characterHandler.canControl)
        {
            return;
        }

        // Nothing to heal at full hit points, so the channel does not start.
        if (characterData.currentHitPoints >= characterData.maximumHitPoints)
        {
            return;
        }

		if (!characterHandler.onGround)
        {
            return;
        }

        // With the default cost of 8, a breath of 7 returns here and 8 lets the channel begin.
        if (Character_CustomModule_PlayerAttributesHandler.instance.breath < channelTickCost)
        {
            return;
		}

        isChanneling = true;

        CameraZoomer.instance.SetNewZoom(zoom, zoomInSpeed, 1f);

        ps_channelStart.Play();
        EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, sound_channelParts[0], characterHandler);

        // A stagger interrupts the channel through the Vector3 overload of StopChannel, and death
        // goes through CharacterDied.
        characterHandler.getDelegates.delegate_onStaggerTaken += StopChannel;
		characterHandler.getDelegates.delegate_onDeath += CharacterDied;

        // Keeps the character from acting while channeling; every path out goes through
        // StopChannel, which calls EndStun.
        characterHandler.Stun();

        channelCoroutine = StartCoroutine(HandleChanneling());
    }

    void CharacterDied(CharacterHandler character)
    {
        StopChannel(Vector3.zero);
    }

    /// <summary>
    /// Signature matches the stagger delegate; the impact vector is ignored and no end animation
    /// plays.
    /// </summary>
    public void StopChannel(Vector3 impactVector)
    {
        StopChannel(false);
    }

    public void StopChannel(bool playingAnimation)
    {
        // Makes repeated calls, such as a stagger arriving after the coroutine already ended, do
        // nothing.
        if (!isChanneling)
        {
            return;
        }

        characterHandler.EndStun();

        isChanneling = false;

        // Only the natural end of the coroutine passes true, so interruptions cut the pose without
        // the end animation.
        if (playingAnimation)
        {
            characterAnimator.CrossFade("Healing Channel End", 0.03f, 0);
		}

		if (channelCoroutine != null)
        {
            StopCoroutine(channelCoroutine);
            channelCoroutine = null;
        }

        CameraZoomer.instance.SetNewZoom(-zoom, zoomOutSpeed, easeOut);

        ps_channelAction.Stop();

        characterHandler.getDelegates.delegate_onStaggerTaken -= StopChannel;
    }

    IEnumerator HandleChanneling()
    {
        characterAnimator.CrossFade("Healing Channel Start", 0.1f, 0);

        // No breath is spent and no healing happens during the startup wind-up.
        yield return new WaitForSeconds(channelStartupTime);

		ps_channelAction.Play();
		EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, sound_channelParts[1], characterHandler);

		// The condition is checked before each wait. Take breath 20, cost 8 and heal 1: ticks run
		// at 20→12 and 12→4, then 4 < 8 ends the loop after 2 heals, or sooner if hit points reach
		// the maximum.
		while (Character_CustomModule_PlayerAttributesHandler.instance.breath >= channelTickCost && characterData.currentHitPoints < characterData.maximumHitPoints)
		{
			yield return new WaitForSeconds(channelTickRate);

            EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, sound_channelTick, null);

			characterHandler.TakeHeal(channelTickHeal, true);

            // Breath is deducted after the heal, so the final tick still heals even though it
            // leaves breath below the cost.
            Character_CustomModule_PlayerAttributesHandler.instance.breath -= channelTickCost;

            EZCameraShake.CameraShaker.Instance.ShakeOnce(shakeParameters, transform.position, false, GlobalParameters.CameraShakeParameters.ShakePreset.None);

		}

		EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, sound_channelParts[2], characterHandler);

		// Passing true plays the end animation, since this is the uninterrupted finish.
		StopChannel(true);
    }


}
