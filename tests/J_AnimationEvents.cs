/*
 * Tests for the events that animation clips raise on character graphics, props and animators,
 * driven through the game's own handlers. Each test builds a fresh combat world or a bare prop,
 * raises events through a graphic handler or SendMessage, and advances frames with EngineLoop to
 * check the result. Event assets are ScriptableObjects whose private fields are filled by
 * reflection through Asset and SceneLoader.Set. A shared list collects every logged error, and
 * each test except J12 ends by asserting that the list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class J_AnimationEvents
{
	/// <summary>
	/// Static and shared by every test in the class, so World clears it before each test; an error
	/// logged during setup would otherwise fail whichever test asserts it empty.
	/// </summary>
	static readonly List<string> errors = new List<string>();
	/// <summary>
	/// Runs once per type, so the log hook is attached a single time and keeps only lines that
	/// begin with "Error".
	/// </summary>
	static J_AnimationEvents() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

	/// <summary>
	/// Builds the combat world through C_Combat.World with x passed through, then runs three frames
	/// and clears the error list, so only errors from the test body count.
	/// </summary>
	static (GameWorld w, CharacterHandler enemy) World(float x = 2)
	{
		var r = C_Combat.World(x);
		EngineLoop.Run(3);
		errors.Clear();
		return r;
	}

	/// <summary>
	/// Fields come as alternating name/value pairs: ("duration", 0.5f) sets duration to 0.5f. An
	/// odd count makes fields[i + 1] throw, and a non-string name fails the cast.
	/// </summary>
	static T Asset<T>(params object[] fields) where T : ScriptableObject
	{
		var a = ScriptableObject.CreateInstance<T>();
		// The asset is named after its type, so an asset that shows up in a log can be told apart.
		a.name = typeof(T).Name;
		for (int i = 0; i < fields.Length; i += 2) SceneLoader.Set(a, (string)fields[i], fields[i + 1]);
		return a;
	}

	[Fact]
	public void J1_GraphicEventDispatch()
	{
		var (w, e) = World();
		var pg = w.player.getGraphicHandler;
		var item = Asset<Data_AnimationEvent_Item>();
		Data_AnimationEvent_Item got = null;
		int any = 0;
		pg.delegate_onItemEvent += i => got = i;
		pg.delegate_onAnyAnimationEvent += () => any++;
		// On the player's graphic the item event fires at once: the handler, the last-item getter
		// and the any-event counter all update before the call returns.
		pg.Item(item);
		Assert.Same(item, got);
		Assert.Same(item, pg.getLastAE_Item);
		Assert.Equal(1, any);
		var eg = e.getGraphicHandler;
		// This handler clears got, so got still being item after eg.Item shows the enemy's event
		// was only queued; the Step below runs it and nulls got.
		eg.delegate_onItemEvent += i => got = null;
		eg.Item(item);
		Assert.Same(item, got);
		EngineLoop.Step();
		Assert.Null(got);
		float hp = e.getCharacterData.currentHitPoints;
		// Moving the player to (1, 1, 0) with an area offset of (1, 0.5, 0) and radius 1 is
		// expected to reach the enemy, whose hit points must drop.
		w.player.transform.position = new Vector3(1, 1, 0);
		pg.Area(Asset<Data_AnimationEvent_Area>("offset", new Vector3(1, 0.5f, 0), "effectRadius", 1f));
		Assert.True(e.getCharacterData.currentHitPoints < hp);
		Assert.NotNull(pg.GetGraphicSocket("Head").getSocketTransform);
		int destroyed = 0;
		eg.delegate_onGraphicDestroy += () => destroyed++;
		// Killing the enemy must raise its graphic's destroy delegate exactly once.
		e.Kill();
		Assert.Equal(1, destroyed);
		Assert.Empty(errors);
	}

	// An enemy's clip event: queued by its graphic and run in the graphic's LateUpdate.
	static void Clip(CharacterHandler c, Data_AnimationEvent_Special e)
	{
		c.getGraphicHandler.Special(e);
		EngineLoop.Step();
	}

	[Fact]
	public void J2_SpecialEvents()
	{
		var (w, e) = World();
		Clip(e, Asset<Data_AnimationEvent_Special_CharacterGhostLayer>("duration", 0.5f));
		// The ghost layer is applied as soon as the queued event runs, and the 40 frames below
		// must cover its 0.5 duration so the layer returns to Character.
		Assert.Equal(LayerMask.NameToLayer("CharacterGhost"), e.gameObject.layer);
		EngineLoop.Run(40);
		Assert.Equal(LayerMask.NameToLayer("Character"), e.gameObject.layer);
		var fx = ScriptableObject.CreateInstance<Profile_ModifierEffect>();
		Clip(e, Asset<Data_AnimationEvent_Special_GiveModifierEffect>("effect", fx));
		Assert.Contains(e.getModifierHandler.getActiveTimedModifiers, m => m.originalProfile == fx);
		Clip(e, Asset<Data_AnimationEvent_Special_ChangeColliderDimensions>("newRadius", 0.7f, "newHeight", 3f));
		Assert.Equal(0.7f, e.getCharacterCollider.radius);
		Assert.Equal(3f, e.getCharacterCollider.height);
		var act = Asset<Data_Character_Action>("animationStateName", "Slam");
		Clip(e, Asset<Data_AnimationEvent_Special_ExecuteAction>("action", act));
		Assert.Same(act, e.getCurrentCharacterAction);
		Assert.Empty(errors);
	}

	[Fact]
	public void J3_StateAndFacing()
	{
		var (w, e) = World();
		// DurationBasedOn is looked up as a public or non-public nested type and parsed from
		// "FixedValue"; protection must then lapse within 65 frames.
		Clip(e, Asset<Data_AnimationEvent_Special_CombatModifiers>("durationBasedOn", Enum.Parse(typeof(Data_AnimationEvent_Special_CombatModifiers).GetNestedType("DurationBasedOn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public), "FixedValue"), "givesProtection", true));
		Assert.True(e.isProtected);
		EngineLoop.Run(65);
		Assert.False(e.isProtected);
		Clip(e, Asset<Data_AnimationEvent_Special_ToggleRigidbodyKinematic>("setKinematic", true));
		Assert.True(e.getRigidBody.isKinematic);
		// The enemy faces +1 until the player becomes its target. Turning towards that target
		// flips it to -1, the side the player is on.
		e.getAiController.getAiKnowledge.currentTarget = w.player;
		Assert.Equal(1, e.getFacingDirection);
		Clip(e, Asset<Data_AnimationEvent_Special_TurnCharacter>("towardsTarget", true));
		Assert.Equal(-1, e.getFacingDirection);
		var near = new GameObject("Near").transform; near.position = new Vector3(3, 1, 0);
		var far = new GameObject("Far").transform; far.position = new Vector3(9, 1, 0);
		// teleportPoints is a private array set by reflection; of the two points the test expects
		// the enemy to end at the far one, (9, 1, 0).
		SceneLoader.Set(e, "teleportPoints", new[] { near, far });
		e.getGraphicHandler.Special(Asset<Data_AnimationEvent_Special_TeleportToPoint>());
		EngineLoop.Step();
		Assert.Equal(far.position, e.transform.position);
		Clip(e, Asset<Data_AnimationEvent_Special_PlayFlash>());
		Assert.True(e.GetGraphicSocket("Chest").getSocketTransform.GetComponentInChildren<ParticleSystem>().isPlaying); // the unparryable hint
		Assert.Empty(errors);
	}

	[Fact]
	public void J6_GrabSequence()
	{
		var (w, e) = World(1f);
		// The grab is only started after 117 frames have run in a world whose enemy is built with
		// x = 1.
		EngineLoop.Run(117);
		e.FaceTowardsTransform(w.player.transform, true);
		var onGrab = Asset<Data_Character_Action>("animationStateName", "Grab Hold");
		Assert.True(e.ExecuteAction(Asset<Data_Character_Action>("animationStateName", "Grab Attack")));
		// A grabWeaponIndex of -1 and a 1 × 0.5 grab box must catch the player, parent its graphic
		// carrier to the enemy's right hand and switch the enemy to onGrabAction.
		Clip(e, Asset<Data_AnimationEvent_Special_Grab_Catch>("onGrabAction", onGrab, "grabWeaponIndex", -1, "grabSize", new Vector2(1, 0.5f)));
		Assert.Same(w.player, e.getCombatHandler.getCurrentlyGrabbedCharacter);
		Assert.Same(e.GetGraphicSocket("HandRight").getSocketTransform, w.player.getGraphicCarrier.parent);
		Assert.Same(onGrab, e.getCurrentCharacterAction);
		Clip(e, Asset<Data_AnimationEvent_Special_Grab_ChangeSocket>());
		Assert.Same(e.GetGraphicSocket("HandLeft").getSocketTransform, w.player.getGraphicCarrier.parent);
		float hp = w.player.getCharacterData.currentHitPoints;
		Clip(e, Asset<Data_AnimationEvent_Special_Grab_Damage>("damageMultiplier", 2f));
		// With damageMultiplier 2 the player loses twice the enemy's physical attack power,
		// compared to one decimal place.
		Assert.Equal(hp - 2 * e.getCharacterData.getCurrentPhysicalAttackPower, w.player.getCharacterData.currentHitPoints, 1);
		Clip(e, Asset<Data_AnimationEvent_Special_Grab_Release>());
		Assert.Null(e.getCombatHandler.getCurrentlyGrabbedCharacter);
		// Release must clear the grabbed character and leave the player moving at (-5, 3, 0).
		Assert.Equal(new Vector3(-5, 3, 0), w.player.getRigidBody.velocity);
		Assert.Empty(errors);
	}

	[Fact]
	public void J7_DeflectWindows()
	{
		var (w, e) = World();
		var parry = Asset<Data_AnimationEvent_Special_Deflect>("deflectType", Nested("DeflectType", "Parry"));
		Clip(e, parry);
		float hp = e.getCharacterData.currentHitPoints;
		HitParameters Melee() { var h = new HitParameters { hitter = w.player, hitPower = 10, canBeParried = true, isMeleeHit = true }; return h; }
		// This hit lands inside the parry window opened by the clip above, so the enemy's hit
		// points must not change.
		e.getCombatHandler.TakeHit(Melee());
		Assert.Equal(hp, e.getCharacterData.currentHitPoints);
		// After 20 frames the window has closed, and the same 10-power melee hit takes exactly 10
		// hit points.
		EngineLoop.Run(20);
		e.getCombatHandler.TakeHit(Melee());
		Assert.Equal(hp - 10, e.getCharacterData.currentHitPoints, 1);
		Clip(e, Asset<Data_AnimationEvent_Special_Deflect>("deflectType", Nested("DeflectType", "Block"), "blockDirection", Nested("BlockDirection", "BackDirection")));
		Assert.True(e.getCombatHandler.getIsBlocking);
		// A BackDirection block must store the negative of the facing direction: facing 1 gives a
		// blockingDirection of -1.
		Assert.Equal(-e.getFacingDirection, (int)SceneLoader.Get(e.getCombatHandler, "blockingDirection"));
		EngineLoop.Run(15);
		Assert.False(e.getCombatHandler.getIsBlocking);
		// With the extended parry toggle on, a block opened the same way is still active after the
		// same 15 frames that ended the previous one.
		Toggle(true);
		Clip(e, Asset<Data_AnimationEvent_Special_Deflect>("deflectType", Nested("DeflectType", "Block")));
		EngineLoop.Run(15);
		Assert.True(e.getCombatHandler.getIsBlocking);
		// GlobalParameters.instance outlives the test, so the toggle is switched back off before
		// the test ends.
		Toggle(false);
		Assert.Empty(errors);
	}

	static void Toggle(bool extended)
	{
		// The toggles are held as object so the field can be set by reflection. If they are a
		// struct the getter returns a copy, and only the store back into generalToggles makes the
		// change take effect.
		object t = GlobalParameters.instance.getGeneralToggles;
		SceneLoader.Set(t, "ExtendParryTimeframeActive", extended);
		SceneLoader.Set(GlobalParameters.instance, "generalToggles", t);
	}

	/// <summary>
	/// Searches only non-public types nested in Data_AnimationEvent_Special_Deflect. GetNestedType
	/// returns null for a name it cannot find, and Enum.Parse then throws.
	/// </summary>
	static object Nested(string type, string value) => Enum.Parse(typeof(Data_AnimationEvent_Special_Deflect).GetNestedType(type, System.Reflection.BindingFlags.NonPublic), value);

	[Fact]
	public void J10_CustomEventHooks()
	{
		var (w, e) = World();
		var go = new GameObject("Cutscene Prop");
		// The prop stays inactive while its components and private fields are set, so Awake sees
		// the finished setup when it is activated below.
		go.SetActive(false);
		var anim = go.AddComponent<Animator>();
		var ev = go.AddComponent<Animation_CustomEvents>();
		var part = new GameObject("Part").transform;
		part.gameObject.SetActive(false);
		var group = Activator.CreateInstance(typeof(Animation_CustomEvents).GetNestedType("TargetGroup", System.Reflection.BindingFlags.NonPublic));
		SceneLoader.Set(group, "targets", new[] { part });
		var groups = Array.CreateInstance(group.GetType(), 1);
		groups.SetValue(group, 0);
		SceneLoader.Set(ev, "targetGroups", groups);
		int awoke = 0;
		((UnityEngine.Events.UnityEvent)SceneLoader.Get(ev, "onAwakeAction")).AddListener(() => awoke++);
		go.SetActive(true);
		// onAwakeAction must fire exactly once on activation.
		Assert.Equal(1, awoke);
		// The boxing matters: a literal 0 converts to any enum, so SendMessage("…", 0) would bind
		// to the SendMessageOptions overload. The 3 below is not a literal zero and reaches the
		// object overload unaided.
		go.SendMessage("TurnTargetGroupOn", (object)0);
		Assert.True(part.gameObject.activeSelf);
		go.SendMessage("SetNPCStateToValue", 3);
		Assert.Equal(3, anim.GetInteger("State"));
		anim.Play("Idle");
		// Turning back over 0.3 is expected to leave the prop at 180 degrees after 30 frames.
		go.SendMessage("TurnBack", 0.3f);
		EngineLoop.Run(30);
		Assert.Equal(180f, go.transform.localEulerAngles.y, 1);
		go.transform.position = e.transform.position;
		float hp = e.getCharacterData.currentHitPoints;
		var area = Asset<Data_AnimationEvent_Area>("effectRadius", 1.5f);
		// The hit multiplier of 5 lives on the area's hit parameters, set on the object its getter
		// returns.
		SceneLoader.Set(area.getHitParameters, "hitPowerMultiplier", 5f);
		go.SendMessage("Area", area);
		Assert.True(e.getCharacterData.currentHitPoints < hp);
		// Parenting the prop under the enemy's graphic carrier is what the test relies on for
		// DisableCharacter to reach that enemy and deactivate it.
		go.transform.SetParent(e.getGraphicCarrier, false);
		go.SendMessage("DisableCharacter");
		Assert.False(e.gameObject.activeSelf);
		Assert.Empty(errors);
	}

	[Fact]
	public void J12_PropAnimatorHelpers()
	{
		// No combat world is built here; only the engine state is reset.
		EngineLoop.Reset();
		var go = new GameObject("Door");
		go.SetActive(false);
		var anim = go.AddComponent<Animator>();
		var p = go.AddComponent<PlayAnimatorStateByName>();
		SceneLoader.Set(p, "stateToPlay", "Open");
		SceneLoader.Set(p, "setState", true);
		SceneLoader.Set(p, "state", 2);
		SceneLoader.Set(p, "animatorSpeed", 0.5f);
		go.AddComponent<SetRandomVaseArmIdle>();
		// Activating after the fields are set must apply speed 0.5, integer State 2 and the Open
		// state at once, before any frame runs.
		go.SetActive(true);
		Assert.Equal(0.5f, anim.speed);
		Assert.Equal(2, anim.GetInteger("State"));
		Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Open"));
		EngineLoop.Step();
		// The random idle is picked only after a frame has run, and it must be one of 0, 1, 2 or
		// 3.
		Assert.Contains(anim.GetFloat("RandomIdle"), new[] { 0f, 1f, 2f, 3f });
		var sep = new GameObject("Ambient").AddComponent<PlaySEPByRef>();
		// A freshly added PlaySEPByRef must already report itself disabled.
		Assert.False(sep.enabled);
	}

	[Fact]
	public void J11_AnimatorHelpers()
	{
		var (w, e) = World();
		var anim = e.getCharacterAnimator;
		// One second of mono audio at 44100 Hz: 44100 samples.
		var loop = Asset<AB_LoopSound>("loopClip", AudioClip.Create("Hum", 44100, 1, 44100, false), "fadeTime", 0.5f);
		anim.AddBehaviour(loop, "Howl");
		anim.Play("Howl");
		// Update(0) enters the Howl state without advancing time, so the behaviour's enter
		// callback creates and starts a child source named after the clip.
		anim.Update(0);
		var src = e.transform.Find("Loop Source: Hum").GetComponent<AudioSource>();
		Assert.True(src.isPlaying);
		// Spatial blend 1 makes the loop fully 3D.
		Assert.Equal(1f, src.spatialBlend);
		EngineLoop.Run(40);
		// After 40 frames with a 0.5 fade time the volume must read 0.3, to three decimals.
		Assert.Equal(0.3f, src.volume, 3);
		anim.Play("Idle");
		anim.Update(0);
		// Leaving the Howl state must fade the loop to 0 and stop it within 40 frames.
		EngineLoop.Run(40);
		Assert.Equal(0f, src.volume);
		Assert.False(src.isPlaying);

		var go = new GameObject("Prop");
		go.SetActive(false);
		var a = go.AddComponent<Animator>();
		var lamp = new GameObject("Lamp");
		var curve = go.AddComponent<Animation_CurveBaseActivation>();
		var type = typeof(Animation_CurveBaseActivation).GetNestedType("CurveTarget", System.Reflection.BindingFlags.NonPublic);
		var t = Activator.CreateInstance(type);
		SceneLoader.Set(t, "target", lamp);
		SceneLoader.Set(t, "paramName", "Glow");
		// The lamp is switched by the animator float Glow against a threshold of 0.5: it stays off
		// at the default value and comes on at 0.8.
		SceneLoader.Set(t, "threshold", 0.5f);
		var arr = Array.CreateInstance(type, 1);
		arr.SetValue(t, 0);
		SceneLoader.Set(curve, "curveTargets", arr);
		go.AddComponent<Animation_RandomStateSpeed>();
		go.SetActive(true);
		EngineLoop.Run(8);
		Assert.False(lamp.activeSelf);
		a.SetFloat("Glow", 0.8f);
		EngineLoop.Run(8);
		Assert.True(lamp.activeSelf);
		// Animation_RandomStateSpeed must leave the animator speed between 0.75 and 1.25.
		Assert.InRange(a.speed, 0.75f, 1.25f);
		Assert.Empty(errors);
	}

	[Fact]
	public void J9_ControllerRumble()
	{
		var (w, e) = World();
		var pad = Rewired.ReInput.HostConnectJoystick("Pad");
		Clip(e, Asset<Data_AnimationEvent_Special_Misc_ControllerVibration>("vibrationPreset", ControllerVibrationHandler.VibrationPresetEnum.Player_TakeHit));
		// The Player_TakeHit preset must drive motor 0 at 0.8, and the custom event below drives
		// motor 1 at its custom power of 0.5.
		Assert.Equal(0.8f, pad.GetVibration(0));
		Clip(e, Asset<Data_AnimationEvent_Special_Misc_ControllerVibration>("customMotor", 1, "customPower", 0.5f, "customDuration", 1f));
		Assert.Equal(0.5f, pad.GetVibration(1));
		pad.StopVibration();
		// From x = 30 the same preset must produce no vibration, so the enemy's distance is taken
		// into account.
		e.transform.position = new Vector3(30, 1, 0);
		Clip(e, Asset<Data_AnimationEvent_Special_Misc_ControllerVibration>("vibrationPreset", ControllerVibrationHandler.VibrationPresetEnum.Player_TakeHit));
		Assert.Equal(0f, pad.GetVibration(0));
		Assert.Empty(errors);
	}

	static ProjectileHandler ProjectilePrefab()
	{
		// The prefab carries a Rigidbody, a sphere collider of radius 0.1 and a ProjectileHandler,
		// which is returned so it can be assigned as the event's projectile prefab.
		var prefab = EngineLoop.CreatePrefab("Dart");
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<SphereCollider>().radius = 0.1f;
		return prefab.AddComponent<ProjectileHandler>();
	}

	[Fact]
	public void J5_EnemyRangedEvents()
	{
		var (w, e) = World(4);
		var carrier = EffectHandler.instance.getProjectilesCarrier;
		Clip(e, Asset<Data_AnimationEvent_Special_ProjectileBurst>("projectilePrefab", ProjectilePrefab(), "projectileCount", 5, "flightMethod", ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight));
		var shot = carrier.GetComponentsInChildren<ProjectileHandler>();
		Assert.Equal(5, shot.Length);
		// Each of the 5 straight projectiles must belong to the enemy and fly with an x velocity
		// between 5 and 7.
		Assert.All(shot, p => { Assert.Same(e, p.owner); Assert.InRange(p.getRigidbody.velocity.x, 5f, 7f); });
		// Destroying them at once keeps the carrier's later counts starting from zero.
		foreach (var p in shot) Object.DestroyImmediate(p.gameObject);
		e.ExecuteAction(Asset<Data_Character_Action>("animationStateName", "Volley"));
		Clip(e, Asset<Data_AnimationEvent_Special_ProjectileBurst>("projectilePrefab", ProjectilePrefab(), "projectileCount", 1, "launchSequence", true, "launchTimes", 3, "launchInterval", 0.2f, "autoInterrupt", false));
		// A launch sequence of 3 at intervals of 0.2 fires one projectile at once, and the other
		// two follow within 30 frames.
		Assert.Single(carrier.GetComponentsInChildren<ProjectileHandler>());
		EngineLoop.Run(30);
		Assert.Equal(3, carrier.GetComponentsInChildren<ProjectileHandler>().Length);
		Clip(e, Asset<Data_AnimationEvent_Special_SetAiShootTargetPoint>());
		// With no current target the shoot point stays at Vector3.zero.
		Assert.Equal(Vector3.zero, e.getAiController.getAiKnowledge.shootTargetPoint);
		e.getAiController.getAiKnowledge.currentTarget = w.player;
		Clip(e, Asset<Data_AnimationEvent_Special_SetAiShootTargetPoint>());
		// With the player as target the shoot point is the player's position raised by half of its
		// character height.
		Assert.Equal(w.player.transform.position + Vector3.up * w.player.getCharacterData.othersModule.characterHeight / 2, e.getAiController.getAiKnowledge.shootTargetPoint);
		Assert.Empty(errors);
	}

	[Fact]
	public void J4_CreateObjectsAtPoint()
	{
		var (w, e) = World();
		var prefab = EngineLoop.CreatePrefab("Spikes");
		prefab.AddComponent<BoxCollider>().isTrigger = true;
		prefab.AddComponent<Volume_DamageZone>();
		e.getCharacterAnimator.Play("Summon");
		// Update(0) enters the Summon state before the event runs.
		e.getCharacterAnimator.Update(0);
		Clip(e, Asset<Data_AnimationEvent_Special_CreateObjectAtPoint>("point", Enum.Parse(typeof(Data_AnimationEvent_Special_CreateObjectAtPoint).GetNestedType("Point", System.Reflection.BindingFlags.NonPublic), "OwnerPosition"),
			"objectPrefab", prefab, "creationTimes", 3, "creationInterval", 0.2f, "destroyAfterTime", 1f));
		var made = Object.FindObjectsOfType<Volume_DamageZone>();
		// Of the three creations at 0.2 intervals only the first exists at once; all three exist
		// after 26 frames.
		Assert.Single(made);
		EngineLoop.Run(26);
		made = Object.FindObjectsOfType<Volume_DamageZone>();
		Assert.Equal(3, made.Length);
		// Each spike must belong to the enemy, sit at y = 1 to two decimals and be parented to the
		// ground; one of them lies 2 units past the enemy on x.
		Assert.All(made, z => { Assert.Same(e, SceneLoader.Get(z, "owner")); Assert.Equal(1f, z.transform.position.y, 2); Assert.Same(w.ground.transform, z.transform.parent); });
		Assert.Contains(made, z => Mathf.Approximately(z.transform.position.x, e.transform.position.x + 2));
		// With destroyAfterTime 1, all spikes must be gone after 60 more frames.
		EngineLoop.Run(60);
		Assert.Empty(Object.FindObjectsOfType<Volume_DamageZone>());
		Assert.Empty(errors);
	}

	[Fact]
	public void J8_ConsumableEvents()
	{
		var (w, e) = World();
		var g = w.player.getGraphicHandler;
		int hunt = PlayerData_Hunt.instance.getHuntPoints;
		g.Special(Asset<Data_AnimationEvent_Special_Consumable_GainHuntPoints>());
		// Gaining hunt points must add exactly one point.
		Assert.Equal(hunt + 1, PlayerData_Hunt.instance.getHuntPoints);
		float breath = PlayerData_Attributes.instance.getMaximumBreath;
		g.Special(Asset<Data_AnimationEvent_Special_Consumable_ChangeMaxBreath>());
		Assert.Equal(breath + 0.75f, PlayerData_Attributes.instance.getMaximumBreath, 3);
		var prefab = EngineLoop.CreatePrefab("Lure");
		g.Special(Asset<Data_AnimationEvent_Special_Consumable_CreateObject>("objectPrefab", prefab, "creationOffset", new Vector3(2, 1, 0)));
		var lure = GameObject.Find("Lure(Clone)");
		// The creation offset is mirrored by facing: (2, 1, 0) lands at the player's position plus
		// (2 × facing, 1, 0).
		Assert.Equal(w.player.transform.position + new Vector3(2 * w.player.getFacingDirection, 1, 0), lure.transform.position);
		var fx = ScriptableObject.CreateInstance<Profile_ModifierEffect>();
		var give = Asset<Data_AnimationEvent_Special_Consumable_GiveModifierEffect>();
		((Dictionary<Profile_ModifierEffect, float>)SceneLoader.Get(give, "modifierEffects"))[fx] = 10f;
		g.Special(give);
		Assert.Contains(w.player.getModifierHandler.getActiveTimedModifiers, m => m.originalProfile == fx && m.currentDuration == 10f);
		// No consumable is active before ActivateSimple; after it, KillConsumer must kill the
		// player.
		Assert.Null(w.player.getCurrentConsumable);
		g.Special(Asset<Data_AnimationEvent_Special_Consumable_ActivateSimple>());
		g.Special(Asset<Data_AnimationEvent_Special_Consumable_KillConsumer>());
		Assert.False(w.player.getIsAlive);
		Assert.Empty(errors);
	}
}
