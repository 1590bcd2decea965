/*
 * Runs a character's visual layer on top of its Animator. It holds body sockets and visual-option
 * prefabs, spawns particle effects, applies rim, emission and whole-material flashes, bends joints
 * for idle sway and hit flinches, and stages what happens to the body on death. Init must be
 * called once with the owning CharacterHandler before LateUpdate does any work. Init subscribes to
 * that handler's death, hit, damage, facing and toggle delegates, and builds the flashable
 * renderer list through UpdateVisuals. Animation events arrive through Item, Area, Simple and
 * Special: the player's events run at once, while other characters' events are queued and flushed
 * in LateUpdate. Flash state lives in flashDatas and flashableParameters, which HandleRimFlash
 * eases back toward the stored original values every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Awake fetches the Animator with GetComponent and uses it without a null check, so the attribute
/// guarantees that the component exists on the same GameObject.
/// </summary>
[RequireComponent(typeof(Animator))]
public class CharacterGraphicHandler : MonoBehaviour
{
    #region Variables
    //Body Parts Info
    [SerializeField, Space]
    List<BodySocket> bodySockets = new List<BodySocket>();
    /// <summary>
    /// Returns the serialized list itself, not a copy, so a caller that adds, removes or reorders
    /// entries changes what GetGraphicSocket and HasGraphicSocket search.
    /// </summary>
    public List<BodySocket> getBodySockets { get { return bodySockets; } }

    /// <summary>
    /// Sorts the given list in place by socket name with string.CompareTo, so for example a socket
    /// named "Head" ends up before one named "MainSheath".
    /// </summary>
    void SortBodySocketArray (List<BodySocket> bs)
        {
        bs.Sort((p1, p2) => p1.getSocketName.CompareTo(p2.getSocketName));
        }

    /// <summary>
    /// Exposed only through getPlayingAbsorbEffects; nothing in this class branches on it, so its
    /// effect depends on whoever reads the getter.
    /// </summary>
    [SerializeField] bool playingAbsorbEffects = true;
    /// <summary>
    /// Exposed only through getShowingCharacterUi; like playingAbsorbEffects, this class only
    /// stores it.
    /// </summary>
    [SerializeField] bool showingCharacterUi = true;

    /// <summary>
    /// Awake turns on updateWhenOffscreen for this renderer, and the flash code compares renderers
    /// against it to decide whether to write the shared material. When sharedMaterialRenderers is
    /// not empty, Awake also copies this renderer's material, so it has to be assigned in that
    /// case.
    /// </summary>
    [SerializeField, Tooltip("The core mesh renderer of the character. This will be used to calculate the bounds of the character to do stuff like set the position of the character ui and other graphical elements.\nThis can be left as null.")]
    SkinnedMeshRenderer baseMeshRenderer;
    public SkinnedMeshRenderer getBaseMeshRenderer { get { return baseMeshRenderer; } }

    /// <summary>
    /// Awake gives these renderers and baseMeshRenderer one common material copy. Any flash written
    /// to the base renderer's sharedMaterial therefore shows on all of them at once.
    /// </summary>
    [SerializeField, Tooltip("Renderers placed here will use a shared material with the baseMeshRenderer.\nExample: Craver ribs are sharing the same material with the body so flashes and glows are transfered across.")]
    Renderer[] sharedMaterialRenderers;
    /// <summary>
    /// True as soon as one shared renderer is listed. The flash and emission methods then write the
    /// base renderer's sharedMaterial instead of its per-renderer material.
    /// </summary>
    public bool usingSharedMaterial { get { return sharedMaterialRenderers.Length != 0; } }

    /// <summary>
    /// When set, PlayHitEffect treats every call as exactPosition = true and skips its socket-based
    /// placement.
    /// </summary>
    [SerializeField, Tooltip("If checked, hit effects will be played as close to their hitted position as possible.")]
    bool hitEffectOnExactPosition;

    //Animation & On Death Info
    [Space]

    [SerializeField]
    string deathAnimation = "";
    public string getDeathAnimation { get { return deathAnimation; } }

    /// <summary>
    /// OnDeath plays this state instead of deathAnimation only when the combat handler reports that
    /// the last damage came from a parry and this string is not empty.
    /// </summary>
    [SerializeField]
    string deathAnimationFromParry = "";
    public string getDeathAnimationFromParry { get { return deathAnimationFromParry; } }

    [SerializeField, Tooltip("State to be played after being parried.\nYou can leave this field blank for a default parry animation.")]
    string parryStateName = "Parried";
    public string getParryStateName { get { return parryStateName; } }

    /// <summary>
    /// The value -1 is the "no override" sentinel; this class only exposes the value and never
    /// reads it.
    /// </summary>
    [SerializeField, Tooltip("If not equals to -1, the amount of stun time applied on parry is set to this value.")]
    float overrideParryStateDuration = -1.0f;
    public float getOverrideParryStateDuration { get { return overrideParryStateDuration; } }

    [SerializeField, Tooltip("If checked, this character will turn towards it's parrier.")]
    bool onParryTurnTowardsParrier;
    public bool getOnParryTurnTowardsParrier { get { return onParryTurnTowardsParrier; } }

    [SerializeField, Tooltip("If checked, the idle stance of this character will snap instantly if it was damaged because of a perilous hit.")]
    bool snapIdleOnParryDamage;
    public bool getSnapIdleOnParryDamage { get { return snapIdleOnParryDamage; } }

    /// <summary>
    /// The value -1 is a sentinel that readers of getParryArmorDuration compare against; this class
    /// does not interpret it.
    /// </summary>
    [SerializeField, Tooltip("The time it takes for the character to recover from Armor Parry. Leave -1 for default value which is based on the length of it's Parry Block state.")]
    float parryArmorDuration = -1.0f;
    public float getParryArmorDuration { get { return parryArmorDuration; } }

    [SerializeField, Tooltip("Transition duration into the Parry Block animation.")]
    float parryArmorAnimBlend;
    public float getParryArmorAnimBlend { get { return parryArmorAnimBlend; } }

    /// <summary>
    /// PlayNonPlayerDeathStuff instantiates this prefab hidden under the graphic, then unparents
    /// it, scales it and activates it as the corpse pieces.
    /// </summary>
    [SerializeField]
    GameObject deathSlicedBodyParts;
    public GameObject getDeathSlicedBodyParts { get { return deathSlicedBodyParts; } }
    /// <summary>
    /// Set only by MarkAsDiedFromParry. It changes the launch force and adds the parry corpse
    /// effect in ApplyDeathForceToRigidBody, while the choice between the two body-part prefabs
    /// uses the combat handler's lastDamageWasFromParry instead.
    /// </summary>
    bool diedFromParry = false;

    /// <summary>
    /// When both prefabs are set, PlayNonPlayerDeathStuff uses this one only if the last damage was
    /// from a parry. If it is the only prefab set and the last damage was not from a parry, the
    /// character is destroyed without any pieces.
    /// </summary>
    [SerializeField, Tooltip("Optional value to override the deathSlicedBodyparts when killed by parry. Leave null for default.")]
    GameObject parriedDeathSlicedBodyParts;
    public GameObject getParriedDeathSlicedBodyParts { get { return parriedDeathSlicedBodyParts; } }

    [SerializeField, Space, Tooltip("Set this to a lower value if you want the Velocity X/Y parameters of this character's animator to change at a different rate.\nExample: Used for the Beeman's idle leaning blend tree.")]
    float animVelocityParamChangeRate;
    public float getAnimVelocityParamChangeRate { get { return animVelocityParamChangeRate; } }

    /// <summary>
    /// Used only on the sliced-body-parts death path, shaken at the graphic's position once the
    /// pieces are spawned.
    /// </summary>
    [SerializeField]
    EZCameraShake.CameraShaker.ShakeParameters onDeathCameraShake = new EZCameraShake.CameraShaker.ShakeParameters(1.0f, 2.0f, .1f, .5f);

    /// <summary>
    /// PlayNonPlayerDeathStuff converts the enum's integer value N into a freeze of N × 0.01 × 1.4
    /// seconds; for example an integer value of 100 would give 1.4 seconds.
    /// </summary>
    [SerializeField, Tooltip("For how long will the player get frozen when killing a character using this graphic handler?\nNote that these values are multiplied by 40% because of an hotfix.")]
    Data_Character_Action.WeaponHitFreeze deathFreeze = Data_Character_Action.WeaponHitFreeze.Longer_150ms;

    /// <summary>
    /// Holds the named particle effects that Init instantiates under particlesCarrier and that
    /// GetPSE later finds by name.
    /// </summary>
    [SerializeField, Space]
    ParticleEffects particleEffects;

    /// <summary>
    /// Created by Init under the CharacterHandler's transform. On a non-player death it is
    /// unparented and destroyed after postDeathParticleLifetime, so particles already playing can
    /// finish.
    /// </summary>
    Transform particlesCarrier;

    #region Parry Effects
    /// <summary>
    /// Readers decide the parry facing behaviour from this name; an empty string disables it, as
    /// parryDistanceFromSocket_condition shows.
    /// </summary>
    [SerializeField, Space, Tooltip("If filled, characters that parry this graphic's character will face towards target socket.")]
    string parryFaceTowardsSocketName;
    public string getParryFaceTowardsSocketName { get { return parryFaceTowardsSocketName; } }

    /// <summary>
    /// Only meaningful when parryFaceTowardsSocketName is filled in, which
    /// parryDistanceFromSocket_condition reports.
    /// </summary>
    [SerializeField, Tooltip("How far will the be pulled away or towards the socket.")]
    float parryDistanceFromSocket = 1.5f;
    public float getParryDistanceFromSocket { get { return parryDistanceFromSocket; } }

    /// <summary>
    /// Returns true exactly when a socket name has been entered; an empty name returns false.
    /// </summary>
    bool parryDistanceFromSocket_condition ()
        {
        if (parryFaceTowardsSocketName != "")
            {
            return true;
            }
        return false;
        }

    [SerializeField, Tooltip("If checked, the parrying character will move towards a position based on this character's scale.")]
    bool pullParryingCharacter = true;
    public bool getPullParryingCharacter { get { return pullParryingCharacter; } }
    #endregion

    #region Visuals Options
    /// <summary>
    /// UpdateVisuals may overwrite the prefab array of each entry with the CharacterHandler's
    /// overrides, then instantiates one prefab per entry chosen by visual seed.
    /// </summary>
    [SerializeField, Space, Tooltip("Prefabs that will be created based on the character's Visual Seed value. Define an attachment point, set multiple prefab options and watch the magic happen.")]
    VisualOptions[] visualOptions;
    public VisualOptions[] getVisualOptions
        {
        get
            {
            return visualOptions;
            }
        }
    /// <summary>
    /// UpdateVisuals assigns this same array as the capsule colliders of every Cloth it finds in
    /// the spawned visual prefabs.
    /// </summary>
    [SerializeField, Tooltip("Use this to set colliders for the character's cloth items.")]
    CapsuleCollider[] clothColliders;
    public CapsuleCollider[] getClothColliders { get { return clothColliders; } }

    /// <summary>
    /// Holds only the Cloth components of the last visual prefab that UpdateVisuals instantiated,
    /// and stays null if it instantiated none. Init subscribes OnFacingDirectionChange only when
    /// this is not null.
    /// </summary>
    Cloth[] cloths;

    /// <summary>
    /// OnTogglePractical activates these objects when the character becomes practical and
    /// deactivates them otherwise.
    /// </summary>
    [SerializeField, Tooltip("These transforms will be disabled when the character sleeps. Use this to hide effects like eye glows.")]
    Transform[] sleepDisabledItems;

    /// <summary>
    /// Start sets each parent to null and moves the object into this character's scene, so it stops
    /// following the character from then on.
    /// </summary>
    [SerializeField, Tooltip("These transforms will be unparented from the character and lose all connection to it on instantiation. Use this for objects like the base of the Spear Sentry.")]
    Transform[] independantTransforms;

    /// <summary>
    /// Processed only on the sliced-body-parts branch of PlayNonPlayerDeathStuff. Each transform is
    /// moved under the EffectHandler instance and destroyed after its lifetime unless the lifetime
    /// is exactly -1.
    /// </summary>
    [SerializeField, Tooltip("Children that will be unparented and optionally destroyed after the destruction of this transform. Set Lifetime to -1 for no destruction.")]
    OnDeathUnparentAndDestroy[] onDeathUnparentAndDestroy;

    [Serializable]
    class OnDeathUnparentAndDestroy
        {
        public Transform transform;
        /// <summary>
        /// Seconds before the unparented child is destroyed; -1 keeps it alive indefinitely.
        /// </summary>
        public float lifetime = 10;
        }
    #endregion

    #region Color Effects
    /// <summary>
    /// PlayRimFlash writes this as the outline material's _OutlineWidth only for red flashes, and
    /// StopFlashEffect and HandleRimFlash set the width back to 0.
    /// </summary>
    [SerializeField, Space, Tooltip("The size of the outline of this character when it executes non-parryable attacks. Use 'Generate Outline Scale' to get a base-line value and adjust it accordingly since it may not suit every graphic.")]
    float outlineSize;
    #endregion

    #region Joint Offset
    /// <summary>
    /// getSightPoint falls back to the graphic's own position when this is left empty.
    /// </summary>
    [SerializeField, Space, Tooltip("The point from which the AI sees.")]
    Transform sightPoint;

    [SerializeField, Tooltip("The point from which the player has to aim the Pull in order for the character to be targeted.")]
    Transform pullPoint;

    [SerializeField, Tooltip("The weakpoint of the character to help effects like the lantern combustion and resonance traits to hit better.")]
    Gameplay_HitablePoint weakpoint;

    /// <summary>
    /// Only exposed through getImpactStateRange; this class does not randomize the animator value
    /// itself.
    /// </summary>
    [SerializeField, Space, Tooltip("If set above 0, the 'Impact State' float value of this character's animator will be randomized before playing an impact animation.")]
    float impactStateRange = 0;

    /// <summary>
    /// Filled in Start from every CharacterGraphicHandler_JointOffset in the children.
    /// HandleJointOffset returns early while this is still null, before Start has run.
    /// </summary>
    CharacterGraphicHandler_JointOffset[] jointTransformOffsets;

    /// <summary>
    /// Peak flinch angle in degrees, before it is scaled by the item's multiplier, the heavy-hit
    /// factor, Perlin noise and the decaying influence.
    /// </summary>
    [SerializeField, Space, Tooltip("Flinching rotation on taking a hit.")]
    float flinchRotationAmount = 14;

    [SerializeField]
    float rotationSpeed = 10.0f;

    /// <summary>
    /// Candidate bones for FlinchEffect; GenerateFlinchingItems can append spine, chest, hip and
    /// back bones to this list automatically.
    /// </summary>
    [SerializeField]
    List<FlinchItem> flinchingItems = new List<FlinchItem>();

    /// <summary>
    /// Transforms with a flinch in progress. FlinchEffect skips them so one bone never carries two
    /// FlinchData entries at the same time.
    /// </summary>
    List<Transform> currentlyFlinchingTransform = new List<Transform>();
    #endregion

    /// <summary>
    /// Instance of deathSlicedBodyParts, created inactive in PlayNonPlayerDeathStuff just before it
    /// is chosen and shown.
    /// </summary>
    GameObject onDeathBodyParts;
    GameObject onParriedDeathBodyParts;

    /// <summary>
    /// Reapplied to this transform's local rotation at the end of every LateUpdate. Init replaces
    /// it with 90° or 180° of yaw depending on whether the character is directional.
    /// </summary>
    Vector3 defaultRotation = (Vector3.up * 90);

    /// <summary>
    /// World position the AI sees from; it uses the sight point when assigned, otherwise the
    /// graphic's position.
    /// </summary>
    public Vector3 getSightPoint { get { if (sightPoint != null) { return sightPoint.position; } else { return transform.position; } } }
    public Transform getPullPoint { get { return pullPoint; } }
    public Gameplay_HitablePoint getWeakpoint { get { return weakpoint; } }
    public float getImpactStateRange { get { return impactStateRange; } }
    public bool getPlayingAbsorbEffects { get { return playingAbsorbEffects; } }
    public bool getShowingCharacterUi { get { return showingCharacterUi; } }

    /// <summary>
    /// A serializable container for the particle effects this character can play, looked up by
    /// exact name.
    /// </summary>
    [Serializable]
    public class ParticleEffects
    {
        public Effect[] particleEffects;

        /// <summary>
        /// Seconds the detached particle carrier survives after a non-player death before it is
        /// destroyed.
        /// </summary>
        public float postDeathParticleLifetime = 20;

        /// <summary>
        /// Seeds two entries named "On Death" and "On Hit Effect", the names that OnDeath,
        /// PlayNonPlayerDeathStuff and PlayHitEffect look up by default. Unity serialization can
        /// replace these entries with the inspector data afterwards.
        /// </summary>
        public ParticleEffects()
            {
            particleEffects = new Effect[2];

            particleEffects[0] = new Effect("On Death");
            particleEffects[1] = new Effect("On Hit Effect");
            }

        [Serializable]
        public class Effect
        {
            [SerializeField] string effectName = "Name";
            public string getEffectName { get { return effectName; } }

            [SerializeField]
            GameObject effectPrefab;
            public GameObject getEffectPrefab { get { return effectPrefab; } }

            /// <summary>
            /// Filled by InitPSE from the instantiated prefab. It stays null when the effect has no
            /// prefab or the prefab has no ParticleSystem, and GetPSE then returns null for this
            /// name.
            /// </summary>
            ParticleSystem _particleSystem;
            public ParticleSystem particleSystem { get { return _particleSystem; } set { _particleSystem = value; } }

            public Effect(string name)
                {
                effectName = name;
                }
        }
    }

    /// <summary>
    /// While true, HandleJointOffset fades the idle sway out to zero at a fixed speed, the same as
    /// when the character is performing an action.
    /// </summary>
    bool blockIdleJoint = false;
    /// <summary>
    /// Current blend between the animated pose and the idle quaternions. It starts at 1, full idle
    /// pose, and is moved toward a goal each frame by HandleJointOffset.
    /// </summary>
    float idleJointCurrentInfluence = 1.0f;
    /// <summary>
    /// Target idle influence. While it stays at 0, HandleJointOffset skips the idle sway entirely;
    /// Start sets it to 0.93 when any joint offset defines an idle quaternion.
    /// </summary>
    float _idleJointInfluenceAmount = 0.0f;
    public float setIdleJointInfluenceAmount { set { _idleJointInfluenceAmount = value; } }

    /// <summary>
    /// Rate per second at which the influence returns toward _idleJointInfluenceAmount. At 0, the
    /// influence stays wherever the fast fade-out left it.
    /// </summary>
    float _idleJointBlendingSpeed = 0.0f;
    public float setIdleJointBlendingSpeed { set { _idleJointBlendingSpeed = value; } }

    public bool setBlockIdleJointRotation { set { blockIdleJoint = value; } }

    #region Outlines
    /// <summary>
    /// Snapshot of a material's rim values taken when its renderer becomes flashable.
    /// StopFlashEffect and HandleRimFlash restore or ease toward these values.
    /// </summary>
    struct OriginalShaderParameters
    {
        public float originalRimStrength, originalRimStart, originalRimEnd;
        public Color originalRimColor;

        public OriginalShaderParameters (float strength, float start, float end, Color color)
            {
            originalRimStrength = strength;
            originalRimStart = start;
            originalRimEnd = end;
            originalRimColor = color;
            }
    }
    /// <summary>
    /// Renderers that rim, emission and material flashes act on. UpdateVisuals,
    /// AddFlashableRenderer and RegisterNewGraphic add to it; detaching parts and RemoveGraphic
    /// remove from it.
    /// </summary>
    List<Renderer> flashableRenderers = new List<Renderer>();
    /// <summary>
    /// Rim snapshots, read through FlashData.flashIndex, which is a renderer's position in
    /// flashableRenderers at the time of the flash.
    /// </summary>
    List<OriginalShaderParameters> flashableParameters = new List<OriginalShaderParameters>();

    public enum FlashType { Rim, Emission };
    /// <summary>
    /// One active rim or emission flash on one material. flashIndex picks the original values in
    /// flashableParameters, and the two speeds are units per second for HandleRimFlash.
    /// </summary>
    [Serializable]
    struct FlashData
    {
        public FlashType flashType;
        /// <summary>
        /// When the first FlashData in the list has this false, PlayRimFlash refuses new flashes;
        /// PlayRimFlash sets it false only for red flashes.
        /// </summary>
        public bool canOverride;
        public Material targetMaterial;
        public int flashIndex;

        public float changeStrengthSpeed;
        public float changeColorSpeed;
    }
    /// <summary>
    /// Active flashes, eased back by HandleRimFlash and cleared all at once by StopFlashEffect.
    /// </summary>
    List<FlashData> flashDatas = new List<FlashData>();

    /// <summary>
    /// State of one running flinch. flinchInf starts at 1 and decays to 0, and the bone is then
    /// restored to startingRotation.
    /// </summary>
    class FlinchData
    {
        public Transform flinchingTransform;
        public Vector3 flinchDirection;
        public Quaternion startingRotation;
        public float flinchMultiplier;
        public float speedMultiplier;
        public bool useStartingRotation;

        public float flinchInf;


        public FlinchData (FlinchItem flinchItem, Vector3 flinchDirection, bool isHeavyHit)
            {
            flinchingTransform = flinchItem.transform;
            this.flinchDirection = flinchDirection;

            // Heavy hits scale the item's multiplier by 1.2 and light hits by 0.8, so an item
            // multiplier of 1 gives 1.2 or 0.8.
            flinchMultiplier = flinchItem.flinchMultiplier * (isHeavyHit ? 1.2f : 0.8f);
            speedMultiplier = flinchItem.speedMultiplier;
            useStartingRotation = flinchItem.useStartingRotation;

            // Captured at the moment of the hit; HandleFlinching restores the bone to it when the
            // flinch ends and uses it as the base when useStartingRotation is set.
            startingRotation = flinchingTransform.localRotation;

            flinchInf = 1.0f;
            }
    }
    List<FlinchData> flinchDatas = new List<FlinchData>();


    #endregion

    /// <summary>
    /// Inspector entry for one flinchable bone. FlinchEffect changes speedMultiplier from 0 to 1 on
    /// this entry itself, so that change persists.
    /// </summary>
    [Serializable]
    class FlinchItem
    {
        public Transform transform;

        [Tooltip("If checked, the flinching will be based on the starting rotation of the effect. Use this when the targeted joint isnt baked and not moving.")]
        public bool useStartingRotation;

        public float flinchMultiplier = 1.0f;
        public float speedMultiplier = 1.0f;
    }

    /// <summary>
    /// Set only by Init. Most public methods dereference it, so they need Init to have run first.
    /// </summary>
    CharacterHandler characterHandler;
    public Animator getCharacterAnimator { get { return characterAnimator; } }
    Animator characterAnimator;

    public CharacterHandler getCharacterHandler { get { return characterHandler; } }

    CharacterEffects characterEffectsHandler;
    public CharacterEffects getCharacterEffectsHandler { get { return characterEffectsHandler; } }

    /// <summary>
    /// Spawned visual prefabs that may break off as health drops. Init inserts a null at index 0,
    /// and a slot becomes null once its part has detached or been unparented.
    /// </summary>
    List<GameObject> detachedOnDamageObjects = new List<GameObject>();
    /// <summary>
    /// Every spawned visual prefab in instantiation order, the index that UnparentVisualOptionIndex
    /// expects.
    /// </summary>
    List<GameObject> visualOptionsAttached = new List<GameObject>();

    /// <summary>
    /// Read in Start from the static player character, so a player character has to exist by then;
    /// the event queue uses its delaying and parrying flags.
    /// </summary>
    CharacterCombatHandler playerCombatHandler;
    #endregion

    /// <summary>
    /// Gathers components and prepares shared materials before any Start or Init runs.
    /// </summary>
    void Awake()
        {
        characterAnimator = GetComponent<Animator>();
        // Keeps the controller's current state when the object is disabled, so re-enabling the
        // graphic resumes the same animation instead of resetting it.
        characterAnimator.keepAnimatorControllerStateOnDisable = true;
        characterEffectsHandler = GetComponent<CharacterEffects>();

        if (baseMeshRenderer != null)
            {
            // Keeps skinned bounds updated while the character is off-screen, so bounds-based
            // positioning stays current.
            baseMeshRenderer.updateWhenOffscreen = true;
            }

        // Gives one fresh copy of the base material to the base renderer and every listed
        // renderer, so flashes written to sharedMaterial reach all of them without changing the
        // project asset they were copied from.
        if (sharedMaterialRenderers.Length != 0)
            {
            Material sharedMat = Instantiate(baseMeshRenderer.sharedMaterial);

            foreach (Renderer item in sharedMaterialRenderers)
                {
                item.sharedMaterial = sharedMat;
                }

            baseMeshRenderer.sharedMaterial = sharedMat;
            }
        }
    /// <summary>
    /// Found in Init, or lazily by RegisterNewGraphic when that runs before Init. Either way,
    /// RegisterNewGraphic and RemoveGraphic tell it about materials that are added or removed.
    /// </summary>
    Effect_MaterialTimeUpdater materialsTimeUpdater;

    /// <summary>
    /// Collects joint offsets, releases independent transforms and caches the player's combat
    /// handler.
    /// </summary>
    void Start ()
        {
        jointTransformOffsets = GetComponentsInChildren<CharacterGraphicHandler_JointOffset>();
        foreach (CharacterGraphicHandler_JointOffset item in jointTransformOffsets)
            {
            // Any single joint with an idle pose enables idle sway for the whole character at an
            // influence target of 0.93.
            if (item.idleQuaternion != Quaternion.identity)
                {
                _idleJointInfluenceAmount = 0.93f;
                }
            }

        if (independantTransforms.Length != 0)
            {
            foreach (Transform item in independantTransforms)
                {
                // Setting the parent to null makes the object a scene root; it is then moved
                // explicitly into this character's scene.
                item.parent = null;
                SceneManager.MoveGameObjectToScene(item.gameObject, gameObject.scene);
                }
            }

        playerCombatHandler = Character_CustomModule_PlayerController.playerCharacter.getCombatHandler;
        }

    [SerializeField, Tooltip("Check this for the player ui preview graphic handler.")]
    bool previewGraphic = false;

    /// <summary>
    /// Runs the joint preview loop only for the UI preview graphic. Unity stops the coroutine when
    /// the GameObject is deactivated, and the next enable starts it again.
    /// </summary>
    void OnEnable ()
        {
        if (previewGraphic == true)
            {
            StartCoroutine(PreviewJointOffsetHandle());
            }
        }

    /// <summary>
    /// Steps the Animator by real elapsed time about every 10 ms, so the preview keeps moving while
    /// scaled time is stopped. Because previewGraphic is true, HandleJointOffset never reads
    /// characterHandler here, so this loop works without Init.
    /// </summary>
    IEnumerator PreviewJointOffsetHandle ()
        {
        float lastUpdateTime = Time.realtimeSinceStartup;
        while (true)
            {
            yield return new WaitForSecondsRealtime(0.01f);
            characterAnimator.Update(Time.realtimeSinceStartup - lastUpdateTime);
            HandleJointOffset();
            lastUpdateTime = Time.realtimeSinceStartup;
            }
        }

    /// <summary>
    /// Runs after the Animator has posed the bones this frame. The order is flash fades, then idle
    /// sway and additive joint offsets, then flinch rotations, then the root rotation reset, then
    /// the queued animation events.
    /// </summary>
    void LateUpdate ()
        {
        if (didInit == false)
            {
            return;
            }
        HandleMaterialFlash();
        HandleRimFlash();

        HandleJointOffset();
        HandleFlinching();
        // Forces the graphic's local rotation back to defaultRotation every frame, whatever the
        // animation wrote to this transform.
        transform.localEulerAngles = defaultRotation;

        HandleLateUpdateAnimationEvents();
        }

    /// <summary>
    /// Flushes animation events queued for non-player characters. The player's events never reach
    /// the queue.
    /// </summary>
    void HandleLateUpdateAnimationEvents ()
        {
        if (characterHandler.getIsPlayer == true)
            {
            return;
            }
        // While the player's combat handler is delaying a hit, the queue is kept intact and
        // retried on the next LateUpdate.
        if (playerCombatHandler.getIsDelayingHitForPlayer == true)
            {
            return;
            }
        if (executeEvents.Count > 0)
            {
            // If the player is parrying at flush time, the whole queue is cleared without running
            // any event; otherwise events run in the order they arrived.
            if (playerCombatHandler.getIsParrying == false)
                {
                for (int i = 0; i < executeEvents.Count; i++)
                    {
                    // Each queued entry has exactly one of its four fields set by its constructor,
                    // so only one branch applies to it.
                    if (executeEvents[i].itemEvent != null)
                        {
                        ExecuteItemEvent(executeEvents[i].itemEvent);
                        }
                    else if (executeEvents[i].areaEvent != null)
                        {
                        ExecuteAreaEvent(executeEvents[i].areaEvent);
                        }
                    else if (executeEvents[i].simpleEvent != null)
                        {
                        ExecuteSimpleEvent(executeEvents[i].simpleEvent);
                        }
                    else if (executeEvents[i].specialEvent != null)
                        {
                        ExecuteSpecialEvent(executeEvents[i].specialEvent);
                        }
                    }
                }
            executeEvents.Clear();
            }
        }

    /// <summary>
    /// Applies the idle sway blend and then the additive per-joint offsets; it returns early until
    /// Start has collected the offsets, or when there are none.
    /// </summary>
    void HandleJointOffset ()
        {
        if (jointTransformOffsets == null)
            {
            return;
            }

        if (jointTransformOffsets.Length == 0)
            {
            return;
            }

        if (_idleJointInfluenceAmount > 0.0f)
            {
            // Outside the preview, an action in progress or blockIdleJoint fades the sway to 0 at
            // 8 per second, so an influence of 0.93 is gone in about 0.12 s. Otherwise the
            // influence moves toward the target at _idleJointBlendingSpeed.
            bool resetIdleSwayToOrigin = (previewGraphic == false && (characterHandler.getCurrentCharacterAction != null || blockIdleJoint == true));
            float influenceGoal = resetIdleSwayToOrigin ? 0.0f : _idleJointInfluenceAmount;
            float speed = resetIdleSwayToOrigin ? 8 : _idleJointBlendingSpeed;
            idleJointCurrentInfluence = Mathf.MoveTowards(idleJointCurrentInfluence, influenceGoal, speed * Time.deltaTime);

            Quaternion idleQuaternion = Quaternion.identity;
            foreach (CharacterGraphicHandler_JointOffset item in jointTransformOffsets)
                {
                // Joints without an idle pose are skipped; comparing the normalized value keeps a
                // non-unit identity quaternion from counting as an idle pose.
                if (item.idleQuaternion.normalized != Quaternion.identity)
                    {
                    // Blends from the animated rotation toward the idle pose by the current
                    // influence: 0 keeps the animation untouched and 1 replaces it with the idle
                    // pose.
                    idleQuaternion = Quaternion.Lerp(item.transform.localRotation, item.idleQuaternion, idleJointCurrentInfluence);
                    item.transform.localRotation = idleQuaternion;
                    }
                }
            }

        // Offsets are added only when the value differs from the one written last frame, which
        // happens when the Animator has rewritten it. For example, if the Animator sets (0,1,0)
        // and the offset is (0,0.1,0), the result (0,1.1,0) is stored. If the next frame leaves it
        // unchanged, the offset is not added a second time.
        foreach (CharacterGraphicHandler_JointOffset item in jointTransformOffsets)
            {
            if (item.transform.localPosition != item.postPosition)
                {
                item.transform.localPosition += item.position;
                item.postPosition = item.transform.localPosition;
                }
            if (item.transform.localEulerAngles != item.postRotation)
                {
                item.transform.localEulerAngles += item.rotation;
                item.postRotation = item.transform.localEulerAngles;
                }
            if (item.transform.localScale != item.postScale)
                {
                item.transform.localScale += item.scale;
                item.postScale = item.transform.localScale;
                }
            }
        }
    #region Public Functions
    /// <summary>
    /// Guards against a second Init and keeps LateUpdate idle until Init has run.
    /// </summary>
    bool didInit = false;
    public bool getDidInit { get { return didInit; } }

    /// <summary>
    /// Binds this graphic to its CharacterHandler. The order inside matters: the carrier must exist
    /// before InitPSE, and UpdateVisuals must fill cloths and detachedOnDamageObjects before they
    /// are checked below.
    /// </summary>
    public void Init (CharacterHandler handler)
        {
        if (didInit == true)
            {
            // A second call only logs and returns, so the delegate subscriptions are never added
            // twice.
            Debug.Log("You have tried to init a CharacterGraphicHandler twice. How and why?");
            return;
            }
        didInit = true;

        characterHandler = handler;
        handler.getDelegates.delegate_onDeath += OnDeath;

        // Hitable points that opt in are pointed at this character, and the full array is handed
        // to the handler whether or not they opted in.
        Gameplay_HitablePoint[] hitablePoints = GetComponentsInChildren<Gameplay_HitablePoint>();
        foreach (var point in hitablePoints)
            {
            if (point.getAutoAssignHitCharacter == true)
                {
                point.SetPassedHitableCharacter(handler);
                }
            }
        handler.characterHitablePoints = hitablePoints;

        // The carrier is parented to the CharacterHandler rather than to this graphic and placed
        // at the graphic's position; particles spawned under it follow the character.
        GameObject newCarrier = new GameObject(handler.getCharacterData.characterName + " PSE Carrier");
        newCarrier.transform.position = transform.position;
        newCarrier.transform.parent = (handler.transform);
        this.particlesCarrier = newCarrier.transform;

        // An effect without a prefab is skipped by InitPSE and keeps a null particle system.
        foreach (var item in particleEffects.particleEffects)
            {
            InitPSE(item.getEffectPrefab, item);
            }

        handler.getDelegates.delegate_onTogglePractical += OnTogglePractical;

        UpdateVisuals();

        if (cloths != null)
            {
            characterHandler.getDelegates.delegate_onFacingDirectionChange += OnFacingDirectionChange;
            }

        //Check if need to init detached objects info
        if (detachedOnDamageObjects.Count > 0)
            {
            // The null placeholder at index 0 shifts the parts to indexes 1..k out of k+1. The
            // first part therefore needs the lowest health fraction to become eligible in
            // HandlePartsDetachingDueToDamage.
            detachedOnDamageObjects.Insert(0, null);
            // The starting health is read at the end of this frame rather than now, and the damage
            // delegate takes over from then on.
            StartCoroutine(UpdateDetachableObjectCurrentHP());
            handler.getDelegates.delegate_combat_onDamageTaken += HandlePartsDetachingDueToDamage;
            }

        // Directional characters face 90° of local yaw and all others 180°. LateUpdate keeps
        // reapplying the choice.
        if (handler.getCharacterData.othersModule.isDirectional == true)
            {
            defaultRotation = (Vector3.up * 90);
            }
        else
            {
            defaultRotation = (Vector3.up * 180);
            }

        transform.localEulerAngles = defaultRotation;
        handler.getDelegates.delegate_combat_hitTaken += FlinchEffectOnHitTaken;

        materialsTimeUpdater = GetComponent<Effect_MaterialTimeUpdater>();
        }

    /// <summary>
    /// Turns a combat hit into a flinch, aiming it at the attacker when one is known.
    /// </summary>
    void FlinchEffectOnHitTaken (HitParameters hitParams)
        {
        //Check if hit point is ignorable
        if (hitParams.hitPoint == Vector3.zero)
            {
            return;
            }
        // A staggering hit on a character whose maximum poise is zero or less plays no flinch.
        if (hitParams.staggerPower > 0.0f)
            {
            if (characterHandler.getCharacterData.maximumPoisePoints <= 0)
                {
                return;
                }
            }

        Vector3 flinchPoint = hitParams.hitPoint;
        if (hitParams.hitter != null)
            {
            // With a known hitter, the flinch aims at the hitter's position raised by one unit
            // instead of the contact point.
            flinchPoint = hitParams.hitter.transform.position + Vector3.up;
            }

        FlinchEffect(flinchPoint, hitParams.isHeavyHit);
        }
        
    /// <summary>
    /// Picks the flinch bone closest to the given world point that is not already flinching; the
    /// 9000-unit start means anything farther away is ignored.
    /// </summary>
    public void FlinchEffect (Vector3 worldPosition, bool isHeavyHit)
        {
        float closestDistance = 9000.0f;
        FlinchItem closestItem = null;
        foreach (FlinchItem item in flinchingItems)
            {
            if (item.transform == null)
                {
                continue;
                }

            float dist = Vector3.Distance(item.transform.position, worldPosition);
            if (dist < closestDistance && currentlyFlinchingTransform.Contains(item.transform) == false)
                {
                closestDistance = dist;
                closestItem = item;
                }
            }

        if (closestItem == null)
            {
            return;
            }

        // Only the sign of the horizontal offset matters. A point at x = 3 against a bone at x = 1
        // gives Vector3.right, and any other result, including equal x, gives Vector3.left.
        Vector3 flinchDirection = Vector3.right * ((worldPosition - closestItem.transform.position).x > 0 ? 1 : -1);

        // HandleFlinching decays influence by 4 × speedMultiplier per second, so a speed of 0
        // would never let the flinch end; the stored item is set to 1.
        if (closestItem.speedMultiplier == 0)
            {
            closestItem.speedMultiplier = 1.0f;
            }

        currentlyFlinchingTransform.Add(closestItem.transform);
        flinchDatas.Add(new FlinchData(closestItem, flinchDirection, isHeavyHit));
        }

    /// <summary>
    /// Advances every active flinch, and removes finished ones in place with i-- so the next entry
    /// is not skipped.
    /// </summary>
    void HandleFlinching ()
        {
        for (int i = 0; i < flinchDatas.Count; i++)
            {
            // With speedMultiplier 1, influence drops by 4 per second, so a flinch lasts a quarter
            // of a second.
            flinchDatas[i].flinchInf -= (4.0f * flinchDatas[i].speedMultiplier) * Time.deltaTime;
            if (flinchDatas[i].flinchInf < 0.0f)
                {
                flinchDatas[i].flinchInf = 0.0f;
                }

            // While the combat handler's hit freeze runs, the bone is not rotated but the
            // influence keeps decaying, so a long freeze can use up the whole flinch.
            if (characterHandler.getCombatHandler.getCurrentFreezeDuration <= 0.0f)
                {
                // Perlin noise sampled along time gives a jittering factor between about 0 and 1
                // that is shared by all flinches this frame.
                float speedFlinchAmount = Mathf.PerlinNoise(0, Time.time * 10);
                // The angle is rotation amount × multiplier × noise × influence about the right or
                // left axis. For example 14 × 1.2 × 0.5 × 1 gives 8.4° at the start of a heavy
                // hit.
                Quaternion rotationFromStart = Quaternion.Euler(flinchDatas[i].flinchDirection * (flinchRotationAmount * flinchDatas[i].flinchMultiplier * speedFlinchAmount * flinchDatas[i].flinchInf));
                // With useStartingRotation the rotation is rebuilt from the captured pose each
                // frame; otherwise it is applied on top of whatever rotation the bone has now.
                Quaternion baseRotation = flinchDatas[i].useStartingRotation ? flinchDatas[i].startingRotation : flinchDatas[i].flinchingTransform.localRotation;
                flinchDatas[i].flinchingTransform.localRotation = baseRotation * rotationFromStart;
                }

            if (flinchDatas[i].flinchInf == 0.0f)
                {
                // Puts the bone back to its captured pose and frees it for new flinches.
                flinchDatas[i].flinchingTransform.localRotation = flinchDatas[i].startingRotation;
                currentlyFlinchingTransform.Remove(flinchDatas[i].flinchingTransform);
                flinchDatas.RemoveAt(i);
                i--;
                }
            }
        }

    /// <summary>
    /// Lowest health seen so far, set by UpdateDetachableObjectCurrentHP and only lowered
    /// afterwards by HandlePartsDetachingDueToDamage.
    /// </summary>
    float detachedObjects_CurrentHP = 0;

    IEnumerator UpdateDetachableObjectCurrentHP ()
        {
        yield return new WaitForEndOfFrame();

        detachedObjects_CurrentHP = characterHandler.getCharacterData.currentHitPoints;
        }

    /// <summary>
    /// Detaches visual parts as health falls; it is subscribed only when at least one detachable
    /// part was spawned.
    /// </summary>
    void HandlePartsDetachingDueToDamage (float damageAmount)
        {
        if (damageAmount == 0.0f)
            {
            return;
            }

        // Healing never raises the tracked value, so parts that became eligible stay eligible.
        if (characterHandler.getCharacterData.currentHitPoints < detachedObjects_CurrentHP)
            {
            detachedObjects_CurrentHP = characterHandler.getCharacterData.currentHitPoints;
            }

        for (int i = 0; i < detachedOnDamageObjects.Count; i++)
            {
            // A part at index i is eligible once the tracked health fraction is below i / Count.
            // With two parts and Count 3, part 2 is eligible below about 66.7% health and part 1
            // below about 33.3%. Each eligible part then has a 50% chance per damage event.
            if (detachedOnDamageObjects[i] != null)
                {
                //Detach on damage value check
                if ((float)i / (float)detachedOnDamageObjects.Count > detachedObjects_CurrentHP / characterHandler.getCharacterData.maximumHitPoints)
                    {
                    //50% Chance to detach part
                    if (UnityEngine.Random.value < 0.5f)
                        {
                        continue;
                        }

                    Effect_DetachablePartHandler detachableHandler = detachedOnDamageObjects[i].GetComponent<Effect_DetachablePartHandler>();
                    if (detachableHandler != null)
                        {

                        // Parts with a detach handler are launched toward the side given by the
                        // sign of the last hit's swing x; all other parts are destroyed.
                        detachableHandler.Detach(characterHandler.getCombatHandler.getLastHitTakenSwingAngle.x > 0 ? 1 : -1);
                        }
                    else
                        {
                        Destroy(detachedOnDamageObjects[i]);
                        }
                    //Removing Reference From Flash Component
                    Renderer flashableRenderer = detachedOnDamageObjects[i].GetComponentInChildren<Renderer>();
                    // Destroy takes effect only at the end of the frame, so the renderer is still
                    // found here and is taken out of the flash list.
                    if (flashableRenderer != null)
                        {
                        if (flashableRenderers.Contains(flashableRenderer))
                            {
                            flashableRenderers.Remove(flashableRenderer);
                            }
                        }

                    // Clearing the slot makes sure the part is never processed again.
                    detachedOnDamageObjects[i] = null;
                    }
                }
            }
        }

    /// <summary>
    /// Keeps PauseWeaponAnimators and ResumeWeaponAnimators from pausing or resuming twice in a
    /// row.
    /// </summary>
    bool didPauseWeaponAnimators = false;

    /// <summary>
    /// Mirrors cloth forces with the facing direction: the x magnitude is kept and its sign set
    /// from newDirection, so (-3,0,0) with direction 1 becomes (3,0,0).
    /// </summary>
    void OnFacingDirectionChange (int newDirection)
        {
        foreach (Cloth item in cloths)
            {
            Vector3 tempExtAcc = item.externalAcceleration;
            tempExtAcc = new Vector3(Mathf.Abs(tempExtAcc.x) * newDirection, tempExtAcc.y, tempExtAcc.z);
            item.externalAcceleration = tempExtAcc;

            tempExtAcc = item.randomAcceleration;
            tempExtAcc = new Vector3(Mathf.Abs(tempExtAcc.x) * newDirection, tempExtAcc.y, tempExtAcc.z);
            item.randomAcceleration = tempExtAcc;
            }
        }

    /// <summary>
    /// Instantiates one particle prefab under the carrier at half the character's height and stores
    /// its ParticleSystem on the effect entry.
    /// </summary>
    void InitPSE (GameObject prefab, ParticleEffects.Effect effect)
        {
        if (prefab == null)
            {
            return;
            }

        GameObject newParticle = Instantiate(prefab);
        newParticle.transform.parent = particlesCarrier;
        newParticle.transform.localPosition = (Vector3.up * characterHandler.getCharacterData.othersModule.characterHeight / 2);

        effect.particleSystem = newParticle.GetComponent<ParticleSystem>();
        }

    /// <summary>
    /// Entry point for item animation events. It drops the event during a forced stop or when it is
    /// null, runs it at once for the player, and queues it for LateUpdate otherwise.
    /// </summary>
    public void Item (Data_AnimationEvent_Item itemEvent)
        {
        if (characterHandler.recentlyForcedStopHittingTime == true)
            {
            return;
            }
        if (itemEvent == null)
            {
            Debug.LogWarning("You have tried to call the Hit function without providing a suitable Data_AnimationEvent_Item object.");
            return;
            }
        if (characterHandler.getIsPlayer == true)
            {
            ExecuteItemEvent(itemEvent);
            return;
            }
        executeEvents.Add(new AnimationEvents(itemEvent));
        }

    Data_AnimationEvent_Item lastAE_Item;
    public Data_AnimationEvent_Item getLastAE_Item { get { return lastAE_Item; } }

    void ExecuteItemEvent (Data_AnimationEvent_Item animationHitData)
        {
        // Remembered for getLastAE_Item before any listener runs, so listeners already see it.
        lastAE_Item = animationHitData;
        delegate_onItemEvent?.Invoke(animationHitData);
        delegate_onAnyAnimationEvent?.Invoke();
        delegate_onImportantAnimationEvent?.Invoke();
        }

    /// <summary>
    /// Same routing as Item, but without the recentlyForcedStopHittingTime check, so area events
    /// still pass during a forced stop.
    /// </summary>
    public void Area (Data_AnimationEvent_Area areaEvent)
        {
        if (areaEvent == null)
            {
            Debug.LogWarning("You have tried to call the Area function without providing a suitable Data_AnimationEvent_Area object.");
            return;
            }
        if (characterHandler.getIsPlayer == true)
            {
            ExecuteAreaEvent(areaEvent);
            return;
            }
        executeEvents.Add(new AnimationEvents(areaEvent));
        }
    /// <summary>
    /// Both event delegates fire before the origin is resolved, so listeners are told even when the
    /// area event ends up doing nothing.
    /// </summary>
    void ExecuteAreaEvent (Data_AnimationEvent_Area areaEvent)
        {
        delegate_onAnyAnimationEvent?.Invoke();
        delegate_onImportantAnimationEvent?.Invoke();
        Vector3 origin = characterHandler.GetOriginPointVector(areaEvent.getOriginPoint, areaEvent.getRequiresGround, areaEvent.getGroundDistance);
        // A zero origin is treated as "no valid origin", for example when a ground requirement is
        // not met, and the event stops here.
        if (origin == Vector3.zero)
            {
            return;
            }

        if (areaEvent.getOffset != Vector3.zero)
            {
            // The x offset is mirrored by facing, and a facing of 0 counts as 1. An offset of
            // (1,0,0) with facing -1 becomes (-1,0,0).
            origin += new Vector3(areaEvent.getOffset.x * (characterHandler.getFacingDirection == 0 ? 1 : characterHandler.getFacingDirection), areaEvent.getOffset.y, areaEvent.getOffset.z);
            }

        CombatHandler.AreaEvent(origin, areaEvent, characterHandler);
        }

    /// <summary>
    /// Same routing as Item for simple events.
    /// </summary>
    public void Simple (Data_AnimationEvent_Simple simpleEvent)
        {
        if (characterHandler.recentlyForcedStopHittingTime == true)
            {
            return;
            }
        if (simpleEvent == null)
            {
            Debug.LogWarning("You have tried to call the Simple function without providing a suitable Data_AnimationEvent_Simple object.");
            return;
            }
        if (characterHandler.getIsPlayer == true)
            {
            ExecuteSimpleEvent(simpleEvent);
            return;
            }
        executeEvents.Add(new AnimationEvents(simpleEvent));
        }
    /// <summary>
    /// Simple events fire only the any-event delegate, not the important-event delegate.
    /// </summary>
    void ExecuteSimpleEvent (Data_AnimationEvent_Simple simpleEvent)
        {
        delegate_onSimpleEvent?.Invoke(simpleEvent);
        delegate_onAnyAnimationEvent?.Invoke();
        }

    /// <summary>
    /// Same routing as Item for special events, except that there is no null check.
    /// </summary>
    public void Special (Data_AnimationEvent_Special specialEvent)
        {
        if (characterHandler.recentlyForcedStopHittingTime == true)
            {
            return;
            }
        if (characterHandler.getIsPlayer == true)
            {
            ExecuteSpecialEvent(specialEvent);
            return;
            }
        executeEvents.Add(new AnimationEvents(specialEvent));
        }
    /// <summary>
    /// The event runs its own logic on the character first, then the listeners are notified.
    /// </summary>
    void ExecuteSpecialEvent (Data_AnimationEvent_Special specialEvent)
        {
        specialEvent.Execute(characterHandler);
        delegate_onSpecialEvent?.Invoke(specialEvent);
        delegate_onAnyAnimationEvent?.Invoke();
        delegate_onImportantAnimationEvent?.Invoke();
        }

    /// <summary>
    /// The last sound profile played and its time, used to ignore the same profile arriving again
    /// within 0.01 s.
    /// </summary>
    Profile_SoundEffect lastAnimationSoundEventExecuted;
    float lastAnimationSoundEventExecuted_time;

    public void Sound (Profile_SoundEffect soundEvent)
        {
        if (soundEvent == null)
            {
            Debug.LogWarning("You have tried to call the Sound function without providing a suitable Data_AnimationEvent_Sound object.");
            return;
            }
        // The same profile within 0.01 s, effectively the same frame, plays only once; a different
        // profile always plays.
        if (lastAnimationSoundEventExecuted == soundEvent && Time.time - lastAnimationSoundEventExecuted_time < 0.01f)
            {
            return;
            }

        lastAnimationSoundEventExecuted = soundEvent;
        lastAnimationSoundEventExecuted_time = Time.time;
        EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, soundEvent.getCommonSoundData, characterHandler);
        }

    /// <summary>
    /// Pauses every equipped weapon's animator once; later calls do nothing until
    /// ResumeWeaponAnimators runs.
    /// </summary>
    public void PauseWeaponAnimators ()
        {
        if (didPauseWeaponAnimators == true)
            {
            return;
            }
        didPauseWeaponAnimators = true;

        if (characterHandler.getCurrentlyEquippedWeaponGraphicHandlers.Count > 0)
            {
            foreach (WeaponGraphicHandler item in characterHandler.getCurrentlyEquippedWeaponGraphicHandlers)
                {
                item.PauseAnimator();
                }
            }
        }
    /// <summary>
    /// Mirror of PauseWeaponAnimators; it does nothing unless a pause is active.
    /// </summary>
    public void ResumeWeaponAnimators ()
        {
        if (didPauseWeaponAnimators == false)
            {
            return;
            }

        didPauseWeaponAnimators = false;

        if (characterHandler.getCurrentlyEquippedWeaponGraphicHandlers.Count > 0)
            {
            foreach (WeaponGraphicHandler item in characterHandler.getCurrentlyEquippedWeaponGraphicHandlers)
                {
                item.ResumeAnimator();
                }
            }
        }

    /// <summary>
    /// Plays a combat effect at the feet, passing the first equipped weapon graphic, or null when
    /// none is equipped; it is skipped during a forced stop.
    /// </summary>
    public void CombatEffect (Profile_CombatEffect combatEffect)
        {
        if (characterHandler.recentlyForcedStopHittingTime == true)
            {
            return;
            }
        WeaponGraphicHandler weaponGraphicHandler = null;
        if (characterHandler.getCurrentlyEquippedWeaponGraphicHandlers.Count > 0)
            {
            weaponGraphicHandler = characterHandler.getCurrentlyEquippedWeaponGraphicHandlers[0];
            }
        EffectHandler.instance.PlayCharacterCombatEffect(combatEffect, characterHandler, weaponGraphicHandler, false, Data_AnimationEvent_Area.OriginPoint.Feet, false);
        }

    /// <summary>
    /// Linear lookup by exact effect name. It returns the first match's particle system, which can
    /// itself be null, or null when no name matches.
    /// </summary>
    ParticleSystem GetPSE (string pseName)
        {
        foreach (var item in particleEffects.particleEffects)
            {
            if (item.getEffectName == pseName)
                {
                return item.particleSystem;
                }
            }
        return null;
        }

    /// <summary>
    /// Play(true) also starts every child particle system of the found effect.
    /// </summary>
    public void PlayPSE (string pseName)
        {
        ParticleSystem psePooled = GetPSE(pseName);

        if (psePooled != null)
            {
            psePooled.Play(true);
            }
        }

    /// <summary>
    /// Death handler subscribed in Init. It picks a death animation and waits for it, or goes
    /// straight to the non-player death path when no animation is available.
    /// </summary>
    void OnDeath (CharacterHandler character)
        {
        // An inactive graphic skips all death visuals.
        if (gameObject.activeInHierarchy == false)
            {
            return;
            }

        // Active flashes are stopped first so the original materials are back before the death
        // visuals start.
        StopFlashEffect();

        // With neither death animation set, the non-player path runs immediately, for the player
        // too.
        if (deathAnimation == "" && deathAnimationFromParry == "")
            {
            PlayNonPlayerDeathStuff();
            return;
            }
        if (characterHandler.getCombatHandler.lastDamageWasFromParry == true && deathAnimationFromParry != "")
            {
            characterAnimator.Play(deathAnimationFromParry);
            }
        else if (deathAnimation != "")
            {
            characterAnimator.Play(deathAnimation);
            }
        else
            {
            PlayNonPlayerDeathStuff();
            return;
            }

        // Update(0) switches the Animator to the new state now, so WaitForAnimationBeforeDeath
        // reads the length of the death clip.
        characterAnimator.Update(0.0f);

        // Only the player plays "On Death" here; non-player characters play it later on the
        // sliced-parts path.
        if (characterHandler.getIsPlayer == true)
            {
            PlayPSE("On Death");
            }

        StartCoroutine(WaitForAnimationBeforeDeath());
        }

    /// <summary>
    /// Holds the body still for the length of the current state on layer 0, then hands over to the
    /// player or non-player death path.
    /// </summary>
    IEnumerator WaitForAnimationBeforeDeath ()
        {
        // The collider is turned off first so the dying body stops blocking or receiving contacts.
        characterHandler.getCharacterCollider.enabled = false;

        characterHandler.SetKinematic(true);
        characterAnimator.Update(0.0f);

        characterHandler.getCombatHandler.StopHitFreeze();
        // The clip length in seconds is counted down with scaled time, so a slowed game lengthens
        // the wait accordingly.
        float waitTime = characterAnimator.GetCurrentAnimatorStateInfo(0).length;

        while (waitTime > 0)
            {
            waitTime -= Time.deltaTime;
            // Kinematic is reapplied every frame so that nothing else can switch physics back on
            // during the animation.
            characterHandler.SetKinematic(true);
            yield return null;
            }

        if (characterHandler.getIsPlayer == true)
            {
            PlayPlayerDeathStuff();
            yield break;
            }

        PlayNonPlayerDeathStuff();
        }

    /// <summary>
    /// The player's body is hidden, not destroyed: its animator is disabled and the graphic carrier
    /// deactivated.
    /// </summary>
    void PlayPlayerDeathStuff ()
        {
        characterHandler.getCharacterAnimator.enabled = false;
        characterHandler.getGraphicCarrier.gameObject.SetActive(false);
        }

    /// <summary>
    /// Fired at the start of PlayNonPlayerDeathStuff, before the carrier, the body parts or the
    /// character are touched.
    /// </summary>
    public delegate void Delegate_OnGraphicDestroy ();
    [HideInInspector]
    public Delegate_OnGraphicDestroy delegate_onGraphicDestroy;

    /// <summary>
    /// Ends a character's life visually. With a sliced-parts prefab it spawns and launches the
    /// pieces and deactivates the character; without one it destroys the character's GameObject.
    /// </summary>
    public void PlayNonPlayerDeathStuff ()
        {
        delegate_onGraphicDestroy?.Invoke();

        // Detaching the carrier lets particles outlive the character until
        // postDeathParticleLifetime runs out.
        if (particlesCarrier != null)
            {
            particlesCarrier.parent = null;
            Destroy(particlesCarrier.gameObject, particleEffects.postDeathParticleLifetime);
            }

        // The kill freezes the player only while the player is grounded and performing a weapon
        // action.
        if (Character_CustomModule_PlayerController.playerCharacter.onGround == true && Character_CustomModule_PlayerController.playerCharacter.getCurrentActionIsWeaponAction == true)
            {
            Character_CustomModule_PlayerController.playerCharacter.getCombatHandler.HitFreeze((int)this.deathFreeze * 0.01f * 1.4f);
            }

        // Both prefabs are instantiated, inactive and parented to the graphic, whenever they are
        // assigned; only one of them is shown below.
        if (deathSlicedBodyParts != null)
            {
            GameObject onDeathParts = Instantiate(deathSlicedBodyParts, transform.position, Quaternion.identity);
            onDeathParts.transform.parent = transform;
            onDeathParts.gameObject.SetActive(false);

            //Store variable
            onDeathBodyParts = onDeathParts;
            }
        if (parriedDeathSlicedBodyParts != null)
            {
            GameObject onDeathParts = Instantiate(parriedDeathSlicedBodyParts, transform.position, Quaternion.identity);
            onDeathParts.transform.parent = transform;
            onDeathParts.gameObject.SetActive(false);

            //Store variable
            onParriedDeathBodyParts = onDeathParts;
            }

        // Chooses the parried pieces when the last damage was a parry and they exist, and the
        // normal pieces otherwise.
        if (onDeathBodyParts != null || onParriedDeathBodyParts != null)
            {
            GameObject onDeathParts = null;

            if (characterHandler.getCombatHandler.lastDamageWasFromParry == true && onParriedDeathBodyParts != null)
                {
                onDeathParts = onParriedDeathBodyParts;
                }
            else if (onDeathBodyParts != null)
                {
                onDeathParts = onDeathBodyParts;
                }
            else
                {
                // Reached only when the parried variant exists but the last damage was not from a
                // parry; the character is then destroyed with no pieces.
                Destroy(characterHandler.gameObject);
                return;
                }

            // The pieces are unparented and scaled by the graphic scale multiplier so they keep
            // the character's size.
            onDeathParts.transform.localEulerAngles = (Vector3.zero);
            onDeathParts.transform.parent = null;
            onDeathParts.transform.localScale = (Vector3.one) * characterHandler.getGraphicScaleMultiplier;
            onDeathParts.gameObject.SetActive(true);

            List<Transform> particleRigidbodies = new List<Transform>();

            Gameplay_Drainable[] drainables = onDeathParts.GetComponentsInChildren<Gameplay_Drainable>();
            if (drainables.Length > 0)
                {
                var cd = characterHandler.getCharacterData;
                foreach (Gameplay_Drainable drainable in drainables)
                    {
                    // Every drainable on the pieces is emptied and drained immediately.
                    drainable.currencyAmount = 0;
                    drainable.Drain();
                    }
                }

            // Every rigidbody gets its own randomized launch from ApplyDeathForceToRigidBody.
            foreach (Rigidbody rb in onDeathParts.GetComponentsInChildren<Rigidbody>())
                {
                ApplyDeathForceToRigidBody(rb);

                particleRigidbodies.Add(rb.transform);
                }
            foreach (ParticleSystem pSE in onDeathParts.GetComponentsInChildren<ParticleSystem>())
                {
                pSE.Play();
                }

            // Rigidbodies are moved under the character's parent, so they are no longer children
            // of the pieces root and the 30-second Destroy below does not remove them.
            if (characterHandler != null)
                {
                foreach (Transform item in particleRigidbodies)
                    {
                    if (item != null)
                        {
                        item.transform.parent = characterHandler.transform.parent;
                        }
                    }
                }

            Destroy(onDeathParts, 30);

            PlayPSE("On Death");
            EZCameraShake.CameraShaker.Instance.ShakeOnce(onDeathCameraShake, transform.position, false, GlobalParameters.CameraShakeParameters.ShakePreset.None);
            // On this path the character is deactivated rather than destroyed.
            characterHandler.gameObject.SetActive(false);

            foreach (var handler in onDeathUnparentAndDestroy)
                {
                if (handler.transform == null)
                    {
                    continue;
                    }

                handler.transform.parent = EffectHandler.instance.transform;
                if (handler.lifetime != -1.0f)
                    {
                    Destroy(handler.transform.gameObject, handler.lifetime);
                    }
                }
            return;
            }

        // Without any sliced-parts prefab, the character's whole GameObject is destroyed.
        Destroy(characterHandler.gameObject);
        }

    /// <summary>
    /// Builds a launch velocity from the last swing, or from the body's velocity when there is
    /// none. For a swing of (2,-1,0), z becomes 1 × a value in -0.6 to -1.1, x a value in 0.5 to 2,
    /// then 0.75–1.25, heavy ×1.5, and ×5.5. Taking x = 2, z = -0.8 and a scale of 1 gives
    /// (11,-5.5,-4.4).
    /// </summary>
    public void ApplyDeathForceToRigidBody (Rigidbody rb)
        {
        Vector3 vel = characterHandler.getLastHitTakenSwingAngle;
        if (vel == Vector3.zero)
            {
            vel = characterHandler.getRigidBody.velocity;
            }
        if (vel.y >= 0)
            {
            // Any velocity that is not pointing down gets a small extra lift of 0.1 to 0.5.
            vel += Vector3.up * (UnityEngine.Random.Range(0.1f, 0.5f));
            }
        // This check reads the original swing's y, not the possibly replaced velocity; it pushes
        // the piece along negative z in proportion to |y|.
        if (characterHandler.getLastHitTakenSwingAngle.y <= 0)
            {
            vel = new Vector3(vel.x, vel.y, Mathf.Abs(vel.y) * (UnityEngine.Random.Range(-0.6f, -1.1f)));
            }

        vel = new Vector3(UnityEngine.Random.Range(vel.x * 0.25f, vel.x), vel.y, vel.z);
        vel *= UnityEngine.Random.Range(0.75f, 1.25f);

        if (characterHandler.lastHitTakenIsHeavy)
            {
            vel *= 1.5f;
            }

        vel *= 5.5f;

        if (diedFromParry == true)
            {
            rb.gameObject.AddComponent<Effect_DiedFromParryCorpseEffect>();
            // These Random.Range calls use the integer overloads, giving a y of 0 to 7 and a z of
            // -8 to 7.
            vel += new Vector3(0, UnityEngine.Random.Range(0, 8), UnityEngine.Random.Range(-8, 8));
            }

        rb.velocity = vel;
        // The spin uses the same vector scaled by 90, so pieces spin around their launch
        // direction.
        rb.angularVelocity = vel * 90;
        rb.tag = (("Effect_BlockNextShockwave"));
        }

    /// <summary>
    /// Each name's ToString() is the socket name looked up, so socket names in the inspector have
    /// to match these spellings exactly.
    /// </summary>
    public enum CommonSocketNames { HandRight, HandLeft, MainSheath, SecondSheath, Head, LegRight, LegLeft };
    public BodySocket GetGraphicSocket (CommonSocketNames socket)
        {
        return GetGraphicSocket(socket.ToString());
        }

    /// <summary>
    /// Returns the first socket with the given name. When none matches it returns the default
    /// struct, whose getSocketTransform is null, so callers check that.
    /// </summary>
    public BodySocket GetGraphicSocket (string socket)
        {
        foreach (var item in bodySockets)
            {
            if (item.getSocketName == socket)
                {
                return item;
                }
            }
        return default;
        }

    public bool HasGraphicSocket (CommonSocketNames socket)
        {
        return HasGraphicSocket(socket.ToString());
        }

    public bool HasGraphicSocket (string socket)
        {
        foreach (var item in bodySockets)
            {
            if (item.getSocketName == socket)
                {
                return true;
                }
            }
        return false;
        }

    /// <summary>
    /// Named attachment point on the body. Being a struct, GetGraphicSocket hands out copies.
    /// </summary>
    [Serializable]
    public struct BodySocket
    {
        [SerializeField] string socketName;
        public string getSocketName { get { return socketName; } }

        [SerializeField] Transform socketTransform;
        public Transform getSocketTransform { get { return socketTransform; } }

        [SerializeField, Tooltip("If checked, items placed here will have their X and Z axis multiplied by -1.")]
        bool inverse;
        public bool getInverse { get { return inverse; } }

        [SerializeField, Tooltip("If checked, projectiles that are flagged as able to impale will stick to this socket if its the close enough to their hitting point.")]
        bool isImpaleSlot;
        public bool getIsImpaleSlot { get { return isImpaleSlot; } }
    }

    /// <summary>
    /// Plays this character's hit particle near a hit and then always asks EffectHandler for its
    /// global hit effect, even when no local particle exists.
    /// </summary>
    public void PlayHitEffect (Vector3 position, int direction, Vector3 effectOffset, bool isHeavy, string pseName = "On Hit Effect", bool exactPosition = false)
        {
        Vector3 pos = position;
        ParticleSystem hitEffect = GetPSE(pseName);
        if (hitEffectOnExactPosition == true)
            {
            exactPosition = true;
            }

        if (hitEffect != null)
            {
            // Direction 1 faces the effect at yaw 0 and any other value at 180.
            hitEffect.transform.eulerAngles = Vector3.up * (direction == 1 ? 0 : 180);
            if (exactPosition == false)
                {
                // For characters that cannot be spread, the effect starts at the head socket's x
                // (or the graphic's x when there is no head) at the hit's height, then moves 0.5
                // units toward the hit. Head x = 0 and a hit at (2,1.5,0) give (0.5,1.5,0).
                if (characterHandler.getCharacterData.othersModule.canBeSpread == false)
                    {
                    Transform transform = GetGraphicSocket(CommonSocketNames.Head).getSocketTransform;
                    pos = Vector3.MoveTowards(new Vector3(transform != null ? transform.position.x : this.transform.position.x, position.y), position, 0.5f);
                    }
                else
                    {
                    // Otherwise it sits at 75% of the collider height, shifted along z by half the
                    // radius against the direction. Height 2, radius 0.5 and direction 1 give +1.5
                    // up and -0.25 z.
                    pos = this.transform.position + (Vector3.up * characterHandler.getCharacterCollider.height * 0.75f) + Vector3.forward * (-characterHandler.getCharacterCollider.radius / 2 * direction);
                    }

                pos += effectOffset;
                }
            hitEffect.transform.position = pos;
            PlayPSE(pseName);
            }

        EffectHandler.instance.PlayHitEffect(pos + effectOffset, isHeavy);
        }

    /// <summary>
    /// Spawns the chosen visual prefabs, then collects flashable renderers and adds the outline
    /// material to each of them. Init calls it once, and every call spawns the prefabs again.
    /// </summary>
    public void UpdateVisuals ()
        {
        // Overrides replace an option's prefab array in place; override indexes outside the
        // options array are ignored.
        if (characterHandler.getOverridedVisualOptions.Length > 0)
            {
            if (visualOptions.Length > 0)
                {
                for (int i = 0; i < characterHandler.getOverridedVisualOptions.Length; i++)
                    {
                    var overrideValues = characterHandler.getOverridedVisualOptions[i];
                    int overrideIndex = overrideValues.overrideIndex;
                    if (overrideIndex >= 0 && overrideIndex < visualOptions.Length)
                        {
                        visualOptions[overrideIndex].visualPrefabs = overrideValues.newGraphicalPrefabs;
                        }
                    }
                }
            }

        foreach (VisualOptions item in getVisualOptions)
            {
            if (item.attachmentTarget == null)
                {
                Debug.LogError("No attachment target in " + characterHandler.getCharacterData.characterName + " is defined!");
                continue;
                }

            if (item.visualPrefabs.Length > 0)
                {
                // The visual seed modulo the number of prefabs picks one prefab; seed 7 with three
                // prefabs picks index 1. A null entry means nothing spawns for that option.
                GameObject prefab = item.visualPrefabs[characterHandler.getVisualSeed % item.visualPrefabs.Length];
                if (prefab == null)
                    {
                    continue;
                    }

                GameObject instantiatedPrefab = GameObject.Instantiate(prefab, item.attachmentTarget.position, Quaternion.identity, item.attachmentTarget);
                instantiatedPrefab.transform.localEulerAngles = Vector3.zero;

                // Replaced for every spawned prefab, so only the last one's cloths get the
                // facing-direction mirroring.
                cloths = instantiatedPrefab.GetComponentsInChildren<Cloth>();
                if (cloths.Length > 0)
                    {
                    foreach (var cloth in cloths)
                        {
                        cloth.capsuleColliders = getClothColliders;
                        }
                    }

                visualOptionsAttached.Add(instantiatedPrefab);
                if (item.canBeDetached == true)
                    {
                    detachedOnDamageObjects.Add(instantiatedPrefab);
                    }
                }
            }

        // Includes inactive renderers, so hidden parts are set up as well.
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer item in renderers)
            {
            if (item.CompareTag("Can Flash") == true)
                {
                // Reading .material gives the renderer its own material copy; only renderers with
                // rim properties become flashable, and their original rim values are stored
                // alongside.
                if (item.material.HasProperty("_RimStrength") == true)
                    {
                    flashableRenderers.Add(item);
                    flashableParameters.Add(new OriginalShaderParameters(item.material.GetFloat("_RimStrength"), item.material.GetFloat("_RimStart"), item.material.GetFloat("_RimEnd"), item.material.GetColor("_RimColor")));
                    }

                // One outline material copy per character, shared by every "Can Flash" renderer,
                // so a single SetFloat changes the outline on all of them.
                if (outlineMaterial == null)
                    {
                    outlineMaterial = Instantiate(GlobalParameters.instance.getReferences.getOutlineMaterial);
                    }

                //Lets try to add a new outlining material. if its already there, change its value
                bool hasChangedExistingMat = false;
                // Any material already using the outline shader is replaced with this character's
                // copy; if there is none, the outline is appended as an extra material.
                List<Material> newSharedMaterials = new List<Material>(item.materials);
                for (int i = 0; i < newSharedMaterials.Count; i++)
                    {
                    if (newSharedMaterials[i].shader == outlineMaterial.shader)
                        {
                        newSharedMaterials[i] = outlineMaterial;
                        hasChangedExistingMat = true;
                        }
                    }

                if (hasChangedExistingMat == false)
                    {
                    newSharedMaterials.Add(outlineMaterial);
                    }
                item.materials = newSharedMaterials.ToArray();
                }

            // Renderers on the Default layer are moved to the Character layer; renderers on other
            // layers keep theirs.
            if (item.gameObject.layer == LayerMask.NameToLayer("Default"))
                {
                item.gameObject.layer = LayerMask.NameToLayer("Character");
                }
            }
        }

    /// <summary>
    /// Adds a renderer and its current rim values together, so the new entry lines up with its
    /// original values.
    /// </summary>
    public void AddFlashableRenderer (Renderer renderer)
        {
        if (renderer == null)
            {
            return;
            }
        flashableRenderers.Add(renderer);
        flashableParameters.Add(new OriginalShaderParameters(renderer.material.GetFloat("_RimStrength"), renderer.material.GetFloat("_RimStart"), renderer.material.GetFloat("_RimEnd"), renderer.material.GetColor("_RimColor")));
        }

    /// <summary>
    /// Hands back a spawned visual option by index and moves it under the character's parent. It
    /// returns false when the index is out of range or the slot is empty.
    /// </summary>
    public bool UnparentVisualOptionIndex (int index, ref GameObject visualGameObject)
        {
        if (visualOptionsAttached.Count <= index)
            {
            return false;
            }

        if (index < 0)
            {
            return false;
            }

        if (visualOptionsAttached[index] == null)
            {
            return false;
            }


        visualGameObject = visualOptionsAttached[index];
        // Clearing the matching detachable slot keeps damage from later detaching or destroying
        // the object that was handed out.
        for (int i = 0; i < detachedOnDamageObjects.Count; i++)
            {
            if (detachedOnDamageObjects[i] == visualGameObject)
                {
                detachedOnDamageObjects[i] = null;
                }
            }
        visualGameObject.transform.parent = characterHandler.transform.parent;
        return true;
        }

    /// <summary>
    /// Shows or hides the sleep-disabled items along with the practical state.
    /// </summary>
    void OnTogglePractical (bool isPractical)
        {
        foreach (var item in sleepDisabledItems)
            {
            item.gameObject.SetActive(isPractical);
            }
        }

    /// <summary>
    /// Shows or hides the flashable renderers plus every renderer of the equipped main and second
    /// weapons; renderers that were never registered as flashable are left as they are.
    /// </summary>
    public void SetVisible (bool value)
        {
        List<Renderer> totalRenderers = new List<Renderer>(characterHandler.getGraphicHandler.flashableRenderers);
        if (characterHandler.getEquippedItems.mainWeapon != null)
            {
            totalRenderers.AddRange(characterHandler.getEquippedItems.mainWeapon.getMainGraphic.GetComponentsInChildren<Renderer>());
            }
        if (characterHandler.getEquippedItems.secondWeapon != null)
            {
            totalRenderers.AddRange(characterHandler.getEquippedItems.secondWeapon.getMainGraphic.GetComponentsInChildren<Renderer>());
            }

        foreach (Renderer item in totalRenderers)
            {
            item.enabled = value;
            }
        }

    [SerializeField, Tooltip("Plays on entering pullable state. This do not stop playing by script so you should time the particle.")]
    ParticleSystem onPullableParticle;

    //Only for CharacterController functionallity atm
    public void SetPullableEmission (float value)
        {
        // Removing the emission entries stops HandleRimFlash from easing emission back, so the
        // value set below stays until ResetPullableEmission.
        for (int i = 0; i < flashDatas.Count; i++)
            {
            if (flashDatas[i].flashType == FlashType.Emission)
                {
                flashDatas.RemoveAt(i);
                i--;
                }
            }

        foreach (Renderer item in characterHandler.getGraphicHandler.flashableRenderers)
            {
            Material targetMaterial;

            if (item == baseMeshRenderer && usingSharedMaterial == true)
                {
                targetMaterial = item.sharedMaterial;
                }
            else
                {
                targetMaterial = item.material;
                }

            if (targetMaterial.HasProperty("_EmissionMultiplier") == true)
                {
                // Only the first emission value ever read is remembered as the default, and every
                // later restore returns to it.
                if (defaultEmissionIntensity == -1.0f)
                    {
                    defaultEmissionIntensity = targetMaterial.GetFloat("_EmissionMultiplier");
                    }

                targetMaterial.SetFloat("_EmissionMultiplier", value);
                }
            }

        if (onPullableParticle != null)
            {
            onPullableParticle.Play();
            }
        }

    //Only for CharacterController functionallity atm
    public void ResetPullableEmission ()
        {
        // While no default emission has been captured, nothing was ever changed and there is
        // nothing to reset. Otherwise PlayPullableEmissionFlash restarts the emission from the
        // pullable value and lets HandleRimFlash fade it back to the default.
        if (defaultEmissionIntensity == -1.0f)
            {
            return;
            }
        PlayPullableEmissionFlash(1.0f);
        }

    /// <summary>
    /// Sets the rim values of every flashable material that has rim properties and registers one
    /// Rim FlashData per material, which HandleRimFlash then fades back to the originals.
    /// </summary>
    public void PlayRimFlash (Color flashColor, float flashSpeed = 1.0f, float strengthSpeed = 8.0f, float colorSpeed = 0.5f, float rimStrength = 1)
        {
        // While a red flash is first in the list, its canOverride is false and every new rim flash
        // is refused until that entry has faded out.
        if (flashDatas.Count > 0)
            {
            if (flashDatas[0].canOverride == false)
                {
                return;
                }
            }

        int materialIndex = 0;
        bool okToAdd;
        foreach (Renderer item in flashableRenderers)
            {
            Material targetMaterial;

            if (item == baseMeshRenderer && usingSharedMaterial == true)
                {
                targetMaterial = item.sharedMaterial;
                }
            else
                {
                targetMaterial = item.material;
                }

            // Renderers without _RimStrength and _RimColor are skipped, but they still advance
            // materialIndex.
            if (targetMaterial.HasProperty("_RimStrength") == true && targetMaterial.HasProperty("_RimColor") == true)
                {
                //Check if strangeness of that outline isnt already added. if its already there, skip.
                okToAdd = true;
                // Each material gets at most one Rim entry; a repeated flash only rewrites the
                // values below, which restarts the fade.
                foreach (var data in flashDatas)
                    {
                    if (data.targetMaterial == targetMaterial && data.flashType == FlashType.Rim)
                        {
                        okToAdd = false;
                        break;
                        }
                    }

                if (okToAdd == true)
                    {
                    FlashData newFlashdata;

                    newFlashdata.flashType = FlashType.Rim;
                    newFlashdata.targetMaterial = targetMaterial;
                    newFlashdata.canOverride = flashColor != Color.red;
                    // The renderer's position in flashableRenderers selects the original values in
                    // flashableParameters.
                    newFlashdata.flashIndex = materialIndex;

                    // Both speeds scale with flashSpeed: the defaults 8 and 0.5 with a flashSpeed
                    // of 2 become 16 and 1 per second.
                    newFlashdata.changeStrengthSpeed = strengthSpeed * flashSpeed;
                    newFlashdata.changeColorSpeed = colorSpeed * flashSpeed;

                    flashDatas.Add(newFlashdata);
                    }

                targetMaterial.SetFloat("_RimStrength", rimStrength);

                targetMaterial.SetFloat("_RimStart", 0.5f);
                targetMaterial.SetFloat("_RimEnd", 1.0f);
                targetMaterial.SetColor("_RimColor", flashColor);
                }

            // Red flashes also reveal the outline at outlineSize, and it is hidden again when the
            // rim fade finishes or StopFlashEffect runs.
            if (flashColor == Color.red)
                {
                outlineMaterial.SetFloat("_OutlineWidth", outlineSize);
                outlineMaterial.SetInt("_OutlineVisibility", 20);
                }
            materialIndex++;
            }
        }

    /// <summary>
    /// Pushes each material's emission to onPullableEmission × strengthMultiplier and registers
    /// Emission entries, which HandleRimFlash fades back to the default at 8 per second.
    /// </summary>
    public void PlayPullableEmissionFlash (float strengthMultiplier = 1.0f)
        {
        // If any flashable material already has an Emission entry, nothing happens, so two
        // emission flashes never overlap.
        foreach (var data in flashDatas)
            {
            foreach (Renderer item in flashableRenderers)
                {
                Material targetMaterial;

                if (item == baseMeshRenderer && usingSharedMaterial == true)
                    {
                    targetMaterial = item.sharedMaterial;
                    }
                else
                    {
                    targetMaterial = item.material;
                    }
                if (targetMaterial == data.targetMaterial && data.flashType == FlashType.Emission)
                    {
                    return;
                    }
                }
            }

        int materialIndex = 0;
        foreach (Renderer item in flashableRenderers)
            {
            Material targetMaterial;

            if (item == baseMeshRenderer && usingSharedMaterial == true)
                {
                targetMaterial = item.sharedMaterial;
                }
            else
                {
                targetMaterial = item.material;
                }

            if (targetMaterial.HasProperty("_EmissionMultiplier") == true)
                {
                FlashData newFlashdata = default(FlashData);

                newFlashdata.flashType = FlashType.Emission;
                newFlashdata.targetMaterial = targetMaterial;
                newFlashdata.flashIndex = materialIndex;

                // Emission fades use a fixed speed in HandleRimFlash, so these speeds are left at
                // 0.
                newFlashdata.changeStrengthSpeed = 0;
                newFlashdata.changeColorSpeed = 0;

                if (defaultEmissionIntensity == -1.0f)
                    {
                    defaultEmissionIntensity = targetMaterial.GetFloat("_EmissionMultiplier");
                    }

                targetMaterial.SetFloat("_EmissionMultiplier", characterHandler.getCharacterData.combatModule.onPullableEmission * strengthMultiplier);
                flashDatas.Add(newFlashdata);
                }
            materialIndex++;
            }
        }

    /// <summary>
    /// Adds a renderer that appeared after setup; a renderer without a shared material is ignored.
    /// </summary>
    public void RegisterNewGraphic (Renderer renderer)
        {
        if (renderer.sharedMaterial == null)
            {
            return;
            }
        // Before Init, the time updater may not have been fetched yet, so it is looked up here.
        if (didInit == false && materialsTimeUpdater == null)
            {
            materialsTimeUpdater = GetComponent<Effect_MaterialTimeUpdater>();
            }

        if (renderer.CompareTag("Can Flash") == true)
            {
            AddFlashableRenderer(renderer);
            }
        if (materialsTimeUpdater != null)
            {
            materialsTimeUpdater.RegisterNewMaterial(renderer.sharedMaterial);
            }
        }
    /// <summary>
    /// Undoes RegisterNewGraphic for a renderer; the flash list and the time updater forget it.
    /// </summary>
    public void RemoveGraphic (Renderer renderer)
        {
        if (renderer.CompareTag("Can Flash") == true)
            {
            flashableRenderers.Remove(renderer);
            }

        if (materialsTimeUpdater != null)
            {
            materialsTimeUpdater.RemoveMaterial(renderer.sharedMaterial);
            }
        }

    #region Flash Functions
    /// <summary>
    /// The value -1 means no material flash is running; HandleMaterialFlash stops the flash once
    /// Time.time reaches the end time.
    /// </summary>
    float materialFlash_endTime = -1.0f;
    List<Renderer> flashedRenderers = new List<Renderer>();
    /// <summary>
    /// The original materials of the renderers being flashed; a non-null value marks a material
    /// flash in progress.
    /// </summary>
    Material[] materialFlash_storeMaterials;

    //Material Flashing
    public void PlayFlashEffect ()
        {
        // Non-player characters flash half-bright white, and the player flashes dark red with an
        // alpha of 0.4.
        Color targetColor = Color.white * 0.5f;
        if (characterHandler.getIsPlayer == true)
            {
            targetColor = new Color(.6f, 0, 0, 0.4f);
            }

        PlayFlashEffect(targetColor);
        }
    public void PlayFlashEffect (Color flashColor, float duration = 0.03f, List<Renderer> customFlashRenderers = null)
        {
        // A flash already in progress blocks new ones until StopFlashEffect restores the
        // materials.
        if (materialFlash_storeMaterials != null)
            {
            return;
            }

        // One extra deltaTime keeps the flash visible for at least one rendered frame; a duration
        // of 0.03 at 0.016 s per frame ends 0.046 s later.
        materialFlash_endTime = Time.time + Time.deltaTime + (duration);

        // The default copies the flashable list. A custom list is used directly, so the
        // inactive-object pruning below removes entries from the caller's own list.
        if (customFlashRenderers == null)
            {
            flashedRenderers = new List<Renderer>(flashableRenderers);
            }
        else
            {
            flashedRenderers = customFlashRenderers;
            }

        for (int i = flashedRenderers.Count - 1; i >= 0; i--)
            {
            if (flashedRenderers[i].gameObject.activeSelf == false)
                {
                flashedRenderers.RemoveAt(i);
                }
            }

        materialFlash_storeMaterials = new Material[flashedRenderers.Count];

        // A single new material is shared by all flashed renderers this time, and StopFlashEffect
        // destroys it.
        Material newMaterial = new Material(GlobalParameters.instance.getMaterialFlashMaterials);
        bool usingShared = false;
        for (int i = 0; i < flashedRenderers.Count; i++)
            {
            // Once the base renderer with a shared material is reached, the later renderers are
            // also handled through sharedMaterial in this loop.
            if (flashedRenderers[i] == baseMeshRenderer && usingSharedMaterial == true)
                {
                usingShared = true;
                }

            if (usingShared == true)
                {
                materialFlash_storeMaterials[i] = flashedRenderers[i].sharedMaterial;
                }
            else
                {
                materialFlash_storeMaterials[i] = flashedRenderers[i].material;
                }

            if (usingShared == true)
                {
                flashedRenderers[i].sharedMaterial = newMaterial;
                flashedRenderers[i].sharedMaterial.color = flashColor;
                flashedRenderers[i].sharedMaterial.SetColor("_EmissionColor", flashColor);
                // The emission intensity is twice the flash alpha, so the player's 0.4 gives 0.8
                // and the default white × 0.5 gives 1.0.
                flashedRenderers[i].sharedMaterial.SetFloat("_EmissionIntensity", flashColor.a * 2.0f);
                }
            else
                {
                flashedRenderers[i].material = newMaterial;
                flashedRenderers[i].material.color = flashColor;
                flashedRenderers[i].material.SetColor("_EmissionColor", flashColor);
                flashedRenderers[i].material.SetFloat("_EmissionIntensity", flashColor.a * 2.0f);
                }
            }
        }


    /// <summary>
    /// Ends every kind of flash at once. Rim values snap back to the originals and emission to the
    /// default, the outline is hidden, and any swapped materials are put back.
    /// </summary>
    public void StopFlashEffect ()
        {
        //Reset outlines
        for (int i = 0; i < flashDatas.Count; i++)
            {
            var data = flashDatas[i];
            if (data.flashType == FlashType.Rim)
                {
                // flashIndex points into flashableParameters for the original rim values of this
                // material.
                data.targetMaterial.SetFloat("_RimStrength", flashableParameters[data.flashIndex].originalRimStrength);
                data.targetMaterial.SetFloat("_RimStart", flashableParameters[data.flashIndex].originalRimStart);
                data.targetMaterial.SetFloat("_RimEnd", flashableParameters[data.flashIndex].originalRimEnd);
                data.targetMaterial.SetColor("_RimColor", flashableParameters[data.flashIndex].originalRimColor);

                flashDatas.RemoveAt(i);
                i--;
                //End of Rim
                }
            else
                {
                data.targetMaterial.SetFloat("_EmissionMultiplier", defaultEmissionIntensity);

                flashDatas.RemoveAt(i);
                i--;
                //End of Emission
                }
            }

        if (outlineMaterial != null)
            {
            outlineMaterial.SetFloat("_OutlineWidth", 0);
            outlineMaterial.SetInt("_OutlineVisibility", 0);
            }

        //Reset materials
        if (materialFlash_storeMaterials == null || materialFlash_storeMaterials.Length == 0)
            {
            // With no material swap in progress there is nothing to restore, so only the stored
            // array is reset.
            materialFlash_storeMaterials = null;
            return;
            }

        Material tempMaterial;
        bool usingShared = false;
        materialFlash_endTime = -1;

        for (int i = 0; i < flashedRenderers.Count; i++)
            {
            if (flashedRenderers[i] == baseMeshRenderer && usingSharedMaterial == true)
                {
                tempMaterial = flashedRenderers[i].sharedMaterial;
                usingShared = true;
                }
            else
                {
                tempMaterial = flashedRenderers[i].material;
                }

            // The temporary flash material is destroyed before the original is assigned back;
            // Destroy takes effect at the end of the frame.
            Destroy(tempMaterial);
            if (usingShared == true)
                {
                flashedRenderers[i].sharedMaterial = materialFlash_storeMaterials[i];
                }
            else
                {
                flashedRenderers[i].material = materialFlash_storeMaterials[i];
                }
            }

        materialFlash_storeMaterials = null;
        }

    /// <summary>
    /// Ends a material flash once its end time has passed; the -1 sentinel means no flash is
    /// running.
    /// </summary>
    void HandleMaterialFlash ()
        {
        if (materialFlash_endTime == -1.0f || Time.time < materialFlash_endTime)
            {
            return;
            }

        StopFlashEffect();
        }

    /// <summary>
    /// Eases every active rim and emission entry back toward its resting values and removes each
    /// entry that has arrived.
    /// </summary>
    void HandleRimFlash ()
        {
        if (flashDatas.Count == 0)
            {
            return;
            }

        for (int i = 0; i < flashDatas.Count; i++)
            {
            FlashData data = flashDatas[i];
            if (data.flashType == FlashType.Rim)
                {
                //Change outline values to their normal values
                float strengthFloat = data.targetMaterial.GetFloat("_RimStrength");
                // Strength, start and end all move at changeStrengthSpeed; a strength of 1
                // returning to 0.2 at 8 per second takes 0.1 s.
                strengthFloat = Mathf.MoveTowards(strengthFloat, flashableParameters[data.flashIndex].originalRimStrength, data.changeStrengthSpeed * Time.deltaTime);
                float startFloat = data.targetMaterial.GetFloat("_RimStart");
                startFloat = Mathf.MoveTowards(startFloat, flashableParameters[data.flashIndex].originalRimStart, data.changeStrengthSpeed * Time.deltaTime);
                float endFloat = data.targetMaterial.GetFloat("_RimEnd");
                endFloat = Mathf.MoveTowards(endFloat, flashableParameters[data.flashIndex].originalRimEnd, data.changeStrengthSpeed * Time.deltaTime);
                Color color = data.targetMaterial.GetColor("_RimColor");
                Color color2 = flashableParameters[data.flashIndex].originalRimColor;
                // Only r, g and b are eased, and the new Color gets an alpha of 1.
                color = new Color(Mathf.MoveTowards(color.r, color2.r, data.changeColorSpeed * Time.deltaTime),
                    Mathf.MoveTowards(color.g, color2.g, data.changeColorSpeed * Time.deltaTime),
                    Mathf.MoveTowards(color.b, color2.b, data.changeColorSpeed * Time.deltaTime));

                // When the strength has arrived, start, end and color snap to their originals, so
                // a slower color fade never lingers after the strength fade.
                if (strengthFloat == flashableParameters[data.flashIndex].originalRimStrength)
                    {
                    startFloat = flashableParameters[data.flashIndex].originalRimStart;
                    endFloat = flashableParameters[data.flashIndex].originalRimEnd;

                    color = flashableParameters[data.flashIndex].originalRimColor;
                    }
                data.targetMaterial.SetFloat("_RimStrength", strengthFloat);

                data.targetMaterial.SetFloat("_RimStart", startFloat);
                data.targetMaterial.SetFloat("_RimEnd", endFloat);
                data.targetMaterial.SetColor("_RimColor", color);

                if (strengthFloat == flashableParameters[data.flashIndex].originalRimStrength)
                    {
                    // Removing the entry also hides the outline, which ends the red-flash outline
                    // together with the rim.
                    outlineMaterial.SetFloat("_OutlineWidth", 0.0f);

                    flashDatas.RemoveAt(i);
                    i--;
                    //End of Rim
                    }
                }
            else
                {//Emission
                float emissionFLoat = data.targetMaterial.GetFloat("_EmissionMultiplier");
                // Emission always returns at a fixed 8 units per second toward the default
                // captured earlier.
                emissionFLoat = Mathf.MoveTowards(emissionFLoat, defaultEmissionIntensity, 8 * Time.deltaTime);
                data.targetMaterial.SetFloat("_EmissionMultiplier", emissionFLoat);

                if (emissionFLoat == defaultEmissionIntensity)
                    {
                    flashDatas.RemoveAt(i);
                    i--;
                    //End of Emission
                    }
                }
            }
        }
    #endregion

    [SerializeField]
    string effectNameOnUnparryableWarning;

    /// <summary>
    /// Plays the named character effect for an unparryable warning; an empty name or a missing
    /// CharacterEffects component does nothing.
    /// </summary>
    public void OnUnparryableWarningFlash ()
        {
        if (effectNameOnUnparryableWarning == "")
            {
            return;
            }
        if (characterEffectsHandler != null)
            {
            characterEffectsHandler.EffectName(effectNameOnUnparryableWarning);
            }
        }

    public void WakeCall ()
        {
        characterHandler.getAiController.WakeCall();
        }

    public void DimMusic ()
        {
        MusicHandler.instance.DimMusic();
        }

    #region Code Generated Joint Offset
    /// <summary>
    /// Adds every bone under the base mesh's root bone whose name contains spine, chest, hip or
    /// back, in all-caps, capitalized or lowercase form, unless the bone is already listed.
    /// </summary>
    void GenerateFlinchingItems ()
        {
        if (baseMeshRenderer == null)
            {
            Debug.Log("You need to defined the baseMeshRenderer before using this function.");
            }
        Transform rootBone = baseMeshRenderer.GetComponent<SkinnedMeshRenderer>().rootBone.gameObject.transform;

        Transform[] transforms = rootBone.gameObject.GetComponentsInChildren<Transform>();

        foreach (Transform item in transforms)
            {
            bool contains = false;
            foreach (FlinchItem flinchItem in flinchingItems)
                {
                if (flinchItem.transform == item)
                    {
                    contains = true;
                    break;
                    }
                }

            if (contains == false && (item.name.Contains("SPINE") || item.name.Contains("CHEST") || item.name.Contains("HIP") || item.name.Contains("BACK") ||
                item.name.Contains("Spine") || item.name.Contains("Chest") || item.name.Contains("Hip") || item.name.Contains("Back") ||
                item.name.Contains("spine") || item.name.Contains("chest") || item.name.Contains("hip") || item.name.Contains("back")))
                {
                flinchingItems.Add(new FlinchItem());
                flinchingItems[flinchingItems.Count - 1].transform = item;
                }
            }
        }

    /// <summary>
    /// Sets outlineSize to 0.02 divided by the largest scaled bounds size among the skinned meshes;
    /// a largest magnitude of 2 gives 0.01.
    /// </summary>
    void GenerateOutlineScale ()
        {
        float largestBoundsMagnitude = 0;

        SkinnedMeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        Vector3 boundsScale = Vector3.zero;
        foreach (SkinnedMeshRenderer mesh in meshRenderers)
            {
            boundsScale = new Vector3(mesh.bounds.size.x * mesh.transform.lossyScale.x, mesh.bounds.size.y * mesh.transform.lossyScale.y, mesh.bounds.size.z * mesh.transform.lossyScale.z);

            if (largestBoundsMagnitude < boundsScale.magnitude)
                {
                largestBoundsMagnitude = boundsScale.magnitude;
                }
            }

        if (outlineSize == largestBoundsMagnitude)
            {
            return;
            }
        outlineSize = 0.02f / largestBoundsMagnitude;
        }
    #endregion

    /// <summary>
    /// One attachment slot: UpdateVisuals spawns one of the prefabs, chosen by visual seed, under
    /// attachmentTarget, and canBeDetached lets damage break it off later.
    /// </summary>
    [Serializable]
    public struct VisualOptions
    {
        public Transform attachmentTarget;
        public bool canBeDetached;
        public GameObject[] visualPrefabs;
    }

    /// <summary>
    /// Makes later death launches add the parry corpse effect and the extra random push.
    /// </summary>
    public void MarkAsDiedFromParry ()
        {
        this.diedFromParry = true;
        }

    /// <summary>
    /// This character's own copy of the global outline material, created the first time
    /// UpdateVisuals finds a "Can Flash" renderer.
    /// </summary>
    Material outlineMaterial;

    public Transform getSkinnedMeshRootBone { get { if (baseMeshRenderer == null) return null; return baseMeshRenderer.rootBone; } }
    public Transform[] getSkinnedMeshBones { get { if (baseMeshRenderer == null) return null; return baseMeshRenderer.bones; } }

    /// <summary>
    /// Queue entry for one deferred animation event; each constructor fills exactly one field and
    /// leaves the other three null.
    /// </summary>
    class AnimationEvents
    {
        public Data_AnimationEvent_Item itemEvent;
        public Data_AnimationEvent_Area areaEvent;
        public Data_AnimationEvent_Simple simpleEvent;
        public Data_AnimationEvent_Special specialEvent;

        public AnimationEvents (Data_AnimationEvent_Item item)
            {
            itemEvent = item;
            }
        public AnimationEvents (Data_AnimationEvent_Area area)
            {
            areaEvent = area;
            }
        public AnimationEvents (Data_AnimationEvent_Simple simple)
            {
            simpleEvent = simple;
            }
        public AnimationEvents (Data_AnimationEvent_Special special)
            {
            specialEvent = special;
            }
    }

    /// <summary>
    /// Events from non-player characters waiting for LateUpdate, which either runs them all or
    /// drops them all, then clears the list.
    /// </summary>
    List<AnimationEvents> executeEvents = new List<AnimationEvents>();
    #endregion

    #region Delegates

    /// <summary>
    /// Listeners for item events, invoked after lastAE_Item is updated.
    /// </summary>
    [HideInInspector]
    public Delegate_OnHitStart delegate_onItemEvent;
    [HideInInspector]
    public Delegate_OnSimpleEvent delegate_onSimpleEvent;
    [HideInInspector]
    public Delegate_OnSpecialEvent delegate_onSpecialEvent;
    /// <summary>
    /// The any-event delegate fires for all four event kinds; the important-event delegate fires
    /// for item, area and special events but not for simple ones.
    /// </summary>
    [HideInInspector]
    public Delegate_OnAnimationEvent delegate_onAnyAnimationEvent, delegate_onImportantAnimationEvent;

    public delegate void Delegate_OnHitStart (Data_AnimationEvent_Item data);
    public delegate void Delegate_OnSimpleEvent (Data_AnimationEvent_Simple data);
    public delegate void Delegate_OnSpecialEvent (Data_AnimationEvent_Special data);
    [HideInInspector]
    public delegate void Delegate_OnAnimationEvent ();
    #endregion
    /// <summary>
    /// The value -1 means no emission value has been captured yet; the first read from a material
    /// becomes the default that later restores return to.
    /// </summary>
    float defaultEmissionIntensity = -1.0f;
    }
