using UnityEngine;

/// <summary>
/// Prototype_ChangeState
/// 
/// Script that changes the state of an AIController when it comes in contact.
/// 
/// <para>Use this to attach an AIController to a trigger to change states level-side instead of in code.</para>
/// <para>Attach trigger to object that has crowd awareness for party boss fights.</para>
/// </summary>
public class Prototype_ChangeState : MonoBehaviour
{
    /// <summary>
    /// Target AIController to transition a state when this object comes in contact.
    /// </summary>
    [SerializeField] private AIController target;
    /// <summary>
    /// State to transition to when the target character enters the trigger.
    /// </summary>
    [SerializeField, Tooltip("State to transition to when the target character enters the trigger.")] private Data_AIBehaviour_State newState;
    /// <summary>
    /// If TRUE, upon the first contact of a valid character, the gameObject's active state is set to false.
    /// </summary>
    [SerializeField] private bool doOnce;

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Character") && other.GetComponent<AIController>().getCharacterHandler.getCharacterCollider == target.getCharacterHandler.getCharacterCollider)
        {
            other.GetComponent<AIController>().TransitToState(newState);

            if(doOnce)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
