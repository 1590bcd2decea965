using UnityEngine;

public class Effect_FlyingFollowingItems : MonoBehaviour
{
    [SerializeField] private float movementSpeed = 1f;
    public float turnSpeed = 25f;
    public float distanceBonus = 5f;
    public float minimumVelocity = 0.75f;

    private Transform followTarget;

    void Start()
    {
        followTarget = transform.parent;
        transform.parent = EffectHandler.instance.transform;
    }

    void Update()
    {
        HandleMovement();
    }

    private void HandleMovement()
    {
        float currentDistanceBonus = Vector3.Distance(transform.position, followTarget.position) * distanceBonus;

        automatic_currentVelocity = Vector3.MoveTowards(automatic_currentVelocity, (followTarget.position - transform.position), turnSpeed * Time.deltaTime);
        if(automatic_currentVelocity.magnitude < minimumVelocity) {
            automatic_currentVelocity = automatic_currentVelocity.normalized * minimumVelocity;
        }
        transform.position += automatic_currentVelocity * (movementSpeed + currentDistanceBonus) * Time.deltaTime;
    }
    #region Automatic region, do not edit.
    Vector3 automatic_currentVelocity;
    #endregion Automatic region end.
}
