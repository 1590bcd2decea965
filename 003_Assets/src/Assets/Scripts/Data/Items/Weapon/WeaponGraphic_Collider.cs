/*
 * Reports trigger contacts of a weapon's collider as hits to the WeaponGraphicHandler on a parent
 * object. Awake caches that handler and the collider, the OnHitStart animation event enables the
 * collider, and OnTriggerEnter passes any IHitable it touches, other than the handler's own
 * object, to HitTarget.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class WeaponGraphic_Collider : MonoBehaviour
{
    WeaponGraphicHandler handler;
    Collider col;

    CharacterHandler character;

    private void Awake()
    {
        handler = GetComponentInParent<WeaponGraphicHandler>();

        col = GetComponent<Collider>();
    }

    private void OnTriggerEnter(Collider col)
    {
        if (handler == null || handler.getCharacterHandler == null) return;

        if (col.transform == handler.transform)
            return;

        IHitable getHitable = col.GetComponent<IHitable>();

        // The hit point uses the target's x, the target's z minus 0.5, and a height 0.5 above the
        // weapon tip, or above this object when no tip is set.
        Vector3 hitPoint = new Vector3(col.transform.position.x, 0.5f + (handler.getWeaponTipTransform != null?handler.getWeaponTipTransform.position.y:  transform.position.y), col.transform.position.z - 0.5f);

        if (getHitable != null)
        {
            handler.HitTarget(getHitable, col.transform, hitPoint);
        }
    }

    void OnHitStart(Data_AnimationEvent_Item data)
    {
        col.enabled = true;
    }


    RaycastHit hit;
    bool CheckForRecoils()
    {
        if (character.getMovementHandler != null && Time.time - character.getMovementHandler.getEnterGroundTime < 1) return false;


        // The box sits at half collider height, a quarter of the reach along the facing direction;
        // with reach 2 and facing -1 it sits 0.5 to the left and spans 1 to each side.
        Vector3 point = character.transform.position + Vector3.up * character.getCharacterCollider.height / 2 + Vector3.right * character.getWeaponReachRange / 4 * character.getFacingDirection;
        Vector3 halfExtents = new Vector3(character.getWeaponReachRange / 2, 0.2f, 0.2f);

        Collider[] hits = Physics.OverlapBox(point, halfExtents, Quaternion.identity, 1 << LayerMask.NameToLayer("Default"));

        foreach (Collider hit in hits)
        {
            // Only Default-layer colliders with no IHitable and no Dont Recoil tag count.
            if (hit.gameObject.layer == LayerMask.NameToLayer("Default") && hit.GetComponent<IHitable>() == null && !hit.CompareTag("Dont Recoil"))
            {
                return true;
            }
        }

        return false;
    }
}
