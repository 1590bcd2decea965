/*
 * A node in the rail graph. Arrays and connection setters share the fixed direction order left =
 * 0, right = 1, up = 2, down = 3. Serialized flags say where the platform may drop, which sides
 * are blocked, and which sides should link. PointTypeChanged keeps the rail handler's
 * startingPoints list in step with the point type. ConnectionValueChanged finds the connect flag
 * that differs from its mirror in toConnect and forwards it to the neighbour's opposite side
 * through ChangeConnection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Gameplay_PullableRailSystem_Point : MonoBehaviour
{
    public enum PointType { Normal, Starting, Fall }
    
    [SerializeField] private PointType pointType;
    
    [SerializeField] private bool dropDirection_right = true;
    [SerializeField] private bool dropDirection_left = true;
    [SerializeField] private bool dropDirection_up = true;
    [SerializeField] private bool dropDirection_down = true;
    
    [Space]
    [SerializeField] private bool blockLeft;
    [SerializeField] private bool blockRight;
    [SerializeField] private bool blockUp;
    [SerializeField] private bool blockDown;
    
    [Space]
    [SerializeField] private bool connectLeft = true;
    [SerializeField] private bool connectRight = true;
    [SerializeField] private bool connectUp = true;
    [SerializeField] private bool connectDown = true;
    
    /// <summary>
    /// Mirror of the last applied connect flags; ConnectionValueChanged compares against it to find
    /// which direction was edited.
    /// </summary>
    [SerializeField] [HideInInspector] private bool[] toConnect = new bool[4];
    /// <summary>
    /// Neighbour per direction; the isConnected properties test these entries for null.
    /// </summary>
    [SerializeField] [ReadOnly] private Gameplay_PullableRailSystem_Point[] connectedPoints = new Gameplay_PullableRailSystem_Point[4];

    [Space(20)]
    [SerializeField] [ReadOnly] private Gameplay_PullableRailSystem railHandler;
    
    public PointType getPointType => pointType;
    
    public bool getDropDirection_right => dropDirection_right;
    public bool getDropDirection_left => dropDirection_left;
    public bool getDropDirection_up => dropDirection_up;
    public bool getDropDirection_down => dropDirection_down;
    
    public bool getConnectLeft => connectLeft;
    public bool isConnectedLeft => connectedPoints[0] != null;
    
    public bool getConnectRight => connectRight;
    public bool isConnectedRight => connectedPoints[1] != null;
    
    public bool getConnectUp => connectUp;
    public bool isConnectedUp => connectedPoints[2] != null;
    
    public bool getConnectDown => connectDown;
    public bool isConnectedDown => connectedPoints[3] != null;
    
    public bool getBlockLeft => blockLeft;
    public bool getBlockRight => blockRight;
    public bool getBlockUp => blockUp;
    public bool getBlockDown => blockDown;
    
    private void PointTypeChanged()
    {
        // Without a handler there is no starting list to update.
        if (railHandler == null) 
            return;

        if (pointType == PointType.Starting)
        {
            // The Contains checks keep the list free of duplicates and remove the point only if it
            // is present.
            if (!railHandler.startingPoints.Contains(this))
                railHandler.startingPoints.Add(this);
        }
        else
        {
            if (railHandler.startingPoints.Contains(this))
                railHandler.startingPoints.Remove(this);
        }
    }

    private void ConnectionValueChanged()
    {
        // -1 means no connect flag differs from its mirror.
        var i = -1;

        // Only the first differing direction, checked left, right, up, down, is handled per call;
        // if left and up both changed, up stays pending until a later call.
        if (connectLeft != toConnect[0])
        {
            i = 0;
            toConnect[0] = connectLeft;
        }
        else if (connectRight != toConnect[1])
        {
            i = 1;
            toConnect[1] = connectRight;
        }
        else if (connectUp != toConnect[2])
        {
            i = 2;
            toConnect[2] = connectUp;
        }
        else if (connectDown != toConnect[3])
        {
            i = 3;
            toConnect[3] = connectDown;
        }

        if (i == -1)
            return;
        
        // ChangeConnection stores the caller only when the value is true, so the null passed here
        // is never written.
        if (!toConnect[i] && connectedPoints[i] != null)
        {
            var point = connectedPoints[i];
            // Opposite side mapping: left ↔ right (0 ↔ 1), up ↔ down (2 ↔ 3); this point's right
            // is the neighbour's left.
            point.ChangeConnection(i switch
            {
                0 => 1,
                1 => 0,
                2 => 3,
                _ => 2
            },
            false, null);
        }
        else if(connectedPoints[i] != null)
        {
            // Re-enabling links the neighbour's opposite side back to this point.
            var point = connectedPoints[i];
            point.ChangeConnection(i switch
            {
                0 => 1,
                1 => 0,
                2 => 3,
                _ => 2
            },
            true, this);
        }
    }

    public void ChangeConnection(int index, bool value, Gameplay_PullableRailSystem_Point caller)
    {
        // The mirror is updated as well, so the neighbour's own ConnectionValueChanged sees no
        // difference and does not bounce the change back.
        toConnect[index] = value;
        
        if (index == 0) 
            connectLeft = value;
        else if (index == 1) 
            connectRight = value;
        else if (index == 2) 
            connectUp = value;
        else if (index == 3) 
            connectDown = value;

        // A false value leaves the stored neighbour untouched.
        if(value)
            connectedPoints[index] = caller;
    }

    /// <summary>
    /// All four block flags are overwritten at once; the single-direction setters below change one
    /// each.
    /// </summary>
    public void ChangeBlockDirections(bool blockLeft, bool blockRight, bool blockUp, bool blockDown)
    {
        this.blockLeft = blockLeft;
        this.blockRight = blockRight;
        this.blockUp = blockUp;
        this.blockDown = blockDown;
    }

    public void ChangeBlockDirection_Left(bool isBlocking) => blockLeft = isBlocking;

    public void ChangeBlockDirection_Right(bool isBlocking) => blockRight = isBlocking;

    public void ChangeBlockDirection_Up(bool isBlocking) => blockUp = isBlocking;

    public void ChangeBlockDirection_Down(bool isBlocking) => blockDown = isBlocking;
}
