/*
 * Holds small public actions, each taking at most one parameter of a serializable kind, that
 * animation events or a UnityEvent can call by name. They toggle, unparent or destroy objects,
 * rotate this transform over time, play sounds and effects, fade the screen and relay messages.
 * The objects they act on are set in the Inspector as a flat target list, indexed target groups
 * and indexed target and message pairs. Awake runs the configured wake-up event and can make the
 * Animator keep its state while disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Animation_CustomEvents : MonoBehaviour
{
    /// <summary>
    /// Pairs a receiver object with the method name passed to SendMessage; SendMessageToGroup picks
    /// one pair by index.
    /// </summary>
    [Serializable]
    private struct MessageGroup
    {
        public GameObject target;
        public string message;
    }
    
    /// <summary>
    /// A set of transforms addressed by index, which TurnTargetGroupOn and TurnTargetGroupOff
    /// switch together.
    /// </summary>
    [Serializable]
    private struct TargetGroup
    {
        public Transform[] targets;
    }
    
    [SerializeField] private bool dontResetAnimatorOnDisable;
    [SerializeField] private UnityEvent onAwakeAction;
    [SerializeField] private UnityEvent invokedEvent;
    [Space] [SerializeField] private Transform[] targets;
    [Space] [SerializeField] private TargetGroup[] targetGroups;
    [Space] [SerializeField] private MessageGroup[] messageGroups;
    [SerializeField] private bool emitSound = true;
    
    void Awake()
    {
        onAwakeAction.Invoke();
        // With keepAnimatorControllerStateOnDisable set, the Animator resumes its current state
        // when the object is re-enabled instead of starting over; this needs an Animator on this
        // object.
        if (dontResetAnimatorOnDisable) GetComponent<Animator>().keepAnimatorControllerStateOnDisable = true;
    }
    
    public void InvokeEvent()
    {
        invokedEvent.Invoke();
    }
    
    public void DisableGameObject()
    {
        gameObject.SetActive(false);
    }
    
    public void DisableParent()
    {
        transform.parent.gameObject.SetActive(false);
    }
    
    public void Unparent()
    {
        transform.parent = null;
    }
    
    public void DisableCharacter()
    {
        // GetComponentInParent also checks this object itself, and nothing happens when no
        // CharacterHandler is found up the hierarchy.
        CharacterHandler _owner = GetComponentInParent<CharacterHandler>();
        if (_owner != null) _owner.gameObject.SetActive(false);
    }
    
    public void DestroyGameObject()
    {
        Destroy(gameObject);
    }
    
    public void DestroyParentGameObject()
    {
        Destroy(transform.parent.gameObject);
    }

    public void TurnTargetsOn()
    {
        foreach (var t in targets) t.gameObject.SetActive(true);
    }
    
    public void TurnTargetsOff()
    {
        foreach (var t in targets) t.gameObject.SetActive(false);
    }
    
    public void TurnTargetGroupOn (int atIndex)
    {
        // An atIndex outside targetGroups throws IndexOutOfRangeException before any target
        // changes.
        foreach (var _t in targetGroups[atIndex].targets) _t.gameObject.SetActive(true);
    }
    
    public void TurnTargetGroupOff (int atIndex)
    {
        foreach (var _t in targetGroups[atIndex].targets) _t.gameObject.SetActive(false);
    }

    public void TurnBack(float blendSpeed)
    {
        StartCoroutine(TurnCoroutine(-180.0f, blendSpeed));
    }
    
    public void TurnRight(float blendSpeed)
    {
        StartCoroutine(TurnCoroutine(90.0f, blendSpeed));
    }
    
    public void TurnLeft(float blendSpeed)
    {
        StartCoroutine (TurnCoroutine (-90.0f, blendSpeed));
    }

    /// <summary>
    /// Rotates local Y by rotation degrees, paced by the Animator's current layer-0 state: the
    /// blend fraction is the normalized time elapsed since the start divided by length times
    /// blendSpeed. Example: a 2-second state with blendSpeed 0.3 gives a divisor of 0.6, so the
    /// fraction reaches 1 after 0.6 of the state, about 1.2 seconds. A zero blendSpeed falls back
    /// to 0.3.
    /// </summary>
    private IEnumerator TurnCoroutine(float rotation, float blendSpeed)
    {
        if (blendSpeed == 0) blendSpeed = 0.3f;
        Animator _anim = GetComponent<Animator>();
        float _initialY = transform.localEulerAngles.y;
        float _targetY = _initialY + rotation;
        int _targetHash = _anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
        float _startTime = _anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
        while (true)
        {
            float _newY = Mathf.Lerp(_initialY, _targetY, Mathf.Min((_anim.GetCurrentAnimatorStateInfo(0).normalizedTime - _startTime) / (_anim.GetCurrentAnimatorStateInfo(0).length * blendSpeed), 1.0f));
            // If the Animator has moved to another state, snap to the target so the loop ends
            // instead of blending against a different clip's time.
            if (_anim.GetCurrentAnimatorStateInfo(0).shortNameHash != _targetHash) _newY = _targetY;
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, _newY, transform.localEulerAngles.z);
            // Mathf.Min caps the fraction at 1, where Lerp returns exactly _targetY, so this exact
            // equality ends the loop even when the target is past 360, such as 300 + 90 = 390.
            if (_newY == _targetY) break;
            yield return null;
        }
    }

    public void Sound(Profile_SoundEffect soundEvent)
    {
        if (soundEvent == null)
        {
            Debug.LogWarning("You have tried to call the Sound function without providing a suitable Data_AnimationEvent_Sound object.");
            return;
        }
        // With emitSound off this component still accepts the call but plays nothing.
        if (emitSound) EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, soundEvent.getCommonSoundData);
    }

    public void PlayCombatEffect(Profile_CombatEffect effect)
    {
        effect.PlayAtCamera();
    }
    
    public void PlayCombatEffectAtTransform(Profile_CombatEffect effect)
    {
        effect.PlayAtPosition(transform.position);
    }

    public void Area(Data_AnimationEvent_Area area)
    {
        CombatHandler.AreaEvent(transform.position, area);
    }

    public void SetNPCStateToValue(int value)
    {
        GetComponent<Animator>().SetInteger("State", value);
    }

    public void FadeCameraOut(float speed)
    {
        GUI_FadeScreenHandler.instance.FadeScreenOut(false, speed);
    }
    
    public void FadeCameraIn(float speed)
    {
        GUI_FadeScreenHandler.instance.FadeScreenIn(speed);
    }
    
    public void NextCinematicPart()
    {
        if (Cinematic_FirstIntroHandler.instance != null) Cinematic_FirstIntroHandler.instance.NextCinematicPart();
    }

    public void SendMessageToGroup(int groundIndex)
    {
        // groundIndex selects one entry, and SendMessage calls the named method on every script of
        // the target object.
        messageGroups[groundIndex].target.SendMessage(messageGroups[groundIndex].message);
    }
}
