/*
 * Holds one shadow projector's settings and keeps Near at 0.01 or more and Radius matched to Fov
 * and Far. While enabled it sits in the shared projector set so the renderer can draw it, and in
 * the editor it draws its cone as a frustum gizmo.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AGClassicShadowProjector : MonoBehaviour
{
    public float Near = 0.01f;
    public float Far = 10f;
    public float Fov = 90f;

    [HideInInspector]
    [SerializeField]
    public float Radius = 0.5f;	// used for visualization and scaling the projector mesh

    private Transform _trans;
    private float cachedFov;

    public Vector3 ShadowPos
    {
        get { return _trans.position; }
    }

    public Quaternion ShadowRot
    {
        get { return _trans.rotation; }
    }

    public void OnEnable()
    {
        _trans = transform;
        RunValidate( true );
        AGClassicShadowProjectorSystem.instance.Add( this );
    }

    public void OnDisable()
    {
        AGClassicShadowProjectorSystem.instance.Remove( this );
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color( 0.2f, 0.2f, 1.0f, 0.8f );
        Gizmos.matrix = Matrix4x4.TRS( transform.position, ShadowRot, Vector3.one );

        var dist = Far;
        // This is the half-angle whose tangent is Radius/Far. With Fov 90 and Far 10, Radius is 10
        // and this is 45 degrees, so the frustum shows 90.
        var ang = Mathf.Atan2( Radius, dist );
        var degfov = 57.29578f * ang;

        Gizmos.DrawFrustum( Vector3.zero, 2 * degfov, dist, Near, 1 );
    }

    private void OnValidate()
    {
        RunValidate();
    }

    private void RunValidate( bool force = false )
    {
        if( Near < 0.01f )
        {
            Near = 0.01f;
        }

        // Radius is rebuilt only on enable or when Fov changes, so a change to Far alone leaves
        // Radius as it was.
        if( force || cachedFov != Fov )
        {
            Radius = Mathf.Tan( Mathf.Deg2Rad * Fov / 2 ) * Far;
            cachedFov = Fov;
        }
    }
}
