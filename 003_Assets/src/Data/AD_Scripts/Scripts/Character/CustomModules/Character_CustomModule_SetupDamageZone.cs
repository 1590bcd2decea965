/*
 * On Start, gives the owning character to every active Volume_DamageZone found under its graphic
 * carrier, so each zone is tied to that character; Update does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

    [CreateAssetMenu(menuName = "Data/Character/Custom Module/Setup Damage Zones")]
    public class Character_CustomModule_SetupDamageZone : Character_CustomModule
    { 
        protected override void Start()
        {
            List<Volume_DamageZone> zones = new List<Volume_DamageZone>(_owner.getGraphicCarrier.GetComponentsInChildren<Volume_DamageZone>());

            foreach (Volume_DamageZone zone in zones)
            {
                zone.SetOwnerCharacter(_owner);
            }
        }

        public override void Update()
        {
            
        }
    }
