/*
 * Fires a UnityEvent behind an on/off flag: when DidPassThresholdAndActivated is called while
 * active, it invokes onActivate and forwards the shockwave power to an optional target object.
 */
using UnityEngine;
using UnityEngine.Events;

public class ShockwaveThreshold : MonoBehaviour
{
    public float shockwaveTreshold = 20;
    public UnityEvent onActivate;
    [SerializeField]
    [Tooltip("A partial fix to pass shockwaves to another object because shockwaves can apply to this component, props and materials only. Design flaw.")]
    private GameObject passShockwaveToTarget;

    private bool isActive = true;

    public void DidPassThresholdAndActivated(float shockwavePower)
    {
        if (!isActive)
            return;
        this.onActivate.Invoke();
        if (passShockwaveToTarget != null)
        {
            // DontRequireReceiver means a target with no RecievedShockwave method is skipped
            // instead of logging an error.
            passShockwaveToTarget.SendMessage("RecievedShockwave", shockwavePower, SendMessageOptions.DontRequireReceiver);
        }
    }


    public void CancelMechanic()
    {
        isActive = false;
        this.enabled = false;
    }
    public void EnableMechanic()
    {
        isActive = true;
        this.enabled = true;
    }
}
