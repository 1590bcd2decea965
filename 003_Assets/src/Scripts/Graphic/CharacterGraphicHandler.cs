/*
 * Holds per-joint pose data (an idle quaternion plus additive position, rotation and scale, with
 * hidden post values) and moves chosen child transforms out of the character hierarchy. The
 * unparent component reparents them under the effect handler on Start, makes them follow their old
 * parent's position each frame, and destroys them with itself.
 */
using System.Collections.Generic;
using UnityEngine;

#region JointOffset

[RequireComponent( typeof( HierarchyHighlighterComponent ) )]
public class CharacterGraphicHandler_JointOffset : MonoBehaviour
{
    [Header( "Overrides:" )]
    [Tooltip( "Quaternion used while idle (/non action animations) for different weapon holding poses." )]
    public Quaternion idleQuaternion;

    [Space]
    [Header( "Offset additions:" )]
    public Vector3 position;
    public Vector3 rotation;
    public Vector3 scale;

    [HideInInspector]
    public Vector3 postPosition;

    [HideInInspector]
    public Vector3 postRotation;

    [HideInInspector]
    public Vector3 postScale;
}

#endregion


#region Unparent

public class CharacterGraphicHandler_UnparentObjects : MonoBehaviour
{
    void Start()
    {
        // With nothing to move, disabling the component stops Update from running every frame.
        if( unparentedTransforms == null || unparentedTransforms.Length == 0 )
        {
            enabled = false;
            return;
        }

        foreach( var t in unparentedTransforms )
        {
            // The parent and local position must be captured before reparenting, because they
            // change once the parent is replaced.
            objects.Add( new UnparentedObject( t, t.parent, t.localPosition ) );
            t.parent = EffectHandler.instance.transform;
        }
    }

    void Update()
    {
        foreach( var o in objects )
        {
            if( o.target == null )
                continue;

            // The offset is added in world space, so the old parent's rotation and scale are
            // ignored; a parent at (1,0,0) with local (0,1,0) gives (1,1,0).
            o.target.position = o.originalParent.position + o.originalLocalPosition;
        }
    }

    void OnDestroy()
    {
        foreach( var o in objects )
        {
            // Targets destroyed elsewhere compare equal to null and are skipped.
            if( o.target == null )
                continue;

            // Once reparented, the targets are no longer children of this object, so they must be
            // destroyed explicitly to go away with it.
            Destroy( o.target.gameObject );
        }
    }

    [SerializeField]
    private Transform[] unparentedTransforms;

    private List<UnparentedObject> objects = new List<UnparentedObject>();

    private struct UnparentedObject
    {
        public UnparentedObject(Transform target, Transform parent, Vector3 localPosition)
        {
            this.target = target;
            originalParent = parent;
            originalLocalPosition = localPosition;
        }

        public Transform target;
        public Transform originalParent;
        public Vector3 originalLocalPosition;
    }
}

#endregion
