using UnityEngine;

/// <summary>
/// Any animators that are attached to this will get paused if player starts parrying.
/// This is mostly used for boss arenas where shockwave based attacks cause various
/// shaking movements in every little object in the arena etc.
/// 
/// The animator also recieves a shake animation, player simply needs to adjust this one animator
/// to interpret it as they wish
/// </summary>
public class Gameplay_ShockwaveSensetiveAnimator : MonoBehaviour
{
    [SerializeField] Animator anim;

    float previousAnimatorSpeed;

    // Start is called before the first frame update
    void Start()
    {
        Character_CustomModule_Player_Parry.instance.delegate_onParryStart += OnParryStart;
        Character_CustomModule_Player_Parry.instance.delegate_onParryRelease += OnParryEnd;
    }

    private void OnDestroy()
    {
        Character_CustomModule_Player_Parry.instance.delegate_onParryStart -= OnParryStart;
        Character_CustomModule_Player_Parry.instance.delegate_onParryRelease -= OnParryEnd;
    }

    private void OnParryStart(CharacterHandler parriedCharacter)
    {
        previousAnimatorSpeed = anim.speed;
        anim.speed = 0;
    }

    private void OnParryEnd(CharacterHandler parriedCharacter)
    {
        anim.speed = previousAnimatorSpeed;
    }

    public void RecievedShockwave(float shockwavePower)
    {
        float wantedShake = shockwavePower;

        if (anim.GetFloat("Shake") < wantedShake)
        {
            anim.SetFloat("Shake", wantedShake);
        }

        anim.CrossFadeInFixedTime("Shake", 0.2f);
    }
}
