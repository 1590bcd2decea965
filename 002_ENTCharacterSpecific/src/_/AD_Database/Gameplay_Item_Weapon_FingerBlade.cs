/*
 * Turns blade hits into a follow-up projectile burst that skips whatever the blade struck. Each
 * hit that passes a 0.3 s throttle adds its target to ignore lists, and at most one delayed shot
 * is pending at a time; which burst fires depends on the owner's current action. Item events from
 * the owner's graphic handler empty the lists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gameplay_Item_Weapon_FingerBlade : MonoBehaviour
{
    [Space]
    [SerializeField] List<Data_Character_Action> shootActions_normal = new List<Data_Character_Action>();
    [SerializeField] List<Data_Character_Action> shootActions_special = new List<Data_Character_Action>();

    [SerializeField] Data_AnimationEvent_Special_ProjectileBurst shootEventNormal;
    [SerializeField] Data_AnimationEvent_Special_ProjectileBurst shootEventSpecial;

    CharacterHandler owner;
    bool isShooting;
    float lastHitTime;
    List<CharacterHandler> charactersToIgnore = new List<CharacterHandler>();
    List<Collider> collidersToIgnore = new List<Collider>();

    void OnEnable()
    {
        StartCoroutine(RegisterDelegate());
    }
    /// <summary>
    /// Polls each frame until the weapon graphic has a character handler; until then owner stays
    /// null and OnDisable unsubscribes nothing.
    /// </summary>
    IEnumerator RegisterDelegate()
    {
        var weaponGraphic = GetComponent<WeaponGraphicHandler>();

        while(weaponGraphic.getCharacterHandler == null)
        {
            yield return null;
        }

        owner = weaponGraphic.getCharacterHandler;
        owner.getGraphicHandler.delegate_onItemEvent += OnWeaponHitStart;
        weaponGraphic.delegate_OnHit += OnTargetHit;
    }
    void OnDisable()
    {
        if (owner != null)
        {
            owner.getGraphicHandler.delegate_onItemEvent -= OnWeaponHitStart;
            GetComponent<WeaponGraphicHandler>().delegate_OnHit -= OnTargetHit;
        }
    }
    void OnWeaponHitStart(Data_AnimationEvent_Item data)
    {
        charactersToIgnore.Clear();
        collidersToIgnore.Clear();
    }
    void OnTargetHit(IHitable target, HitParameters hitParams, Data_AnimationEvent_Item animEvent)
    {
        // Hits within 0.3 s of the last accepted one are dropped unrecorded: after one accepted at
        // 1.0, a hit at 1.2 is ignored and one at 1.31 counts.
        if (Time.time < lastHitTime + 0.3f)
            return;
        lastHitTime = Time.time;

        // Exact type match; for hitable points the character they pass hits to is ignored, for
        // other targets their collider.
        if (target.GetType() == typeof(Gameplay_HitablePoint))
        {
            var hitablePoint = (Gameplay_HitablePoint)target;
            charactersToIgnore.Add(hitablePoint.getPassHitCharacter);
        }
        else
        {
            var collider = target.GetHitableTransform.GetComponent<Collider>();
            if (collider != null)
                collidersToIgnore.Add(collider);
        }

        if(!isShooting)
        {
            isShooting = true;
            // Run on the owner, so the pending shot follows the owner's lifetime rather than this
            // weapon's.
            owner.StartCoroutine(DelayedShoot());
        }
    }

    IEnumerator DelayedShoot()
    {
        yield return new WaitForSeconds(0.03f);

        // If the action is in neither list nothing fires, but isShooting is still reset.
        if (shootActions_normal.Contains(owner.getCurrentCharacterAction))
        {
            shootEventNormal.ShootWithIgnore(owner, charactersToIgnore, collidersToIgnore);
        }
        else if (shootActions_special.Contains(owner.getCurrentCharacterAction))
        {
            shootEventSpecial.ShootWithIgnore(owner, charactersToIgnore, collidersToIgnore);
        }

        isShooting = false;
    }
}
