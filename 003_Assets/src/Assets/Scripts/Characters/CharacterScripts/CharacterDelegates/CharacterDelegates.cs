/*
 * Holds one public multicast delegate field per character event (actions, movement, ground and air
 * changes, dashes, HP and poise, hits, blocks and parries, equipment) on a single component. Other
 * scripts subscribe with += and raise an event by invoking its field. Any field with no
 * subscribers is null, so it must be null-checked or called with ?.Invoke before use.
 */
using UnityEngine;

public class CharacterDelegates : MonoBehaviour
{
    /// <summary>
    /// Receives the action data of the action that was executed.
    /// </summary>
    public delegate void Delegate_ActionExecuted(Data_Character_Action action);
    public Delegate_ActionExecuted delegate_actionExecuted;
    public Delegate_Simple delegate_onMovementStart;
    public Delegate_Simple delegate_onJump;
    public Delegate_Character delegate_killCharacter;
    public Delegate_Character delegate_onDeath;
    public Delegate_Simple delegate_onDestroy;
    public Delegate_Vector3 delegate_onStaggerTaken;
    public Delegate_Int delegate_onFacingDirectionChange;

    public Delegate_Simple delegate_onEnterGround;
    public Delegate_Simple delegate_onEnterAir;

    public Delegate_Simple delegate_preDash;
    public Delegate_Simple delegate_onDashExecution;

    public Delegate_Bool delegate_onTogglePractical;

    /// <summary>
    /// Reports a changing attribute as a current and maximum pair, so a listener can take the ratio
    /// itself, e.g. 30 and 120 give a quarter-full bar.
    /// </summary>
    public delegate void Delegate_OnAttributeChange(float current, float max);
    public Delegate_OnAttributeChange delegate_onHpChange;
    public Delegate_OnAttributeChange delegate_onPoiseChange;

    public delegate void Delegate_OnAbsorb(CharacterHandler absorber, Vector3 absorbPoint);
    public Delegate_OnAbsorb delegate_onAbsorb;

    /// <summary>
    /// Its signature matches Delegate_OnAbsorb, but it is a separate type, so handlers must be
    /// written for each and the two fields cannot be assigned to each other.
    /// </summary>
    public delegate void Delegate_OnProtectedAbsorb(CharacterHandler absorber, Vector3 absorbPoint);
    public Delegate_OnProtectedAbsorb delegate_onProtectedAbsorb;

    public Delegate_Simple delegate_onWeaponHit;

    public Delegate_Float delegate_combat_onDamageTaken;
    public Delegate_Float delegate_fallDamageTaken;
    public Delegate_Float delegate_combat_onDamageDone;
    public Delegate_Simple delegate_combat_onPoiseDamage;
    public Delegate_Simple delegate_combat_avoidDamage;

    public delegate void Delegate_HitTaken(HitParameters hitParams);
    /// <summary>
    /// Three separate hooks receive the same HitParameters, so a listener chooses its hit stage by
    /// which field it joins.
    /// </summary>
    public Delegate_HitTaken delegate_combat_preHitTaken_preNotes;
    public Delegate_HitTaken delegate_combat_preHitTaken;
    public Delegate_HitTaken delegate_combat_hitTaken;
    
    public Delegate_Simple delegate_combat_backstabTaken;
    public Delegate_Vector3 delegate_combat_onImpactTaken;

    /// <summary>
    /// Passes the character whose hit was blocked or parried, not the defender.
    /// </summary>
    public delegate void Delegate_OnBlockOrParry(CharacterHandler hitterCharacter);
    public Delegate_OnBlockOrParry delegate_onBlock;

    /// <summary>
    /// The parameterless stance callbacks come in start and end pairs, for parry and for block.
    /// </summary>
    public delegate void Delegate_OnStance();
    public Delegate_OnStance delegate_onParryStance;
    public Delegate_OnStance delegate_onParryStanceEnd;
    public Delegate_OnStance delegate_onBlockStance;
    public Delegate_OnStance delegate_onBlockStanceEnd;

    public Delegate_Float delegate_onHitFreeze;
    public Delegate_Simple delegate_onWeaponRecoil;

    public Delegate_Simple delegate_onParryHitTaken;
    public Delegate_Simple delegate_onParryBlock;

    public Delegate_Float delegate_onParryDamageTaken;

    //Equipment
    public Delegate_Simple delegate_equipment_weaponChanged;

    public Delegate_Simple delegate_equipment_armorChanged;
}
