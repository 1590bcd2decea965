/*
 * Turns every child of this object into a rock fragment that crumbles under physics and can be put
 * back. Start gives each child a kinematic rigidbody and records its world position and local
 * rotation, so Fall and ResetPosition only work after Start has run. Fall starts a coroutine that
 * releases fragments in timed batches, optionally in shuffled order. ResetPosition stops that
 * coroutine and restores every child.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlatformCrumbledController : MonoBehaviour
{
    Rigidbody[] rigidbodies;
    Vector3[] rocksInitialPosition;
    Quaternion[] inicialRotation;

    void Start()
    {
        rigidbodies = new Rigidbody[transform.childCount];
        rocksInitialPosition = new Vector3[transform.childCount];
        inicialRotation = new Quaternion[transform.childCount];

        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).GetComponent<Rigidbody>() == null)
                transform.GetChild(i).gameObject.AddComponent<Rigidbody>();

            rocksInitialPosition[i] = transform.GetChild(i).position;
            rigidbodies[i] = transform.GetChild(i).gameObject.GetComponent<Rigidbody>();
            // Mass is random between 0.1 and 0.5.
            rigidbodies[i].mass = Random.Range(0.1f, 0.5f);
            // Kinematic keeps the rock fixed in place until Dismantle releases it.
            rigidbodies[i].isKinematic = true;

            inicialRotation[i] = transform.GetChild(i).localRotation;
        }
    }

    public void Fall(int fallsPerCicle, float cicleTimer, bool random)
    {
        StartCoroutine(Dismantle(fallsPerCicle, cicleTimer, random));
    }

    /// <summary>
    /// In-place Fisher-Yates shuffle; the integer Range excludes count, so r runs from i to count -
    /// 1.
    /// </summary>
    void Shuffle(IList ts)
    {
        var count = ts.Count;
        var last = count - 1;
        for (var i = 0; i < last; ++i)
        {
            var r = UnityEngine.Random.Range(i, count);

            var tmp = ts[i];

            ts[i] = ts[r];
            ts[r] = tmp;
        }
    }

    IEnumerator Dismantle(int fallsPerCicle, float cicleTimer, bool random)
    {
        int count = 0;
        if (random)
        {
            Shuffle(rigidbodies);
        }

        foreach (Rigidbody fragment in rigidbodies)
        {
            // With fallsPerCicle 3 and 7 fragments: 3 fall, wait, 3 fall, wait, 1 falls. A value
            // of 0 or less waits before every fragment.
            if (count >= fallsPerCicle)
            {
                count = 0;
                yield return new WaitForSeconds(cicleTimer);
            }
            fragment.isKinematic = false;
            count++;
        }
    }

    public void ResetPosition()
    {
        int i = 0;
        // Stopping the coroutine first keeps fragments from being released after they are
        // restored.
        StopAllCoroutines();
        foreach (Transform child in transform)
        {
            rigidbodies[i].isKinematic = true;
            child.position = rocksInitialPosition[i];
            child.localRotation = inicialRotation[i];
            i++;
        }
    }
}
