/*
 * Only sets the "Fog" type, so fog volumes take part in priority selection.
 */
using UnityEngine;



[RequireComponent(typeof(BoxCollider))]

public class Volume_Fog : Volume_Base
{

    public override string GetVolumeType()
    {
        return "Fog";
    }

}
