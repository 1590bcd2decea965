/*
 * Bundles a ground physic material with a list of effect groups, each tying an EffectType to a
 * prefab, a camera shake preset and sound data; nothing here stops two groups from sharing a type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Environmental Data")]
public class Data_EnvironmentalData : ScriptableObject
{
    public PhysicMaterial groundMaterial;

    [Space]
    [SerializeField]
    private EffectGroup[] effects;
    public EffectGroup[] getEffects { get { return effects; } }
    [System.Serializable]
    public class EffectGroup
    {
        /// <summary>
        /// Inspector label only; no code here reads it.
        /// </summary>
        [SerializeField, Tooltip("Just for your ease.")]
        private string header;
        [SerializeField]
        private EffectType type;
        [SerializeField]
        private GameObject effectPrefab;
        [SerializeField]
        private GlobalParameters.CameraShakeParameters.ShakePreset shake;
        [SerializeField]
        private EffectHandler.CommonSoundData audioData;

        /// <summary>
        /// Not serialized, so it starts null; other code sets it through effectParticleSystem, and
        /// since the group belongs to the asset, every user of this asset sees the same value.
        /// </summary>
        private ParticleSystem effectPS;

        public EffectType getEffectType { get { return type; } }
        public GameObject getEffectPrefab { get { return effectPrefab; } }
        public GlobalParameters.CameraShakeParameters.ShakePreset getShake { get { return shake; } }
        public EffectHandler.CommonSoundData getAudioData { get { return audioData; } }
        public ParticleSystem effectParticleSystem { get { return effectPS; } set { effectPS = value; } }
    }
    public enum EffectType { Slam, JumpGround, StepSmall, StepNormal, StepLarge, StepCrushing, SoftLand, WeaponDrag, ImpactEffect, StepUp, DebrisWreck,Slide, StepMassive}
}
