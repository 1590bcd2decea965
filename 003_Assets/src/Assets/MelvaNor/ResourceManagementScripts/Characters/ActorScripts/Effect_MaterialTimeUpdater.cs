using System.Collections.Generic;
using UnityEngine;

// Feeds the character's materials a time that follows the game's time scale (pauses and hit freezes stop it).
public class Effect_MaterialTimeUpdater : MonoBehaviour
{
    [SerializeField] private string timePropertyName = "_CustomTime";

    private List<Material> materials = new List<Material>();
    private float time;

    public void RegisterNewMaterial(Material material)
    {
        if (!materials.Contains(material)) materials.Add(material);
    }

    public void RemoveMaterial(Material material)
    {
        materials.Remove(material);
    }

    private void Update()
    {
        time += Time.deltaTime;
        foreach (Material material in materials)
        {
            material.SetFloat(timePropertyName, time);
        }
    }
}
