/*
 * Plays the parry camera cinematic through a static instance set in Start. It skips playing while
 * any volume of the "Camera Positioning" type is active, and restarts the cinematic if one is
 * already running.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class Gameplay_ParryCinematic : MonoBehaviour
{
    public static Gameplay_ParryCinematic instance;
    
    [SerializeField] private Transform cinematicTarget;
    
    private ProCamera2DCinematics cinematicHandler;
    private ProCamera2DShake shakeHandler;
    
    private void Start()
    {
        // A later instance overwrites this, so only the most recently started component is
        // reachable.
        instance = this;
        
        cinematicHandler = GetComponent<ProCamera2DCinematics>();
        shakeHandler = cinematicTarget.GetComponent<ProCamera2DShake>();
    }

    public void StartParryCinematic()
    {
        if (Volume_Base.HasActiveVolumeOfType("Camera Positioning"))
        {
            return;
        }
        
        // Stopping first means a new parry restarts the cinematic instead of calling Play while it
        // is still playing.
        if (cinematicHandler.IsPlaying)
        {
            cinematicHandler.Stop();
        }

        cinematicHandler.Play();
    }

    private void TestCinematic()
    { 
        if (!Application.isPlaying)
        {
            return;
        }

        StartParryCinematic();
    }
}
