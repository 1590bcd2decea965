/*
 * Draws a jagged bolt between two points with the attached LineRenderer. Play lays out segments +
 * 1 points evenly along the line and pushes each inner point sideways by a random amount, then
 * starts FadeOut, which shrinks the line's width to zero over duration and destroys the object.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class Effect_Lightning : MonoBehaviour
{
    [SerializeField] private int segments = 8;
    [SerializeField, Tooltip("Largest sideways offset of a bolt's inner points.")] private float jaggedness = 0.4f;
    [SerializeField] private float duration = 0.3f;

    private LineRenderer lineRenderer;

    // Draws a jagged bolt from one point to the other, thins it out over its duration, then removes it.
    public void Play(Vector3 from, Vector3 to)
    {
        lineRenderer = GetComponent<LineRenderer>();
        Vector3 side = Vector3.Cross(to - from, Vector3.forward).normalized;
        Vector3[] points = new Vector3[segments + 1];
        for (int i = 0; i <= segments; i++)
        {
            // The endpoints get no offset, so the bolt starts exactly at from and ends exactly at
            // to.
            float offset = i == 0 || i == segments ? 0f : Random.Range(-jaggedness, jaggedness);
            points[i] = Vector3.Lerp(from, to, (float)i / segments) + side * offset;
        }
        lineRenderer.positionCount = points.Length;
        lineRenderer.SetPositions(points);
        StartCoroutine(FadeOut());
    }

    private IEnumerator FadeOut()
    {
        // The starting width is kept so each frame scales from it: t = duration/2 gives half
        // width.
        float width = lineRenderer.widthMultiplier;
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            lineRenderer.widthMultiplier = width * (1f - t / duration);
            yield return null;
        }
        Destroy(gameObject);
    }
}
