/*
 * A single shared set of enabled exclusion objects, created on first access. The objects fill it
 * themselves, and the darkening renderer reads it while recording its buffers.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class NearFieldDarkeningSystem
{
	internal HashSet<NearFieldDarkeningExclusionObject> m_ExcludeObjs = new HashSet<NearFieldDarkeningExclusionObject>();

	private static NearFieldDarkeningSystem m_Instance;

	public static NearFieldDarkeningSystem Instance
	{
		get
		{
			if( m_Instance == null )
			{
				m_Instance = new NearFieldDarkeningSystem();
			}
			return m_Instance;
		}
	}

	public void Add( NearFieldDarkeningExclusionObject o )
	{
		// Keeps each exclusion object in the set at most once.
		Remove( o );
		m_ExcludeObjs.Add( o );
	}
	public void Remove( NearFieldDarkeningExclusionObject o )
	{
		m_ExcludeObjs.Remove( o );
	}
}


#pragma warning restore 0618
