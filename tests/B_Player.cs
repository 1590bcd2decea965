/*
 * Plays the player's abilities in a world built from scratch, driving it by fed input lines, held
 * axes and engine steps, then checks positions, flags, delegates and attributes. Every test calls
 * Start to reset the engine loop, build the world and clear the captured errors, and ends by
 * asserting that no error log line was seen. Player and Attributes re-read static instances on
 * each access, so they follow whichever world Start last built. The error list is static and is
 * filled by a log hook that the static constructor installs once for the class.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class B_Player
{
	static readonly List<string> errors = new List<string>();
	/// <summary>
	/// Any log line beginning with "Error" is kept, and each test's final Assert.Empty(errors)
	/// fails on it.
	/// </summary>
	static B_Player() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

	// The game from its start, its input fed as the start feeds it.
	static Host Start()
	{
		// The loop is reset before the world is built; the errors are cleared after, so log lines
		// raised while building are not checked.
		EngineLoop.Reset();
		// The second argument is a callback that ignores whatever it is given.
		var host = new Host(GameWorld.Build(), _ => { });
		errors.Clear();
		return host;
	}

	static CharacterHandler Player => Character_CustomModule_PlayerController.playerCharacter;
	static Character_CustomModule_PlayerAttributesHandler Attributes => Character_CustomModule_PlayerAttributesHandler.instance;

	/// <summary>
	/// Feeds each line to the host in order, one Feed call per line.
	/// </summary>
	static void Feed(Host host, params string[] lines)
	{
		foreach (var l in lines) host.Feed(l);
	}

	[Fact]
	public void B1_PlayerController()
	{
		var host = Start();
		float y = Player.transform.position.y;
		// A Jump line followed by five empty lines must lift the player more than 0.3 above the
		// starting height.
		Feed(host, "Jump", "", "", "", "", "");
		Assert.True(Player.transform.position.y > y + 0.3f);
		// Landing is awaited for at most 200 feeds, so a player that never lands fails the later
		// asserts instead of hanging the test.
		for (int i = 0; i < 200 && !Player.onGround; i++) host.Feed("");
		EngineLoop.Run(60);
		// Opening the inventory must bring up the control panel menu.
		Feed(host, "Inventory", "");
		Assert.True(GUI_ControlPanel.instance.getIsMenuOpen);
		Assert.Same(Player.getGraphicHandler.GetComponent<CharacterScript_Player_Blackhole>(), CharacterScript_Player_Blackhole.instance); // not the menu's preview
		Assert.Empty(errors);
	}

	[Fact]
	public void B1_PlayerDeathDropsVesselAndReloadsCheckpoint()
	{
		var host = Start();
		Attributes.ardor = 7;
		Player.transform.position = new Vector3(5, 1, 0);
		// With 7 ardor carried, the dead vessel must hold 7 plus the normal kill gain, and the
		// player is left with 0.
		Player.Kill();
		host.Feed("");
		Assert.True(SyncHandler.getGeneralData.deadVessel_isActive);
		Assert.Equal(7 + Attributes.getArdorGain_kill_normal, SyncHandler.getGeneralData.deadVessel_ardorAmount);
		Assert.Equal(0, Attributes.ardor);
		// The vessel is dropped where the player died, x 5, checked to one decimal place.
		Assert.Equal(5, SyncHandler.getGeneralData.deadVessel_point.x, 1);
		// The checkpoint reload shows as the level manager starting to move, waited for at most
		// 600 feeds.
		for (int i = 0; i < 600 && !LevelManager.instance.getIsMovingToNewPosition; i++) host.Feed("");
		Assert.True(LevelManager.instance.getIsMovingToNewPosition);
		Assert.Empty(errors);
	}

	[Fact]
	public void B3_Movement()
	{
		var host = Start();
		// The held axis keeps acting through Run; the first 60 steps let the speed settle before
		// 30 steps are measured.
		HostInput.SetAxis("MoveDirection", 1);
		EngineLoop.Run(60);
		float x = Player.transform.position.x;
		EngineLoop.Run(30);
		float run = Player.transform.position.x - x;
		Assert.True(run > 1);
		// A 0.5 multiplier under the key "Test" must halve the distance of the next 30 steps: a
		// 2.4 run becomes about 1.2, compared to one decimal place.
		Player.getMovementHandler.speedMultipliers.Add("Test", 0.5f);
		EngineLoop.Run(30);
		x = Player.transform.position.x;
		EngineLoop.Run(30);
		Assert.Equal(run / 2, Player.transform.position.x - x, 1);
		HostInput.SetAxis("MoveDirection", 0);
		EngineLoop.Run(30);

		// A fall higher than the damaging height hurts on landing.
		Player.transform.position += Vector3.up * 10;
		EngineLoop.Run(5);
		for (int i = 0; i < 300 && !Player.onGround; i++) host.Feed("");
		Assert.True(Player.onGround);
		// Any hit points below the maximum after landing show that the fall damaged the player.
		Assert.True(Player.getCharacterData.currentHitPoints < Player.getCharacterData.maximumHitPoints);

		int jumps = 0;
		Player.getDelegates.delegate_onJump += () => jumps++;
		// A grounded Jump returns true and sets the vertical velocity to exactly jumpPowerGround;
		// a second call in the same frame returns false, and the jump delegate fires only once.
		Assert.True(Player.Jump());
		Assert.Equal(Player.getCharacterData.movementModule.jumpPowerGround, Player.getRigidBody.velocity.y);
		Assert.False(Player.Jump());
		Assert.Equal(1, jumps);

		Assert.Empty(errors);
	}

	[Fact]
	public void B4_Dash()
	{
		var host = Start();
		Attributes.currentStaminaPoints = 100;
		float x = Player.transform.position.x;
		// One fed line holds the move axis and presses Dash; the dash must cover 3 units, to one
		// decimal place, and cost more than 20 of the 100 stamina.
		host.Feed("MoveDirection 1 13 + Dash");
		Assert.True(Player.getIsDashing);
		Assert.Equal(3, Player.transform.position.x - x, 1);
		Assert.True(Attributes.currentStaminaPoints < 80);
		Assert.NotEqual(Vector3.zero, EZCameraShake.CameraShaker.Instance.PositionOffset); // the camera shakes
		// The "Dash" state, played once, ends: so does the dash, and once the stun is over the next one goes.
		for (int i = 0; i < 60 && (Player.getIsDashing || Player.getIsStunned); i++) host.Feed("");
		Assert.False(Player.getIsDashing);
		// Stamina is refilled so that the second dash is not refused for lack of it.
		Attributes.currentStaminaPoints = 100;
		x = Player.transform.position.x;
		host.Feed("MoveDirection 1 13 + Dash");
		Assert.Equal(3, Player.transform.position.x - x, 1);
		Assert.Empty(errors);
	}

	[Fact]
	public void B13_Attributes()
	{
		var host = Start();
		var a = Attributes;
		a.currentStaminaPoints = 100;
		float seen = -1;
		a.delegate_onStaminaChange += (v, max) => seen = v;
		// From 100, a cost of 30 leaves 70, and the change delegate reports the new value.
		Assert.True(a.StaminaCost(30));
		Assert.Equal(70, seen);
		EngineLoop.Run(60);
		// After 60 steps stamina is still 70, so regeneration waits before it starts; 60 more
		// steps bring it above 80.
		Assert.Equal(70, a.currentStaminaPoints);
		EngineLoop.Run(60);
		Assert.True(a.currentStaminaPoints > 80);
		a.currentStaminaPoints = 5;
		// With 5 points left, even a cost of 1 is refused and returns false.
		Assert.False(a.StaminaCost(1));
		Assert.Empty(errors);
	}

	/// <summary>
	/// Builds a box collider centred on the given point on the named layer; the tests read its top
	/// edge as centre y plus half the height.
	/// </summary>
	static BoxCollider Box(string name, Vector3 at, Vector3 size, string layer = "Default")
	{
		var b = new GameObject(name).AddComponent<BoxCollider>();
		b.size = size;
		b.transform.position = at;
		b.gameObject.layer = LayerMask.NameToLayer(layer);
		return b;
	}

	[Fact]
	public void B2_LockPlayerUntilInput()
	{
		var host = Start();
		var go = new GameObject("Tutorial Lock");
		// The object stays inactive until its fields are set, so the component's Awake and
		// OnEnable see the test's values.
		go.SetActive(false);
		var lockUntil = go.AddComponent<Prototype_LockPlayerUntilInput>();
		int fired = 0, delayed = 0;
		var e = new UnityEngine.Events.UnityEvent();
		e.AddListener(() => fired++);
		var d = new UnityEngine.Events.UnityEvent();
		d.AddListener(() => delayed++);
		SceneLoader.Set(lockUntil, "desiredInput", new[] { "Jump" });
		SceneLoader.Set(lockUntil, "eventFired", e);
		SceneLoader.Set(lockUntil, "delayedEvent", d);
		SceneLoader.Set(lockUntil, "delayedEventTime", 0.5f);
		go.SetActive(true);
		host.Feed("");
		// While the lock holds, moving right for a fed line leaves x at 0, to two decimal places.
		host.Feed("MoveDirection 1 30");
		Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput);
		Assert.Equal(0, Player.transform.position.x, 2);
		host.Feed("Jump");
		Assert.False(Character_CustomModule_PlayerController.instance.hardBlockInput);
		// The wanted Jump lifts the hard block and fires the immediate event once; the delayed
		// event, set to 0.5 s, has not fired yet.
		Assert.Equal((1, 0), (fired, delayed));
		EngineLoop.Run(40);
		// Forty steps later the delayed event has fired once.
		Assert.Equal(1, delayed);

		// The waterfall cave's order: the player heals and is stunned for 2 s.
		Player.getCharacterData.currentHitPoints = 50;
		Attributes.breath = 3;
		lockUntil.OrderPlayerToHeal();
		Assert.True(Player.getRegenHandler.getIsRegenActive);
		Assert.True(Player.getIsStunned);
		Assert.Empty(errors);
	}

	[Fact]
	public void B6_LedgeClimb()
	{
		var host = Start();
		// The ledge's top is at 3.25 + 4.5 / 2 = 5.5, the height the player must stand at after
		// climbing.
		var ledge = Box("Ledge", new Vector3(4, 3.25f, 0), new Vector3(2, 4.5f, 10));
		HostInput.SetAxis("MoveDirection", 1);
		host.Feed("Jump");
		// Single engine steps are used here rather than feeds, so the climb is caught on the first
		// frame it starts.
		for (int i = 0; i < 120 && !Player.getIsClimbing; i++) EngineLoop.Step();
		Assert.True(Player.getIsClimbing);
		// Either the next or the current state may be "Climb", depending on whether the transition
		// has finished.
		Assert.True(Player.getCharacterAnimator.GetNextAnimatorStateInfo(0).IsName("Climb") || Player.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Climb"));
		HostInput.SetAxis("MoveDirection", 0);
		EngineLoop.Run(60);
		Assert.False(Player.getIsClimbing);
		Assert.True(Player.onGround);
		Assert.Equal(5.5f, Player.transform.position.y, 2);
		Assert.Empty(errors);
	}

	[Fact]
	public void B7_EdgeDistancer()
	{
		var host = Start();
		// The step's top is at y 3 and it spans x 4 to 6; the enemy at x 5.9 with width 0.5
		// overhangs the right edge.
		Box("Step", new Vector3(5, 2, 0), new Vector3(2, 2, 10));
		var e = C_Combat.Enemy(new Vector3(5.9f, 3, 0), d => { d.modulePackages.edgeDistancerModule = true; d.othersModule.characterWidth = 0.5f; });
		EngineLoop.Run(60);
		var edge = e.GetComponentInChildren<CharacterEdgeDistancerHandler>();
		(bool, bool) Flags() => ((bool)SceneLoader.Get(edge, "isRightOnFloor"), (bool)SceneLoader.Get(edge, "isLeftOnFloor"));
		// Facing the step's edge: the ground ends ahead, not behind.
		Assert.Equal((1, true), (e.getFacingDirection, e.onGround));
		// Flags returns (right, left): standing over the right edge, the right side is off the
		// floor and the left side is on it.
		Assert.Equal((false, true), Flags());
		e.transform.position = new Vector3(10, 1, 0);
		EngineLoop.Run(60);
		// Moved to x 10 on the open ground, both sides are on the floor.
		Assert.Equal((true, true), Flags());
		Assert.Empty(errors);
	}

	[Fact]
	public void B8_PassthroughPlatform()
	{
		var host = Start();
		// The platform's top is at 3.9 + 0.1 = 4, so the player placed at y 4 rests on it.
		var platform = Box("Platform", new Vector3(3, 3.9f, 0), new Vector3(4, 0.2f, 10), "Passthrough Ground");
		Player.transform.position = new Vector3(3, 4, 0);
		EngineLoop.Run(30);
		Assert.True(Player.onGround);
		Assert.Equal(4, Player.transform.position.y, 1);
		// Looking down while jumping drops through: the platform joins the ignored grounds, and
		// the player falls to the main ground at y 1.
		HostInput.SetAxis("LookHeight", -1);
		host.Feed("");
		host.Feed("Jump");
		HostInput.SetAxis("LookHeight", 0);
		Assert.Contains(platform, Player.getPassthroughHandler.getCurrentlyIgnoredGrounds);
		for (int i = 0; i < 120 && Player.transform.position.y > 1.01f; i++) host.Feed("");
		Assert.Equal(1, Player.transform.position.y, 2);

		// Jumping from below climbs onto it.
		EngineLoop.Run(30);
		host.Feed("Jump");
		// The loop waits for a grounded player above 3.5, meaning the upward jump passed through
		// the platform and landed on top at 4.
		for (int i = 0; i < 120 && !(Player.onGround && Player.transform.position.y > 3.5f); i++) host.Feed("");
		Assert.Equal(4, Player.transform.position.y, 1);
		Assert.Empty(errors);
	}

	[Fact]
	public void B9_Reform()
	{
		var host = Start();
		// The pushable enemy stands at x 7 and the unpushable one at x 5; the reform target x 6
		// lies between them.
		var enemy = C_Combat.Enemy(new Vector3(7, 1, 0));
		var unpushable = C_Combat.Enemy(new Vector3(5, 1, 0), d => d.combatModule.canBePushed = false);
		int staggers = 0;
		unpushable.getDelegates.delegate_onStaggerTaken += _ => staggers++;
		EngineLoop.Run(5);
		var reform = Character_CustomModule_Player_ReformHandler.instance;
		var to = new Vector3(6, 1, 0);
		reform.ReformToPoint(to);
		Assert.True(reform.getIsReforming);
		EngineLoop.Run(3);
		// The graphic carrier is hidden while the player reforms.
		Assert.False(Player.getGraphicCarrier.gameObject.activeSelf);
		EngineLoop.Run(30);
		// Thirty steps in, the player is exactly on the target point.
		Assert.Equal(to, Player.transform.position);
		for (int i = 0; i < 300 && reform.getIsReforming; i++) host.Feed("");
		Assert.False(reform.getIsReforming);
		Assert.True(Player.getGraphicCarrier.gameObject.activeSelf);
		// When the reform ends, the graphic is shown again and the pushable enemy is stunned.
		Assert.True(enemy.getIsStunned);
		Assert.Equal(1, staggers); // an enemy that can't be pushed is staggered once
		Assert.Empty(errors);
	}

	[Fact]
	public void B12_Heal()
	{
		var host = Start();
		var d = Player.getCharacterData;
		// Starting from 50 hit points and 3 breath, the heal first spends one breath, leaving 2,
		// while the hit points are still 50 after 35 steps.
		d.currentHitPoints = 50;
		Attributes.breath = 3;
		host.Feed("Heal");
		Assert.True(Player.getRegenHandler.getIsRegenActive);
		EngineLoop.Run(35);
		Assert.Equal(2, Attributes.breath);
		Assert.Equal(50, d.currentHitPoints);
		EngineLoop.Run(200);
		// After 200 more steps the player has regained 45 points, reaching 95, and the
		// regeneration has ended.
		Assert.Equal(95, d.currentHitPoints);
		Assert.False(Player.getRegenHandler.getIsRegenActive);

		// Refused without breath.
		Attributes.breath = 0;
		host.Feed("Heal");
		Assert.False(Player.getRegenHandler.getIsRegenActive);
		Assert.Empty(errors);
	}

	[Fact]
	public void B14_LookHeight()
	{
		var host = Start();
		var cam = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance;
		host.Feed("LookHeight 1 60");
		// Looking up adds a camera offset "Look" of 4 units upward and sets the animator's Look
		// Height to 1; the following empty feed removes that offset.
		Assert.Equal(Vector2.up * 4, cam.CameraOffsets["Look"]);
		Assert.Equal(1, Player.getCharacterAnimator.GetFloat("Look Height"));
		host.Feed("");
		Assert.False(cam.CameraOffsets.ContainsKey("Look"));
		host.Feed("MoveDirection -1 60");
		// Moving left shifts the camera target's x offset to -0.75.
		Assert.Equal(-0.75f, cam.CameraTargets[0].TargetOffset.x, 2);
		Assert.Empty(errors);
	}

	[Fact]
	public void B15_DashGraphics()
	{
		var host = Start();
		var graphic = Player.getGraphicHandler.GetComponent<CharacterScript_Player_Dash>();
		// The low-stamina warning plays after one step at 10 stamina and stops after one step at
		// 100.
		var low = (ParticleSystem)SceneLoader.Get(graphic, "pse_lowStaminaWarning");
		Attributes.currentStaminaPoints = 10;
		EngineLoop.Step();
		Assert.True(low.isPlaying);
		Attributes.currentStaminaPoints = 100;
		EngineLoop.Step();
		Assert.False(low.isPlaying);
		var head = Player.GetGraphicSocket("Head").getSocketTransform.gameObject;
		host.Feed("MoveDirection 1 + Dash");
		// During the dash the player is on the CharacterGhost layer with the head socket hidden,
		// and the poof-out particle plays.
		Assert.Equal("CharacterGhost", LayerMask.LayerToName(Player.gameObject.layer));
		Assert.False(head.activeSelf);
		Assert.True(((ParticleSystem)SceneLoader.Get(graphic, "ps_poof_out")).isPlaying);
		EngineLoop.Run(12);
		// Twelve steps later the player is back on the Character layer.
		Assert.Equal("Character", LayerMask.LayerToName(Player.gameObject.layer));
		// The sockets show again when the dash's animator state ends.
		for (int i = 0; i < 60 && !head.activeSelf; i++) host.Feed("");
		Assert.True(head.activeSelf);
		Assert.True(((ParticleSystem)SceneLoader.Get(graphic, "ps_poof_in")).isPlaying);
		Assert.Empty(errors);
	}

	[Fact]
	public void B10_Absorb()
	{
		var host = Start();
		var absorb = Character_CustomModule_Player_Absorb.instance;
		var go = new GameObject("Pullable");
		go.SetActive(false);
		var pullable = go.AddComponent<Gameplay_SimplePullEvent>();
		int pulled = 0;
		var e = new UnityEngine.Events.UnityEvent();
		e.AddListener(() => pulled++);
		SceneLoader.Set(pullable, "onPullEvent", e);
		go.transform.position = new Vector3(3, 2, 0);
		go.SetActive(true);
		Attributes.currentStaminaPoints = 100;
		var modes = new List<bool>();
		absorb.delegate_onAbsorbMode += modes.Add;

		// Without the talent the ability is refused.
		host.Feed("Pull 1 5");
		// No absorb mode change is reported, so the request was refused.
		Assert.Empty(modes);

		// Once the talent held in the requiredTalent field is acquired, the same input starts the
		// absorb.
		C_Combat.Acquire(absorb, "requiredTalent");
		host.Feed("Pull 1 20");
		Assert.True(absorb.isAbsorbActive);
		Feed(host, "", "", "", "");
		Assert.False(absorb.isAbsorbActive);
		// Releasing the pull fires the pullable's event once and reports the modes true then
		// false; stamina drops from 100 to 70.
		Assert.Equal(1, pulled);
		Assert.Equal(new[] { true, false }, modes);
		Assert.Equal(70, Attributes.currentStaminaPoints, 0);
		Assert.Empty(errors);
	}

	[Fact]
	public void B11_Parry()
	{
		var host = Start();
		// The enemy stands 1.5 units away, in front of the player.
		var enemy = C_Combat.Enemy(new Vector3(1.5f, 1, 0));
		var parry = Character_CustomModule_Player_Parry.instance;
		var seen = new List<string>();
		parry.delegate_onParryStart += c => seen.Add("start " + c.name);
		parry.delegate_onParryRelease += c => seen.Add("release " + c.name);
		EngineLoop.Run(30);
		host.Feed("Parry");
		Assert.True(Player.getCombatHandler.getIsOnParryStance);
		var hit = new HitParameters { hitter = enemy, hitPower = 10, canBeParried = true, isMeleeHit = true };
		Player.getCombatHandler.TakeHit(hit);
		Assert.Equal(new[] { "start Enemy" }, seen);
		// A power-10 hit taken in the parry stance leaves hit points at 100 and freezes both
		// bodies as kinematic.
		Assert.Equal(100, Player.getCharacterData.currentHitPoints);
		Assert.True(Player.getRigidBody.isKinematic && enemy.getRigidBody.isKinematic);
		EngineLoop.Run(20);
		parry.ParryRelease(); // the parry clip's event
		Assert.Equal(new[] { "start Enemy", "release Enemy" }, seen);
		// The release grants 0.75 breath and frees the player's body again.
		Assert.Equal(0.75f, Attributes.breath, 2);
		Assert.False(Player.getRigidBody.isKinematic);

		// A projectile of the enemy's that reaches the player in the stance: taken with the reflect action, then sent back.
		EngineLoop.Run(60);
		// The enemy's projectile starts behind the player at x -1.5 and is launched along +x
		// toward them.
		var shot = C_Combat.Projectile(new Vector3(-1.5f, 1.5f, 0), enemy);
		int reflected = 0;
		parry.delegate_onReflectEnd += () => reflected++;
		host.Feed("Parry");
		shot.LaunchProjectile(new Vector3(12, 0, 0), ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight);
		EngineLoop.Run(10);
		Assert.True(Player.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Parry Reflect"));
		// Reflecting moves the projectile's ownership to the player.
		Assert.Same(Player, shot.owner);
		EngineLoop.Run(60);
		Assert.Equal(1, reflected);
		Assert.Empty(errors);
	}

	[Fact]
	public void B5_Ladder()
	{
		var host = Start();
		var go = new GameObject("Ladder");
		go.SetActive(false);
		go.layer = LayerMask.NameToLayer("Ignore Raycast");
		// The trigger spans y 1 to 7 around its centre at y 4, and its up and down points are
		// placed from it by UpdatePointsPosition.
		go.transform.position = new Vector3(2, 4, 0);
		var box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(1, 6, 1);
		var ladder = go.AddComponent<LadderHandler>();
		foreach (var f in new[] { "upPoint", "downPoint" })
		{
			var t = new GameObject(f).transform;
			t.SetParent(go.transform, false);
			SceneLoader.Set(ladder, f, t);
		}
		foreach (var f in new[] { "AttachSEP_Wall", "DetachSEP_Wall", "AttachSEP_Ladder", "DetachSEP_Ladder" })
			SceneLoader.Set(ladder, f, ScriptableObject.CreateInstance<Profile_SoundEffect>());
		ladder.UpdatePointsPosition();
		go.SetActive(true);
		// The ledge's top is at 7 and it spans x 2.3 to 5, so climbing over ends on it at y 7.
		Box("Ledge", new Vector3(3.65f, 6.5f, 0), new Vector3(2.7f, 1, 10));
		Player.transform.position = new Vector3(1.6f, 1, 0);
		host.Feed("LookHeight 1 30");
		// Holding up beside the ladder attaches the player: the body becomes kinematic and Climb
		// Type is 1.
		Assert.Same(ladder, Player.getMovementHandler.currentLadder);
		Assert.True(Player.getRigidBody.isKinematic);
		Assert.Equal(1, Player.getCharacterAnimator.GetFloat("Climb Type"));

		// Holding up climbs as the climb clip's "Scripted Root Movement" curve drives it (the test plays the clip's part).
		var anim = Player.getCharacterAnimator;
		anim.SetFloat("Scripted Root Movement", 1);
		host.Feed("LookHeight 1 10");
		Assert.True(Player.transform.position.y > 2);

		// Down and Jump let go.
		HostInput.SetAxis("LookHeight", -1);
		host.Feed("");
		host.Feed("Jump");
		HostInput.SetAxis("LookHeight", 0);
		anim.SetFloat("Scripted Root Movement", 0);
		// Looking down while jumping detaches the player from the ladder.
		Assert.Null(Player.getMovementHandler.currentLadder);
		for (int i = 0; i < 120 && !Player.onGround; i++) host.Feed("");
		EngineLoop.Run(30);

		// Reaching the up point climbs over onto the ledge. (Stepping aside first: grabbing within a frame's reach of the
		// ladder's foot ends MoveCharacterToLadder inside StartCoroutine, its handle then stays set and Update stops.)
		host.Feed("MoveDirection -1 15");
		host.Feed("LookHeight 1 30");
		anim.SetFloat("Scripted Root Movement", 1);
		host.Feed("LookHeight 1 60");
		anim.SetFloat("Scripted Root Movement", 0);
		EngineLoop.Run(60);
		Assert.Null(Player.getMovementHandler.currentLadder);
		Assert.True(Player.onGround);
		// The climb-over ends exactly at (2.4, 7, 0), on top of the ledge.
		Assert.Equal(new Vector3(2.4f, 7, 0), Player.transform.position);

		// A dash to a side lets go.
		Player.transform.position = new Vector3(1.6f, 1, 0);
		EngineLoop.Run(30);
		host.Feed("LookHeight 1 30");
		Assert.Same(ladder, Player.getMovementHandler.currentLadder);
		HostInput.SetAxis("MoveDirection", 1);
		host.Feed("");
		host.Feed("Dash");
		HostInput.SetAxis("MoveDirection", 0);
		// A dash to the side detaches the player and frees the body.
		Assert.Null(Player.getMovementHandler.currentLadder);
		Assert.False(Player.getRigidBody.isKinematic);

		// A hit while being moved onto the ladder lets go, and the grounds by the ladder hold again: a jump bumps the ceiling.
		EngineLoop.Run(60);
		// The step's top is at 3 and the ceiling's underside at 5.25, both reaching over the
		// player's x of 1.2.
		Box("Step", new Vector3(1, 2.5f, 0), new Vector3(3, 1, 10));
		Box("Ceiling", new Vector3(0.5f, 5.5f, 0), new Vector3(2, 0.5f, 10));
		Player.transform.position = new Vector3(1.2f, 3, 0);
		EngineLoop.Run(30);
		host.Feed("LookHeight");
		Assert.Same(ladder, Player.getMovementHandler.currentLadder);
		Player.getCombatHandler.TakeHit(new HitParameters { hitter = C_Combat.Enemy(new Vector3(-4, 1, 0)), hitPower = 10, staggerPower = 1 });
		// A staggering hit taken while attaching clears the ladder.
		Assert.Null(Player.getMovementHandler.currentLadder);
		EngineLoop.Run(60);
		Feed(host, "Jump", "", "", "", "", "");
		for (int i = 0; i < 200 && !Player.onGround; i++) host.Feed("");
		// Back on the step's top at 3, so the jump was stopped by the ceiling and the player
		// landed there again.
		Assert.Equal(3, Player.transform.position.y, 1);
		Assert.Empty(errors);
	}

	[Fact]
	public void B16_IdleJointRotator()
	{
		var host = Start();
		// Each joint i gets a rotation of 10 * i + 10 degrees about x: 10 for rightClaw, up to 80
		// for leftWirst.
		var joints = new[] { "rightClaw", "rightShoulderRoll", "rightElbow", "rightWirst", "leftClaw", "leftShoulderRoll", "leftElbow", "leftWirst" };
		var heavy = new CharacterScript_Character_IdleJointRotator.RotationPresetData { preset = CharacterScript_Character_IdleJointRotator.RotationPresets.HeavyRightShoulder, influenceAmount = 0.8f, blendingSpeed = 3 };
		for (int i = 0; i < 8; i++) SceneLoader.Set(heavy, joints[i] + "Rotation", Quaternion.Euler(10 * i + 10, 0, 0));
		// The start's presets hold None; the weapon's preset brings its row.
		SceneLoader.Set(GlobalParameters.instance, "rotationPresetDatas", new[] { GlobalParameters.instance.getRotationPresetDatas[0], heavy });
		var graphic = Player.getGraphicHandler;
		var rotator = graphic.GetComponent<CharacterScript_Character_IdleJointRotator>();
		var inv = PlayerData_Inventory.instance;
		// Equipping a melee weapon that carries the heavy preset makes the graphic copy that row's
		// rotations, influence 0.8 and blending speed 3.
		inv.getEquippedItems.EquipItem(inv.GiveItem(D_EnemiesAi.Asset<Data_Item_Equipable_Weapon_Melee>("rotationPreset", heavy.preset)));
		host.Feed("");
		Quaternion Idle(int i) => ((CharacterGraphicHandler_JointOffset)SceneLoader.Get(rotator, joints[i])).idleQuaternion;
		for (int i = 0; i < 8; i++) Assert.Equal(Quaternion.Euler(10 * i + 10, 0, 0), Idle(i));
		Assert.Equal((0.8f, 3f), ((float)SceneLoader.Get(graphic, "_idleJointInfluenceAmount"), (float)SceneLoader.Get(graphic, "_idleJointBlendingSpeed")));

		// Unequipping the main weapon returns every joint to identity, with influence 0 and
		// blending speed 5.
		inv.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.MainWeapon);
		for (int i = 0; i < 8; i++) Assert.Equal(Quaternion.identity, Idle(i));
		Assert.Equal((0f, 5f), ((float)SceneLoader.Get(graphic, "_idleJointInfluenceAmount"), (float)SceneLoader.Get(graphic, "_idleJointBlendingSpeed")));
		Assert.Empty(errors);
	}
}
