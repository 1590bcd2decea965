using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Prototype_Script_SmokeScreen : MonoBehaviour
{
    [SerializeField]
    private float fadeSpeed = 1f;

    // Mateiral value pair.
    private struct MaterialData
    {
        public Material material;
        public float colorValue;
        public float tintValue;
    }

    [SerializeField]
    private float minAlpha = 0f;
    List<MaterialData> materials = new List<MaterialData>();
    string colorProperty = "_Color";
    string tintProperty = "_TintColor";

    private bool toFade = false;
    private int toUpdateCount = 0;

    void Start()
    {
        // Get all renderers.
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
        {
            // Get all materials on renderer.
            foreach (Material material in renderer.materials)
            {
                // Add material with alpha values to material list.
                if (material.HasProperty("_Color") || material.HasProperty("_TintColor"))
                {
                    materials.Add(new MaterialData
                    {
                        material = material,
                        colorValue = material.HasProperty(colorProperty) ? material.GetColor(colorProperty).a : 0,
                        tintValue = material.HasProperty(tintProperty) ? material.GetColor(tintProperty).a : 0
                    });
                }
            }
        }
    }

    void Update()
    {
        // Change opacity on material over time.
        if (toUpdateCount > 0)
        {
            foreach (MaterialData materialData in materials)
            {
                // Do color then tint.
                if (materialData.colorValue != minAlpha)
                {

                    float alphaColor = toFade ? minAlpha : materialData.colorValue;

                    // Check if material color alpha [ current ] is different to [ target ] to alpha.
                    if (materialData.material.GetColor(colorProperty).a != alphaColor)
                    {
                        // Get color of material.
                        Color currentColor = materialData.material.GetColor(colorProperty);

                        // Set color on material.
                        materialData.material.SetColor(colorProperty,
                            new Color(currentColor.r, currentColor.g, currentColor.b, Mathf.MoveTowards(currentColor.a, alphaColor, fadeSpeed * Time.deltaTime)));

                        // Deduct from count if material and target alpha are equal.
                        if (materialData.material.GetColor(colorProperty).a == alphaColor)
                        {
                            toUpdateCount--;
                        }
                    }
                }
                if (materialData.tintValue != minAlpha)
                {
                    float alphaColor = toFade ? minAlpha : materialData.tintValue;

                    // Check if material tint alpha [ current ] is different to [ target ] alpha.
                    if (materialData.material.GetColor(tintProperty).a != alphaColor)
                    {
                        // Get color of material.
                        Color currentColor = materialData.material.GetColor(tintProperty);

                        // Set color on material.
                        materialData.material.SetColor(tintProperty,
                            new Color(currentColor.r, currentColor.g, currentColor.b, Mathf.MoveTowards(currentColor.a, alphaColor, fadeSpeed * Time.deltaTime)));

                        // Deduct from count if material and target alpha are equal.
                        if (materialData.material.GetColor(tintProperty).a == alphaColor)
                        {
                            toUpdateCount--;
                        }
                    }
                }
            }
        }
    }

    // Enable opacity fade effect.
    private void OnTriggerEnter(Collider other)
    {
        if (other == Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider)
        {
            toFade = true;
            toUpdateCount = materials.Count * 2;
        }
    }

    // Disable opacity fade effect.
    private void OnTriggerExit(Collider other)
    {
        if (other == Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider)
        {
            toFade = false;
            toUpdateCount = materials.Count * 2;
        }
    }
}
