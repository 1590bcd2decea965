/*
 * A single shared set of enabled shadow projectors, created on first access. Projectors add and
 * remove themselves, and the renderer reads the set each time it records.
 */
using UnityEngine;
using System.Collections.Generic;

public class AGClassicShadowProjectorSystem
{
    internal HashSet<AGClassicShadowProjector> m_ShadowProjectors = new HashSet<AGClassicShadowProjector>();

    private static AGClassicShadowProjectorSystem m_Instance;

    public static AGClassicShadowProjectorSystem instance
    {
        get
        {
            if( m_Instance == null )
            {
                m_Instance = new AGClassicShadowProjectorSystem();
            }
            return m_Instance;
        }
    }


    public void Add( AGClassicShadowProjector o )
    {
        // Keeps each projector in the set at most once.
        Remove( o );
        m_ShadowProjectors.Add( o );
    }
    public void Remove( AGClassicShadowProjector o )
    {
        m_ShadowProjectors.Remove( o );
    }
}
