/*
 * Gives each vase arm a random idle pose index on Start.
 */
using UnityEngine;

public class SetRandomVaseArmIdle : MonoBehaviour
{
    float randomIdle;
    void Start()
    {
        // Rounding yields 0, 1, 2 or 3 with nearly equal odds.
        randomIdle = Mathf.Round(Random.Range(-0.499f, 3.499f));
        GetComponent<Animator>().SetFloat("RandomIdle", randomIdle);
    }
}
