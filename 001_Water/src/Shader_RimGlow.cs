/*
 * Sets the material's _xAdd from this object's horizontal screen position as a fraction of the
 * screen width, offset by xModAdd and scaled by xModMult.
 */
using UnityEngine;

public class Shader_RimGlow : MonoBehaviour
{
    public Camera cam;

    private Material mat;

    public string xPosMod = "_xAdd";

    public float xModMult = 1f;
    public float xModAdd;

    void Start()
    {
        foreach (Camera c in FindObjectsOfType<Camera>())
        {
            if (c.gameObject.name == "Main Camera")
            {
                cam = c;
            }
        }
        mat = GetComponent<Renderer>().material;

    }

    // Update is called once per frame
    void Update()
    {
        var screenPos = cam.WorldToScreenPoint(transform.position);
        // For example, x 960 on a 1920-wide screen gives 0.5; with xModAdd 0.1 and xModMult 2,
        // _xAdd is 1.2.
        float nScrn = screenPos.x / Screen.width;
        mat.SetFloat("_xAdd", (nScrn + xModAdd) * xModMult);
    }
}
