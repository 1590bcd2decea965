using UnityEngine;

public class Cinematic_FirstIntro_ShatteredMatter : MonoBehaviour
{
    [SerializeField]
    private Rigidbody[] pieces;

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
