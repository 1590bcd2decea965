using UnityEngine;

/* This script is used to receive a CharacterHandler via code then pass it to another component.
 * These commands are triggered from a UnityEvent on a Syncer, so once the owner is set,
 * the designated commands can be issued (all of them) */

public class Gameplay_Misc_OwnershipPasser : MonoBehaviour
{
	[SerializeField]
	Volume_DamageZone damageZone;

    public void SetOwnerCharacter(CharacterHandler owner)
    {
		if (damageZone != null) damageZone.SetOwnerCharacter (owner);
    }
}
