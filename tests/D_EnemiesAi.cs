/*
 * Builds enemies from ScriptableObject assets and components in code, runs the engine loop frame
 * by frame, and asserts how their AI states, intentions, trigger volumes and custom modules
 * behave. Asset, StateOf, Act, When and Bow assemble data; Enemy and Idle assemble characters;
 * World resets the loop and the shared error list. Each fact calls World first and Ok last, so any
 * line logged with an "Error" prefix during the fact fails it. Fields are set by name through
 * SceneLoader.Set, and objects stay inactive until their fields are in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using State = Data_AIBehaviour_State;

/// <summary>
/// xUnit facts for enemy AI; the static helpers are internal so other fixtures (D_EnemiesLate)
/// reuse Idle, Enemy and the data builders.
/// </summary>
public class D_EnemiesAi
{
	/// <summary>
	/// Creates an asset of type T named after the type, then reads fields as name/value pairs:
	/// ("reachRange", 1f) sets reachRange to 1. An odd count makes fields[i + 1] run past the end
	/// and throw.
	/// </summary>
	internal static T Asset<T>(params object[] fields) where T : ScriptableObject
	{
		var a = ScriptableObject.CreateInstance<T>();
		a.name = typeof(T).Name;
		for (int i = 0; i < fields.Length; i += 2) SceneLoader.Set(a, (string)fields[i], fields[i + 1]);
		return a;
	}

	/// <summary>
	/// Wraps one intention in the state's StateIntention entry.
	/// </summary>
	static State.StateIntention Si(Data_AIBehaviour_Intention i) => new State.StateIntention { aiIntention = i };

	/// <summary>
	/// A state whose actions are the given intentions in order; with no arguments it holds an empty
	/// actions array, used here as a state with nothing to run.
	/// </summary>
	internal static State StateOf(params Data_AIBehaviour_Intention[] intentions) => Asset<State>("actions", intentions.Select(Si).ToArray());

	// An enemy as its prefab would be: CharacterHandler, its Data_Character and graphic prefab, AIController.
	internal static CharacterHandler Enemy(float x, State state, Action<Data_Character> data = null, params Type[] extra) => Enemy(new GameObject("Enemy"), x, state, data, extra);

	// The same built into a given object (a prefab root from EngineLoop.CreatePrefab stays unwoken).
	internal static CharacterHandler Enemy(GameObject go, float x, State state, Action<Data_Character> data, params Type[] extra)
	{
		// Defaults first: starting state, a graphic prefab with CharacterGraphicHandler and
		// CharacterEffects, and a default weapon with reach 1.
		var d = ScriptableObject.CreateInstance<Data_Character>();
		d.characterName = "Enemy";
		d.aiStartingState = state;
		var g = EngineLoop.CreatePrefab("Enemy Graphic");
		g.AddComponent<Animator>().Play("Idle"); // the controller's default state
		d.characterGraphicHandlerPrefab = C_Combat.Wire(g.AddComponent<CharacterGraphicHandler>(), g);
		C_Combat.Wire(g.AddComponent<CharacterEffects>(), g);
		d.aiParameters.defaultWeaponMain = Asset<Data_Item_Equipable_Weapon>("reachRange", 1f);
		// The optional callback runs after the defaults, so it can replace them or add components
		// to the graphic prefab before the enemy exists (D12, D13 and D15 do).
		data?.Invoke(d);
		// The object stays inactive while components are added and characterData is set, so their
		// Awake and OnEnable wait for activation at the end with the data in place.
		go.SetActive(false);
		go.layer = LayerMask.NameToLayer("Character");
		go.tag = "Character";
		go.transform.position = new Vector3(x, 1, 0);
		// The fixed component list comes first and any extra types follow AIController, e.g. the
		// mimic component in D10.
		foreach (var t in new[] { typeof(CharacterDelegates), typeof(CharacterEquipmentHandler), typeof(CharacterCombatHandler), typeof(CharacterModifierHandler), typeof(Rigidbody), typeof(CapsuleCollider), typeof(Syncer), typeof(CharacterHandler), typeof(AIController) }.Concat(extra))
			go.AddComponent(t);
		foreach (var c in go.GetComponents<MonoBehaviour>()) C_Combat.Wire(c, go);
		// characterData has to be assigned before activation, or the handler would wake with no
		// data.
		SceneLoader.Set(go.GetComponent<CharacterHandler>(), "characterData", d);
		go.SetActive(true);
		return go.GetComponent<CharacterHandler>();
	}

	/// <summary>
	/// Shared by every fact in this class; the static constructor subscribes once, and World
	/// empties it.
	/// </summary>
	static readonly List<string> errors = new List<string>();
	static D_EnemiesAi() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

	/// <summary>
	/// Clears errors after the reset and build, so only lines logged from here on count toward Ok.
	/// Tagging the player "Character" matches the tag given to enemies.
	/// </summary>
	internal static GameWorld World()
	{
		EngineLoop.Reset();
		var w = GameWorld.Build();
		w.player.tag = "Character";
		errors.Clear();
		return w;
	}

	/// <summary>
	/// An action asset playing the named animator state; a length of -1 is passed on as
	/// solidActionLength when none is given.
	/// </summary>
	internal static Data_Character_Action Act(string state, float length = -1) => Asset<Data_Character_Action>("animationStateName", state, "solidActionLength", length);

	/// <summary>
	/// One condition set holding one condition; f and b go to its floatValue and boolValue.
	/// </summary>
	static State.ConditionsSet[] When(State.ConditionType c, float f = 0, bool b = true)
		=> new[] { new State.ConditionsSet { conditions = new[] { new State.ConditionsSet.Condition { condition = c, floatValue = f, boolValue = b } } } };

	/// <summary>
	/// Checks layer 0's current and next state, so a state still being blended into already counts
	/// as playing.
	/// </summary>
	internal static bool Playing(CharacterHandler c, string state) => c.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName(state) || c.getCharacterAnimator.GetNextAnimatorStateInfo(0).IsName(state);

	/// <summary>
	/// Fails with every collected error line joined by newlines.
	/// </summary>
	internal static void Ok() => Assert.True(errors.Count == 0, string.Join("\n", errors));

	[Fact]
	public void D1_EnemyBrain()
	{
		// The chasing enemy starts at x -5; the trigger at -3 with width 1 spans -3.5 to -2.5 and
		// switches the enemy to alarmed once.
		var w = World();
		var chase = StateOf(Asset<Data_AIBehaviour_Intention_MoveToTarget>("limitMovementTime", false));
		var alarmed = StateOf();
		var e = Enemy(-5, chase);
		var trigger = Volume<Prototype_ChangeState>(-3, 1, "target", e.getAiController, "newState", alarmed, "doOnce", true).gameObject;
		CharacterHandler seen = null;
		// Warm-up frames: the enemy must still be in its starting state, and targetChanged is only
		// watched after it.
		EngineLoop.Run(20);
		Assert.Equal(chase, e.getAiController.getCurrentState);
		e.getAiController.delegate_targetChanged += t => seen = t;
		EngineLoop.Run(200);
		Assert.Equal(w.player, seen);
		Assert.Equal(w.player, e.getAiController.getAiKnowledge.currentTarget);
		// Past -3.5 means the enemy reached the trigger's span while chasing, which is when
		// alarmed takes over and doOnce deactivates the trigger object.
		Assert.True(e.transform.position.x > -3.5f);
		Assert.Equal(alarmed, e.getAiController.getCurrentState);
		Assert.False(trigger.activeSelf);
		Ok();
	}

	// A calm enemy far from the player, running only the given intention.
	internal static CharacterHandler Idle(float x = -10, Action<Data_Character> data = null)
	{
		// Twenty frames let the new enemy wake and settle in its empty state before a fact drives
		// it directly.
		var e = Enemy(x, StateOf(), data);
		EngineLoop.Run(20);
		return e;
	}

	[Fact]
	public void D2_WanderAround()
	{
		World();
		// Probability 1 leaves one speed to pick, so the 0.5 multiplier is certain; the intention
		// ends after 1.5 s in it.
		var wander = Asset<Data_AIBehaviour_Intention_WanderAround>("wanderCheckTimer", 0.2f, "wanderFrequency", 1f, "exitConditions", When(State.ConditionType.TimeInIntentionLarger, 1.5f),
			"randomMovementSpeeds", new[] { new Data_AIBehaviour_Intention_MoveToTarget.RandomMovementSpeed { probability = 1, speedMultiplier = 0.5f } });
		var e = Enemy(-10, StateOf(wander));
		bool over = false;
		EngineLoop.Run(20);
		// Subscribed after warm-up, so only the end of the wander counts.
		e.getAiController.delegate_intentionOver += () => over = true;
		EngineLoop.Run(30);
		Assert.Equal(0.5f, e.getMovementHandler.speedMultipliers["Intention Movement"]);
		Assert.True(e.getAiController.getIsMovingToTargetPoint);
		EngineLoop.Run(100);
		Assert.True(over);
		// Precision 1 compares to one decimal: the enemy must have left -10 by at least about
		// 0.05.
		Assert.NotEqual(-10f, e.transform.position.x, 1);
		Ok();
	}

	[Fact]
	public void D3_ActionIntentions()
	{
		World();
		var e = Idle();
		var ai = e.getAiController;
		var attack = Asset<Data_AIBehaviour_Intention_Attack>("attackData", new Data_AIBehaviour_Intention_Attack.AttackData { attackAction = Act("Slash") });
		// ExecuteIntention starts the attack at once: Slash plays and the AI is taking action with
		// no frame stepped.
		ai.ExecuteIntention(attack);
		Assert.True(Playing(e, "Slash") && ai.isTakingAction);
		EngineLoop.Run(70);
		Assert.Null(ai.getCurrentIntention);

		var done = new List<string>();
		e.getDelegates.delegate_actionExecuted += a => done.Add(a.getAnimationStateName);
		// ActionOptions is a non-public nested type, so it is made by reflection and put into an
		// array of its own element type to fit the repeatedAction field.
		var options = Activator.CreateInstance(typeof(Data_AIBehaviour_Intention_ActionSequence).GetNestedType("ActionOptions", BindingFlags.NonPublic));
		SceneLoader.Set(options, "actions", new[] { Act("Jab", 0.2f) });
		var arr = Array.CreateInstance(options.GetType(), 1);
		arr.SetValue(options, 0);
		ai.ExecuteIntention(Asset<Data_AIBehaviour_Intention_ActionSequence>("firstAction", Act("Open", 0.2f), "lastAction", Act("Close", 0.2f), "repeatedAction", arr));
		EngineLoop.Run(120);
		// Order expected: the first action, three repeats of Jab, then the last action.
		Assert.Equal(new[] { "Open", "Jab", "Jab", "Jab", "Close" }, done);
		Assert.Null(ai.getCurrentIntention);

		// Spin loops until 0.5 s have passed in the intention, after which the enemy returns to
		// Idle.
		ai.ExecuteIntention(Asset<Data_AIBehaviour_Intention_ConditionedAnimationLoop>("playState", "Spin", "exitConditions", When(State.ConditionType.TimeInIntentionLarger, 0.5f)));
		EngineLoop.Run(20);
		Assert.True(Playing(e, "Spin"));
		EngineLoop.Run(30);
		Assert.Null(ai.getCurrentIntention);
		Assert.True(Playing(e, "Idle"));
		Ok();
	}

	[Fact]
	public void D4_MoveIntentions()
	{
		World();
		var e = Idle();
		var ai = e.getAiController;
		var moves = e.getMovementHandler.speedMultipliers;
		// A fixed range of 1.5 to 1.5 makes the distance exact: from -10 the enemy should stop at
		// -10 + 1.5 = -8.5.
		ai.ExecuteIntention(Asset<Data_AIBehaviour_Intention_Move>("distanceRange", new Vector2(1.5f, 1.5f),
			"randomMovementSpeeds", new[] { new Data_AIBehaviour_Intention_MoveToTarget.RandomMovementSpeed { probability = 1, speedMultiplier = 2f } }));
		// The multiplier is applied as soon as the intention starts and is removed once it ends.
		Assert.True(ai.getIsMovingToTargetPoint && moves["Intention Movement"] == 2f);
		EngineLoop.Run(90);
		Assert.Equal(-8.5f, e.transform.position.x, 0);
		Assert.Null(ai.getCurrentIntention);
		Assert.False(moves.ContainsKey("Intention Movement"));

		// The starting point is where the enemy spawned, so it walks back from -8.5 to -10.
		ai.ExecuteIntention(Asset<Data_AIBehaviour_Intention_MoveToStartingPoint>());
		EngineLoop.Run(90);
		Assert.Equal(-10f, e.transform.position.x, 0);
		Ok();
	}

	[Fact]
	public void D4_KeepDistanceJumpLeap()
	{
		var w = World();
		UnityEngine.Random.InitState(1); // the jumps' sideways impulses are random
		var e = Idle();
		var ai = e.getAiController;
		ai.getAiKnowledge.currentTarget = w.player;
		// Keeping 6 units with a stop after 3 s; the assertion expects the enemy to settle at -6
		// from its start at -10.
		ai.ExecuteIntention(Asset<Data_AIBehaviour_Intention_MoveToKeepDistance>("distanceKept", 6f, "stopMovementAfter", new Vector2(3, 3)));
		EngineLoop.Run(170);
		Assert.Equal(-6f, e.transform.position.x, 0);
		EngineLoop.Run(20);
		Assert.Null(ai.getCurrentIntention);

		int jumps = 0;
		float x = e.transform.position.x;
		e.getDelegates.delegate_onJump += () => jumps++;
		// jumpTimes 2 to 2 fixes the count at two; the loop steps up to 600 frames and stops as
		// soon as the intention clears.
		ai.ExecuteIntention(Asset<Data_AIBehaviour_Intention_JumpAround>("jumpTimes", new Vector2(2, 2), "randomDirectionMultiplier", 0.1f, "autoFinishIntention", true));
		for (int i = 0; i < 600 && ai.getCurrentIntention != null; i++) EngineLoop.Step();
		Assert.Equal(2, jumps);
		Assert.NotEqual(x, e.transform.position.x, 1);
		// The leap launches from the jump: on the ground CharacterMovementHandler's rest check puts the body to sleep, dropping the impulse.
		var done = new List<string>();
		e.getDelegates.delegate_actionExecuted += a => done.Add(a.getAnimationStateName);
		ai.ExecuteIntention(Asset<Data_AIBehaviour_Intention_Leap>("action_leap", Act("Leap", 3), "action_land", Act("Land", 0.3f), "launchDelayTime", 0.1f));
		EngineLoop.Run(20);
		// Twenty frames in, the leap has launched: moving toward +x and on the CharacterGhost
		// layer.
		Assert.True(e.getMovementHandler.getRigidbody.velocity.x > 0 && e.gameObject.layer == LayerMask.NameToLayer("CharacterGhost"));
		for (int i = 0; i < 600 && ai.getCurrentIntention != null; i++) EngineLoop.Step();
		Assert.Equal(new[] { "Leap", "Land" }, done);
		// Landing ends the leap on the ground and restores the Character layer.
		Assert.True(e.getMovementHandler.getOnGround && e.gameObject.layer == LayerMask.NameToLayer("Character"));
		// Too far from its target, a leap ends before launching; with no target, a random leap goes ahead.
		var far = Idle();
		far.getAiController.getAiKnowledge.currentTarget = w.player;
		// far starts at -10, so its target lies beyond the 5-unit maximum.
		far.getAiController.ExecuteIntention(Asset<Data_AIBehaviour_Intention_Leap>("action_leap", Act("Leap", 0.5f), "launchDelayTime", 0.1f, "maximumLeapDistance", 5f));
		EngineLoop.Run(20);
		Assert.Null(far.getAiController.getCurrentIntention);
		Assert.Equal(LayerMask.NameToLayer("Character"), far.gameObject.layer);
		far.getAiController.getAiKnowledge.currentTarget = null;
		far.getAiController.ExecuteIntention(Asset<Data_AIBehaviour_Intention_Leap>("leapTarget", Data_AIBehaviour_Intention_Leap.LeapTarget.RandomInFront, "action_leap", Act("Leap", 3)));
		// The random leap begins synchronously: the intention is set and Leap plays without a
		// frame.
		Assert.True(far.getAiController.getCurrentIntention != null && Playing(far, "Leap"));
		Ok();
	}

	[Fact]
	public void D5_MoveToTargetAndNewWeapon()
	{
		var w = World();
		var e = Idle();
		var ai = e.getAiController;
		ai.getAiKnowledge.currentTarget = w.player;
		// With limitMovementTime off, the move ends by reaching the target, not by a timer.
		ai.ExecuteIntention(Asset<Data_AIBehaviour_Intention_MoveToTarget>("limitMovementTime", false,
			"randomMovementSpeeds", new[] { new Data_AIBehaviour_Intention_MoveToTarget.RandomMovementSpeed { probability = 1, speedMultiplier = 1.5f } }));
		Assert.Equal(1.5f, e.getMovementHandler.speedMultipliers["Intention Movement"]);
		for (int i = 0; i < 600 && ai.getCurrentIntention != null; i++) EngineLoop.Step();
		Assert.Null(ai.getCurrentIntention);
		// Stopping within the weapon reach (1 by default) plus 0.2 of x 0.
		Assert.True(Mathf.Abs(e.transform.position.x) < e.getWeaponReachRange + 0.2f);
		Assert.False(e.getMovementHandler.speedMultipliers.ContainsKey("Intention Movement"));

		var sword = Asset<Data_Item_Equipable_Weapon>();
		EngineLoop.Run(5);
		// The new weapon is equipped at once, with no frame stepped.
		ai.ExecuteIntention(Asset<Data_AIBehaviour_Intention_NewWeapon>("newWeapon", sword));
		Assert.Equal(sword, e.getCurrentWeaponEquipped);
		Ok();
	}

	[Fact]
	public void D6_ShiftMovement()
	{
		var w = World();
		// At -5 the enemy shifts toward the player and should end within 0.2 of x 0.
		var e = Idle(-5);
		var ai = e.getAiController;
		ai.getAiKnowledge.currentTarget = w.player;
		var done = new List<string>();
		e.getDelegates.delegate_actionExecuted += a => done.Add(a.getAnimationStateName);
		// The layer before the shift, to check it is restored after the ghost delay.
		int layer = e.gameObject.layer;
		ai.ExecuteIntention(Asset<Data_AIBehaviour_Intention_ShiftMovement>("shiftStartAction", Act("Leap"), "shiftEndAction", Act("Land"), "shiftEndDelayTime", 0f, "ghostLayerDelayTime", 0.2f));
		// By 35 frames the collider is off and the ghost layer applied.
		EngineLoop.Run(35);
		Assert.False(e.getCharacterCollider.enabled);
		Assert.Equal(LayerMask.NameToLayer("CharacterGhost"), e.gameObject.layer);
		EngineLoop.Run(45);
		Assert.True(Mathf.Abs(e.transform.position.x) < 0.2f);
		Assert.Equal(new[] { "Leap", "Land" }, done);
		Assert.True(e.getCharacterCollider.enabled);
		EngineLoop.Run(20);
		Assert.Equal(layer, e.gameObject.layer);
		Ok();
	}

	[Fact]
	public void D7_Rush()
	{
		World();
		// A box 1 wide centred on x -4 and 3 up, spanning -4.5 to -3.5 across the rush path.
		var wall = new GameObject("Wall").AddComponent<BoxCollider>();
		wall.size = new Vector3(1, 4, 4);
		wall.transform.position = new Vector3(-4, 3, 0);
		var e = Idle();
		var shaker = EZCameraShake.CameraShaker.Instance;
		int shakes = shaker.ShakeInstances.Count;
		var done = new List<string>();
		e.getDelegates.delegate_actionExecuted += a => done.Add(a.getAnimationStateName);
		// Read before the rush so the final assertion can check the data's movement speed matches
		// it again afterwards.
		float speed = e.getCharacterData.movementModule.movementSpeed;
		e.getAiController.ExecuteIntention(Asset<Data_AIBehaviour_Intention_Rush>("rushMovementSpeed", 8f, "wallKnockdown", false, "action_bumpWall", Act("Bump", 0.5f)));
		// Steps until the first action fires, at most 200 frames; Bump is expected to be that
		// first action.
		for (int i = 0; i < 200 && done.Count == 0; i++) EngineLoop.Step();
		Assert.Equal(new[] { "Bump" }, done);
		Assert.InRange(e.transform.position.x, -7f, -6f);
		// Hitting the wall adds camera shake instances beyond the count taken before.
		Assert.True(shaker.ShakeInstances.Count > shakes);
		EngineLoop.Run(90);
		Assert.Null(e.getAiController.getCurrentIntention);
		Assert.Equal(speed, e.getCharacterData.movementModule.movementSpeed);
		Ok();
	}

	static void Walk(float direction, int frames)
	{
		// The axis goes back to 0 afterwards, so later frames do not keep the player walking.
		HostInput.SetAxis("MoveDirection", direction);
		EngineLoop.Run(frames);
		HostInput.SetAxis("MoveDirection", 0);
	}

	// A trigger volume as a level holds it: a box collider and the volume component, with its fields set before it wakes.
	static T Volume<T>(float x, float width, params object[] fields) where T : MonoBehaviour
	{
		// Inactive while the collider and fields are set, so the component wakes with them.
		// Example: Volume(-3, 1) spans x -3.5 to -2.5 at height 2.
		var go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		go.layer = LayerMask.NameToLayer("Volume");
		go.transform.position = new Vector3(x, 2, 0);
		var box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(width, 4, 4);
		var v = go.AddComponent<T>();
		for (int i = 0; i < fields.Length; i += 2) SceneLoader.Set(v, (string)fields[i], fields[i + 1]);
		go.SetActive(true);
		return v;
	}

	[Fact]
	public void D8_SleepingEnemyWakes()
	{
		var w = World();
		// The enemy at -6 is put to sleep by the volume at -2, which lists it as affected.
		var e = Enemy(-6, StateOf());
		var volume = Volume<Volume_AI_TogglePractical>(-2, 1, "affectedTargets", new List<AIController> { e.getAiController },
			"sleepIntention", Asset<Data_AIBehaviour_Intention_TogglePractical>("resumeAction", Act("Wake", 0.5f)));
		EngineLoop.Run(30);
		Assert.True(e.getAiController.isSleeping);
		Assert.False(e.getIsPractial);
		Assert.True(e.isProtected);
		Assert.Equal(LayerMask.NameToLayer("CharacterGhost"), e.gameObject.layer);
		// Walking left 40 frames brings the player into the volume's span of -2.5 to -1.5, which
		// wakes the enemy.
		Walk(-1, 40);
		Assert.False(e.getAiController.isSleeping);
		Assert.True(e.getIsPractial && Playing(e, "Wake"));
		// Once used, the volume disables both its component and its collider.
		Assert.False(volume.enabled || volume.GetComponent<BoxCollider>().enabled);
		Ok();
	}

	[Fact]
	public void D9_AiVolumes()
	{
		var w = World();
		var chase = StateOf(Asset<Data_AIBehaviour_Intention_MoveToTarget>("limitMovementTime", false));
		var e = Idle();
		var guard = Enemy(8, StateOf());
		EngineLoop.Run(20);
		// Fresh empty states, distinct from each other, so each assertion can tell which was
		// applied.
		var (alert, calm) = (StateOf(), StateOf());
		Volume<Volume_AI_Action>(-2.5f, 1, "affectedTargets", new List<AIController> { e.getAiController }, "changeState", chase);
		Volume<Volume_AI_TargetAndAct>(-2.5f, 1, "aiCharacters", new List<AIController> { guard.getAiController }, "inState", alert, "outState", calm);
		// The leash spans -8.75 to -8.25; after the player walks back, e is expected to end
		// between -9 and -8.
		Volume<Volume_AI_Leash>(-8.5f, 0.5f, "affectedTargets", new List<AIController> { e.getAiController });
		// Walking left takes the player through x -2.5, where both the action and the
		// target-and-act volumes sit.
		Walk(-1, 40);
		Assert.Equal(chase, e.getAiController.getCurrentState);
		Assert.Equal(w.player, guard.getAiController.getAiKnowledge.currentTarget);
		Assert.True(guard.getAiController.blockAutoTargeting);
		Assert.Equal(alert, guard.getAiController.getCurrentState);
		// Walking right leaves the target-and-act volume, which switches the guard to outState and
		// lifts its auto-targeting block.
		Walk(1, 40);
		Assert.Equal(calm, guard.getAiController.getCurrentState);
		Assert.False(guard.getAiController.blockAutoTargeting);
		Assert.Null(e.getAiController.getAiKnowledge.currentTarget);
		EngineLoop.Run(60);
		Assert.InRange(e.transform.position.x, -9, -8);
		Ok();
	}

	internal static object Row(Type t, params object[] fields)
	{
		// Passing true lets Activator use a non-public constructor; fields are then set as
		// name/value pairs as in Asset.
		var o = Activator.CreateInstance(t, true);
		for (int i = 0; i < fields.Length; i += 2) SceneLoader.Set(o, (string)fields[i], fields[i + 1]);
		return o;
	}

	internal static Array Rows(Type t, params object[] rows)
	{
		// An array typed to the nested row type, so SceneLoader.Set can assign it to a field of
		// that element type.
		var a = Array.CreateInstance(t, rows.Length);
		for (int i = 0; i < rows.Length; i++) a.SetValue(rows[i], i);
		return a;
	}

	/// <summary>
	/// Plays the given state and ends after 0.3 s in the intention.
	/// </summary>
	static Data_AIBehaviour_Intention Bow(string state = "Bow") => Asset<Data_AIBehaviour_Intention_ConditionedAnimationLoop>("playState", state, "exitConditions", When(State.ConditionType.TimeInIntentionLarger, 0.3f));

	[Fact]
	public void D10_ScriptedSequenceAndMimicry()
	{
		World();
		var a = Idle(-10);
		var b = Idle(-8);
		var row = typeof(Gameplay_ScriptedActionSequence).GetNestedType("ExecutionData", BindingFlags.NonPublic);
		var go = new GameObject("Sequence");
		go.SetActive(false);
		var seq = go.AddComponent<Gameplay_ScriptedActionSequence>();
		SceneLoader.Set(seq, "executedIntention", Bow());
		// Two rows: a runs the shared Bow intention, b runs its own Wave override.
		SceneLoader.Set(seq, "executionData", Rows(row, Row(row, "targetCharacter", a), Row(row, "targetCharacter", b, "overrideExecutedIntention", Bow("Wave"))));
		go.SetActive(true);
		// The expected timing: a has not bowed by 115 frames but bows by 125, while b waves only
		// by 245.
		EngineLoop.Run(115);
		Assert.False(Playing(a, "Bow"));
		EngineLoop.Run(10);
		Assert.True(Playing(a, "Bow") && !Playing(b, "Wave"));
		EngineLoop.Run(120);
		Assert.True(Playing(b, "Wave"));

		// The extra type adds the mimic component to the enemy before it wakes.
		var mimic = Enemy(-12, StateOf(), null, typeof(Gameplay_Character_AI_MimicIntentions));
		SceneLoader.Set(mimic.GetComponent<Gameplay_Character_AI_MimicIntentions>(), "mimicTarget", a.getAiController);
		SceneLoader.Set(mimic.GetComponent<Gameplay_Character_AI_MimicIntentions>(), "mimicDelay", 0.5f);
		EngineLoop.Run(60);
		// With a 0.5 s delay, the mimic must not play Salute 20 frames later but must by 35.
		a.getAiController.ExecuteIntention(Bow("Salute"));
		EngineLoop.Run(20);
		Assert.False(Playing(mimic, "Salute"));
		EngineLoop.Run(15);
		Assert.True(Playing(mimic, "Salute"));
		Ok();
	}

	[Fact]
	public void D11_Patrol()
	{
		World();
		var e = Idle(-10);
		var go = new GameObject("Patrol");
		go.SetActive(false);
		var patrol = go.AddComponent<Gameplay_AI_Patrol>();
		SceneLoader.Set(patrol, "characterHandler", e);
		SceneLoader.Set(patrol, "pauseOnPoint", new Vector2(0.5f, 0.5f));
		// Two patrol points at x -12 and -7, at height 1.
		SceneLoader.Set(patrol, "targetPoints", new[] { -12f, -7f }.Select(x => { var t = new GameObject("Point").transform; t.position = new Vector3(x, 1, 0); return t; }).ToArray());
		// One speed with probability 1, so the "Patrol Movement" multiplier is certain to be 0.5.
		patrol.randomMovementSpeeds = new[] { new Gameplay_AI_Patrol.RandomMovementSpeed { probability = 1, speedMultiplier = 0.5f } };
		go.SetActive(true);
		EngineLoop.Run(5);
		Assert.Equal(0.5f, e.getMovementHandler.speedMultipliers["Patrol Movement"]);
		float least = 0;
		// least starts at 0 and keeps the smallest x over 300 frames, showing the enemy reached
		// near -12 and later turned back.
		for (int i = 0; i < 300; i++) { EngineLoop.Step(); least = Mathf.Min(least, e.transform.position.x); }
		Assert.InRange(least, -12f, -11.2f);
		Assert.InRange(e.transform.position.x, -11f, -6.5f);
		Ok();
	}

	[Fact]
	public void D12_TargetSide()
	{
		var w = World();
		Data_AIBehaviour_Intention turn = Bow(), back = Bow(), keep = Bow();
		// Adds the target-side component to the graphic prefab before the enemy is built, so the
		// enemy's graphic carries it.
		var e = Idle(3, d => C_Combat.Wire(d.characterGraphicHandlerPrefab.gameObject.AddComponent<Character_UpdateGraphicTargetSide>(), null));
		var side = e.getGraphicHandler.GetComponent<Character_UpdateGraphicTargetSide>();
		SceneLoader.Set(side, "reverseSideIntentions", new List<Data_AIBehaviour_Intention> { back });
		SceneLoader.Set(side, "cancelChangeSideIntentions", new List<Data_AIBehaviour_Intention> { keep });
		var ai = e.getAiController;
		ai.getAiKnowledge.currentTarget = w.player;
		float Side() => e.getCharacterAnimator.GetFloat("Target Side");
		ai.ExecuteIntention(turn);
		// The enemy at x 3 expects Target Side -1 for a plain intention toward the player.
		Assert.Equal(-1, Side());
		// An intention in the reverse list flips the side to 1.
		ai.ForceExecuteIntention(back);
		Assert.Equal(1, Side());
		// An intention in the cancel list keeps the side at 1 even after a frame.
		ai.ForceExecuteIntention(keep);
		EngineLoop.Step();
		Assert.Equal(1, Side());
		Ok();
	}

	[Fact]
	public void D13_BehaviourModules()
	{
		World();
		var grunt = Idle(-5);
		var far = Idle(-12);
		var panic = StateOf();
		// e sits at -2.15 with a trigger Damage Zone under its graphic prefab and three modules;
		// the nearby-death module is limited to 2 triggers.
		var e = Idle(-2.15f, d => {
			var zone = new GameObject("Damage Zone");
			zone.transform.SetParent(d.characterGraphicHandlerPrefab.transform, false);
			zone.AddComponent<BoxCollider>().isTrigger = true;
			zone.AddComponent<Volume_DamageZone>();
			d.modulePackages.customModules = new Character_CustomModule[] { Asset<Character_CustomModule_SetupDamageZone>(), Asset<Character_CustomModule_SlowNearAiTarget>(),
				Asset<Character_CustomModule_StateOnNearbyDeath>("stateOnTrigger", panic, "triggerCountLimit", 2) };
		});
		// Watching only the far one by its data, the name filter left empty.
		var picky = Idle(-4, Modules(Asset<Character_CustomModule_StateOnNearbyDeath>("stateOnTrigger", panic, "triggeringCharacters", new List<Data_Character> { far.getOriginalData })));
		var calm = e.getAiController.getCurrentState;
		// The setup module has made e the damage zone's owner.
		Assert.Equal(e, SceneLoader.Get(e.getGraphicHandler.GetComponentInChildren<Volume_DamageZone>(), "owner"));
		EngineLoop.Run(100);
		// After 100 frames the slow module's multiplier is expected at 0.5 to one decimal.
		Assert.Equal(0.5f, e.getMovementHandler.speedMultipliers["Slow Near Target"], 1);
		grunt.Kill();
		EngineLoop.Run(5);
		// The grunt's death at -5 moves e into panic, while picky, watching only far's data, stays
		// out of it.
		Assert.Equal(panic, e.getAiController.getCurrentState);
		Assert.NotEqual(panic, picky.getAiController.getCurrentState);
		// Calm again, a second watched death out of reach does not count the earlier one.
		e.getAiController.TransitToState(calm);
		far.Kill();
		EngineLoop.Run(5);
		Assert.Equal(calm, e.getAiController.getCurrentState);
		Ok();
	}

	/// <summary>
	/// Replaces the custom module array on the data; passed as the data callback to Idle and Enemy.
	/// </summary>
	internal static Action<Data_Character> Modules(params Character_CustomModule[] modules) => d => d.modulePackages.customModules = modules;

	[Fact]
	public void D14_PulledEnemy()
	{
		var w = World();
		var e = Idle(-4, Modules(Asset<Character_CustomModule_Flying_OnAbsorbPull>("pullVulnerable_action", Act("Pulled", 0.5f), "appliesPullDirectionToAnim", true)));
		// Facing set instantly, before the pull.
		e.SetFacingDirectionInstant(false);
		e.getAiController.ExecuteIntention(Bow());
		// The global flag count before the pull, to check the pull raises it by exactly one.
		var pulls = SyncHandler.GetGlobalFlagValue("Achievement Count: PullPrey");
		// Absorbing cancels the running Bow intention at once and plays Pulled.
		e.OnAbsorb(w.player, w.player.transform.position + Vector3.up);
		Assert.Null(e.getAiController.getCurrentIntention);
		Assert.True(Playing(e, "Pulled"));
		Assert.Equal(1, e.getCharacterAnimator.GetFloat("Pull Direction"));
		Assert.Equal(pulls + 1, SyncHandler.GetGlobalFlagValue("Achievement Count: PullPrey"));
		EngineLoop.Run(40);
		// Forty frames later the enemy has moved from -4 to about -3 and faces 1.
		Assert.Equal(-3, e.transform.position.x, 1);
		Assert.Equal(1, e.getFacingDirection);

		Ok();
	}

	[Fact]
	public void D15_MiscModules()
	{
		var w = World();
		var e = Idle(-3, Modules(Asset<Character_CustomModule_HyperArmorOnStagger>()));
		// The first stagger leaves no hyper armor; the second grants it.
		e.getCombatHandler.TakeStagger(50, Vector3.right, 1);
		Assert.False(e.hasHyperarmor);
		e.getCombatHandler.TakeStagger(50, Vector3.right, 1);
		Assert.True(e.hasHyperarmor);

		var faller = Enemy(-8, StateOf(), Modules(Asset<Character_CustomModule_KillOnFall>()));
		// Lifted to height 9 so it falls.
		faller.transform.position = new Vector3(-8, 9, 0);
		bool fell = false;
		faller.getDelegates.delegate_fallDamageTaken += f => fell = true;
		EngineLoop.Run(120);
		Assert.True(fell);
		Assert.False(faller.getIsAlive);

		// A player parry within 4 units kills the enemy 0-0.3 s after its release, once the parry's 1 s hit freeze on others ends (the parry pulls the player to the hitter, at -3).
		var (near, far) = (Idle(-6, Modules(Asset<Character_CustomModule_DestroyNearPlayerParry>())), Idle(6, Modules(Asset<Character_CustomModule_DestroyNearPlayerParry>())));
		bool aliveAtRelease = false;
		// Records whether near was still alive at the moment of the parry's release.
		Character_CustomModule_Player_Parry.instance.delegate_onParryRelease += h => aliveAtRelease = near.getIsAlive;
		D_EnemiesMid.ParryHitFrom(w, e);
		EngineLoop.Run(45);
		Assert.True(aliveAtRelease && !near.getIsAlive && far.getIsAlive);

		// On death the listed visual option leaves the graphic for the character's parent and gets the message.
		var helmet = EngineLoop.CreatePrefab("Helmet");
		helmet.AddComponent<Gameplay_SimpleKillable>();
		var knight = Idle(-10, d =>
		{
			var head = new GameObject("Head").transform;
			head.SetParent(d.characterGraphicHandlerPrefab.transform, false);
			// One visual option: the helmet prefab attached under Head, which is index 0 for the
			// unparent module.
			SceneLoader.Set(d.characterGraphicHandlerPrefab, "visualOptions", new[] { new CharacterGraphicHandler.VisualOptions { attachmentTarget = head, visualPrefabs = new[] { helmet } } });
			Modules(Asset<Character_CustomModule_UnparentVisualOption>("unparentIndexes", new[] { 0 }, "messageSent", "Kill"))(d);
		});
		var room = new GameObject("Room").transform;
		// The knight is placed under room so the helmet's new parent can be checked.
		knight.transform.SetParent(room);
		var worn = knight.GetComponentInChildren<Gameplay_SimpleKillable>();
		Transform killedUnder = null;
		worn.onKillEvents.AddListener(() => killedUnder = worn.transform.parent);
		Assert.Equal("Head", worn.transform.parent.name);
		knight.Kill();
		EngineLoop.Step();
		// The kill listener saw room as the helmet's parent, and the helmet is gone after one
		// frame.
		Assert.True(room == killedUnder && worn == null);
		Ok();
	}
}
