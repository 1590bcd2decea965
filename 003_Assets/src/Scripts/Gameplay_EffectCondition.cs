using UnityEngine;

public class Gameplay_EffectCondition : MonoBehaviour
{
    [SerializeField] bool requiresGround;
    [SerializeField] float groundMeasureDistance = 0.35f; //on top if the 0,1 offset calculated

    [Space]
    [Header("Use this to compersate for this destruction, if needed.")]
    [SerializeField] Transform enableOnDestroy;

    void Awake()
    {
        if (requiresGround)
        {
            // The ray starts 0.1 above the pivot and is 0.1 longer. With the default 0.35, ground
            // up to 0.35 below the pivot counts.
            if (!Physics.Raycast(transform.position + (Vector3.up * 0.1f), Vector3.down, groundMeasureDistance + 0.1f, GlobalParameters.instance.getAllGroundMask))
            {
                Destroy(gameObject);
                return;
            }
        }
    }

    private void OnDestroy()
    {
        // Also runs on any later destruction of this object, not only after a failed ground check.
        if (enableOnDestroy != null)
            enableOnDestroy.gameObject.SetActive(true);
    }
}
