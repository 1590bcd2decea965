/*
 * Handles an absorb by pulling the player toward this character instead of moving the character.
 * It uses the player's absorb module and a point offset from the owner, with the offset's x side
 * facing the absorber. The owner can then be stunned. A protected absorb does nothing.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Character/Custom Module/On Pull (Self Pull)")]
public class Character_CustomModule_Flying_OnAbsorbPull_SelfPull : Character_CustomModule
{
    [SerializeField] Vector3 pullOffset = Vector3.zero;
    [SerializeField] float stunDuration = 1.5f;
    protected override void Start()
    {
        _owner.getDelegates.delegate_onAbsorb += OnAbsorb;
        _owner.getDelegates.delegate_onProtectedAbsorb += OnProtectedAbsorb;
    }

    public override void Update()
    {
    }
    public void OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        
    }
    public void OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint)
    {
        // Gives 1 when the absorber is to the right, and -1 otherwise. With a pullOffset of
        // (2,0,0) and the absorber on the left, the point is at the owner's x minus 2.
        int dir = absorber.transform.position.x - owner.transform.position.x > 0 ? 1 : -1;

        Vector3 pullPosition = owner.transform.position + new Vector3(pullOffset.x * dir, pullOffset.y, pullOffset.z);

        Character_CustomModule_Player_Absorb.instance.PullCharacterToPosition(pullPosition, true, true);
        if(stunDuration > 0)
        owner.Stun(stunDuration);
    }


}
