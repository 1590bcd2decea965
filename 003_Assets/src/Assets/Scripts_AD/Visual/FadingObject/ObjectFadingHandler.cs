/*
 * Fades objects' materials out while callers hold them and back in once released, driving every
 * tracked object from one coroutine. AddFadingObject registers or re-counts an object and starts
 * the loop if idle; RemoveFadingObject lowers the count. The loop reads the dissolve float or
 * color alpha, steps it toward 0 or 1, and hides and relayers objects as they fade out. Fully
 * restored objects are dropped, and a game reload clears everything and stops the loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectFadingHandler : MonoBehaviour
{
    public static ObjectFadingHandler instance;

    [SerializeField]
    private float fadeSpeed = 4f;
    [SerializeField]
    private float fadeRamp = 10f;

    const string dissolvePropertyName = "_DissolveAmount";
    const string colorPropertyName = "_Color";

    /// <summary>
    /// One entry per object, holding its material, how many callers still want it faded, and the
    /// layer to restore.
    /// </summary>
    Dictionary<Transform, FadingObjectData> fadingObjects = new Dictionary<Transform, FadingObjectData>();
    /// <summary>
    /// Null whenever no loop runs, so AddFadingObject never starts a second one.
    /// </summary>
    Coroutine updateRoutine = null;

    private void Awake()
    {
        instance = this;
        // LevelManager.instance is dereferenced here, so it must exist before this Awake runs.
        LevelManager.instance.onReloadGame += ClearOnReset;
    }

    void ClearOnReset()
    {
        fadingObjects.Clear();
        if (updateRoutine != null)
            StopCoroutine(updateRoutine);
        // Clearing the handle lets the next AddFadingObject start a fresh loop.
        updateRoutine = null;
    }

    IEnumerator UpdateRoutine()
    {
        while (fadingObjects.Count > 0)
        {
            // After a removal the loop breaks to avoid changing the dictionary mid-enumeration;
            // entries not reached wait one frame.
            foreach (var y in fadingObjects)
            {
                if (y.Key == null || y.Value == null)
                    continue;

                var mat = y.Value.material;
                float fadeValue;
                string targetProperty;
                if (mat.HasProperty(dissolvePropertyName))
                {
                    targetProperty = dissolvePropertyName;
                    fadeValue = mat.GetFloat(dissolvePropertyName);
                }
                else if (mat.HasProperty(colorPropertyName))
                {
                    targetProperty = colorPropertyName;
                    fadeValue = mat.GetColor(colorPropertyName).a;
                }
                else
                {
                    // With no fade property, SetFadeValue does nothing and the object hides or
                    // restores on its first pass.
                    targetProperty = "";
                    fadeValue = 0.1f;
                }


                if (y.Value.relevancyCount > 0)
                {
                    // Move to a different layer once the object starts fading out
                    if (fadeValue == 1)
                    {
                        y.Value.previousLayer = y.Key.gameObject.layer;
                        y.Key.gameObject.layer = LayerMask.NameToLayer("Default (Ignore SP)");
                    }

                    // Fade
                    fadeValue = Mathf.Clamp(fadeValue - fadeSpeed * (1f + fadeValue * fadeRamp) * Time.deltaTime, 0f, 1f);
                    SetFadeValue(targetProperty, mat, fadeValue);

                    if (fadeValue == 0 || string.IsNullOrEmpty(targetProperty))
                    {
                        // The object stays tracked while hidden; once its count drops to zero or
                        // below, the branch below reactivates it.
                        y.Key.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (!y.Key.gameObject.activeSelf)
                    {
                        y.Key.gameObject.SetActive(true);
                    }

                    // The step grows with the current value, so fades run fastest near full
                    // opacity: with fadeSpeed 4, fadeRamp 10 and a 0.02s frame, 0.5 rises to 0.98,
                    // while 0 rises only to 0.08.
                    fadeValue = Mathf.Clamp(fadeValue + fadeSpeed * (1f + fadeValue * fadeRamp) * Time.deltaTime, 0f, 1f);
                    SetFadeValue(targetProperty, mat, fadeValue);
                    if (fadeValue == 1 || string.IsNullOrEmpty(targetProperty))
                    {
                        y.Key.gameObject.layer = y.Value.previousLayer;
                        fadingObjects.Remove(y.Key);
                        break;
                    }
                }
            }

            yield return null;
        }

        updateRoutine = null;
    }

    void SetFadeValue(string targetProperty, Material targetMaterial, float newValue)
    {
        // An empty name marks a material with neither fade property.
        if (targetProperty == "")
            return;

        if (targetProperty == dissolvePropertyName)
        {
            targetMaterial.SetFloat(targetProperty, newValue);
        }
        else if (targetMaterial.HasProperty(targetProperty))
        {
            var baseColor = targetMaterial.GetColor(targetProperty);
            baseColor = new Color(baseColor.r, baseColor.g, baseColor.b, newValue);
            targetMaterial.SetColor(targetProperty, baseColor);
        }
    }

    public void AddFadingObject(Transform objectTransform)
    {
        if (objectTransform == null)
            return;

        if (fadingObjects.ContainsKey(objectTransform))
        {
            fadingObjects[objectTransform].relevancyCount++;
        }
        else
        {
            // Requires a Renderer; Unity's .material gives this renderer its own material
            // instance, so fading leaves other objects sharing the asset untouched.
            var mat = objectTransform.GetComponent<Renderer>().material;
            fadingObjects.Add(objectTransform, new FadingObjectData(mat, objectTransform.gameObject.layer));
        }


        if (updateRoutine == null)
            updateRoutine = StartCoroutine(UpdateRoutine());
    }

    public void RemoveFadingObject(Transform objectTransform)
    {
        if (!fadingObjects.ContainsKey(objectTransform))
            return;

        // Any count of zero or below makes the loop fade the object back in; the loop is already
        // running while the entry exists.
        fadingObjects[objectTransform].relevancyCount--;
    }

    [System.Serializable]
    class FadingObjectData
    {
        public Material material;
        public int relevancyCount;
        public int previousLayer;
        public FadingObjectData(Material objectMaterial, int previousLayer)
        {
            material = objectMaterial;
            // The registering caller counts as the first holder.
            relevancyCount = 1;
            this.previousLayer = previousLayer;
        }
    }
}
