/*
 * Gives each camera that renders this object a BeforeForwardAlpha command buffer. The buffer draws
 * the silhouette of every registered exclusion mesh, then sets start, end and intensity globals
 * and draws the NearFarPlane mesh with the darkening material. Start and end are world Z values
 * turned into fractions of the ReferenceCamera's far range, recomputed only when the camera's Z,
 * its far plane or the limits change. Buffers and caches are per camera and are dropped on enable,
 * on disable and when rendering while inactive.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using Object = UnityEngine.Object;

#pragma warning disable 0618

[ExecuteInEditMode]
public class NearFieldDarkeningRenderer : MonoBehaviour
{
	[System.Serializable]
	public enum ENearFieldLightMode
	{
		/// <summary>
		/// OnEnable enables the name of the chosen member as a shader keyword on the darkening
		/// material.
		/// </summary>
		LIGHT_POW = 0,
		LIGHT_SMOOTHSTEP = 1,
		LIGHT_CUBIC = 2,
		LIGHT_LINEAR = 3,
	}

	[Header( "Set at far position" )]
	public MeshFilter NearFarPlane;

	[Header( "Shader for NearFarDarkening" )]
	public Shader NearFieldDarkeningShader;
	private Material _nearFieldDarkeningMaterial;

	[Header( "Shader for NearFarDarkeningExclusionMask" )]
	public Shader NearFieldDarkeningExclusionMaskShader;
	private Material _nearFieldDarkeningExclusionMaskMaterial;

	[Header( "Reference Camera" )]
	public Camera ReferenceCamera;

	[Header( "NearStart. In World Z" )]
	public float NearStart = 0.2f;

	[Header( "NearEnd. In World Z (WARN: check tooltip!" )]
	public float NearEnd;

	[Header( "Multiple light mode, so you can choose what best fit you" )]
	public ENearFieldLightMode LightMode;
	private ENearFieldLightMode cachedLightMode;
	/// <summary>
	/// Last seen reference-camera Z and far plane and last NearStart and NearEnd, kept so the
	/// fractions are recomputed only when one of them changes.
	/// </summary>
	private class NearFieldDarkeningCacheData
	{
		public float cachedFar;
		public float cachedZ;
		public float cachedNearStart;
		public float cachedNearEndOffset;
	}

	[Range( 0, 10 )]
	public float Intensity = 0.5f;

	private Dictionary<Camera, NearFieldDarkeningCacheData> m_CamerasNearFieldDarkeningCache = new Dictionary<Camera, NearFieldDarkeningCacheData>();
	private Dictionary<Camera, CommandBuffer> m_Cameras = new Dictionary<Camera, CommandBuffer>();

	/// <summary>
	/// These are single fields, written by whichever camera's cache last changed and read when
	/// recording every camera's buffer.
	/// </summary>
	private float nfStart01;
	private float nfEnd01;

	private Transform _transform;

	private CommandBuffer m_currentCameraNearFieldDarkeningCommandBuffer;

	private void Cleanup()
	{
		foreach( var cam in m_Cameras )
		{
			if( cam.Key )
			{
				cam.Key.RemoveCommandBuffer( CameraEvent.BeforeForwardAlpha, cam.Value );
			}
		}
		m_Cameras.Clear();
		m_CamerasNearFieldDarkeningCache.Clear();
	}

	public void OnDisable()
	{
		Cleanup();
	}

	public void OnEnable()
	{
		// Only logs; enabling carries on.
		if( !ReferenceCamera )
		{
			Debug.LogError( "ReferenceCamera not set. Fix that now!", gameObject );
		}

		_transform = transform;

		if( !_nearFieldDarkeningMaterial )
		{
			_nearFieldDarkeningMaterial = new Material( NearFieldDarkeningShader );
			_nearFieldDarkeningMaterial.hideFlags = HideFlags.HideAndDontSave;
		}
		// The keyword is the enum member's name, for example LIGHT_CUBIC.
		_nearFieldDarkeningMaterial.EnableKeyword( LightMode.ToString() );
		cachedLightMode = LightMode;
		// Drops any buffers left on cameras so they are re-created on the next render.
		Cleanup();
	}

	public void OnWillRenderObject()
	{
		var act = gameObject.activeInHierarchy && enabled;
		if( !act )
		{
			Cleanup();
			return;
		}

		var cam = Camera.current;
		if( !cam )
		{
			return;
		}

		// The exclusion mask material is created on the first render, not in OnEnable.
		if( !_nearFieldDarkeningExclusionMaskMaterial )
		{
			_nearFieldDarkeningExclusionMaskMaterial = new Material( NearFieldDarkeningExclusionMaskShader );
			_nearFieldDarkeningExclusionMaskMaterial.hideFlags = HideFlags.HideAndDontSave;
		}

		if( m_Cameras.ContainsKey( cam ) )
		{
			m_currentCameraNearFieldDarkeningCommandBuffer = m_Cameras[ cam ];
			m_currentCameraNearFieldDarkeningCommandBuffer.Clear();
		}
		else
		{
			m_currentCameraNearFieldDarkeningCommandBuffer = new CommandBuffer();
			m_currentCameraNearFieldDarkeningCommandBuffer.name = "##AGNearDarkeningCommandBuffer";
			m_Cameras[ cam ] = m_currentCameraNearFieldDarkeningCommandBuffer;
			cam.AddCommandBuffer( CameraEvent.BeforeForwardAlpha, m_currentCameraNearFieldDarkeningCommandBuffer );
		}

		NearFieldDarkeningCacheData cacheData;

		// A new entry starts with zeroed fields, so it recomputes unless every watched value is
		// zero.
		if( !m_CamerasNearFieldDarkeningCache.TryGetValue( cam, out cacheData ) )
		{
			cacheData = new NearFieldDarkeningCacheData();
			m_CamerasNearFieldDarkeningCache[ cam ] = cacheData;
		}

		var reCamPos = ReferenceCamera.transform.position;
		var reCamFar = ReferenceCamera.farClipPlane;

		if( reCamPos.z != cacheData.cachedZ ||
			reCamFar != cacheData.cachedFar ||
			NearStart != cacheData.cachedNearStart ||
			NearEnd != cacheData.cachedNearEndOffset )
		{
			cacheData.cachedZ = reCamPos.z;
			cacheData.cachedFar = reCamFar;
			cacheData.cachedNearStart = NearStart;
			cacheData.cachedNearEndOffset = NearEnd;

			// For example, NearStart 0.2, camera Z -10 and far 100 give (0.2 + 10) / 100 = 0.102;
			// NearEnd 5 gives 0.15.
			nfStart01 = ( NearStart - cacheData.cachedZ ) / cacheData.cachedFar;
			nfEnd01 = ( NearEnd - cacheData.cachedZ ) / cacheData.cachedFar;
		}

		NearFieldDarkeningCommandBuffer();
	}

	private void NearFieldDarkeningCommandBuffer()
	{
		var nfDataSys = NearFieldDarkeningSystem.Instance;

		var m = Matrix4x4.identity;

		// Draw Exclusion Mesh Silhouette ---------------------------------------------------------------------------------------------------------
		foreach( var mm in nfDataSys.m_ExcludeObjs )
		{
			// Built from each object's world position and rotation and its local scale.
			m = Matrix4x4.TRS( mm.transform.position, mm.transform.rotation, mm.transform.localScale );
			m_currentCameraNearFieldDarkeningCommandBuffer.DrawMesh( mm.MeshFilter.sharedMesh, m, _nearFieldDarkeningExclusionMaskMaterial, 0, 0 );
		}

		int shaderNear01 = Shader.PropertyToID( "_nfStart01" );
		int shaderIntensity = Shader.PropertyToID( "_Intensity" );
		int shaderNear02 = Shader.PropertyToID( "_nfEnd01" );

		m_currentCameraNearFieldDarkeningCommandBuffer.SetGlobalFloat( shaderNear01, nfStart01 );
		m_currentCameraNearFieldDarkeningCommandBuffer.SetGlobalFloat( shaderIntensity, Intensity );
		m_currentCameraNearFieldDarkeningCommandBuffer.SetGlobalFloat( shaderNear02, nfEnd01 );

		m = Matrix4x4.TRS( NearFarPlane.transform.position, NearFarPlane.transform.rotation, NearFarPlane.transform.localScale );
		m_currentCameraNearFieldDarkeningCommandBuffer.DrawMesh( NearFarPlane.sharedMesh, m, _nearFieldDarkeningMaterial, 0, 0 );
	}
}
