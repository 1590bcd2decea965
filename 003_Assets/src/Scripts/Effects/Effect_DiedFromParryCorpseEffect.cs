/*
 * Pulls a corpse toward a point one unit above the player while shrinking it. When it ends, it
 * hides the corpse, stops its child particle systems and destroys it five seconds later. On start
 * it pays the player, through the inventory, the remaining currency of every enabled child
 * Gameplay_Drainable, then disables those drainables.
 */
using UnityEngine;

public class Effect_DiedFromParryCorpseEffect : MonoBehaviour
{
    private Transform playerTransform;
    private Rigidbody rigidBody;
    private Vector3 currentVelocity;
    private float shrinkRate = 1.5f;
    private float maximumSpeed = 15f;
    private float velocityAcceleration = 30f;
    private bool isDestroying;

    private void Start()
    {
        Init();
    }

    void Update()
    {
        Vector3 desiredTargetPosition = playerTransform.position + Vector3.up; 

        if(!isDestroying) {
            // Velocity turns toward the target at velocityAcceleration per second and is capped at
            // maximumSpeed. For example, starting from rest it reaches 15 after 0.5 s.
            currentVelocity = Vector3.MoveTowards(currentVelocity, (desiredTargetPosition - transform.position).normalized * maximumSpeed, velocityAcceleration * Time.deltaTime);
            rigidBody.velocity = currentVelocity;

            // Scale shrinks by 1.5 of vector length per second. A (1,1,1) scale has length about
            // 1.73 and drops below 0.05 after about 1.1 s, which ends the effect even if the
            // target was not reached.
            transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.zero, shrinkRate * Time.deltaTime);
            if(transform.localScale.magnitude < 0.05f) {
                DestroyDis();
            }

            if(Vector3.Distance(transform.position, desiredTargetPosition) <= 0.1f) {
                DestroyDis();
            }
        }
        else {
            // Once teardown has begun, the hidden object is pinned to the target point each frame
            // until it is removed.
            transform.position = desiredTargetPosition;
        }
    }

    void DestroyDis()
    {
        // The shrink check and the distance check can both fire in the same frame, so this guard
        // keeps the teardown to one run.
        if(isDestroying) {
            return;
        }
        isDestroying = true;

        Renderer mRenderer = GetComponent<Renderer>();
        if(mRenderer != null) {
            mRenderer.enabled = false;
        }

        rigidBody.isKinematic = false;

        ParticleSystem[] childrenVfx = GetComponentsInChildren<ParticleSystem>();
        foreach(ParticleSystem targetVfx in childrenVfx) {
            targetVfx.Stop();
        }

        Destroy(gameObject, 5f);
    }

    void Init()
    {
        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;
        rigidBody = GetComponent<Rigidbody>();
        currentVelocity = rigidBody.velocity;
        rigidBody.useGravity = false;

        Gameplay_Drainable[] childrenDrainables = GetComponentsInChildren<Gameplay_Drainable>();
        foreach(Gameplay_Drainable targetDrainable in childrenDrainables) {
            if(targetDrainable.enabled) {
                int currencyToGain = targetDrainable.currencyAmount * targetDrainable.currencyTicksLeft;
                PlayerData_Inventory.instance.ModifyCurrency(currencyToGain, true);
                targetDrainable.enabled = false;
            }
        }
    }
}
