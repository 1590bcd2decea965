using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Volume_VolumedScenesToggler : MonoBehaviour
{
    public static List<Volume_VolumedScenesToggler> sceneTogglers = new List<Volume_VolumedScenesToggler>();

    [SerializeField] private bool isBackgroundsToggler;

    private Transform playerTransform;

    [SerializeField, ReadOnly]
    private List<Effect_Volumed_Scene> affectedVols = new List<Effect_Volumed_Scene>();
    private bool didSetEnabled = true;
    private float updateInterval = 0.3f;
    private float nextUpdateTime;
    private BoxCollider boxCollider;

    [SerializeField, HideInInspector]
    private Vector3 lastUpdatePoint = Vector3.zero;
    [SerializeField, HideInInspector]
    private Vector3 lastUpdateScale = Vector3.zero;
    [SerializeField, HideInInspector]
    private Vector3 lastSoftUpdatePoint = Vector3.zero;

    void UpdateAffectedVolumes() // Inspector
    {
        UpdateAffectedScenesVolumes(settle: true); // Find overlapping volumes
    }
    void Reset()
    {
        lastUpdatePoint = Vector3.zero;
        lastUpdateScale = Vector3.zero;
        lastSoftUpdatePoint = Vector3.zero;
        transform.localScale = new Vector3(50f, 50f, 1f);
        affectedVols.Clear();
    }

    void Start()
    {
        // Use player as base for tracking
        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;

        // Grab the collider
        boxCollider = GetComponent<BoxCollider>();

        // Add self to list of toggler to be used elsewhere
        sceneTogglers.Add(this);

        // Pass self to registered scenes
        foreach (var affectedScene in affectedVols)
        {
            if (affectedScene == null)
                continue;

            // Register
            affectedScene.RegisterToggler(this);
        }
    }
    void OnDestroy()
    {
        sceneTogglers.Remove(this);
    }

    void Update()
    {
        nextUpdateTime -= Time.deltaTime;
        if (nextUpdateTime <= 0f)
        {
            UpdateNow();
        }
    }

    public void UpdateNow()
    {
        nextUpdateTime = updateInterval;

        // Check if player is in toggle area
        ToggleVolumesCalculation(
                boxCollider.bounds.Contains((Vector2)playerTransform.position)
            );
    }

    void UpdateAffectedScenesVolumes(bool settle)
    {
#if UNITY_EDITOR
        if (boxCollider == null)
            boxCollider = GetComponent<BoxCollider>();

        if (settle == false && lastUpdatePoint != Vector3.zero)
            return;

        // Find overlapping volumes
        {
            affectedVols.Clear();

            var allVolumes = Resources.FindObjectsOfTypeAll<Effect_Volumed_Scene>();

            var boxColliderSizeAdjusted = boxCollider.size;
            boxColliderSizeAdjusted.x *= transform.lossyScale.x;
            boxColliderSizeAdjusted.y *= transform.lossyScale.y;

            foreach (var volume in allVolumes)
            {
                // Only consider volumes in my own scene
                if (volume.gameObject.scene != this.gameObject.scene)
                    continue;

                if (volume == null || volume.GetComponent<BoxCollider2D>() == null)
                    continue;

                // Get collider boundary to use for comparisson
                var col = volume.GetComponent<BoxCollider2D>();

                var colSizeAdjusted = col.size;
                colSizeAdjusted.x *= col.transform.lossyScale.x;
                colSizeAdjusted.y *= col.transform.lossyScale.y;

                // Check if volume overlaps
                if (
                            Mathf.Abs(transform.position.x - col.transform.position.x) < (boxColliderSizeAdjusted.x / 2f + colSizeAdjusted.x / 2f) &&
                            Mathf.Abs(transform.position.y - col.transform.position.y) < (boxColliderSizeAdjusted.y / 2f + colSizeAdjusted.y / 2f)
                        )
                {
                    affectedVols.Add(volume);
                }

            }
        }
#endif
    }

    private bool ShowUpdateRequiredMessage()
    {
        if (transform.position != lastUpdatePoint) // Move update
        {
            return true;
        }
        if (transform.lossyScale != lastUpdateScale) // Scale update
        {
            return true;
        }
        return false;
    }

    void ToggleVolumesCalculation(bool enabled)
    {
        // Don't proceed if the enabled value remains unchanged
        if (enabled == didSetEnabled)
            return;

        didSetEnabled = enabled;

        foreach (var volume in affectedVols)
        {
            if (volume == null)
                continue;

            // Notify
            volume.SetTogglerValue(this, enabled);
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (transform.position.z != 0f)
            transform.position = new Vector3(transform.position.x, transform.position.y);

        // Update the area size when the gameobject is moved (but doesn't posses an even or update point data
        if (lastUpdatePoint == Vector3.zero && lastSoftUpdatePoint != transform.position)
        {
            UpdateAffectedScenesVolumes(settle: false);
            lastSoftUpdatePoint = transform.position;
            return;
        }


        if (affectedVols.Count > 0)
        {

            foreach (var volume in affectedVols)
            {
                if (volume == null)
                    continue;

                var vol = volume;

                Vector3 volPos = vol.transform.position + (Vector3)vol.getVolumeBoundsOffset;
                Vector2 volSize = vol.transform.localScale;
                Vector4 volBlend = vol.blendSize;
                var volumeBounds = new Bounds(vol.transform.position + (Vector3)vol.getVolumeBoundsOffset + Vector3.right * ((volBlend.x - volBlend.y) * 0.5f) + Vector3.up * ((volBlend.z - volBlend.w) * 0.5f), new Vector3(volSize.x * 2f + volBlend.x + volBlend.y, volSize.y * 2f + volBlend.z + volBlend.w));

                Gizmos.color = new Color(1f, 1f, 0f, 0.05f);
                Gizmos.DrawCube(new Vector3(volumeBounds.center.x, volumeBounds.center.y, 0f), volumeBounds.extents * 2f);
                Gizmos.color = new Color(1f, 1f, 0f, 0.3f);
                Gizmos.DrawWireCube(new Vector3(volumeBounds.center.x, volumeBounds.center.y, 0f), volumeBounds.extents * 2f);

                Gizmos.color = new Color(0.5f, 0.5f, 0f, 0.15f);
                Gizmos.DrawLine(this.transform.position, volumeBounds.center + Vector3.up * volumeBounds.extents.y);
                Gizmos.DrawLine(this.transform.position, volumeBounds.center + Vector3.down * volumeBounds.extents.y);

                Gizmos.DrawLine(this.transform.position, volumeBounds.center + Vector3.right * volumeBounds.extents.x);
                Gizmos.DrawLine(this.transform.position, volumeBounds.center + Vector3.left * volumeBounds.extents.x);
            }
        }
    }
}
