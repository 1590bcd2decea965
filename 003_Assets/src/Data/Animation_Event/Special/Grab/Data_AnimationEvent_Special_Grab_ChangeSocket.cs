/*
 * Animation-event asset that re-parents the currently grabbed character's graphic carrier to
 * another socket on the caster, logging an error when the socket has no transform.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Grab/Change Target Socket")]
public class Data_AnimationEvent_Special_Grab_ChangeSocket : Data_AnimationEvent_Special
{
    #region Methods

    public override void Execute(CharacterHandler caster)
    {
        // No grabbed character means there is nothing to move.
        CharacterHandler target = caster.getCombatHandler.getCurrentlyGrabbedCharacter;
        if (target == null)
            return;
        var sock = caster.getGraphicHandler.GetGraphicSocket(newSocket).getSocketTransform;
        Transform newParent = sock != null ? sock.transform : null;
        // On failure the carrier keeps its previous parent.
        if (newParent != null)
            target.getGraphicCarrier.transform.parent = newParent;
        else
            Debug.LogError("Special Event: Grab Change Target Socket: You have tried to change to a null socket.");
    }
    #endregion

    #region Properties

    [SerializeField] string newSocket = "HandLeft";

    #endregion
}
