/*
 * Zeroes an entering character's velocity and applies pushForce as an impulse. For characters with
 * a movement handler, it also watches the resulting rise.
 */
using System.Collections;

using UnityEngine;



public class Volume_ForcePush : Volume_Base
{

    [SerializeField] Vector2 pushForce = new Vector2(0f, 25f);



    protected override void OnCharacterEnter(CharacterHandler character)
    {
        character.getRigidBody.velocity = Vector3.zero;

        if (character.getMovementHandler != null)
            StartCoroutine(ResetAirPointOnDropStart(character));

        character.getRigidBody.AddForce(pushForce, ForceMode.Impulse);
    }

    IEnumerator ResetAirPointOnDropStart(CharacterHandler target)
    {
        // StartCoroutine runs this up to its first yield before AddForce is called. Without this
        // one-frame wait, the loop would see the zeroed velocity and end at once.
        yield return null;

        while (target.getRigidBody.velocity.y > 0f && !target.onGround)
            yield return null;

        if (!target.onGround)
            target.getMovementHandler.ResetEnterAirPoint();
    }

}
