/*
 * Makes chosen character ranges of a TextMeshPro text wobble. StartTextJitter replaces any running
 * jitter with a coroutine that each frame offsets the visible characters of each range using its
 * style's settings from the global text parameters; StopTextJitter ends it and rebuilds the mesh
 * so the text returns to its laid-out shape.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextJitterHandler : MonoBehaviour
{
    /// <summary>
    /// One jittered range: characters from jitterStart up to but not including jitterEnd, in one
    /// style.
    /// </summary>
    public class JitterData
    {
        public GlobalParameters.TextParameters.JitterStyle style;
        public int jitterStart;
        public int jitterEnd;

        public JitterData(GlobalParameters.TextParameters.JitterStyle style)
        {
            this.style = style;
        }
    }

    private TextMeshProUGUI textComponent;
    private List<JitterData> jitterData;
    private Coroutine jitterRoutine;

    private void Awake()
    {
        textComponent = GetComponent<TextMeshProUGUI>();
    }

    public void StartTextJitter(List<JitterData> newJitterData)
    {
        // Only one jitter coroutine runs at a time; the list is kept by reference, so later edits
        // to it show on the next frame.
        StopTextJitter();
        jitterData = newJitterData;
        jitterRoutine = StartCoroutine(Jitter());
    }

    public void StopTextJitter()
    {
        if (jitterRoutine == null) return;
        StopCoroutine(jitterRoutine);
        jitterRoutine = null;
        textComponent.ForceMeshUpdate();
    }

    // Each jittered character is rotated and lifted around its centre, from the text's laid-out vertices (kept while the text
    // stays the same, so colour changes made meanwhile are not undone); a style's jitterIntervals is the number of frames a pose is held.
    private IEnumerator Jitter()
    {
        GlobalParameters.TextParameters parameters = GlobalParameters.instance.getTextParameters;
        string jitteredText = null;
        Vector3[][] sourceVertices = null;
        int frame = 0;
        while (true)
        {
            if (textComponent.text != jitteredText)
            {
                jitteredText = textComponent.text;
                textComponent.ForceMeshUpdate();
                sourceVertices = new Vector3[textComponent.textInfo.meshInfo.Length][];
                // Copies are needed because the mesh vertices are overwritten each frame; rotating
                // them in place would compound the motion.
                for (int m = 0; m < sourceVertices.Length; m++) sourceVertices[m] = (Vector3[])textComponent.textInfo.meshInfo[m].vertices.Clone();
            }
            TMP_TextInfo textInfo = textComponent.textInfo;
            foreach (JitterData data in jitterData)
            {
                GlobalParameters.TextParameters.JitterStyleSettings settings = parameters.GetJitterStyleSettings(data.style);
                // Example: jitterIntervals 3 gives pose 0 for frames 0 to 2 and pose 1 for frames
                // 3 to 5; values below 1 count as 1.
                int pose = frame / Mathf.Max(settings.jitterIntervals, 1);
                for (int i = data.jitterStart; i < data.jitterEnd && i < textInfo.characterCount; i++)
                {
                    TMP_CharacterInfo character = textInfo.characterInfo[i];
                    if (!character.isVisible) continue;

                    // Adding the index gives neighbouring characters different phases.
                    float phase = (pose + i) * parameters.getGlobalSpeedMultiplier;
                    Quaternion rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(phase * 7.1f) * settings.angleMultiplier * parameters.getGlobalAngleMultiplier);
                    Vector3 offset = Vector3.up * Mathf.Sin(phase * 3.7f) * settings.curveMultiplier * parameters.getGlobalCurveMultiplier;

                    Vector3[] source = sourceVertices[character.materialReferenceIndex];
                    Vector3[] vertices = textInfo.meshInfo[character.materialReferenceIndex].vertices;
                    // Midpoint of two diagonal corners of the character's quad.
                    Vector3 center = (source[character.vertexIndex] + source[character.vertexIndex + 2]) / 2f;
                    for (int v = character.vertexIndex; v < character.vertexIndex + 4; v++)
                    {
                        // Each pose is built from the source copy, so overlapping ranges end with
                        // the later entry's pose.
                        vertices[v] = rotation * (source[v] - center) + center + offset;
                    }
                }
            }
            textComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);
            frame++;
            yield return null;
        }
    }
}
