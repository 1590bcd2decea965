/*
 * Freezes a dynamic rigidbody once it comes to rest after a collision. A collision arms a sleep
 * check, with a 0.15 s delay for an awake body and 1 s when the player hit it, and while armed
 * Update starts a DelayedExecution coroutine on each frame. Each coroutine waits checkDelay, then
 * makes the body kinematic and disables disableOnSleep if the body sleeps, or starts another wait.
 */
using UnityEngine;
using System.Collections;



[RequireComponent(typeof(Rigidbody))]
public class Prototype_RigidbodyKinematicAfterCollision : MonoBehaviour
{
	
    [SerializeField]
    [Tooltip("Gameobject to disable when entering sleep state.")]
    private GameObject disableOnSleep;

    private bool checkForSleep = false;
    private float checkDelay = 0.15f;
    Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (checkForSleep == true)
            StartCoroutine(DelayedExecution());
    }

    void OnCollisionEnter(Collision collision)
    {
        if (checkForSleep == false)
        {
            if (rb.IsSleeping() == false)
            {
                checkDelay = 0.15f;
                checkForSleep = true;
            }
        }

        if (collision.gameObject.TryGetComponent<CharacterHandler>(out var player) && player.getIsPlayer)
        {
            checkDelay = 1f;
            checkForSleep = true;
        }
    }

    void SetKinematic()
    {
        rb.isKinematic = true;
        checkForSleep = false;


        if (disableOnSleep)
            disableOnSleep.SetActive(false);

    }

    private IEnumerator DelayedExecution()
    {
        yield return new WaitForSeconds(checkDelay);

        if (rb.IsSleeping())
            SetKinematic();
        else
            StartCoroutine(DelayedExecution());
    }
}
