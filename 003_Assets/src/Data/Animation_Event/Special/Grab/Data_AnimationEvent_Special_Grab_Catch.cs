/*
 * Animation-event asset that tries to grab a nearby opposing character. It searches a box on the
 * Character layer around the caster's feet or an equipped weapon, keeps characters whose player
 * flag differs from the caster's, and picks one at random. If the combat handler accepts the grab
 * into the configured socket, the on-grab action starts and the catch sound plays.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Animation Event/Special/Grab/Catch")]
public class Data_AnimationEvent_Special_Grab_Catch : Data_AnimationEvent_Special
{
    #region Methods

    public override void Execute(CharacterHandler caster)
    {
        // An empty result ends the event with no grab, action or sound.
        CharacterHandler[] grabableTargets = GetGrabableTargets(caster);
        if (grabableTargets.Length == 0)
            return;

        // Random.Range with integers excludes the upper bound, so every candidate index is
        // reachable.
        CharacterHandler selectedTarget = grabableTargets[UnityEngine.Random.Range(0, grabableTargets.Length)];

        // The action and the sound follow only when GrabCharacter reports success.
        if (caster.getCombatHandler.GrabCharacter(selectedTarget, caster.getGraphicHandler.GetGraphicSocket(grabSocket).getSocketTransform))
        {
            caster.ExecuteAction(onGrabAction, new CharacterHandler.ActionExecutionParameters[] { CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction});
            EffectHandler.PlayCommonSoundEffectAtPosition(caster.transform.position, catchSound, caster);
        }
    }
    /// <summary> Checks for targets within area around this event and returns them in an array. </summary>
    private CharacterHandler[] GetGrabableTargets(CharacterHandler caster)
    {
        List<CharacterHandler> targets = new List<CharacterHandler>();

        Vector3 centerPoint;
        // -1 measures from the caster's position; any other value indexes the equipped weapon
        // graphics.
        if (grabWeaponIndex == -1)
            centerPoint = caster.transform.position;
        else
            centerPoint = caster.getCurrentlyEquippedWeaponGraphicHandlers[grabWeaponIndex].transform.position;

        // Z is forced to the caster's plane so a weapon's depth offset does not move the box off
        // the characters.
        centerPoint = new Vector3(centerPoint.x, centerPoint.y, caster.transform.position.z);
        // OverlapBox takes half extents, so the default (1, 0.25) gives a box 2 wide, 0.5 tall and
        // 2 deep.
        Vector3 size = new Vector3(grabSize.x, grabSize.y, grabSize.x);

        Collider[] colliders = Physics.OverlapBox(centerPoint, size, Quaternion.identity, 1 << LayerMask.NameToLayer("Character"));

        foreach (Collider item in colliders)
        {
            CharacterHandler target = item.GetComponent<CharacterHandler>();

            // Only characters on the opposite side (player versus non-player) are grab candidates;
            // this also excludes the caster itself.
            if (target.getIsPlayer != caster.getIsPlayer)
                targets.Add(target);
        }

        return targets.ToArray();
    }
    #endregion

    #region Properties
    [SerializeField] private Data_Character_Action onGrabAction;
    [SerializeField] private Vector2 grabSize = new Vector3(1, 0.25f);
    /// <summary>
    /// Defaults to 0, the first equipped weapon, unless set to -1.
    /// </summary>
    [SerializeField, Tooltip("On what weapon index should the grab check occur?. Leave -1 for feet point.")]
    private int grabWeaponIndex;
    [SerializeField] private string grabSocket = "HandRight";
    [SerializeField] private EffectHandler.CommonSoundData catchSound = new EffectHandler.CommonSoundData();
    #endregion
}
