/*
 * Sends a shockwave through the shared handler, centred on this object's current position each
 * time CreateImpact is called.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class ImpactSource : MonoBehaviour
{
    [SerializeField] private ShockwaveEffectHandler.ShockwaveParameters impactParameters;
    public void CreateImpact()
    {
        impactParameters.origin = transform.position;
        ShockwaveEffectHandler.instance.CreateShockwave(impactParameters);
    }
}
