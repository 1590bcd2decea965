/*
 * Menu actions for resetting the game, returning to the main menu or quitting, plus test actions
 * that call into the game handler and the player character. Returning and quitting both run the
 * same shutdown coroutine, which freezes the player and fades out before it loads the menu scene
 * or quits. Alongside it, a second coroutine changes the main camera's field of view.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class SettingsManager : MonoBehaviour
{
    public void ResetGame()
    {
        GUI_ControlPanel.instance.CloseMenu();
        GameHandler.instance.ResetDemo();
    }

    public void ReturnToMenu()
    {
        GUI_ControlPanel.instance.CloseMenu();
        StartCoroutine(QuitCurrentGame(true));
        StartCoroutine(MainCameraFieldOfView());
    }

    public void QuitGame()
    {
        StartCoroutine(QuitCurrentGame(false));
        StartCoroutine(MainCameraFieldOfView());
    }

    private IEnumerator QuitCurrentGame(bool returnToMainMenu)
    {
        // The player is locked down first: input is blocked, protection is set and physics is made
        // kinematic. Only then do the HUD and the screen fade out.
        Character_CustomModule_PlayerController.instance.hardBlockInput = true;

        Character_CustomModule_PlayerController.playerCharacter.SetProtection();
        Character_CustomModule_PlayerController.playerCharacter.SetKinematic(true);
        GUIHandler.instance.FadeHudOut(false, true);
        GUI_FadeScreenHandler.instance.FadeScreenOut(false, 1);

        // A realtime wait, so it still ends after one second when the time scale is zero.
        yield return new WaitForSecondsRealtime(1);
        if (returnToMainMenu == true)
        {
            // Data is saved only on the main-menu path. The quit path calls Application.Quit
            // without saving here.
            PlayerData.instance.SaveData();
            SceneManager.LoadSceneAsync("Main Menu Scene", LoadSceneMode.Single);
        }
        else
        {
            Application.Quit();
        }
    }

    private IEnumerator MainCameraFieldOfView()
    {
        Camera cam = Camera.main;
        float speed = 0;
        float maxSpeed = 3;

        while (cam.fieldOfView != 40)
        {
            // Speed grows by 3 per second of frame time, so the step toward 90 taken each frame
            // keeps increasing.
            speed += maxSpeed * Time.deltaTime;
            cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, 90, speed * Time.deltaTime);
            yield return null;
        }
    }

    public void Test_ResetDemo()
    {
        GameHandler.instance.ResetDemo();
        GUI_ControlPanel.instance.CloseMenu();
    }
    public void Test_GiveItems()
    {
        GameHandler.instance.GiveItems();
        GUI_ControlPanel.instance.CloseMenu();
    }
    public void Test_GiveSkills()
    {
        GameHandler.instance.GiveSkills();
        GUI_ControlPanel.instance.CloseMenu();
    }
    public void Test_GiveCurrencies()
    {
        GameHandler.instance.GiveCurrencies();
        GUI_ControlPanel.instance.CloseMenu();
    }
    public void Test_MoveToBoss()
    {
        GameHandler.instance.CCDemo_MovePlayerToBoss();
        GUI_ControlPanel.instance.CloseMenu();
    }
    public void Test_MoveToTestPoint()
    {
        GameHandler.instance.MoveToTestPoint();
        GUI_ControlPanel.instance.CloseMenu();
    }
    public void Test_TeleportToPoint(int pointIndex)
    {
        GameHandler.instance.TeleportToTestPoint(pointIndex);
        GUI_ControlPanel.instance.CloseMenu();
    }
    public void Test_TeleportToBoss(int pointIndex)
    {
        GameHandler.instance.TeleportToBoss(pointIndex);
        GUI_ControlPanel.instance.CloseMenu();
    }
    public void Test_ToggleGodMod()
    {
        GameHandler.instance.ToggleGodMode();
        GUI_ControlPanel.instance.CloseMenu();
    }
    public void Test_KillPlayer()
    {
        Character_CustomModule_PlayerController.playerCharacter.Kill();
        GUI_ControlPanel.instance.CloseMenu();
    }
    public void Test_DamagePlayer()
    {
        // Hits for 34% of the player's maximum hit points, for example 34 of 100. It is the only
        // test action that leaves the control panel open.
        Character_CustomModule_PlayerController.playerCharacter.TakeHit(new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, Character_CustomModule_PlayerController.playerCharacter.getCharacterData.maximumHitPoints * 0.34f)));
    }
    public void DestroyVessel()
    {
        GameHandler.instance.DestroyVessel();
        GUI_ControlPanel.instance.CloseMenu();
    }
}
