/*
 * For each camera that renders this object, records a BeforeForwardAlpha command buffer that draws
 * LigthMesh with LightMaterial once per registered shadow projector. Buffers are kept per camera
 * in a dictionary: they are created and attached the first time a camera is seen, then cleared and
 * re-recorded on later renders. Enabling, disabling or rendering while inactive detaches them all.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class AGClassicShadowProjectorRenderer : MonoBehaviour
{
    public Material LightMaterial;
    public Mesh LigthMesh;

    /// <summary>
    /// Only m_BeforeAlpha1 is attached to a camera and filled; m_BeforeAlpha2 is created and
    /// cleared alongside it.
    /// </summary>
    private struct CmdBufferEntry
    {
        public CommandBuffer m_BeforeAlpha1;
        public CommandBuffer m_BeforeAlpha2;
    }

    private Dictionary<Camera, CmdBufferEntry> m_Cameras = new Dictionary<Camera, CmdBufferEntry>();

	private void CleanUp()
    {
        foreach( var cam in m_Cameras )
        {
            // A destroyed camera compares false here, so its buffer is dropped with the dictionary
            // without a remove call.
            if( cam.Key )
            {
                cam.Key.RemoveCommandBuffer( CameraEvent.BeforeForwardAlpha, cam.Value.m_BeforeAlpha1 );
            }
        }
        m_Cameras.Clear();
    }

    private void OnEnable()
    {
        CleanUp();
    }

    private void OnDisable()
    {
        CleanUp();
    }

    public void OnWillRenderObject()
    {
        var act = gameObject.activeInHierarchy && enabled;
        if( !act )
        {
            OnDisable();
            return;
        }

        var cam = Camera.current;
        if( !cam )
        {
            return;
        }

        var buf = new CmdBufferEntry() ;

        if( m_Cameras.ContainsKey( cam ) )
        {
            buf = m_Cameras[ cam ];
            buf.m_BeforeAlpha1.Clear();
            buf.m_BeforeAlpha2.Clear();
        }
        else
        {
            buf.m_BeforeAlpha1 = new CommandBuffer();
            buf.m_BeforeAlpha1.name = "##AGClassicShadowProjector";
            buf.m_BeforeAlpha2 = new CommandBuffer();
            buf.m_BeforeAlpha2.name = "## Empty";
            m_Cameras[ cam ] = buf;

            cam.AddCommandBuffer( CameraEvent.BeforeForwardAlpha, buf.m_BeforeAlpha1 );
        }
        ShadowProjectorCommandBuffer( buf.m_BeforeAlpha1 );
    }

    private void ShadowProjectorCommandBuffer( CommandBuffer m_AfterLighting )
    {
        var sp = AGClassicShadowProjectorSystem.instance;

        int shaderId01 = Shader.PropertyToID( "_ShadowParams" );
        Vector4 pm = Vector4.zero;
        Matrix4x4 mx = Matrix4x4.identity;

        foreach( var sh in sp.m_ShadowProjectors )
        {
            pm.x = sh.Near;
            pm.y = sh.Far;
            // The vector is set inside the buffer before each draw, so every recorded draw sees
            // its own projector's Near and Far.
            m_AfterLighting.SetGlobalVector( shaderId01, pm );

            // Scales the mesh to the projector cone; for example, Radius 10 and Far 10 give a
            // scale of (20, 20, 10).
            mx = Matrix4x4.TRS( sh.ShadowPos, sh.ShadowRot, new Vector3( sh.Radius * 2, sh.Radius * 2, sh.Far ) );

            m_AfterLighting.DrawMesh( LigthMesh, mx, LightMaterial, 0, -1 );
        }
    }
}
