/*
 * Collects, on wake, the materials of the assigned renderers that have a _TintColor or _Color
 * property and hands that list out through getAffectedMaterials; the two box colors override the
 * base volume's values.
 */
using System.Collections.Generic;
using UnityEngine;

public class Effect_Volumed_Fade : Effect_Volumed_Base
{
    [SpaceAttribute(20)]
    [SerializeField]
    private Renderer[] targetRenderers;

    List<Material> affectedMaterials = new List<Material>();
    public List<Material> getAffectedMaterials => affectedMaterials;  

    protected override Color outerBoxColor => new Color(0.2f, 0.7f, 1f, 0.02f);
    protected override Color innerBoxColor => new Color(0.2f, 0.0f, 1f, 0.04f);

    private void Awake()
    {
        foreach (var renderer in targetRenderers)
        {
            if (renderer == null)
                continue;

            var mat = renderer.material;

            if (mat == null)
                continue;

            // Either property qualifies, and the continue after each add keeps a material that has
            // both from being listed twice.
            if (mat.HasProperty("_TintColor"))
            {
                affectedMaterials.Add(mat);
                continue;
            }

            if (mat.HasProperty("_Color"))
            {
                affectedMaterials.Add(mat);
                continue;
            }
        }
    }
}
