/*
 * Heals characters that the targets filter accepts while they stay inside the collider, on a fixed
 * interval, and keeps a per-character effect attached to each of them. Entry creates a
 * ToHealObject record, spawns the attached effect, plays the enter effect and sound, and heals
 * once right away. LateUpdate moves the effects every frame and, once healInterval has passed for
 * a record, either removes it or heals again. Exits only mark a record; it is removed, and its
 * effect destroyed, on its next tick or when the component is disabled.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Volume_HealZone : Volume_Base
{
    [System.Serializable]
    private class ToHealObject {
        public CharacterHandler target;
        public float healTime;
        public bool deleteOnNextTick;

        public Transform attachedEffect;
        public Vector3 attachOffset;

        public int relevancyCount = 1;

        public ToHealObject(CharacterHandler target, Transform attachedEffect) {
            this.target = target;
            this.attachedEffect = attachedEffect;

            // The effect rides at 80% of the character's height above its position.
            attachOffset = Vector3.up * target.getCharacterData.othersModule.characterHeight * 0.8f;

            healTime = -9000;
        }
    }

    [SerializeField] private bool toggleCanDie;
    [SerializeField] private EffectHandler.CommonSoundData soundOnEnterVolume, soundOnHeal;
    [Tooltip("Enemies: Everyone Else, Allies: Player")]public AffectTargets targets;
    [SerializeField] private ParticleSystem effectOnEnter;
    [SerializeField] private GameObject attachedEffect;

    [Tooltip("Time between damage deals.")]public float healInterval = 0.5f;
    public float healAmount = 5;
    [Tooltip("If checked, hitables damage cooldown will be reset when they exit this volume.")]public bool resetTimerOnExit = true;

    List<ToHealObject> toHealObjects = new List<ToHealObject>();

    protected override void LateUpdate() {
        base.LateUpdate();

        // always render at the object's position
        for (int i = 0; i < toHealObjects.Count; i++) {
            toHealObjects[i].attachedEffect.position = toHealObjects[i].target.transform.position + toHealObjects[i].attachOffset;
            // A record acts only after more than healInterval seconds since its last heal; with an
            // interval of 0.5 and a heal at 2.0, the first check that passes is the first frame
            // after 2.5.
            if (Time.time - toHealObjects[i].healTime > healInterval) {
                // handle destruction
                if (toHealObjects[i].deleteOnNextTick || toHealObjects[i].relevancyCount <= 0 || !volumeCollider.bounds.Intersects(toHealObjects[i].target.getCharacterCollider.bounds)) {
                    Destroy(toHealObjects[i].attachedEffect.gameObject);
                    if (toggleCanDie) {
                        toHealObjects[i].target.canDie = true;
                    }
                    toHealObjects.RemoveAt(i);

                    // Stepping back one index keeps the loop on the record that shifted into the
                    // removed slot.
                    i -= 1;
                    continue;
                }

                toHealObjects[i].healTime = Time.time;
                HealObject(toHealObjects[i].target);
            }
        }
    }

    protected override void OnDisable() {
        base.OnDisable();

        // Disabling drops every record at once, destroying the effects and giving back canDie.
        for (int i = 0; i < toHealObjects.Count; i++) {
            Destroy(toHealObjects[i].attachedEffect.gameObject);
            if (toggleCanDie) {
                toHealObjects[i].target.canDie = true;
            }
        }

        toHealObjects.Clear();
    }

    protected override void OnCharacterEnter(CharacterHandler character) {
        base.OnCharacterEnter(character);

        if (!targets.CanAffectTransform(true, character.transform)) {
            return;
        }

        // A character already tracked keeps its record and timer: a pending removal is cancelled,
        // otherwise its enter count grows.
        for (int i = 0; i < toHealObjects.Count; i++) {
            if (toHealObjects[i].target == character) {
                if (toHealObjects[i].deleteOnNextTick) toHealObjects[i].deleteOnNextTick = false;
                else toHealObjects[i].relevancyCount += 1;
                return;
            }
        }
        
        effectOnEnter.transform.position = character.transform.position + Vector3.up * character.getCharacterData.othersModule.characterHeight / 2;
        effectOnEnter.Play();

        GameObject attachedEffectInstance = Instantiate(attachedEffect);
        attachedEffectInstance.transform.parent = transform;
        attachedEffectInstance.SetActive(true);

        toHealObjects.Add(new ToHealObject(character, attachedEffectInstance.transform));
        EffectHandler.instance.PlayCommonSoundEffectAtPoint(character.transform.position, soundOnEnterVolume);

        if (toggleCanDie) {
            character.canDie = false;
        }

        // The first heal is immediate, and the interval timer starts from it.
        toHealObjects[toHealObjects.Count - 1].healTime = Time.time;
        HealObject(character);
    }

    protected override void OnCharacterExit(CharacterHandler character) {
        base.OnCharacterExit(character);

        // When the object itself is inactive, OnDisable has already cleared the records.
        if (!gameObject.activeSelf) {
            return;
        }

        for (int i = 0; i < toHealObjects.Count; i++) {
            if (toHealObjects[i].target == character) {
                // With resetTimerOnExit the record waits until its count reaches zero; without it,
                // it is flagged for the next tick, and re-entering before that tick cancels the
                // flag and keeps the old timer.
                if (resetTimerOnExit) {
                    toHealObjects[i].relevancyCount -= 1;
                }
                else {
                    toHealObjects[i].deleteOnNextTick = true;
                }

                // canDie comes back at once on exit, before the record itself is removed.
                if (toggleCanDie) {
                    toHealObjects[i].target.canDie = true;
                }

                return;
            }
        }
    }

    void HealObject(CharacterHandler target) {
        if (target == null) {
            return;
        }

        target.TakeHeal(healAmount, true);
        EffectHandler.instance.PlayCommonSoundEffectAtPoint(target.transform.position, soundOnHeal);
    }
}
