/*
 * Implements a player ability that aims a cone at nearby absorbable objects and pulls the chosen
 * one toward the player, plus a routine that moves the player character itself to a point. Each
 * Update refreshes which registered absorbables are in range and line of sight, starts the ability
 * when input is active and the controller pull stick is pushed past half deflection, steers a
 * cursor from mouse or stick, picks a main target by priority and angle, and draws the target line
 * and radius marker. StartAbsorb launches the HandleAbsorb coroutine on the owner; it waits for
 * the pull input to be released, calls Pull when a target exists, and then calls AbsorbEnd, which
 * undoes the camera, targeting and delegate changes. Absorbables must be registered through
 * AbsorbInit before they can ever become targets, and Start must run before Update because it
 * caches the effect objects Update relies on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using EZCameraShake;
using Rewired;
using Com.LuisPedroFonseca.ProCamera2D;

/// <summary>
/// The serialized fields below are tuning values set on the asset; the unserialized fields hold
/// runtime targeting and absorb state.
/// </summary>
[CreateAssetMenu(menuName = "Data/Character/Custom Module/Player/Absorb")]
public class Character_CustomModule_Player_Absorb : Character_CustomModule
{
    public Data_Character_Action getAbsorbAction
    {get{return absorbAction;}}

    public float getSelfPull_initialPullDelay
    {get{return selfPull_initialPullDelay;}}

    #region Base settings
    /// <summary>
    /// The ability can only be used once PlayerData_Talents reports this talent as acquired; see
    /// canAbsorb.
    /// </summary>
    [SerializeField]
    private Data_Talent requiredTalent;

	/// <summary>
	/// Static handle assigned in Start and read by canAbsorb and didRecentlyAbsorbUnleash, so if
	/// several modules start, the last one to start is the one they read.
	/// </summary>
	public static Character_CustomModule_Player_Absorb instance;

	/// <summary>
	/// Layers tested by the line-of-sight raycasts; a hit on any transform other than the
	/// absorbable itself blocks targeting.
	/// </summary>
	[SerializeField]
	private LayerMask pullLosLayers;

	[Space]
	[SerializeField]
	private float staminaCost = 30f;

	[Space]
    [SerializeField]
	[Tooltip("How long can the player stay in the pull state before this state is cancelled (without pulling).")]
	private float maxPullDuration = 2.5f;

	[Space]
	[SerializeField]
	[Tooltip("How far can the caster affect objects.")]
	private float absorbRadius = 6.5f;

	[Space]
	[SerializeField]
	[Tooltip("Automatically targets objects around the caster.")]
	private float targetingRadius = 2f;

	[Space]
	[SerializeField]
	[Tooltip("How hard will rigidbodies be pulled towards the player on absorb.")]
	private float absorbForce = 5f;

	[Space]
	[SerializeField]
	[Tooltip("This is played over the CharacterEffect of the player's graphic handler when the player holds the absorb.")]
	private string whileAbsorbingEffectName = "Absorb Hold";

  [Space]
  [SerializeField]
	private Data_Character_Action absorbAction;
    [SerializeField]
    private Profile_CombatEffect absorbCep;

    /// <summary>
    /// Executed after a Pull: the ground action when the owner is grounded, otherwise the air
    /// action.
    /// </summary>
    [SerializeField]
    private Data_Character_Action absorbEndAction_ground;
    [SerializeField]
    private Data_Character_Action absorbEndAction_air;
    #endregion


    #region Markers
    [Space]
    [SerializeField]
    private GameObject absorbableMarkerPrefab_default;
    [SerializeField]
    private GameObject absorbableMarkerPrefab_oppositeDir;
    [SerializeField]
    private GameObject absorbableMarkerPrefab_character;
    #endregion


    #region Sounds
    [Space]
    [SerializeField]
    private EffectHandler.CommonSoundData pullSound;
    #endregion


    #region SelfPull
    /// <summary>
    /// Base speed of the self pull; over the final stretch it drops by up to
    /// selfPull_decelerationAmount, as computed in PullCharacterToPositionRoutine.
    /// </summary>
    [SerializeField]
    private float selfPull_pullSpeed = 25f;
    [SerializeField]
    private float selfPull_decelerationDistance = 3f;
    [SerializeField]
    private float selfPull_decelerationAmount = 24f;
    [SerializeField]
    private float selfPull_initialPullDelay = 0.2f;
    /// <summary>
    /// Crossfade time into the Self Pull animator state.
    /// </summary>
    [SerializeField]
    private float selfPull_blendIntoDashTime = 0.2f;

    [Space(20), Header("Self Pull")]
    [SerializeField]
    private Profile_SoundEffect selfPull_sep;

    [Space]
    [SerializeField]
    private LayerMask collisionMask;
    #endregion


    #region Other
    /// <summary>
    /// Shown centred on the owner's head position while the ability is active.
    /// </summary>
    private GameObject radiusMarker;

	private GameObject onTargetedGraphic;
	private GameObject onNotTargetedGraphic;

	/// <summary>
	/// Reset to zero on every targeting pass and set to the point of the latest blocking
	/// line-of-sight hit.
	/// </summary>
	private Vector3 rayHitPoint = Vector3.zero;
	/// <summary>
	/// Raycast result shared by all line-of-sight checks.
	/// </summary>
	private RaycastHit hit;

	/// <summary>
	/// Invoked with true when StartAbsorb begins an absorb and with false at the end of AbsorbEnd.
	/// </summary>
	public Delegate_Bool delegate_onAbsorbMode;
	/// <summary>
	/// Invoked with the CharacterHandler of each unprotected character target that gets absorbed.
	/// </summary>
	public Delegate_Character delegate_onAbsorbCharacter;

	/// <summary>
	/// Every registered absorbable mapped to its marker; the marker is null when the target's
	/// marker type is None. Entries whose objects were destroyed are dropped during targeting
	/// updates.
	/// </summary>
	private Dictionary<IAbsorbable, Effect_Player_AbsorbMarker> allAbsorbables = new Dictionary<IAbsorbable, Effect_Player_AbsorbMarker>();
	/// <summary>
	/// Absorbables that entered the aim cone or targeting radius while the ability was active; Pull
	/// only acts on the entry equal to mainTarget.
	/// </summary>
	private List<IAbsorbable> absorbableTargets = new List<IAbsorbable>();
	/// <summary>
	/// Registered absorbables that are enabled, active and in range; this pool is updated
	/// incrementally on each targeting run, and targets are chosen from it.
	/// </summary>
	private List<IAbsorbable> potentialAbsorbables = new List<IAbsorbable>();
	/// <summary>
	/// World position of the owner's head socket, refreshed on each unblocked targeting update; it
	/// is the origin for all distances and aiming.
	/// </summary>
	private Vector3 ownerPosition;

	private CharacterScript_Player_Blackhole blackholeHandler;
	/// <summary>
	/// Looked up from the graphic handler on the first self pull.
	/// </summary>
	private CharacterScript_Player_Dash playerDashHandler;

	private ParticleSystem mainTarget_indicatorPS;
	private ParticleSystem mainTarget_unleashPS;
	private LineRenderer mainTarget_lineTargeting;
	private LineRenderer mainTarget_lineDirection;
	/// <summary>
	/// Width captured in Start; after a new main target is chosen, the targeting line grows from
	/// zero back to this width over 0.25 s.
	/// </summary>
	private float mainTarget_lineRenderer_baseWidth;
	#endregion

	#region Headers
	/// <summary>
	/// Cone limit in degrees: a target is inside the cone when 180 minus the angle between the aim
	/// and the target-to-owner vector is at most this value.
	/// </summary>
	private const float pullAngle = 60f;
	#endregion


	#region Main targeting
	/// <summary>
	/// The single target Pull absorbs. It is chosen in UpdateMainTarget and cleared by
	/// UntargetAbsorbable or AbsorbEnd.
	/// </summary>
	private IAbsorbable mainTarget;
	/// <summary>
	/// Cached when the main target is tagged Character, so the targeting line can point at the
	/// centre of the character's bounds.
	/// </summary>
	private CharacterHandler mainTarget_characterHandler;
	/// <summary>
	/// Falls back to the most recently lost main target for 0.2 s of unscaled time; e.g. a target
	/// lost at t=3.0 is returned at 3.15 and null is returned at 3.25.
	/// </summary>
	private IAbsorbable mainTarget_easeOfUse
	{
		get{
			if(mainTarget != null){
				return mainTarget;
			}else if(Time.unscaledTime - lastMainTargetTime < 0.2f){
				return lastMainTarget;
			}

			return null;
		}
	}

	/// <summary>
	/// Recorded by UntargetAbsorbable whenever the main target is dropped.
	/// </summary>
	private IAbsorbable lastMainTarget;
	private float lastMainTargetTime;
	#endregion


	#region Visuals
	ProCamera2D proCam;
    #endregion


    /// <summary>
    /// Set true by the coroutine after release, by StartAbsorb when it is called during an absorb,
    /// or by OrderFinishAbsorb.
    /// </summary>
    bool canEndAbsorb = false;
	/// <summary>
	/// Set true during setup; HandleAbsorb only calls Pull while this is still true.
	/// </summary>
	private bool doPull = false;
	/// <summary>
	/// Time the current main target was chosen; it drives the grow-in of the targeting line.
	/// </summary>
	private float newMainTarget_findTime = 0f;

	/// <summary>
	/// AbsorbEnd sets this 0.3 s ahead, so StartAbsorb ignores calls made right after an absorb
	/// ends.
	/// </summary>
	private float blockAbsorbUntilTime = 0f;

    #region Abilities
    public bool isAbsorbActive
    {
		get{return absorbActive;}
    }

    /// <summary>
    /// Starts far in the past, so didRecentlyAbsorbUnleash reads false until the first release pull
    /// stamps it.
    /// </summary>
    private static float lastAbsorbUnleashTime = -9000f;
	/// <summary>
	/// True for 0.5 s of scaled time after a release pull, and false while no instance exists.
	/// </summary>
	public static bool didRecentlyAbsorbUnleash
	{
		get{
			if(instance == null){ return false; }
			return Time.time - lastAbsorbUnleashTime < 0.5f;
		}
	}
    #endregion


	/// <summary>
	/// Reads instance directly, so Start must have run first.
	/// </summary>
	public static bool canAbsorb
	{
		get{
			return PlayerData_Talents.instance.IsTalentAquired(instance.requiredTalent);
		}
	}

	/// <summary>
	/// Caches effect objects from EffectHandler and from the blackhole handler; Update and the
	/// absorb methods rely on these being present. Start also hooks the ground and air-reset events
	/// to clear the mid-air float flag, and hooks the pause event to end any absorb.
	/// </summary>
	protected override void Start()
	{

		instance = this;
		blackholeHandler = CharacterScript_Player_Blackhole.instance;

		proCam = ProCamera2D.Instance;

		#region Init data
		#region Absorb
		effectHandler = EffectHandler.instance;

		absorbMarkersCarrier = effectHandler.getAbsorbMarkersCarrier;

		cursorMarker = effectHandler.getAbsorbCursorMarker;
        directionMarker = effectHandler.getAbsorbDirectionMarker;
        distanceMarker = effectHandler.getAbsorbDistanceMarker;

        radiusMarker = effectHandler.getAbsorbRadiusMarker.gameObject;

        absorbGraphics_on = effectHandler.getAbsorbGraphics_on;
        absorbGraphics_off = effectHandler.getAbsorbGraphics_off;

        mainTarget_lineTargeting = effectHandler.getAbsorbLineTargeting;
        mainTarget_lineDirection = effectHandler.getAbsorbLineDirection;

        mainTarget_lineRenderer_baseWidth = mainTarget_lineTargeting.widthMultiplier;

        mainTarget_indicatorPS = effectHandler.getAbsorbMainTargetIndicatorPS;
        mainTarget_unleashPS = effectHandler.getAbsorbMainTargetUnleashPS;

        absorbTargetingTransform = blackholeHandler.getAbsorbTargetingTransform;
        absorbTargetingPng = blackholeHandler.getAbsorbTargetingPng;
        absorbTargetingPS = blackholeHandler.getAbsorbTargetingPS;
        #endregion
        #endregion

        owner.getDelegates.delegate_onEnterGround += ResetAirFloatFlag;
		owner.getMovementHandler.delegate_onAirReset += ResetAirFloatFlag;
		GUI_ControlPanel.instance.delegate_onGamePause += OnGamePause;
	}

	/// <summary>
	/// The timeout check runs first so an expired absorb ends before targeting runs, and targeting
	/// refreshes mainTarget before the effects that draw it.
	/// </summary>
	public override void Update()
	{
		HandleAutoCancel();

		// While the absorb coroutine runs, mouse acceleration decays by 5 per second; from its cap
		// of 1.5 it reaches zero after 0.3 s without mouse movement.
		if(absorbHandlerCoroutine != null && cursorAccelerationValue > 0f){
			cursorAccelerationValue = Mathf.Max(cursorAccelerationValue - 5f * Time.deltaTime, 0f);
		}

		HandleAbsorbTargeting();
		HandleMainTargetEffects();
	}

	/// <summary>
	/// Pausing ends any active absorb; unpausing does nothing.
	/// </summary>
	private void OnGamePause(bool toPause)
	{
		if(toPause){
			AbsorbEnd();
		}
	}


	#region Controls
	private float autoEndAbsorbInTime;
	/// <summary>
	/// Allows the mid-air float in HandleAbsorb once per airtime; cleared on landing or on an air
	/// reset.
	/// </summary>
	private bool didFloatMidAir;

	private void ResetAirFloatFlag()
	{
		didFloatMidAir = false;
	}

	private void HandleAutoCancel()
	{
		if(!isAbsorbActive){
			return;
		}

		if(Time.time < autoEndAbsorbInTime){
			return;
		}

		AbsorbEnd();
	}
	#endregion


	#region Targeting
	/// <summary>
	/// Runs every frame even while inactive, so candidate indicators stay current between uses.
	/// </summary>
	private void HandleAbsorbTargeting()
	{
		rayHitPoint = Vector3.zero;

		UpdateAbsorableTargets();

		if(Character_CustomModule_PlayerController.instance.inputActive && !Character_CustomModule_PlayerController.instance.hardBlockInput){
			Vector3 controllerVector = new Vector3(RewiredInputAdapter.GetAxis("PullControllerX"), RewiredInputAdapter.GetAxis("PullControllerY"));
			if(controllerVector.magnitude > 0.5f){
				if(!isAbsorbActive){
					StartAbsorb(false);
				}
			}
		}

		if(!isAbsorbActive){
			return;
		}

		// The input device is fixed by StartAbsorb for the whole absorb.
		if(currentAbsorbInputIsKeyboard){
			HandleAbsorbCursor_Keyboard();
		}else{
			HandleAbsorbCursor_Controller();
		}

		UpdateDistanceMarker();

		UpdateMainTarget();
	}

	/// <summary>
	/// Places the distance marker at the full absorbRadius along the aim. Only while there is no
	/// main target, it also draws a four-point direction line from half a unit along +z from the
	/// head to that marker.
	/// </summary>
	private void UpdateDistanceMarker()
	{
		Vector3 trueMarkerPos = ownerPosition + (currentDirection * absorbRadius);
		distanceMarker.position = trueMarkerPos;

		if(mainTarget == null){
			if(!mainTarget_lineDirection.gameObject.activeSelf){
				mainTarget_lineDirection.gameObject.SetActive(true);
			}

			Vector3 linePos_cast = ownerPosition + Vector3.forward * 0.5f;
			mainTarget_lineDirection.SetPositions(new Vector3[]{
				linePos_cast,
				Vector3.Lerp(linePos_cast, trueMarkerPos, 0.33f),
				Vector3.Lerp(linePos_cast, trueMarkerPos, 0.66f),
				trueMarkerPos
			});

		}else{
			if(mainTarget_lineDirection.gameObject.activeSelf){
				mainTarget_lineDirection.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// While active with a usable main target, this shows the on graphics, aims the targeting line
	/// and plays the pullable sound. Without a main target it shrinks the line by 4 width units per
	/// second and then hides it. While inactive it hides every visualiser.
	/// </summary>
	private void HandleMainTargetEffects()
	{
		float lineshowWidthRate = 4f;
		if(isAbsorbActive){

			if(mainTarget != null){
				// Equals(null) catches a destroyed Unity object held through the interface, where
				// the plain reference test still passes; the target is dropped and drawing is
				// skipped for this frame.
				if(mainTarget.Equals(null)){
					mainTarget = null;
					return;
				}
				if(!mainTarget.IsAbsorbEnabled || mainTarget.GetAbsorbableTransform == null){
					return;
				}

				if(!mainTarget_lineTargeting.gameObject.activeSelf){
					mainTarget_lineTargeting.gameObject.SetActive(true);
					mainTarget_indicatorPS.Play();
				}

				// The first element of absorbGraphics_on stands for the state of the whole set.
				if(!absorbGraphics_on[0].activeSelf){
					foreach(GameObject go in absorbGraphics_on){
						go.SetActive(true);
					}
					foreach(GameObject go in absorbGraphics_off){
						go.SetActive(false);
					}
				}

				Vector3 linePos_cast = ownerPosition + Vector3.forward * 0.5f;
				Vector3 trueTargetPos;
				if(mainTarget_characterHandler != null && mainTarget_characterHandler.hasBounds){
					trueTargetPos = mainTarget_characterHandler.getCharacterBounds.center;
				}else{
					trueTargetPos = mainTarget.GetAbsorbableTransform.position;
				}

				// The line's far end slides from the target toward the cast point at 20 units per
				// second, while its width reaches the base width after 0.25 s; e.g. 0.1 s after a
				// new target, the line spans 2 units from the target at 40% width.
				float lineShowDuration_target = Time.time - newMainTarget_findTime;
				Vector3 linePos_target = Vector3.MoveTowards(trueTargetPos, linePos_cast, lineShowDuration_target * 20f);
				mainTarget_indicatorPS.transform.position = trueTargetPos;
				mainTarget_lineTargeting.SetPositions(new Vector3[]{
					linePos_target, trueTargetPos
				});
				mainTarget_lineTargeting.widthMultiplier = mainTarget_lineRenderer_baseWidth * Mathf.Min(lineShowDuration_target * lineshowWidthRate, 1f);

				effectHandler.PlayPullableSoundAtPoint(trueTargetPos);

			}else{
				if(mainTarget_lineTargeting.gameObject.activeSelf){
					if(mainTarget_lineTargeting.widthMultiplier > 0f){
						mainTarget_lineTargeting.widthMultiplier = Mathf.Max(mainTarget_lineTargeting.widthMultiplier - Time.deltaTime * lineshowWidthRate, 0f);
					}else{
						mainTarget_lineTargeting.gameObject.SetActive(false);
						mainTarget_indicatorPS.Stop();
					}
				}

				if(absorbGraphics_on[0].activeSelf){
					foreach(GameObject go in absorbGraphics_on){
						go.SetActive(false);
					}
					foreach(GameObject go in absorbGraphics_off){
						go.SetActive(true);
					}
				}
			}

			if(!radiusMarker.activeSelf){
				radiusMarker.SetActive(true);
			}

			// Stops the pullable sound whenever there is no main target.
			if(mainTarget == null){
				effectHandler.StopPullableSound();
			}
			radiusMarker.transform.position = ownerPosition;
			
		}else{
			//Turn off all visualisers
			if(mainTarget_lineTargeting.gameObject.activeSelf){
				mainTarget_lineTargeting.gameObject.SetActive(false);
				mainTarget_indicatorPS.Stop();
			}
			if(mainTarget_lineDirection.gameObject.activeSelf){
				mainTarget_lineDirection.gameObject.SetActive(false);
			}

			if(radiusMarker.activeSelf){
				radiusMarker.SetActive(false);
			}

			if(mainTarget == null){
    			effectHandler.StopPullableSound();
			}
		}
	}

	/// <summary>
	/// Pulls one target toward a point one unit above _transform. Protected targets only get their
	/// protected callback. Targets whose tag contains Character also play absorbCep and fire
	/// delegate_onAbsorbCharacter. Any other target gets an impulse if it has a non-kinematic
	/// Rigidbody.
	/// </summary>
	private void AbsorbTarget(IAbsorbable target)
	{
		Vector3 pullToPoint = _transform.position + Vector3.up;

		if(target.IsAbsorbProtected){
			target.OnProtectedAbsorb(_owner, pullToPoint);
			return;
		}

		target.OnAbsorb(_owner, pullToPoint);

		Transform absorbableTransform = target.GetAbsorbableTransform;
		// The tag test uses Contains, so any tag whose text includes Character matches;
		// UpdateMainTarget uses the exact CompareTag instead.
		if(absorbableTransform.tag.Contains("Character")){
			CharacterHandler characterHandler = absorbableTransform.GetComponent<CharacterHandler>();
			
			absorbCep.PlayInGraphicHandler(target.GetAbsorbableMarkerOffset, characterHandler);
			
			if(delegate_onAbsorbCharacter != null){
				delegate_onAbsorbCharacter.Invoke(characterHandler);
			}

			return;

			//On objects that have a rigidbody, apply fixed force
		}else{
			Rigidbody targetRb = absorbableTransform.GetComponent<Rigidbody>();
			if(targetRb != null){
				if(!targetRb.isKinematic){
					targetRb.AddForce((pullToPoint - targetRb.transform.position).normalized * absorbForce, ForceMode.Impulse);
				}
			}
		}
	}

	/// <summary>
	/// Initializes <see cref="IAbsorbable"><c>target</c></see> for the Absorb ability and registers it in all absorbables.
	/// </summary>
	/// <param name="target">Absorbable to initialize.</param>
	public void AbsorbInit(IAbsorbable target)
	{
		// A second registration of the same absorbable is logged and ignored.
		if(allAbsorbables.ContainsKey(target)){
			Debug.Log("You have tried to register " + target + " as a new absorbable twice. No.");
			return;
		}

		Effect_Player_AbsorbMarker absorbMarker = null;

		// Marker type None registers the target with a null marker.
		if(target.GetMarkerType != MarkerType.None){
			GameObject prefabToSpawn = null;
			if(target is CharacterHandler){
				// Characters whose combat module disallows pulling are never registered, so they
				// never become candidates.
				if(!((CharacterHandler)target).getCharacterData.combatModule.canBePulled){
					return;
				}
				prefabToSpawn = absorbableMarkerPrefab_character;
			}else if(target.GetMarkerType == MarkerType.Graphical){
				prefabToSpawn = absorbableMarkerPrefab_default;
			}else if(target.GetMarkerType == MarkerType.OppositeDirection){
				prefabToSpawn = absorbableMarkerPrefab_oppositeDir;
			}

			absorbMarker = Instantiate(prefabToSpawn, absorbMarkersCarrier).GetComponent<Effect_Player_AbsorbMarker>();
			absorbMarker.Init(target);
		}

		// Hides the target's own targetable graphic until targeting shows it.
		if(target.OnAbsorbableTargetableGraphic != null){
			target.OnAbsorbableTargetableGraphic.SetActive(false);
		}

		allAbsorbables.Add(target, absorbMarker);
	}
	#endregion


	#region Utility functions
	/// <summary>
	/// Static helper for showing or hiding an absorbable's highlight. Its additionals are shown
	/// only when the absorbable is enabled and not protected. Emission, however, follows isEnabled
	/// alone, so a protected but enabled absorbable keeps its emission while its additionals are
	/// hidden. Particle systems among the additionals are played or stopped; any other object is
	/// activated or deactivated to match.
	/// </summary>
	public static void UpdateAbsorbableVisual(IAbsorbable absorbable, Material mat, GameObject[] additionals, bool isEnabled, bool isProtected)
	{
		bool showVisual = isEnabled && !isProtected;

		if(mat != null){
			// A material without the property causes an early return, which also skips the
			// additionals.
			if(!mat.HasProperty("_EmissionMultiplier")){
				return;
			}

			// The material value is captured only while the visual is hidden and the stored value
			// is still 0, so a nonzero captured value is kept from then on.
			if(!showVisual && absorbable.AbsorbableEmissionMultiplier == 0f){
				absorbable.AbsorbableEmissionMultiplier = mat.GetFloat("_EmissionMultiplier");
			}
			float em = isEnabled ? absorbable.AbsorbableEmissionMultiplier : 0f;
			if(em != mat.GetFloat("_EmissionMultiplier")){
				mat.SetFloat("_EmissionMultiplier", em);
			}
		}

		if(additionals != null && additionals.Length > 0){
			foreach(GameObject go in additionals){
				ParticleSystem ps = go.GetComponent<ParticleSystem>();
				if(ps != null){
					if(ps.isPlaying != showVisual){
						if(showVisual){
							ps.Play();
						}else{
							ps.Stop();
						}
					}
					
					continue;
				}
				
				bool isGOActive = go.activeInHierarchy;
				if(isGOActive != showVisual){
					go.SetActive(showVisual);
				}
			}
		}
	}
	#endregion


	#region Absorb state
	/// <summary>
	/// Set during StartAbsorb, because the coroutine's code before its first yield runs
	/// immediately; cleared by AbsorbEnd. isAbsorbActive exposes it.
	/// </summary>
	private bool absorbActive;
	/// <summary>
	/// Non-null while an absorb is in progress; StartAbsorb uses it to tell a fresh press from a
	/// repeated one.
	/// </summary>
	private Coroutine absorbHandlerCoroutine;
	private Transform absorbMarkersCarrier;
	private Transform absorbTargetingTransform;
	private GameObject absorbTargetingPng;
	private ParticleSystem absorbTargetingPS;

	private Transform cursorMarker;
	private Transform directionMarker;
	private Transform distanceMarker;
	private GameObject[] absorbGraphics_on;
	private GameObject[] absorbGraphics_off;

	private EffectHandler effectHandler;

	/// <summary>
	/// Mouse cursor speed factor between 0 and 1.5; raised by mouse movement and decayed in Update.
	/// </summary>
	private float cursorAccelerationValue = 0f;
	
	/// <summary>
	/// Makes AbsorbEnd undo the 0.3 zoom added by StartAbsorb only once.
	/// </summary>
	private bool didAddZoom = false;

	/// <summary>
	/// The guards run in order: a missing action, a hard stun outside the Parry Armor state, a
	/// missing talent or death, then the 0.3 s block after an end. A call during an ongoing absorb
	/// only marks it as endable. Otherwise it records the input device, arms the timeout, shakes
	/// and zooms the camera, resets the graphics to off, breaks any hit freeze, starts HandleAbsorb
	/// on the owner, and subscribes the hit and death handlers that AbsorbEnd later removes.
	/// </summary>
	public void StartAbsorb(bool inputIsKeyboard = true)
	{
		if(absorbAction == null){
			Debug.Log(_owner.name + " has no Absorb action is defined.");
			return;
		}

		if(!owner.canControl && owner.getIsHardStun){
			if(!owner.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Parry Armor")){
				return;
			}
		}

		if(!canAbsorb || !owner.getIsAlive){
			return;
		}

		if(Time.time < blockAbsorbUntilTime){
			return;
		}
		
		if(absorbHandlerCoroutine != null){
			canEndAbsorb = true;
			return;
		}

		// Starting from the Parry Armor state ends the stun so the absorb can proceed.
		if(owner.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Parry Armor")){
			owner.EndStun();
		}

		currentAbsorbInputIsKeyboard = inputIsKeyboard;

		canEndAbsorb = false;

		autoEndAbsorbInTime = Time.time + maxPullDuration;

		EZCameraShake.CameraShaker.Instance.ShakeOnce(GlobalParameters.instance.getCameraShakeParameters.GetShakePreset(GlobalParameters.CameraShakeParameters.ShakePreset.Weak), transform.position);
		didAddZoom = true;
		CameraZoomer.instance.AddZoom(0.3f, 100f, 1f);

		if(absorbGraphics_on[0].activeSelf){
			foreach(GameObject go in absorbGraphics_on){
				go.SetActive(false);
			}
			foreach(GameObject go in absorbGraphics_off){
				go.SetActive(true);
			}
		}

		if(owner.getCombatHandler.isHitFrozen){
			owner.getCombatHandler.StopHitFreeze();
		}

		// AbsorbEnd stops this coroutine through the same owner.
		absorbHandlerCoroutine = owner.StartCoroutine(HandleAbsorb());
		owner.getDelegates.delegate_combat_hitTaken += HitTakenWhileAbsorbing;
		owner.getDelegates.delegate_onDeath += OnDeathWhileAbsorbing;

		if(delegate_onAbsorbMode != null){
			delegate_onAbsorbMode.Invoke(true);
		}
	}

	void OnDeathWhileAbsorbing(CharacterHandler character)
	{
		AbsorbEnd();
	}

	/// <summary>
	/// Only hits with positive stagger power interrupt the absorb.
	/// </summary>
	void HitTakenWhileAbsorbing(HitParameters hitParams)
	{
		if(hitParams.staggerPower > 0f){
			AbsorbEnd();
		}
	}

	/// <summary>
	/// Drives one absorb from press to release: the optional air float, background and hold
	/// effects, setup, showing the visuals, waiting for release, then the pull and the end.
	/// </summary>
	IEnumerator HandleAbsorb()
	{
		//#Step - on air float
		if(!didFloatMidAir){
			// Once per airtime, and only within the air-freeze fall distance, the horizontal
			// velocity is cut to 3% and the rigidbody is frozen; e.g. an x speed of 10 becomes
			// 0.3.
			if(!owner.onGround){
				if(owner.getMovementHandler.getFallDistance < GlobalParameters.instance.getFallingParameters.getMaxAirFreezeDistance_dash){
					owner.getRigidBody.velocity = new Vector3(owner.getRigidBody.velocity.x * 0.03f, owner.getRigidBody.velocity.y, owner.getRigidBody.velocity.z);
					owner.getCombatHandler.FreezeRigidbody(1.25f, 0.45f);
					owner.getMovementHandler.blockNormalMovementDuration = 0.6f;

					owner.getMovementHandler.ResetEnterAirPoint();

					didFloatMidAir = true;
				}
			}
		}

		// #Step Set background effect
		blackholeHandler.Play(-1f, 0.5f);

		owner.getGraphicHandler.getCharacterEffectsHandler.EffectName(whileAbsorbingEffectName);

		// targetPosition starts one unit toward the facing side; currentDirection is reset to zero
		// just below and stays so until a cursor handler sets it.
		targetPosition = Vector3.right * (float)owner.getFacingDirection;
		currentDirection = (Vector3)(new Vector2(owner.getFacingDirection, 0));

		//#Setup
		absorbActive = true;
		doPull = true;

		cursorAccelerationValue = 0f;
		currentDirection = Vector3.zero;

		//Move the marker on the middle of the screen
		Vector3 cursorMarkerPositioN = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width*0.5f, Screen.height * 0.5f, -Camera.main.transform.position.z));
		cursorMarker.position = cursorMarkerPositioN;

		yield return null;


		//#Step Enables visuals
		if(GUIHandler.instance.isHudIn){
			cursorMarker.gameObject.SetActive(true);
		}
		if(absorbTargetingPng != null){
			absorbTargetingPng.SetActive(true);
		}
		if(absorbTargetingPS != null){
			absorbTargetingPS.Play();
		}
		
		// Two consecutive frames of release end the wait, which filters out one-frame flickers on
		// the axis. For keyboard input, the count drops on frames where the Pull axis is not 1.
		// For controllers it drops on frames where the axis equals 1, and the wait also ends when
		// the stick falls under 0.2 while the count is full. Losing control under a hard stun ends
		// the wait as well.
		int maxReleaseCheckCount = 2;
		int buttonReleaseCount = maxReleaseCheckCount;
		
		while(buttonReleaseCount > 0 && (owner.canControl || (!owner.canControl && !owner.getIsHardStun)))
		{
			if(currentAbsorbInputIsKeyboard)
			{
				if(RewiredInputAdapter.GetAxis("Pull") != 1){
					buttonReleaseCount--;
				}else{
					buttonReleaseCount = maxReleaseCheckCount;
				}
			}else{
				if(RewiredInputAdapter.GetAxis("Pull") == 1f){
					buttonReleaseCount--;
				}else{
					buttonReleaseCount = maxReleaseCheckCount;
				}

				if(buttonReleaseCount == maxReleaseCheckCount){
					Vector3 controllerVector = new Vector3(RewiredInputAdapter.GetAxis("PullControllerX"), RewiredInputAdapter.GetAxis("PullControllerY"));
					if(controllerVector.magnitude < 0.2f){
						doPull = true;
						buttonReleaseCount = 0;
					}
				}
			}

			yield return null;
		}
		
		canEndAbsorb = true;

		while(!canEndAbsorb)
		{
			yield return null;
		}

		// Pulls only if the owner is not hard-stunned and there is a main target, or one lost
		// within 0.2 s; the unleash time is stamped before Pull runs.
		if(doPull){
			if((owner.canControl || (!owner.canControl && !owner.getIsHardStun)) && mainTarget_easeOfUse != null)
			{
				lastAbsorbUnleashTime = Time.time;
				Pull();
			}
		}

		// Ends the absorb whether or not a pull happened.
		AbsorbEnd();
	}
	#endregion


    #region Pull
    /// <summary>
    /// Pulls the main target. If needed it first restores the recently lost main target, then
    /// absorbs the matching entry of absorbableTargets with an unleash burst. It returns early when
    /// the target list is empty, the main target is disabled, or the stun duration is -1. Otherwise
    /// it runs the ground or air end action, plays sound and vibration, adjusts facing, charges
    /// staminaCost and plays the unleash effect.
    /// </summary>
    public void Pull()
    {
		if(!isAbsorbActive){
			return;
		}

		if(mainTarget == null){
			// The lost target is appended to absorbableTargets so the loop below can match it.
			if(mainTarget_easeOfUse != null){
				TargetNewAbsorbable(mainTarget_easeOfUse);
				mainTarget = mainTarget_easeOfUse;
			}
		}

		if(absorbableTargets.Count == 0){
			return;
		}

		if(mainTarget != null){
			if(!mainTarget.IsAbsorbEnabled){
				return;
			}
		}

		// Only the element equal to mainTarget is absorbed; other targets in range are left
		// untouched.
		for(int i = 0; i < absorbableTargets.Count; i++){
			if(absorbableTargets[i] != null && !absorbableTargets[i].Equals(null) && mainTarget == absorbableTargets[i]){
				if(mainTarget == absorbableTargets[i]){
					mainTarget_unleashPS.transform.position = absorbableTargets[i].GetAbsorbableTransform.position;
					mainTarget_unleashPS.Play();
				}

				AbsorbTarget(absorbableTargets[i]);
			}
		}

        // With a stun duration of -1, the end action, sound, stamina cost and effects are skipped,
        // but the target has already been absorbed.
        if (owner.getStunDuration == -1f)
        {
            return;
        }

        if (owner.onGround)
        {
            owner.ExecuteAction(absorbEndAction_ground, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);
        }
        else
        {
            owner.ExecuteAction(absorbEndAction_air, CharacterHandler.ActionExecutionParameters.CanInterruptCurrentAction);

            #region Momentum and animation
            // In the air the owner's rigidbody is frozen, normal movement is unblocked and easy
            // climbing is enabled for 1 s after the pull.
            owner.getCombatHandler.FreezeRigidbody(1.5f, 0.6f);
            owner.getMovementHandler.blockNormalMovementDuration = 0f;

            owner.getMovementHandler.ResetEnterAirPoint();

			Character_CustomModule_PassthroughHandler.instance.EasyClimbForDuration(1f);
			#endregion
		}



		EffectHandler.PlayCommonSoundEffectAtPosition(transform.position, pullSound, owner);
        ControllerVibrationHandler.instance.VibrateControllerPreset(ControllerVibrationHandler.VibrationPresetEnum.Player_Pull);

		if(owner.IsFacingTowardsPoint(cursorMarker.position)){
			owner.FaceTowardsTransform(cursorMarker);
		}

		Character_CustomModule_PlayerAttributesHandler.instance.AdjustStamina(-staminaCost, Character_CustomModule_PlayerAttributesHandler.RegenerationDelay.Fraction);

		owner.getGraphicHandler.getCharacterEffectsHandler.EffectName("Absorb Unleash");
    }
    #endregion


	#region Targeting logic
	/// <summary>
	/// Maps a locked direction to the matching axis of the absorbable's own transform, so rotating
	/// the object rotates its allowed side; None gives a zero vector.
	/// </summary>
	public static Vector3 GetVectorFromLockDirection(Transform transform, AbsorbableLockedDirection direction)
	{
		if(direction == AbsorbableLockedDirection.None){
			return Vector3.zero;
		}

		Vector3 outputVector = Vector3.zero;
		switch(direction){
			case AbsorbableLockedDirection.Right:
				outputVector = transform.right;
				break;
			case AbsorbableLockedDirection.Left:
				outputVector = -transform.right;
				break;
			case AbsorbableLockedDirection.Up:
				outputVector = transform.up;
				break;
			case AbsorbableLockedDirection.Down:
				outputVector = -transform.up;
				break;
		}

		return outputVector;
	}

	/// <summary>
	/// Scores each candidate by the angle between the aim and the target direction plus 6 degrees
	/// per unit of distance, where lower is better; a higher priority replaces the current pick
	/// regardless of score. Protected candidates and those within 0.6 units of a point half a unit
	/// above the head are skipped. E.g. with equal priorities, a target at 10° and 2 units scores
	/// 22 and beats one at 5° and 3 units, which scores 23.
	/// </summary>
	private void UpdateMainTarget()
	{
		IAbsorbable newMainTarget = null;

		float absorbAngle = 9000f;
		Vector3 aimVector = (ownerPosition - cursorMarker.position);

		int highestPriorityFound = -9000;
		foreach(IAbsorbable absorbable in absorbableTargets){
			if(absorbable.Equals(null) || absorbable.IsAbsorbProtected){ continue; }
			if(absorbable.GetAbsorbablePriority < highestPriorityFound){
				continue;
			}

			// Vector2.Distance ignores z.
			float distFromOwnerPosition = Vector2.Distance(absorbable.GetAbsorbableTransform.position, ownerPosition + Vector3.up * 0.5f);
			if(distFromOwnerPosition < 0.6f){
				continue;
			}

			Vector3 vectorToSelf = (ownerPosition - absorbable.GetAbsorbableTransform.position);
			float angle = Vector3.Angle(aimVector, vectorToSelf);
			angle += distFromOwnerPosition * 6f;
			
			if(angle < absorbAngle || absorbable.GetAbsorbablePriority > highestPriorityFound){
				newMainTarget = absorbable;
				absorbAngle = angle;

				highestPriorityFound = absorbable.GetAbsorbablePriority;
			}
		}

		// If no candidate qualifies, the previous main target is kept; only UntargetAbsorbable or
		// AbsorbEnd clears it.
		if(newMainTarget != null){
			if(newMainTarget != mainTarget){
				if(mainTarget != null){
					if(allAbsorbables.ContainsKey(mainTarget)){
						if(allAbsorbables[mainTarget] != null){
							allAbsorbables[mainTarget].OnAbsorbableTarget(false);
						}
					}
				}
				mainTarget = newMainTarget;

				// Indexes allAbsorbables directly; candidates come from its keys, so the chosen
				// target is registered.
				if(allAbsorbables[mainTarget] != null){
					allAbsorbables[mainTarget].OnAbsorbableTarget(true);
				}

				if(mainTarget.GetAbsorbableTransform.CompareTag("Character")){
					mainTarget_characterHandler = mainTarget.GetAbsorbableTransform.GetComponent<CharacterHandler>();
				}else{
					mainTarget_characterHandler = null;
				}

				// Restarts the grow-in of the targeting line.
				newMainTarget_findTime = Time.time;
			}
		}
	}

	/// <summary>
	/// Cursor offset from the head, kept within a square of plus or minus 10 units; only its
	/// direction places the cursor marker.
	/// </summary>
	private Vector3 targetPosition = Vector3.zero;
	private Vector3 currentDirection = Vector3.zero;


	#region Controller
	/// <summary>
	/// Smoothed stick vector, moved at most 0.3 per frame toward the raw axes.
	/// </summary>
	Vector3 axisDelta = Vector3.zero;
	/// <summary>
	/// Below 0.1 of smoothed deflection, the cursor keeps its last direction. Otherwise the cursor
	/// sits one unit from the head along the stick, the targeting transform aims along
	/// currentDirection, and the camera rotates by the aim offset turned 90 degrees and scaled by
	/// 0.35, with follow smoothness lowered to 0.05.
	/// </summary>
	private void HandleAbsorbCursor_Controller()
	{
		axisDelta = Vector3.MoveTowards(axisDelta, new Vector3(RewiredInputAdapter.GetAxis("PullControllerX"), RewiredInputAdapter.GetAxis("PullControllerY")), 0.3f);
		if(axisDelta.magnitude < 0.1f){ return; }

		targetPosition = axisDelta.normalized * 10f;
		cursorMarker.position = ownerPosition + targetPosition.normalized;

		// diff points from the cursor to the owner, so the direction marker faces away from the
		// cursor; e.g. a cursor to the right gives 180 degrees.
		Vector3 diff = ownerPosition - cursorMarker.position;
        float rot_z = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        directionMarker.rotation = Quaternion.Euler(0f, 0f, rot_z);

		currentDirection = (cursorMarker.position - ownerPosition).normalized;
		currentDirection = new Vector3(Mathf.Clamp(currentDirection.x, -1f, 1f), Mathf.Clamp(currentDirection.y, -1f, 1f));
		absorbTargetingTransform.right = currentDirection;

		Vector3 newRotation = new Vector3(
			(ownerPosition.y - cursorMarker.transform.position.y),
			(cursorMarker.transform.position.x - ownerPosition.x)
		);
		CameraZoomer.instance.SetCameraRotation(newRotation * 0.35f);

		proCam.VerticalFollowSmoothness = 0.05f;
		proCam.HorizontalFollowSmoothness = 0.05f;
	}
	#endregion


	#region Mouse&Keyboard
	private bool currentAbsorbInputIsKeyboard = false;

	/// <summary>
	/// Mouse movement raises the acceleration by 5 per unit of movement, capped at 1.5, and moves
	/// targetPosition along the mouse delta in steps of at most acceleration × 1000 × deltaTime.
	/// When one axis exceeds 10, the other axis is pulled toward 0 by the excess, and then both are
	/// clamped; e.g. (12, 6) becomes (12, 4) and then (10, 4).
	/// </summary>
	private void HandleAbsorbCursor_Keyboard()
	{
		Vector3 mouseChange = new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
		cursorAccelerationValue = Mathf.Min(cursorAccelerationValue + mouseChange.magnitude * 5f, 1.5f);
		targetPosition = Vector3.MoveTowards(targetPosition, targetPosition + mouseChange, cursorAccelerationValue * 1000f * Time.deltaTime);

		if(Mathf.Abs(targetPosition.x) > 10f){
			targetPosition = new Vector3(targetPosition.x, Mathf.MoveTowards(targetPosition.y, 0f, Mathf.Abs(targetPosition.x) - 10f));
		}
		if(Mathf.Abs(targetPosition.y) > 10f){
			targetPosition = new Vector3(Mathf.MoveTowards(targetPosition.x, 0f, Mathf.Abs(targetPosition.y) - 10f), targetPosition.y);
		}
		targetPosition = new Vector3(Mathf.Clamp(targetPosition.x, -10f, 10f), Mathf.Clamp(targetPosition.y, -10f, 10f));
		
		cursorMarker.position = ownerPosition + targetPosition.normalized;

		Vector3 diff = ownerPosition - cursorMarker.position;
        float rot_z = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        
        directionMarker.rotation = Quaternion.Euler(0f, 0f, rot_z);

		currentDirection = (cursorMarker.position - ownerPosition).normalized;
		currentDirection = new Vector3(Mathf.Clamp(currentDirection.x, -1f, 1f), Mathf.Clamp(currentDirection.y, -1f, 1f));
		absorbTargetingTransform.right = currentDirection;

		Vector3 newRotation = new Vector3(
			(ownerPosition.y - cursorMarker.transform.position.y),
			(cursorMarker.transform.position.x - ownerPosition.x)
		);
		CameraZoomer.instance.SetCameraRotation(newRotation * 0.35f);

		proCam.VerticalFollowSmoothness = 0.05f;
		proCam.HorizontalFollowSmoothness = 0.05f;
	}
	#endregion


	/// <summary>
	/// Frame countdown that throttles candidate updates while the ability is inactive.
	/// </summary>
	private float blockUpdateFrames;

	/// <summary>
	/// While inactive, this runs on one frame in six: each run sets the counter to 5, and the next
	/// five calls only decrement it. While active it runs every frame. A run prunes candidates,
	/// re-checks the main target, adds newly eligible registered absorbables, drops destroyed
	/// registrations, then tests each candidate for range, locked direction, line of sight and,
	/// when active, the aim cone.
	/// </summary>
	private void UpdateAbsorableTargets()
	{
		int framesToBlock = 5;
		if(blockUpdateFrames > 0f && !isAbsorbActive){
			blockUpdateFrames -= 1f;
			return;
		}
		
		ownerPosition = owner.getGraphicHandler.GetGraphicSocket(CharacterGraphicHandler.CommonSocketNames.Head).getSocketTransform.position;

		blockUpdateFrames = framesToBlock;

		//Potential objects update
		for(int i = 0; i < potentialAbsorbables.Count; i++){
			if(potentialAbsorbables[i].Equals(null)){
				potentialAbsorbables.RemoveAt(i);
				i--;
				continue;
			}

			Transform absorbableTransform = potentialAbsorbables[i].GetAbsorbableTransform;

			if(!absorbableTransform.gameObject.activeInHierarchy){
				if(absorbableTargets.Contains(potentialAbsorbables[i])){
					UntargetAbsorbable(potentialAbsorbables[i]);
				}

				if(allAbsorbables.ContainsKey(potentialAbsorbables[i])){
					if(allAbsorbables[potentialAbsorbables[i]] != null){
						allAbsorbables[potentialAbsorbables[i]].SetTargetIndicator(false);
					}
				}

				if(potentialAbsorbables[i].OnAbsorbableTargetableGraphic != null){
					potentialAbsorbables[i].OnAbsorbableTargetableGraphic.SetActive(false);
				}

				potentialAbsorbables.RemoveAt(i);
				i--;
				continue;
			}

			if(!potentialAbsorbables[i].IsAbsorbEnabled){
				if(absorbableTargets.Contains(potentialAbsorbables[i])){
					UntargetAbsorbable(potentialAbsorbables[i]);
				}

				if(allAbsorbables.ContainsKey(potentialAbsorbables[i])){
					if(allAbsorbables[potentialAbsorbables[i]] != null){
						allAbsorbables[potentialAbsorbables[i]].SetTargetIndicator(false);
					}
				}

				if(potentialAbsorbables[i].OnAbsorbableTargetableGraphic != null){
					potentialAbsorbables[i].OnAbsorbableTargetableGraphic.SetActive(false);
				}

				potentialAbsorbables.RemoveAt(i);
				i--;
				continue;
			}

			float absorbableDist = Vector3.Distance(ownerPosition, absorbableTransform.position);
			float absorbableRadius = Mathf.Max(potentialAbsorbables[i].GetAbsorbableRadius, 0.5f);
			// E.g. absorbRadius 6.5 and an own radius of 0.2, raised to 0.5, allow up to 7.0
			// units.
			if(absorbableDist > absorbRadius + absorbableRadius){
				if(absorbableTargets.Contains(potentialAbsorbables[i])){
					UntargetAbsorbable(potentialAbsorbables[i]);
				}

				if(allAbsorbables.ContainsKey(potentialAbsorbables[i])){
					if(allAbsorbables[potentialAbsorbables[i]] != null){
						allAbsorbables[potentialAbsorbables[i]].SetTargetIndicator(false);
					}
				}

				if(potentialAbsorbables[i].OnAbsorbableTargetableGraphic != null){
					potentialAbsorbables[i].OnAbsorbableTargetableGraphic.SetActive(false);
				}

				potentialAbsorbables.RemoveAt(i);
				i--;
				continue;
			}
		}


		//Targeted absorbables update
		if(mainTarget != null){
			bool updatePassed = false;

			if(mainTarget.IsAbsorbProtected){
				UntargetAbsorbable(mainTarget);
				updatePassed = true;

			}else{
				if(mainTarget == null){
					UntargetAbsorbable(mainTarget);
					return;
				}
				Transform mainTargetTransform = mainTarget.GetAbsorbableTransform;
				if(mainTargetTransform == null){
					UntargetAbsorbable(mainTarget);
					return;
				}

				Vector3 mainTargetPos = mainTargetTransform.position + mainTarget.GetAbsorbableMarkerOffset;

				if(mainTargetTransform != null){
					//Target too far from the cone (angle not large enough + the distance from the point to absorbable is absurd)
					if((180f - Vector3.Angle(absorbTargetingTransform.right, (Vector2)(ownerPosition - (mainTargetPos + mainTargetTransform.up * 0.5f))) > pullAngle) && (Vector3.Distance(ownerPosition, mainTargetPos) > targetingRadius)){
						UntargetAbsorbable(mainTarget);
						updatePassed = true;
					}
					
					//Target direction locked and is out of that direction angle range
					if(!updatePassed){
						if(mainTarget.GetAbsorbableLockedDirection != AbsorbableLockedDirection.None){
							if(Vector3.Angle(GetVectorFromLockDirection(mainTargetTransform, mainTarget.GetAbsorbableLockedDirection), absorbTargetingTransform.transform.position - mainTargetPos) > mainTarget.GetAbsorbableLockedAngle){
								UntargetAbsorbable(mainTarget);
								updatePassed = true;
							}
						}
					}

					//LoS check
					if(!updatePassed){
						Vector3 los_targetPos = absorbTargetingTransform.position;
						// The ray starts at the targeting transform and stops 1.5 units short of
						// the target point, so colliders in that last stretch do not block; a hit
						// on the target's own transform is allowed.
						if(Physics.Raycast(los_targetPos, mainTargetPos - absorbTargetingTransform.position, out hit, (mainTargetPos - absorbTargetingTransform.position).magnitude - 1.5f, pullLosLayers)){
							if(hit.transform != mainTargetTransform){
								rayHitPoint = hit.point;
								UntargetAbsorbable(mainTarget);
								updatePassed = true;
							}
						}
					}
				}
			}
		}

		int destroyedIAbsorbables = 0;
		// Iterates a ToList snapshot. Registered absorbables that are enabled, active and in range
		// join the candidates, while destroyed keys are only counted here.
		foreach(KeyValuePair<IAbsorbable, Effect_Player_AbsorbMarker> absorbable in allAbsorbables.ToList()){
			if(potentialAbsorbables.Contains(absorbable.Key)){
				continue;
			}

			if(absorbable.Key.Equals(null)){
				destroyedIAbsorbables++;
				continue;
			}
			if(!absorbable.Key.IsAbsorbEnabled || !(absorbable.Key.GetAbsorbableTransform.gameObject.activeInHierarchy) || Vector3.Distance(ownerPosition, absorbable.Key.GetAbsorbableTransform.position) >= absorbRadius + Mathf.Max(absorbable.Key.GetAbsorbableRadius, 0.5f)){
				continue;
			}

			potentialAbsorbables.Add(absorbable.Key);
		}

		// Destroyed keys are removed by building a new dictionary without them.
		if(destroyedIAbsorbables > 0){
			Dictionary<IAbsorbable, Effect_Player_AbsorbMarker> cleanedDictionary = new Dictionary<IAbsorbable, Effect_Player_AbsorbMarker>();
			foreach(KeyValuePair<IAbsorbable, Effect_Player_AbsorbMarker> absorbable in allAbsorbables.ToList()){
				if(absorbable.Key.Equals(null)){ continue; }
				cleanedDictionary.Add(absorbable.Key, absorbable.Value);
			}
			allAbsorbables = cleanedDictionary;
		}

		//Update each potential absorbable separately
		foreach(IAbsorbable absorbable in potentialAbsorbables){
			if(absorbableTargets.Contains(absorbable)){
				continue;
			}
			Transform absorbableTransform = absorbable.GetAbsorbableTransform;

			float absorbableDist = Vector3.Distance(ownerPosition, absorbableTransform.position);
			float absorbableRadius = Mathf.Max(absorbable.GetAbsorbableRadius, 0.5f);
			if(absorbableDist > absorbRadius + absorbableRadius){
				allAbsorbables[absorbable].SetTargetIndicator(false);

				if(absorbable.OnAbsorbableTargetableGraphic != null){
					absorbable.OnAbsorbableTargetableGraphic.SetActive(false);
				}

				if(absorbable.OnAbsorbableTargetableGraphic != null){
					absorbable.OnAbsorbableTargetableGraphic.SetActive(false);
				}
				continue;
			}
			Vector3 absorbablePos = absorbableTransform.position + absorbable.GetAbsorbableMarkerOffset;

			// The angle between the locked axis and the vector from the target to the targeting
			// transform must stay within the target's locked angle.
			if(absorbable.GetAbsorbableLockedDirection != AbsorbableLockedDirection.None){
				if(Vector3.Angle(GetVectorFromLockDirection(absorbableTransform, absorbable.GetAbsorbableLockedDirection), absorbTargetingTransform.transform.position - absorbablePos) > absorbable.GetAbsorbableLockedAngle){
					if(allAbsorbables[absorbable] != null){
						allAbsorbables[absorbable].SetTargetIndicator(false);
					}
					if(absorbable.OnAbsorbableTargetableGraphic != null){
						absorbable.OnAbsorbableTargetableGraphic.SetActive(false);
					}
					continue;
				}
			}

			//Since absorb is in range, raycast to see if it's targetable at all (LoS)
			Vector3 los_targetPos = absorbTargetingTransform.position;
			if(Physics.Raycast(los_targetPos, absorbablePos - absorbTargetingTransform.position, out hit, (absorbablePos - absorbTargetingTransform.position).magnitude - 1.5f, pullLosLayers)){
				if(hit.transform != absorbableTransform){
					rayHitPoint = hit.point;

					if(allAbsorbables[absorbable] != null){
						allAbsorbables[absorbable].SetTargetIndicator(false);
					}
					if(absorbable.OnAbsorbableTargetableGraphic != null){
						absorbable.OnAbsorbableTargetableGraphic.SetActive(false);
					}
					continue;
				}
			}
			
			// Reaching here means the candidate is in range, in an allowed direction and in clear
			// line of sight; the indicator shows even while the ability is inactive.
			if(allAbsorbables[absorbable] != null){
				allAbsorbables[absorbable].SetTargetIndicator(true);
			}

			if(absorbable.OnAbsorbableTargetableGraphic != null){
				absorbable.OnAbsorbableTargetableGraphic.SetActive(true);
			}

			//The absorbable is indeed targetable
			//Conditions to be met for it to be actually targeted - player has to be within a cone or be super close
			if(absorbActive){
				//Not in cone and not too close
				if((180f - Vector3.Angle(absorbTargetingTransform.right, (Vector2)(ownerPosition - (absorbablePos + absorbableTransform.up * 0.5f)))) > pullAngle && (Vector3.Distance(ownerPosition, absorbablePos) > targetingRadius)){

					if(absorbableTargets.Contains(absorbable)){
						UntargetAbsorbable(absorbable);
					}
				}else{
					TargetNewAbsorbable(absorbable);
				}
			}
		}


	}

	/// <summary>
	/// Notifies the target, turns off its marker and, if it is registered, removes it from
	/// absorbableTargets. If it was the main target, it is stored with the unscaled time for
	/// mainTarget_easeOfUse before mainTarget is cleared.
	/// </summary>
	private void UntargetAbsorbable(IAbsorbable target)
	{
		target.OnAbsorbTargeted(false);
		if(allAbsorbables.ContainsKey(target)){
			if(allAbsorbables[target] != null){
				allAbsorbables[target].OnAbsorbableTarget(false);
			}
			absorbableTargets.Remove(target);
		}

		if(target == mainTarget){
			if(allAbsorbables.ContainsKey(target)){
				if(allAbsorbables[mainTarget] != null){
					allAbsorbables[mainTarget].OnAbsorbableTarget(false);
				}
			}
			lastMainTarget = mainTarget;
			lastMainTargetTime = Time.unscaledTime;
			mainTarget = null;
		}
	}

	/// <summary>
	/// Appends without a duplicate check; the targeting loop only calls this for absorbables not
	/// yet in absorbableTargets.
	/// </summary>
	private void TargetNewAbsorbable(IAbsorbable newAbsorbable)
	{
		newAbsorbable.OnAbsorbTargeted(true);
		absorbableTargets.Add(newAbsorbable);
	}

	#endregion


	#region Pull handling
	/// <summary>
	/// Sets the flag the coroutine checks after release.
	/// </summary>
	public void OrderFinishAbsorb()
	{
		canEndAbsorb = true;
	}

	/// <summary>
	/// Pulls immediately when there is a main target or one lost within 0.2 s; Pull itself still
	/// requires an active absorb.
	/// </summary>
	public void PullIfPossible()
	{
		if(mainTarget_easeOfUse == null){ return; }
		Pull();
	}

	/// <summary>
	/// Returns at once when inactive, so later calls from the timeout, pause, hit or death handlers
	/// do nothing. Otherwise it blocks new absorbs for 0.3 s, stops the coroutine, unsubscribes the
	/// handlers, plays the end effect, undoes the zoom, camera rotation and smoothness, clears all
	/// targets, hides the targeting visuals, fades the background and fires delegate_onAbsorbMode
	/// with false.
	/// </summary>
	public void AbsorbEnd()
	{
		if(!isAbsorbActive){ return; }

		blockAbsorbUntilTime = Time.time + 0.3f;

		if(absorbHandlerCoroutine != null){
			owner.StopCoroutine(absorbHandlerCoroutine);
			absorbHandlerCoroutine = null;
		}

		owner.getDelegates.delegate_combat_hitTaken -= HitTakenWhileAbsorbing;
		owner.getDelegates.delegate_onDeath -= OnDeathWhileAbsorbing;

		owner.getGraphicHandler.getCharacterEffectsHandler.StopEffectParticles(whileAbsorbingEffectName, true);
		owner.getGraphicHandler.getCharacterEffectsHandler.EffectName("Absorb End");

		if(absorbHandlerCoroutine != null){
			owner.StopCoroutine(absorbHandlerCoroutine);
			absorbHandlerCoroutine = null;
		}

		absorbActive = false;

		if(didAddZoom){
			CameraZoomer.instance.AddZoom(-0.3f, 150f, 1f);
		}

		didAddZoom = false;

		CameraZoomer.instance.ResetCameraRotation();

		proCam.ResetSmoothness();

		if(mainTarget != null){
			if(allAbsorbables.ContainsKey(mainTarget)){
				if(allAbsorbables[mainTarget] != null){
					allAbsorbables[mainTarget].OnAbsorbableTarget(false);}
			}

			mainTarget = null;
		}

		// Resets the targeting transform to a local rotation of 270° about y.
		absorbTargetingTransform.transform.localEulerAngles = (Vector3.up * 270f);

		if(absorbableTargets.Count > 0){
			foreach(IAbsorbable target in absorbableTargets){
				if(target != null && !target.Equals(null)){
					target.OnAbsorbTargeted(false);
					if(allAbsorbables[target] != null){
						allAbsorbables[target].OnAbsorbableTarget(false);
					}
				}
			}
			absorbableTargets.Clear();
		}

		if(absorbTargetingPng != null){
			absorbTargetingPng.SetActive(false);
		}
		if(absorbTargetingPS != null){
			absorbTargetingPS.Stop();
		}
		
		cursorMarker.gameObject.SetActive(false);

		blackholeHandler.Stop(1.5f);

		if(delegate_onAbsorbMode != null){
			delegate_onAbsorbMode.Invoke(false);
		}
	}
	#endregion


    #region Self pull
    private Coroutine pullCharacterRoutine;

    /// <summary>
    /// Any running self pull is stopped before the new one starts, so only one self pull moves the
    /// owner at a time.
    /// </summary>
    public void PullCharacterToPosition(Vector3 pullPosition, bool isPhysical, bool fadeBackIn = true, bool playDashSep = true)
    {
		if(pullCharacterRoutine != null){
			owner.StopCoroutine(pullCharacterRoutine);
        }
		
        pullCharacterRoutine = owner.StartCoroutine(PullCharacterToPositionRoutine(pullPosition, isPhysical, fadeBackIn, playDashSep));
    }

    bool isSelfPulling = false;
    public bool getIsSelfPulling
    {
        get{return isSelfPulling;}
    }
    /// <summary>
    /// Stuns, protects and makes the owner kinematic, blends into Self Pull, and waits the initial
    /// delay. It then fades the dash graphic out, optionally shortens the path at the first
    /// collision, and disables normal movement. Finally it steps the transform each fixed update
    /// until the owner is within 0.1 units or a reform starts.
    /// </summary>
    IEnumerator PullCharacterToPositionRoutine(Vector3 pullPosition, bool isPhysical, bool fadeBackIn, bool playDashSep)
    {
        isSelfPulling = true;

        if (owner.getMovementHandler.currentLadder != null)
        {
            owner.getMovementHandler.currentLadder.StopClimbing();
        }

        owner.Stun();
		owner.SetProtection();
        owner.SetKinematic(true);

        owner.getGraphicHandler.getCharacterEffectsHandler.EffectName("On Self Pull");

        Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.SmoothnessSnap(0.05f, 0.5f);



        // Angle in degrees from the owner to this module's transform, passed to the animator as
        // Dash State.
        float rot_z = Mathf.Atan2(transform.position.y - owner.transform.position.y, transform.position.x - owner.transform.position.x) * Mathf.Rad2Deg;
        owner.getCharacterAnimator.SetFloat("Dash State", rot_z);


		//Character blends smoothly into "Self Pull"
        owner.getCharacterAnimator.CrossFadeInFixedTime("Self Pull", selfPull_blendIntoDashTime);

		owner.SetFacingDirectionInstant(transform.position.x < pullPosition.x);

		owner.getClimbHandler.isClimbing = true;
		// Flattens the destination onto z = 0.
		if(pullPosition.z != 0f){
			pullPosition = new Vector3(pullPosition.x, pullPosition.y);
		}
		// Measured from one unit above the owner's origin; it feeds the animator floats and the
		// final impulse.
		Vector3 dashDirection = (pullPosition - (owner.transform.position + Vector3.up)).normalized;
        owner.getCharacterAnimator.SetFloat("Pull X", dashDirection.x);
        owner.getCharacterAnimator.SetFloat("Pull Y", dashDirection.y);
		
        if(playDashSep){
			selfPull_sep.Play();
		}
        yield return new WaitForSeconds(selfPull_initialPullDelay);

		if(playerDashHandler == null){
			playerDashHandler = owner.getGraphicHandler.GetComponent<CharacterScript_Player_Dash>();
        }
        playerDashHandler.Dash_FadeOut();

        if(isPhysical){
            RaycastHit pullHit;
            // The ray is cast from the owner's origin along dashDirection for the full distance to
            // the destination.
            if(Physics.Raycast(owner.transform.position, dashDirection, out pullHit, Vector3.Distance(owner.transform.position, pullPosition), collisionMask))
            {
                pullPosition = pullHit.point;
            }
        }

        owner.FaceTowardsPoint(pullPosition);

        Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.SmoothnessSnap(0.05f, 0.4f);

        owner.getMovementHandler.ResetCurrentGround();
        owner.getMovementHandler.UnsnapFromPlatform();
        owner.getMovementHandler.enabled = false;



        bool didRefromWhileSelfPulled = false;
        while (true)
        {
            // Speed is 0.1 plus pullSpeed, minus a deceleration that grows linearly over the last
            // decelerationDistance. E.g. with values 25, 3 and 24, the speed is 0.1 + 25 − 0.5 ×
            // 24 = 13.1 at 1.5 units away and 1.1 at arrival.
            float pullSpeedRate = 0.1f + (selfPull_pullSpeed - Mathf.Max(selfPull_decelerationDistance - Vector3.Distance(owner.transform.position, pullPosition), 0f) / selfPull_decelerationDistance * selfPull_decelerationAmount);

            // fixedDeltaTime paired with WaitForFixedUpdate makes each step match the physics
            // rate.
            owner.transform.position = Vector3.MoveTowards(owner.transform.position, pullPosition, pullSpeedRate * Time.fixedDeltaTime);
            if (Vector3.Distance(owner.transform.position, pullPosition) < 0.1f || Character_CustomModule_Player_ReformHandler.instance.getIsReforming)
            {
                break;
            }
            yield return new WaitForFixedUpdate();
        }
        // If a reform interrupted the pull, waits for it to finish and records it, so the impulse
        // and air resets below are skipped.
        while (Character_CustomModule_Player_ReformHandler.instance.getIsReforming)
        {
            didRefromWhileSelfPulled = true;

            yield return null;
        }


        Character_CustomModule_PlayerAttributesHandler.instance.AdjustStamina(9000f, Character_CustomModule_PlayerAttributesHandler.RegenerationDelay.None);
        // With fadeBackIn false, the owner stays kinematic, climbing, stunned and protected when
        // the routine ends.
        if (fadeBackIn)
        {
            playerDashHandler.Dash_FadeIn();

            owner.SetKinematic(false);

            owner.getCombatHandler.UnfreezeRigidbody();

            owner.getClimbHandler.isClimbing = false;

            owner.Stun(0.2f, true, false);
			owner.RemoveProtection();
        }

        owner.getMovementHandler.enabled = true;
        if (!didRefromWhileSelfPulled)
        {
            // After a normal arrival, velocity is zeroed and a 3-unit impulse along the pull
            // direction is applied. In the air, the air point, air time, air dashes, double jump
            // and air cast limit are reset.
            owner.getRigidBody.velocity = Vector3.zero;
            Vector3 addedForce = dashDirection * 3f;
            owner.getRigidBody.AddForce(addedForce, ForceMode.Impulse);

            if (owner.onGround)
            {
                owner.getCharacterAnimator.Play("Land");
            }
            else
            {
                owner.getMovementHandler.ResetEnterAirPoint();

                owner.getMovementHandler.ResetEnterAirTime();
                owner.getDashHandler.ResetAirDashCount();

                Character_CustomModule_PlayerController.instance.ResetDoubleJump();
                Character_CustomModule_PlayerController.instance.ClearAirCastLimit();
            }
        }

        // The handle and flag are cleared only after the owner is restored, so getIsSelfPulling
        // stays true until then.
        pullCharacterRoutine = null;

        isSelfPulling = false;

        // Fall tracking restarts from the arrival height.
        Character_CustomModule_PlayerController.playerCharacter.getMovementHandler.ResetFallStartHeight();
        Character_CustomModule_PlayerController.playerCharacter.getMovementHandler.StopCriticalFallIfActive();
    }
    #endregion
}
