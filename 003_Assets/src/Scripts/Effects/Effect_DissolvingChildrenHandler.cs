using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Assists with fading out objects so the game object holding this can be destroyed afterwards. 
/// Shader property requirements: Must have _DissolveAmount float property.
/// </summary>
public class Effect_DissolvingChildrenHandler : MonoBehaviour
{
    [Header("Dissolving parts must have the correct shader.")]
    [SerializeField] private bool dissolveOnStart;

    [Space]
    [SerializeField] private Vector2 dissolveStartDelayTime = new Vector2(8f, 12f);
    [SerializeField] private float dissolveSpeed = 0.35f;

    [Space]
    [SerializeField] private List<GameObject> rendererGameObjects = new List<GameObject>();

    [SerializeField, Tooltip("Set to a renderer using the basic material of the dead character.")]
    private Renderer partExample;
    private Material newSharedMaterial;
    private float startTime;
    private float dissolveStartDelay;
    private bool didStartDissolving;

    private void Start()
    {
        if(partExample == null) {
            Debug.LogError(transform.name + " Effect_DissolvingChildrenHandler: partExample is not defined. Set this to a mesh renderer of a child or remove that component.", transform);
            enabled = false;
            return;
        }
        if(rendererGameObjects.Count == 0 || partExample.sharedMaterial == null) {
            enabled = false;
            return;
        }

        if(dissolveOnStart) {
            StartDissolving();
        }
    }

    void Update()
    {
        if(!didStartDissolving) {
            return;
        }

        if(Time.time - startTime > dissolveStartDelay) {
            float currentTime = 1 - Mathf.Clamp((Time.time - startTime - dissolveStartDelay) * dissolveSpeed, 0f, 1f);
            newSharedMaterial.SetFloat("_DissolveAmount", currentTime);

            if(!didPlayDissolveSound) {
                didPlayDissolveSound = true;
                EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, GlobalParameters.instance.getSoundParameters.getMaterialDissolve);
            }

            // once fully dissolved, remove the parts
            if(currentTime <= 0f) {
                foreach(GameObject targetObject in rendererGameObjects) {
                    if(targetObject != null) {
                        Destroy(targetObject);
                    }
                }
                Destroy(newSharedMaterial);
                Destroy(this);
            }
        }
    }
    private void OnDestroy()
    {
        if(newSharedMaterial != null) {
            Destroy(newSharedMaterial);
        }
    }

    public void StartDissolving()
    {
        startTime = Time.time;

        newSharedMaterial = Instantiate(partExample.sharedMaterial);
        if(newSharedMaterial.HasProperty("_RimStrength")) {
            newSharedMaterial.SetFloat("_RimStrength", 0f);
        }

        foreach(GameObject targetRendererObj in rendererGameObjects) {
            if(targetRendererObj == null)
                continue;

            Gameplay_Drainable targetDrainable = targetRendererObj.GetComponent<Gameplay_Drainable>();
            if(targetDrainable != null && targetDrainable.isDrained) {
                continue;
            }

            Renderer targetRenderer = targetRendererObj.GetComponent<Renderer>();
            if(targetRenderer != null) {
                targetRenderer.sharedMaterial = newSharedMaterial;
            }
        }

        dissolveStartDelay = Random.Range(dissolveStartDelayTime.x, dissolveStartDelayTime.y);
        didStartDissolving = true;
    }

    #region Editor region, do not edit.
    private void OnValidate()
    {

    }
    private void OnDrawGizmosSelected()
    {
        if(editor_dirtyOnGizmos) {
            editor_dirtyOnGizmos = false;
        }
    }

    private void FindDissolvers()
    {
        if(partExample == null) {
            partExample = GetComponentInChildren<Renderer>();
        }
        if(partExample == null || partExample.sharedMaterial == null) {

            Debug.Log("Define a correct value for partExample first.");
            return;
        }

        if(rendererGameObjects.Count > 0) {
            for(int i = 0; i < rendererGameObjects.Count; i++) {
                if(rendererGameObjects[i] == null) {
                    rendererGameObjects.RemoveAt(i);
                    i--;
                }
            }
        }

        Transform[] checkTransforms = GetComponentsInChildren<Transform>();
        foreach(Transform targetTransform in checkTransforms) {
            Renderer checkRenderer = targetTransform.GetComponent<Renderer>();
            if(checkRenderer != null && checkRenderer.sharedMaterial == partExample.sharedMaterial && !rendererGameObjects.Contains(targetTransform.gameObject)) {

                rendererGameObjects.Add(targetTransform.gameObject);
            }
        }
    }

    #endregion Editor region end.

    #region Automatic region, do not edit.
    [HideInInspector] bool editor_dirtyOnGizmos;
    bool didPlayDissolveSound;
    #endregion Automatic region end.
}
