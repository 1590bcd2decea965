/*
 * Controls a boss's dancer objects, one per creation point of the Gameplay_Boss_Performer
 * singleton, along with its parry-block reaction. CreateDancers creates or reactivates the
 * dancers. The OrderDancers_ methods record a destination and play cues, and LaunchDancers then
 * turns those records into impulses. Each physics step moves the dancers either by a direct glide
 * toward moveDancersOutPosition or by rigidbody forces toward the player. The moveDancerOut flag
 * selects between the two modes, and dancersActive gates most calls. Start sizes the arrays from
 * the creation-point count, so that count must stay fixed afterwards.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;


// Note: The dancer's vertical position must always be the same as the characters'
public class CharacterScript_Performer : MonoBehaviour {
    #region Variables
        // Dancers related
            [SerializeField] Transform cameraTarget;
            public Transform getCameraTarget { get { return cameraTarget; } }

            [Space]
            [Header("Dancer")]
            [SerializeField] float dancer_accelerationSpeed;
            [SerializeField] float dancer_launchForce;
            [SerializeField] float dancer_launchUpwardsForce = 10;
            [SerializeField] float dancer_launchSubEmittersVelocity = 10;
            [SerializeField] Data_Item_Equipable_Weapon dancer_aiWeapon;
            [SerializeField] float dancer_midWaveSpeed = 5;
            [SerializeField] GameObject dancer_prefab;
            [SerializeField] GameObject dancer_retargetPSPrefab;
            /// <summary>
            /// Holds one velocity-module array per dancer, appended in creation order, so list
            /// index i matches dancer i only while dancers are first created in index order from
            /// zero.
            /// </summary>
            List<ParticleSystem.VelocityOverLifetimeModule[]> dancersSubParticleModules = new List<ParticleSystem.VelocityOverLifetimeModule[]>();

            [SerializeField] float unparryableWeaponEmission = 3;

            CharacterHandler characterHandler;
            CharacterGraphicHandler graphicHandler;
            
            Gameplay_Boss_Performer encounterHandler;
            CharacterScript_Performer_Dancer[] dancerHandlers;
            Rigidbody[] dancersRigidbody;
            Collider[] dancersColliders;
            ParticleSystem[] dancersRetargetPSInstance;

            Vector3[] dancersTargetPosition;
            Vector3[] dancersToLaunchPosition;
            bool dancersActive;
            bool dancersFollow;
            Transform targetTransform;
            Transform arenaCarrier;
            Vector3 dancerPosition;
            /// <summary>
            /// Starts at -5, so Time.time - dancersRecallTime is at least 5 from the start and the
            /// recall steering in UpdateDancersPosition cannot fire before a recall launch.
            /// </summary>
            float dancersRecallTime = -5;
            Vector3 moveDancersOutPosition = Vector3.zero;

            LayerMask groundLayerMask;
            RaycastHit hit;
            int currentTargetingScheme;
            int totalDancers;
            bool moveDancerOut;

            /// <summary>
            /// A value of -1 means no parry block has happened yet, and OnParryBlockHandler then
            /// picks the first method at random.
            /// </summary>
            int currentParryBlockMethod = -1;
        #endregion

    #region Start
        void Start() {
            graphicHandler = GetComponent<CharacterGraphicHandler>();
            characterHandler = graphicHandler.getCharacterHandler;
            characterHandler.getDelegates.delegate_onParryBlock += OnParryBlock;
            encounterHandler = Gameplay_Boss_Performer.instance;
            arenaCarrier = encounterHandler.transform;
            // Reads the player's character once, here; scheme 0 and 1 orders and the force
            // steering all aim at its position.
            targetTransform = Character_CustomModule_PlayerController.playerCharacter.transform;

            totalDancers = Gameplay_Boss_Performer.instance.getDancerCreationPoints.Length;
            dancerHandlers = new CharacterScript_Performer_Dancer[totalDancers];
            dancersRigidbody = new Rigidbody[totalDancers];
            dancersColliders = new Collider[totalDancers];
            dancersRetargetPSInstance = new ParticleSystem[totalDancers];
            dancersTargetPosition = new Vector3[totalDancers];
            dancersToLaunchPosition = new Vector3[totalDancers];
        }
    #endregion
    #region Update
        void FixedUpdate() {
            if (dancersFollow) {
                for (int i = 0; i < totalDancers; i++) {
                    // While following, every dancer's target is the boss's x at the arena's
                    // height; z is zero because of the two-argument constructor.
                    dancersTargetPosition[i] = new Vector3(characterHandler.transform.position.x, arenaCarrier.position.y);
                }
            }
            UpdateDancersPosition();
            HandleDancersPositionOnOut();
        }
    #endregion

    #region Actions
        /// <summary>
        /// Runs only when dancersActive, because the arrays hold nulls until CreateDancers has
        /// instantiated the dancers.
        /// </summary>
        void OnDisable() {
            if (dancersActive) {
                foreach (CharacterScript_Performer_Dancer dancerHandler in dancerHandlers) {
                    dancerHandler.gameObject.SetActive(false);
                }
                foreach (ParticleSystem retargetPS in dancersRetargetPSInstance) {
                    retargetPS.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Used in the instant of casting
        /// </summary>
        public void CreateDancers() {
            moveDancerOut = false;

            dancersActive = true;
            for (int i = 0; i < totalDancers; i++) {
                // A null rigidbody marks a dancer that was never instantiated. Otherwise the
                // existing dancer is made dynamic again, moved to its creation point and
                // reactivated, so repeated casts reuse the same objects.
                if (dancersRigidbody[i] == null) {
                    //Creating dancers
                    GameObject instantiatedDancer = Instantiate(dancer_prefab, encounterHandler.getDancerCreationPoints[i].position, Quaternion.identity);
                    instantiatedDancer.transform.parent = arenaCarrier;
                    dancerHandlers[i] = instantiatedDancer.GetComponent<CharacterScript_Performer_Dancer>();
                    dancersRigidbody[i] = instantiatedDancer.GetComponent<Rigidbody>();
                    dancersColliders[i] = instantiatedDancer.GetComponent<Collider>();

                    //Creating their retarget PS instance
                    instantiatedDancer = Instantiate(dancer_retargetPSPrefab, encounterHandler.getDancerCreationPoints[i].position, Quaternion.identity);
                    instantiatedDancer.transform.parent = arenaCarrier;
                    dancersRetargetPSInstance[i] = instantiatedDancer.GetComponent<ParticleSystem>();

                    ParticleSystem[] subParticles = dancersRetargetPSInstance[i].GetComponentsInChildren<ParticleSystem>();
                    dancersSubParticleModules.Add(new ParticleSystem.VelocityOverLifetimeModule[subParticles.Length]);
                    for (int j = 0; j < subParticles.Length; j++) {
                        dancersSubParticleModules[i][j] = subParticles[j].velocityOverLifetime;
                    }
                }
                else {
                    dancersRigidbody[i].isKinematic = false;
                    dancersRigidbody[i].transform.position = encounterHandler.getDancerCreationPoints[i].position;
                    dancersRigidbody[i].gameObject.SetActive(true);
                }

                // Collisions with the arena colliders are ignored at spawn, and
                // ReenableDancersCollision restores them for all dancers one second later.
                foreach (Collider arenaCollider in Gameplay_Boss_Performer.instance.getArenaPhysicalColliders) {
                    Physics.IgnoreCollision(dancersColliders[i], arenaCollider);
                }
                StartCoroutine(ReenableDancersCollision());

                // Setting moveDancerOut with the arena position as the destination makes
                // HandleDancersPositionOnOut glide every dancer toward the arena origin. Meanwhile
                // UpdateDancersPosition skips its force steering.
                moveDancersOutPosition = arenaCarrier.position;
                moveDancerOut = true;
            }
        }

        IEnumerator ReenableDancersCollision() {
            yield return new WaitForSeconds(1);
            for (int i = 0; i < totalDancers; i++) {
                foreach (Collider arenaCollider in Gameplay_Boss_Performer.instance.getArenaPhysicalColliders) {
                    Physics.IgnoreCollision(dancersColliders[i], arenaCollider, false);
                }
            }
        }
        
        /// <summary>
        /// Used in players death
        /// </summary>
        public void DestroyDancers() {
            // Returns early if Start has not yet allocated the arrays; after that, only dancers
            // whose rigidbody exists are deactivated.
            if (dancersRigidbody == null) return;

            dancersActive = false;
            dancersFollow = false;
            for (int i = 0; i < totalDancers; i++) {
                if (dancersRigidbody[i] != null) dancersRigidbody[i].gameObject.SetActive(false);
            }
        }

        public void OrderDancers_OnTarget() {
            if (!dancersActive) return;

            OrderDancersLaunch(0);
        }

        public void OrderDancers_Upwards() {
            if (!dancersActive) return;

            OrderDancersLaunch(1);
        }

        public void OrderDancers_Downwards() {
            if (!dancersActive) return;

            OrderDancersLaunch(2);
        }
        
        public void OrderDancers_Forward() {
            if (!dancersActive) return;

            OrderDancersLaunch(3);
        }

        public void OrderDancers_Backward() {
            if (!dancersActive) return;

            OrderDancersLaunch(4);
        }

        public void OrderDancers_Recall() {
            if (!dancersActive) return;

            OrderDancersLaunch(5);
        }

        /// <summary>
        /// Records a destination per dancer for schemes 0–5 and restarts each dancer's retarget
        /// effect; no force is applied here. Scheme 1 moves at most 3 units toward the player and 6
        /// above the boss, so a dancer at x=10 with the player at x=2 gets x=7. Schemes 4 and 5
        /// yield the same point, 6 units behind the boss's facing direction.
        /// </summary>
        void OrderDancersLaunch(int targetingScheme) {
            currentTargetingScheme = targetingScheme;
            for (int i = 0; i < totalDancers; i++) {
                if (targetingScheme == 0) {
                    dancersToLaunchPosition[i] = new Vector3(targetTransform.position.x, transform.position.y);
                }
                else if (targetingScheme == 1) {
                    dancersToLaunchPosition[i] = new Vector3(dancersRigidbody[i].transform.position.x + Mathf.Clamp(targetTransform.position.x - dancersRigidbody[i].transform.position.x, -3, 3), transform.position.y + 6);
                }
                else if (targetingScheme == 2) {
                    dancersToLaunchPosition[i] = new Vector3(dancersRigidbody[i].transform.position.x, transform.position.y);
                }
                else if (targetingScheme == 3) {
                    dancersToLaunchPosition[i] = transform.position + Vector3.right * characterHandler.getFacingDirection * 6;
                }
                else if (targetingScheme == 4) {
                    dancersToLaunchPosition[i] = transform.position + Vector3.left * characterHandler.getFacingDirection * 6;
                }
                else if (targetingScheme == 5) {
                    dancersToLaunchPosition[i] = transform.position + Vector3.left * 6 * characterHandler.getFacingDirection;
                }
                // Calling Stop before Play restarts the effect from its beginning even if it is
                // still playing.
                dancersRetargetPSInstance[i].Stop();
                dancersRetargetPSInstance[i].Play();
                dancerHandlers[i].PlayLaunchSound();
            }
        }

        /// <summary>
        /// Uses the destinations and scheme from the last OrderDancersLaunch call, so an order must
        /// come first. Scheme 1 switches to the upward force and recomputes the point from the
        /// dancer's current position. Scheme 2 aims straight down to the boss's height. Scheme 5
        /// stamps the recall time, which steers dancers back to the boss for three seconds; every
        /// other scheme resets it to 0.
        /// </summary>
        void LaunchDancers() {
            if (!dancersActive) return;
            moveDancerOut = false;

            for (int i = 0; i < totalDancers; i++) {
                // Making them dynamic
                if (dancersRigidbody[i].isKinematic) dancersRigidbody[i].isKinematic = false;

                // Launch dancers to position
                dancersTargetPosition[i] = dancersToLaunchPosition[i];
                dancerHandlers[i].Launch((dancersTargetPosition[i] - dancersRigidbody[i].transform.position).normalized);
                float launchForce = dancer_launchForce;
                if (currentTargetingScheme == 1) {
                    launchForce = dancer_launchUpwardsForce;
                    dancersTargetPosition[i] = new Vector3(dancersRigidbody[i].transform.position.x + Mathf.Clamp(targetTransform.position.x - dancersRigidbody[i].transform.position.x, -3, 3), transform.position.y + 6);
                }
                else if (currentTargetingScheme == 2) {
                    dancersTargetPosition[i] = new Vector3(dancersRigidbody[i].transform.position.x, transform.position.y);
                }
                else if (currentTargetingScheme == 5) {
                    dancersRecallTime = Time.time;
                }
                else {
                    dancersRecallTime = 0;
                }

                // Zeroing the velocity first means the impulse alone sets the new direction and
                // speed.
                dancersRigidbody[i].velocity = Vector3.zero;
                dancersRigidbody[i].AddForce((dancersTargetPosition[i] - dancersRigidbody[i].transform.position).normalized * launchForce, ForceMode.Impulse);
            }
        }

        void UpdateDancersPosition() {
            if (!dancersActive) return;

            for (int i = 0; i < totalDancers; i++) {
                // The retarget effects track the dancers' positions even while the dancers are
                // gliding.
                dancersRetargetPSInstance[i].transform.position = dancersRigidbody[i].transform.position;
            }

            if (moveDancerOut) return;

            for (int i = 0; i < totalDancers; i++) {
                if (currentTargetingScheme == 2) {
                    dancersRetargetPSInstance[i].transform.LookAt(dancersRigidbody[i].transform.position - Vector3.up);
                }
                else {
                    dancersRetargetPSInstance[i].transform.LookAt(dancersToLaunchPosition[i]);
                }

                // Dancers already moving faster than dancer_accelerationSpeed get no extra push,
                // which caps the steering.
                if (dancersRigidbody[i].velocity.magnitude > dancer_accelerationSpeed) continue;
                // A zero target means no destination has been set yet. This returns from the whole
                // method, so the dancers after this one in the loop also skip steering this step.
                if (dancersTargetPosition[i] == Vector3.zero) return;

                Vector3 accelerationTarget = targetTransform.position;
                if (Time.time - dancersRecallTime < 3) accelerationTarget = transform.position;
                // Pushes along x only, with a fixed size whose sign points toward the player, or
                // toward the boss within three seconds of a recall.
                dancersRigidbody[i].AddForce(Vector3.right * (accelerationTarget.x - dancersRigidbody[i].transform.position.x > 0 ? 1 : -1) * dancer_accelerationSpeed, ForceMode.Force);
            }
        }

        void HandleDancersPositionOnOut() {
            if (!dancersActive || !moveDancerOut) return;

            for (int i = 0; i < totalDancers; i++) {
                // Moves each dancer by setting its transform directly, at dancer_midWaveSpeed
                // units per second, whether or not its rigidbody is kinematic.
                dancersRigidbody[i].transform.position = Vector3.MoveTowards(dancersRigidbody[i].transform.position, moveDancersOutPosition, dancer_midWaveSpeed * Time.fixedDeltaTime);
            }
        }

        public void PlayDancersWave() {
            encounterHandler.PlayDancersWave();
        }

        public void MoveDancersOut() {
            if (!dancersActive) return;

            for (int i = 0; i < totalDancers; i++) {
                dancerHandlers[i].SetWhirlingSound(false);
                dancersRigidbody[i].isKinematic = true;
            }
            moveDancerOut = true;
            // The destination is 12 units from the arena centre, on the side where the boss
            // currently stands; a positive local x sends it to the right.
            moveDancersOutPosition = arenaCarrier.transform.position + Vector3.right * (transform.localPosition.x > 0 ? 1 : -1) * 12;
        }

        public void MoveDancersIn() {
            if (!dancersActive) return;

            moveDancerOut = true;
            moveDancersOutPosition = arenaCarrier.position;
            for (int i = 0; i < totalDancers; i++) {
                dancerHandlers[i].SetWhirlingSound(true);
                dancersRigidbody[i].isKinematic = true;
                // Each dancer shifts the shared destination one unit toward its own side. Three
                // dancers on the right and one on the left, for example, give the arena centre
                // plus 2.
                moveDancersOutPosition += Vector3.right * (dancersRigidbody[i].transform.localPosition.x > 0 ? 1 : -1);
            }
        }

        public void TurnAgainstDancer() {
            // Uses the first dancer as the reference to turn against.
            characterHandler.FaceAgainstTransform(dancersRigidbody[0].transform, false);
        }

        void OnParryBlock() {
            graphicHandler.getCharacterEffectsHandler.EffectName("Sword Spin End");

            // The stun reaction runs only when there is no last animation-event item, or when that
            // item sets no override parry block state.
            if(graphicHandler.getLastAE_Item == null || graphicHandler.getLastAE_Item.getOverrideParryBlockState == "") {
                StartCoroutine(OnParryBlockHandler());
            }
        }

        /// <summary>
        /// Random.Range(1, 2) with ints always returns 1, so after the first random pick the method
        /// alternates, for example 0, 1, 0, 1. Both branches stun for 3 s, and the AI commit time
        /// is set half a second longer.
        /// </summary>
        IEnumerator OnParryBlockHandler() {
            if (currentParryBlockMethod == -1) {
                currentParryBlockMethod = Random.Range(0, 2);
            }
            else {
                currentParryBlockMethod += Random.Range(1, 2);
            }
            currentParryBlockMethod %= 2;

            float stantime = 0;
            string animationStateName = "";
            if (currentParryBlockMethod == 0) {
                stantime = 3;
                animationStateName = "Parry Block Into Leap";
            }
            else if (currentParryBlockMethod == 1) {
                stantime = 3;
                animationStateName = "Parry Block";
            }
            characterHandler.Stun(stantime, true);
            characterHandler.getAiController.commitTime = (stantime + 0.5f);
            characterHandler.getCharacterAnimator.CrossFadeInFixedTime(animationStateName, .1f);

            // Every frame of the stun re-applies the spin-end effect and the parryable state.
            while (characterHandler.getIsStunned) {
                graphicHandler.getCharacterEffectsHandler.EffectName("Sword Spin End");
                SetParryable();
                yield return null;
            }
        }

        public void SetParryable() {
            characterHandler.getCharacterData.combatModule.canBeParried = true;
            characterHandler.getEquipmentHandler.getCurrentlyEquippedWeaponGraphicHandlers[0].getAnimator.SetBool("Parryable", true);
            // Writes to the shared material, so every renderer using that material shows the
            // change. An emission of 0 marks the parryable state, and unparryableWeaponEmission
            // marks the opposite.
            characterHandler.getEquipmentHandler.getCurrentlyEquippedWeaponGraphicHandlers[0].getGraphicCarrier.GetComponent<Renderer>().sharedMaterial.SetFloat("_EmissionMultiplier", 0);
        }
        public void SetNonParryable() {
            characterHandler.getCharacterData.combatModule.canBeParried = false;
            characterHandler.getEquipmentHandler.getCurrentlyEquippedWeaponGraphicHandlers[0].getAnimator.SetBool("Parryable", false);
            characterHandler.getEquipmentHandler.getCurrentlyEquippedWeaponGraphicHandlers[0].getGraphicCarrier.GetComponent<Renderer>().sharedMaterial.SetFloat("_EmissionMultiplier", unparryableWeaponEmission);
        }

        public void SwapStance() {
            Gameplay_Boss_Performer.instance.OnSwapStance();
        }

        public void DisableDancers() {
            if (dancersActive) {
                for (int i = 0; i < totalDancers; i++) {
                    dancerHandlers[i].gameObject.SetActive(false);
                }
            }
        }

        public void DisableDamagers() {
            if (dancersActive) {
                for (int i = 0; i < totalDancers; i++) {
                    // Like DisableDancers, this acts only while dancers are active.
                    dancerHandlers[i].DisableDamager();
                }
            }
        }
        #endregion
    }
