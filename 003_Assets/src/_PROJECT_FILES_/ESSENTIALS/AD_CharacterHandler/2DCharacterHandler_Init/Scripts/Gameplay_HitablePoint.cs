/*
 * Forwards heals, hits and kills that reach this collider to a CharacterHandler, to another
 * IHitable, or to both. In Start it takes the IHitable from passHitHitable when none is set, and
 * it turns the collider off when neither target exists. Hits from a CharacterHandler can be turned
 * away by the direction flags. Accepted hits get this point's notes added and go to both targets,
 * and a hit effect can play on the character's graphic handler.
 */
using UnityEngine;
using System.Collections.Generic;

/* This is a simple script that makes an object with a collider hitable */

[RequireComponent(typeof(Collider))]
public class Gameplay_HitablePoint : MonoBehaviour, IHitable
{
    public bool getAutoAssignHitCharacter { get { return autoAssignHitCharacter; } }
    public CharacterHandler getPassHitCharacter { get { return passHitCharacter; } }
    public Collider getCollider { get { return _collider; } }

    [Header ("Use this to pass along hit message to another target.")]
    [Header("This is set automatically on characters.")]
    [Header("On Characters: Collider must be trigger,")]
    [Header("And tag set to CharacterHitablePoint.")]
    [SerializeField]
    [Tooltip ("If this is checked, passHitCharacter will automatically be assigned by a parent CharacterHandler on init.")]
    bool autoAssignHitCharacter = true;
    [SerializeField]
    CharacterHandler passHitCharacter;
    [SerializeField]
    Transform passHitHitable;
    public IHitable hitable;

    public bool canBeHitFromLeft = true, canBeHitFromRight = true, canBeHitFromAbove = true;

    [Tooltip ("Notes to be added to the pass hit parameters.\n Example: Amalgamation's eye add a note that says the eye has been damaged, then Amal's specific handler handles the hit's special outcome.")]
    public List<string> hitParamsNotes = new List<string>();

    [SerializeField]
    [Tooltip ("PSE played over the graphic handler when this takes a hit.")]
    private string pseOnHit;

    Collider _collider;
    /// <summary>
    /// Checks the character first, then passHitHitable, and falls back to this object's own
    /// transform.
    /// </summary>
    public Transform GetHitableTransform { get { return passHitCharacter != null ? passHitCharacter.transform : passHitHitable != null ? passHitHitable.transform : transform; } }
    void Awake()
    {
        _collider = GetComponent<Collider> ();
        transform.tag = "CharacterHitablePoint";
    }

    void OnGizmosSelected()
    {
        transform.tag = "CharacterHitablePoint";
    }


    void Start()
    {
        if (passHitHitable != null && hitable == null) {
            hitable = passHitHitable.GetComponent<IHitable> ();
        }
        // Start runs after Awake, so _collider is already cached here.
        if (hitable == null && passHitCharacter == null) _collider.enabled = false;
    }

    //Receives a heal
    public void TakeHeal(float healAmount)
    {
        if (passHitCharacter != null) {
            passHitCharacter.TakeHeal(healAmount, true);
        }
        if (hitable != null) hitable.TakeHeal(healAmount);
    }

    //Called when this hitable point takes a hit
    public void TakeHit(HitParameters hitParameters)
    {
        if (hitParameters.hitter != null && hitParameters.hitter is CharacterHandler) {
            // The direction checks run only when at least one flag is off and the hitter is a
            // CharacterHandler; a null hitter or any other kind skips them.
            if (!canBeHitFromLeft || !canBeHitFromRight || !canBeHitFromAbove)
            {
                Vector3 hitterPos = (hitParameters.hitter as CharacterHandler).transform.position;
                // Compares x positions only. For example, a hitter at x=5 against this point at
                // x=3 is turned away when canBeHitFromRight is false. An equal x passes both
                // checks.
                if ((!canBeHitFromRight && hitterPos.x > transform.position.x) || 
                (!canBeHitFromLeft && hitterPos.x < transform.position.x)) {
                    return;
                }
                if (!canBeHitFromAbove)
                {
                    // A hit whose angle points downward (negative y) is also turned away, even
                    // when the hitter is below.
                    if (hitterPos.y > transform.position.y || hitParameters.hitAngle.y < 0)
                        return;
                }
            }
        }

        // The notes are added before forwarding, so the targets receive them.
        if (hitParamsNotes.Count > 0)
            hitParameters.hitNotes.AddRange (hitParamsNotes);
		if (passHitCharacter != null) passHitCharacter.TakeHit(hitParameters);
        if (hitable != null) hitable.TakeHit (hitParameters);
        if (pseOnHit != "" && passHitCharacter != null) { //Play a PSE on graphic handler
            // The direction is 1 when the hit angle's x is zero or more, else -1. The heavy-effect
            // choice depends on freezeDuration.
            passHitCharacter.getGraphicHandler.PlayHitEffect (hitParameters.hitPoint, hitParameters.hitAngle.x >= 0 ? 1 : -1, default(Vector3), GlobalParameters.instance.getCombatParameters.IsMatchingHeavyHitEffectThreshold (hitParameters.freezeDuration), pseOnHit, true);
        }
    }

    //Called when this character is killed
    public void Kill()
    {
		// The character is killed only while it is still alive.
		if (passHitCharacter != null && passHitCharacter.getIsAlive) passHitCharacter.Kill ();
        if (hitable != null) hitable.Kill();
    }

    public void SetPassedHitableCharacter(CharacterHandler character)
    {
        // Replaces any character set in the inspector, and later forwarding and
        // GetHitableTransform use the new one.
        passHitCharacter = character;
    }
}
