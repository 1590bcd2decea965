using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class Cinematic_Epilogue : MonoBehaviour
{
    [SerializeField]
    private RuntimeAnimatorController cameraAnimController;
    [SerializeField]
    private Animator environmentAnimator;
    [SerializeField]
    private Transform playerPoint;
    [SerializeField]
    private MusicHandler.MusicData music;

    public void Play()
    {
        StartCoroutine(PlayEpilogue());
    }

    private IEnumerator PlayEpilogue()
    {
        var player = Character_CustomModule_PlayerController.playerCharacter;
        player.SetKinematic(true);
        player.constrainZ = false;
        player.blockAutoRotation = true;
        player.transform.position = playerPoint.position;
        Character_CustomModule_PlayerController.instance.HideWeaponUntilControlResume(true);
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;

        Character_CustomModule_PlayerAttributesHandler.instance.breath += 9000;
        Character_CustomModule_PlayerAttributesHandler.instance.ardor = 0;
        player.TakeHeal(9000, false);

        environmentAnimator.Play("Play");

        var camHandler = ProCamera2D.Instance;
        camHandler.enabled = false;
        var camAnim = camHandler.GetComponent<Animator>();
        camAnim.runtimeAnimatorController = cameraAnimController;
        camAnim.Play("Play");
        camAnim.Update(0);

        yield return new WaitForSeconds(camAnim.GetCurrentAnimatorStateInfo(0).length - 0.5f);
        GUI_FadeScreenHandler.instance.FadeScreenOut(false, 9000f, true);
        yield return new WaitForSeconds(4f);

        GameHandler.instance.GameFinished(0);
    }

    public void PlayMusic()
    {
        MusicHandler.instance.PlayMusic(music, false);
    }
}
