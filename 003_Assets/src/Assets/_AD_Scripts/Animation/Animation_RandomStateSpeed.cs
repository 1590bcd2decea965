/*
 * Gives this animator a random playback speed at start, so copies of the same animation don't play
 * in sync.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class Animation_RandomStateSpeed : MonoBehaviour
{
    [SerializeField] private Vector2 speedRange = new Vector2(0.75f, 1.25f);
    void Start()
    {
        GetComponent<Animator>().speed = Random.Range(speedRange.x, speedRange.y);
    }
}
