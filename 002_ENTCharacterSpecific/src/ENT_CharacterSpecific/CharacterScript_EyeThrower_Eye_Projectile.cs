using UnityEngine;

public class CharacterScript_EyeThrower_Eye_Projectile : MonoBehaviour
{
    ProjectileHandler projectileHandler;

    // Start is called before the first frame update
    void Start()
    {
        projectileHandler = GetComponent<ProjectileHandler>();
        projectileHandler.delegate_onHit += OnHit;
    }

    private void OnHit(IHitable target)
    {
    }
}
