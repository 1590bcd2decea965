// Stand-in for ProCamera2D (Com.LuisPedroFonseca.ProCamera2D): targets, offsets, smoothness in plain state; the camera eases to the targets' weighted midpoint in LateUpdate.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D;

public class CameraTarget
{
    public Transform TargetTransform;
    public float TargetInfluenceH = 1f, TargetInfluenceV = 1f;
    public Vector2 TargetOffset;
    public float RemoveAfter, Duration;
    public bool Flag7, Flag8; // the game's 7th and 8th AddCameraTarget arguments: kept, their meaning is not known
    internal float goalH, goalV, rateH, rateV;
    internal bool removing;

    internal void FadeTo(float h, float v, float duration)
    {
        goalH = h; goalV = v;
        rateH = duration > 0 ? Mathf.Abs(h - TargetInfluenceH) / duration : float.MaxValue;
        rateV = duration > 0 ? Mathf.Abs(v - TargetInfluenceV) / duration : float.MaxValue;
    }
}

public class ProCamera2D : MonoBehaviour
{
    static ProCamera2D _instance;
    public static ProCamera2D Instance => _instance != null ? _instance : (_instance = FindObjectOfType<ProCamera2D>());

    public List<CameraTarget> CameraTargets = new List<CameraTarget>();
    public Dictionary<string, Vector2> CameraOffsets = new Dictionary<string, Vector2>();
    public float HorizontalFollowSmoothness = 0.15f, VerticalFollowSmoothness = 0.15f;
    float startH = -1, startV, snapH, snapV, snapTimeLeft;

    void Awake()
    {
        _instance = this;
        startH = HorizontalFollowSmoothness; startV = VerticalFollowSmoothness;
    }

    public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f,
        Vector2 targetOffset = default, float removeAfter = 0f, bool flag7 = false, bool flag8 = false)
    {
        var t = new CameraTarget { TargetTransform = targetTransform, TargetInfluenceH = duration > 0 ? 0 : targetInfluenceH, TargetInfluenceV = duration > 0 ? 0 : targetInfluenceV,
            TargetOffset = targetOffset, RemoveAfter = removeAfter, Duration = duration, Flag7 = flag7, Flag8 = flag8 };
        t.FadeTo(targetInfluenceH, targetInfluenceV, duration);
        CameraTargets.Add(t);
        return t;
    }

    public void RemoveCameraTarget(Transform targetTransform, float duration = 0f)
    {
        foreach (var t in CameraTargets.ToArray())
            if (t.TargetTransform == targetTransform) RemoveCameraTarget(t, duration);
    }

    public void RemoveCameraTarget(CameraTarget target, float duration = 0f)
    {
        if (duration <= 0) { CameraTargets.Remove(target); return; }
        target.removing = true;
        target.FadeTo(0, 0, duration);
    }

    public void RemoveAllCameraTargets(float duration = 0f)
    {
        foreach (var t in CameraTargets.ToArray()) RemoveCameraTarget(t, duration);
    }

    public void MoveCameraInstantlyToPosition(Vector3 cameraPos) => transform.position = new Vector3(cameraPos.x, cameraPos.y, transform.position.z);
    public void SetCameraOffset(Vector2 offset, string id) => CameraOffsets[id] = offset;
    public void RemoveCameraOffset(string id) => CameraOffsets.Remove(id);

    public void SmoothnessSnap(float smoothness, float duration)
    {
        if (snapTimeLeft <= 0) { snapH = HorizontalFollowSmoothness; snapV = VerticalFollowSmoothness; }
        HorizontalFollowSmoothness = VerticalFollowSmoothness = smoothness;
        snapTimeLeft = duration;
    }

    public void CancelSmoothnessSnap()
    {
        if (snapTimeLeft > 0) EndSnap();
    }

    void EndSnap()
    {
        snapTimeLeft = 0;
        HorizontalFollowSmoothness = snapH; VerticalFollowSmoothness = snapV;
    }

    public void ResetSmoothness()
    {
        snapTimeLeft = 0;
        if (startH >= 0) { HorizontalFollowSmoothness = startH; VerticalFollowSmoothness = startV; }
    }

    void LateUpdate()
    {
        float dt = Time.deltaTime;
        if (snapTimeLeft > 0 && (snapTimeLeft -= dt) <= 0) EndSnap();

        Vector3 cam = transform.position;
        float x = 0, y = 0, wx = 0, wy = 0;
        foreach (var t in CameraTargets.ToArray())
        {
            if (t.RemoveAfter > 0 && (t.RemoveAfter -= dt) <= 0) RemoveCameraTarget(t, t.Duration);
            t.TargetInfluenceH = Mathf.MoveTowards(t.TargetInfluenceH, t.goalH, t.rateH * dt);
            t.TargetInfluenceV = Mathf.MoveTowards(t.TargetInfluenceV, t.goalV, t.rateV * dt);
            if (t.removing && t.TargetInfluenceH == 0 && t.TargetInfluenceV == 0) { CameraTargets.Remove(t); continue; }
            if (t.TargetTransform == null) continue;
            Vector3 p = t.TargetTransform.position;
            x += (p.x + t.TargetOffset.x) * t.TargetInfluenceH; wx += t.TargetInfluenceH;
            y += (p.y + t.TargetOffset.y) * t.TargetInfluenceV; wy += t.TargetInfluenceV;
        }
        if (wx == 0 && wy == 0) return;
        x = wx > 1 ? x / wx : x + (1 - wx) * cam.x;
        y = wy > 1 ? y / wy : y + (1 - wy) * cam.y;
        foreach (var o in CameraOffsets.Values) { x += o.x; y += o.y; }

        // In this stub the boundaries clamp the camera's centre, whereas ProCamera2D's numeric
        // boundaries keep the camera's visible edges inside them, so the real camera stops half a
        // view short of each limit.
        var b = GetComponent<ProCamera2DNumericBoundaries>();
        if (b != null && b.enabled)
        {
            if (b.UseLeftBoundary) x = Mathf.Max(x, b.LeftBoundary);
            if (b.UseRightBoundary) x = Mathf.Min(x, b.RightBoundary);
            if (b.UseBottomBoundary) y = Mathf.Max(y, b.BottomBoundary);
            if (b.UseTopBoundary) y = Mathf.Min(y, b.TopBoundary);
        }
        cam.x += (x - cam.x) * (HorizontalFollowSmoothness <= 0 ? 1 : Mathf.Min(1, dt / HorizontalFollowSmoothness));
        cam.y += (y - cam.y) * (VerticalFollowSmoothness <= 0 ? 1 : Mathf.Min(1, dt / VerticalFollowSmoothness));
        transform.position = cam;
    }
}
