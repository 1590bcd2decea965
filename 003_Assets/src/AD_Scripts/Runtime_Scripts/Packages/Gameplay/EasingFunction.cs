/*
 * Maps an Ease value to a function that moves from start to end as value runs from 0 to 1, using
 * quadratic, cubic or sine curves.
 */
using UnityEngine;

public static class EasingFunction
{
    public enum Ease { Linear, EaseInQuad, EaseOutQuad, EaseInOutQuad, EaseInCubic, EaseOutCubic, EaseInOutCubic, EaseInSine, EaseOutSine, EaseInOutSine }

    public delegate float Function(float start, float end, float value);

    public static Function GetEasingFunction(Ease ease)
    {
        switch (ease)
        {
            // Example: start 0, end 10, value 0.5 gives 2.5; EaseOutQuad gives 7.5 for the same
            // input.
            case Ease.EaseInQuad: return (s, e, v) => s + (e - s) * v * v;
            case Ease.EaseOutQuad: return (s, e, v) => s - (e - s) * v * (v - 2f);
            case Ease.EaseInOutQuad: return (s, e, v) => { v *= 2f; if (v < 1f) return s + (e - s) / 2f * v * v; v--; return s - (e - s) / 2f * (v * (v - 2f) - 1f); };
            case Ease.EaseInCubic: return (s, e, v) => s + (e - s) * v * v * v;
            case Ease.EaseOutCubic: return (s, e, v) => { v--; return s + (e - s) * (v * v * v + 1f); };
            case Ease.EaseInOutCubic: return (s, e, v) => { v *= 2f; if (v < 1f) return s + (e - s) / 2f * v * v * v; v -= 2f; return s + (e - s) / 2f * (v * v * v + 2f); };
            case Ease.EaseInSine: return (s, e, v) => s + (e - s) * (1f - Mathf.Cos(v * Mathf.PI / 2f));
            case Ease.EaseOutSine: return (s, e, v) => s + (e - s) * Mathf.Sin(v * Mathf.PI / 2f);
            case Ease.EaseInOutSine: return (s, e, v) => s - (e - s) / 2f * (Mathf.Cos(Mathf.PI * v) - 1f);
            // Linear and any unlisted value fall back to Mathf.Lerp, which clamps value to 0..1
            // while the curves above do not.
            default: return Mathf.Lerp;
        }
    }
}
