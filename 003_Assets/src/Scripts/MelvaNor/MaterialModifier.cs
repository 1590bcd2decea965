/*
 * Animates float shader properties on this object's own material instance. Awake records the
 * starting value of each listed property, and while enabled the component is registered with
 * ShockwaveEffectHandler, which can then call ApplyNewValues. Each call starts one coroutine per
 * entry that offsets its property by a curve-shaped amount on fixed steps, then sets it back to
 * the recorded value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MaterialModifier : MonoBehaviour
{
    Material material;
    [SerializeField] Dictionary[] dictionary;
    float[] inicialValues;

    void Awake()
    {
        material = GetComponent<Renderer>().material;
        inicialValues = new float[dictionary.Length];
        int i = 0;
        foreach (Dictionary dic in dictionary)
        {
            inicialValues[i] = material.GetFloat(dic.shaderFieldName);
            i++;
        }
    }

    private void OnEnable()
    {
        ShockwaveEffectHandler.instance.AddMaterial(this);
    }
    private void OnDisable()
    {
        ShockwaveEffectHandler.instance.RemoveMaterial(this);
    }

    public void ApplyNewValues()
    {
        int i = 0;
        foreach (Dictionary dic in dictionary)
        {
            StartCoroutine(UpdateValues(dic.shaderFieldName, dic.amplitudeAdditionMultiplier, dic.durantion, dic.transitionCurve, inicialValues[i]));
            i++;
        }
    }

    /// <summary>
    /// The value is the initial value plus curve(time/duration) times the multiplier. With the
    /// default curve, multiplier 1 and duration 2, it starts at initial+1, is about initial+0.5
    /// halfway through, and then resets to initial. A duration of zero or less goes straight to the
    /// reset.
    /// </summary>
    IEnumerator UpdateValues(string name, float amplitudeMultiplier, float duration, AnimationCurve curve, float inicialValue)
    {
        float time = 0;
        while (time < duration)
        {
            material.SetFloat(name, inicialValue + curve.Evaluate(time / duration) * amplitudeMultiplier);
            time += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
        material.SetFloat(name, inicialValue);
    }

    [System.Serializable]
    public class Dictionary
    {
        public string shaderFieldName = "_FloatProperty";
        public float amplitudeAdditionMultiplier = 1;
        public float durantion = 2;
        public AnimationCurve transitionCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
    }
}
