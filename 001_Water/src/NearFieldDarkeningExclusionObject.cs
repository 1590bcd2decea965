/*
 * Marks a mesh for the near-field darkening exclusion mask: it sits in the shared exclusion set
 * while enabled, and Reset fills empty references from its own components.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NearFieldDarkeningExclusionObject : MonoBehaviour
{
    public MeshFilter MeshFilter;
    public Renderer Rend;

    public void OnEnable()
    {
        NearFieldDarkeningSystem.Instance.Add(this);
    }

    public void OnDisable()
    {
        NearFieldDarkeningSystem.Instance.Remove(this);
    }

    private void Reset()
    {
        MeshFilter = MeshFilter != null ? MeshFilter : gameObject.GetComponent<MeshFilter>();
        Rend = Rend != null ? Rend : gameObject.GetComponent<Renderer>();
    }
}
