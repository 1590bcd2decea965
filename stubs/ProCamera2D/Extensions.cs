// Stand-in for ProCamera2D's extensions (Cinematics, LimitDistance, NumericBoundaries, Shake, TriggerBoundaries): plain state the game sets and reads back.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D;

public class ProCamera2DCinematics : MonoBehaviour
{
    public bool IsPlaying { get; private set; }
    public void Play() => IsPlaying = true;
    public void Stop() => IsPlaying = false;
}

public class ProCamera2DLimitDistance : MonoBehaviour
{
    public bool LimitHorizontalCameraDistance = true, LimitVerticalCameraDistance = true;
}

public class ProCamera2DNumericBoundaries : MonoBehaviour
{
    public bool UseTopBoundary, UseBottomBoundary, UseLeftBoundary, UseRightBoundary;
    public float TopBoundary = 10f, BottomBoundary = -10f, LeftBoundary = -10f, RightBoundary = 10f;
}

public class ProCamera2DShake : MonoBehaviour
{
    public float Duration = 0.5f;
    float timeLeft;
    public bool IsShaking => timeLeft > 0;
    /// <summary>
    /// Shake only starts a countdown of Duration and never moves the camera. ProCamera2D's shake
    /// displaces the view.
    /// </summary>
    public void Shake() => timeLeft = Duration;
    void Update() { if (timeLeft > 0) timeLeft -= Time.deltaTime; }
}

public class ProCamera2DTriggerBoundaries : MonoBehaviour
{
    public bool UseTopBoundary = true, RestoreOnTriggerExit;
    public void ExitAndDisableTrigger() => enabled = false;
}
