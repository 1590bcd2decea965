/*
 * Destroys its own GameObject when the Fidus fight ends; it listens only while enabled, and only
 * if a boss instance already exists.
 */
using UnityEngine;

public class Gameplay_Boss_Fidus_DestroyOnOver : MonoBehaviour {
    private void OnEnable() {
        if (Gameplay_Boss_Fidus.instance != null)
            Gameplay_Boss_Fidus.instance.delegate_onFightOver += DestroyThis;
    }
    private void OnDisable() {
        if (Gameplay_Boss_Fidus.instance != null)
            Gameplay_Boss_Fidus.instance.delegate_onFightOver -= DestroyThis;
    }

    void DestroyThis() {
        Destroy(gameObject);
    }
}
