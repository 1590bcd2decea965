/*
 * Covers mid-game enemy scripts. Each test builds a world and spawns enemies whose graphic prefab
 * is extended in a callback with the script under test and its wired fields. The tests then call
 * the script's public methods and check AI state, hitable notes, sockets, particles, positions and
 * health. Set, Socket, Hitable, Effect, Loop and ParryHitFrom are shared builders; Hitable and
 * ParryHitFrom are internal, so other test classes can use them too. Each test ends with Ok(),
 * taken from the statically imported D_EnemiesAi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using static D_EnemiesAi;

public class D_EnemiesMid
{
	/// <summary>
	/// Takes name and value pairs, e.g. ("socketName", name, "socketTransform", t); an odd count
	/// makes fields[i + 1] go out of range. The value is boxed once, so for a struct T the writes
	/// land on that box, which is what is unboxed and returned.
	/// </summary>
	static T Set<T>(T o, params object[] fields)
	{
		object b = o;
		for (int i = 0; i < fields.Length; i += 2) SceneLoader.Set(b, (string)fields[i], fields[i + 1]);
		return (T)b;
	}

	// A graphic socket as the graphic prefab lists it.
	static void Socket(Data_Character d, string name, Vector3 at)
	{
		var t = new GameObject(name).transform;
		// The socket is parented to the graphic prefab and added to its body socket list, so
		// GetGraphicSocket can find it by name.
		t.SetParent(d.characterGraphicHandlerPrefab.transform, false);
		t.localPosition = at;
		d.characterGraphicHandlerPrefab.getBodySockets.Add(Set(new CharacterGraphicHandler.BodySocket(), "socketName", name, "socketTransform", t));
	}

	[Fact]
	public void D16_CharacterLinks()
	{
		World();
		var basePrefab = Enemy(EngineLoop.CreatePrefab("Character Base"), 0, StateOf(), null).gameObject;
		var holder = new GameObject("Spawns").transform;
		var prefab = Enemy(EngineLoop.CreatePrefab("Respawning Enemy"), -6, StateOf(), null, typeof(Gameplay_ReinstantiateOnDeath));
		SceneLoader.Set(prefab, "alwaysCalculate", true); // set up in Awake, so the respawner reads its original data there
		SceneLoader.Set(prefab.GetComponent<Gameplay_ReinstantiateOnDeath>(), "characterBasePrefab", basePrefab);
		var e = Object.Instantiate(prefab.gameObject, holder).GetComponent<CharacterHandler>();
		var data = e.getOriginalData;
		// The enemy is moved one unit left before dying, yet the copy must appear at (-6, 1, 0),
		// its original spawn point.
		e.transform.position += Vector3.left;
		e.Kill();
		// Single requires exactly one other character under the holder: one respawned copy.
		var again = holder.GetComponentsInChildren<CharacterHandler>().Single(c => c != e);
		Assert.Equal(new Vector3(-6, 1, 0), again.transform.position);
		// The copy carries the original data object itself.
		Assert.Equal(data, again.getCharacterData);
		EngineLoop.Run(10);
		Assert.True(again.didInit && again.getIsAlive && again.getOriginalData == data);

		var a = Enemy(-9, StateOf(), null, typeof(Gameplay_Character_LinkHP));
		var b = Idle(-10);
		SceneLoader.Set(a.GetComponent<Gameplay_Character_LinkHP>(), "linkedCharacters", new List<CharacterHandler> { b });
		EngineLoop.Run(140);
		float full = a.getCharacterData.currentHitPoints;
		b.getCharacterData.maximumHitPoints = b.getCharacterData.currentHitPoints = 2 * full; // each keeps its share of its own maximum
		EngineLoop.Run(5);
		a.getCombatHandler.TakeDamage(10);
		// With full = 100, the hit takes a down to 90, 90% of its maximum, and b keeps 90% of its
		// 200, which is 180 = 2 * (full - 10).
		Assert.Equal(2 * (full - 10), b.getCharacterData.currentHitPoints, 3);
		var link = a.GetComponent<Gameplay_Character_LinkHP>();
		link.StopLinking();
		EngineLoop.Run(5);
		a.getCombatHandler.TakeDamage(5);
		// While the link is stopped, a's 5 damage leaves b unchanged.
		Assert.Equal(2 * (full - 10), b.getCharacterData.currentHitPoints, 3);
		link.StartLinking();
		EngineLoop.Run(5);
		a.getCombatHandler.TakeDamage(full);
		// Relinked, damage equal to a's full amount kills b as well.
		Assert.False(b.getIsAlive);

		// The parent gets a "Back" socket two units up, which the rider is parented to.
		var parent = Idle(-4, d => Socket(d, "Back", Vector3.up * 2));
		var rider = Enemy(-5, StateOf(), null, typeof(Gameplay_Character_ParentedCharacter));
		Set(rider.GetComponent<Gameplay_Character_ParentedCharacter>(), "parentCharacter", parent, "socketName", "Back");
		EngineLoop.Run(20);
		Assert.True(rider.transform.parent == parent.GetGraphicSocket("Back").getSocketTransform && rider.transform.IsChildOf(parent.transform));
		Assert.True(Vector3.Distance(rider.transform.position, rider.transform.parent.position) < 0.5f);
		parent.Kill();
		// Killing the parent also kills the rider.
		Assert.False(rider.getIsAlive);
		Ok();
	}

	// The player parries a hit from the given enemy (parry pressed, the enemy's hit lands, the parry clip's release event), as in the game.
	internal static void ParryHitFrom(GameWorld w, CharacterHandler e)
	{
		// Parry is held for one step and then released, so the stance is entered before the hit
		// lands.
		HostInput.SetButton("Parry", true);
		EngineLoop.Step();
		HostInput.SetButton("Parry", false);
		w.player.getCombatHandler.TakeHit(new HitParameters { hitter = e, hitPower = 10, canBeParried = true, isMeleeHit = true });
		EngineLoop.Run(20);
		// The release event the parry clip would fire is called directly.
		Character_CustomModule_Player_Parry.instance.ParryRelease();
	}

	// A hitable point of the graphic prefab: a trigger collider with its notes.
	internal static Gameplay_HitablePoint Hitable(GameObject graphic, List<string> notes)
	{
		var p = new GameObject("Hitable Point");
		p.transform.SetParent(graphic.transform, false);
		p.AddComponent<BoxCollider>().isTrigger = true;
		var h = p.AddComponent<Gameplay_HitablePoint>();
		// The given list object is stored as the point's notes, so a test can compare the same
		// list it passed in.
		h.hitParamsNotes = notes;
		return h;
	}

	[Fact]
	public void D17_Crab()
	{
		var w = World();
		var grab = Asset<Data_AnimationEvent_Special_Grab_Catch>("grabWeaponIndex", -1);
		var claw = Asset<Data_AnimationEvent_Item>();
		var e = Idle(3, d =>
		{
			var g = d.characterGraphicHandlerPrefab.gameObject;
			var crab = g.AddComponent<CharacterScript_Crab>();
			foreach (var side in new[] { "center", "right", "left" })
				SceneLoader.Set(crab, side + "Hitable", Hitable(g, side == "center" ? new List<string> { "Recoil If Right", "Recoil If Left" } : new List<string> { "Recoil" }));
			Set(C_Combat.Wire(crab, g), "grabAttackEventLeft_grab", grab, "grabAttackEventRight_grab", grab, "grabAttackEventLeft_item", claw, "grabAttackEventRight_item", claw);
		});
		var c = e.getGraphicHandler.GetComponent<CharacterScript_Crab>();
		var seen = new List<ScriptableObject>();
		e.getGraphicHandler.delegate_onSpecialEvent += s => seen.Add(s);
		e.getGraphicHandler.delegate_onItemEvent += i => seen.Add(i);
		ParryHitFrom(w, e);
		var left = (Gameplay_HitablePoint)SceneLoader.Get(c, "leftHitable");
		// After the parry, the left point has no notes left, the centre keeps only "Recoil If
		// Right", and the left socket is hidden.
		Assert.Empty(left.hitParamsNotes);
		Assert.Equal(new[] { "Recoil If Right" }, ((Gameplay_HitablePoint)SceneLoader.Get(c, "centerHitable")).hitParamsNotes);
		Assert.Equal(new[] { "Recoil" }, ((Gameplay_HitablePoint)SceneLoader.Get(c, "rightHitable")).hitParamsNotes);
		Assert.False(((Transform)SceneLoader.Get(c, "leftSocket")).gameObject.activeSelf);
		EngineLoop.Run(60);
		c.GrabAttackLeft();
		c.GrabAttackRight();
		EngineLoop.Step();
		// After one step, the claw item event is recorded before the grab special event.
		Assert.Equal(new ScriptableObject[] { claw, grab }, seen);
		Ok();
	}

	[Fact]
	public void D18_EyeThrower()
	{
		World();
		var melee = StateOf();
		var knife = Asset<Data_Item_Equipable_Weapon>("reachRange", 1f);
		var e = Idle(-5, d =>
		{
			var g = d.characterGraphicHandlerPrefab.gameObject;
			// EyeTransform is a private nested type found by reflection, and Rows and Row build
			// the array the script expects.
			var group = typeof(CharacterScript_EyeThrower).GetNestedType("EyeTransform", System.Reflection.BindingFlags.NonPublic);
			var eyes = Enumerable.Range(0, 2).Select(i => { var t = new GameObject("Eye " + i).transform; t.SetParent(g.transform, false); return t; }).ToArray();
			Set(g.AddComponent<CharacterScript_EyeThrower>(), "meleeState", melee, "meleeWeapons", knife, "eyeTransforms",
				Rows(group, Row(group, "transforms", new[] { eyes[0] }), Row(group, "transforms", new[] { eyes[1] })));
		});
		var c = e.getGraphicHandler.GetComponent<CharacterScript_EyeThrower>();
		GameObject Eye(int i) => e.getGraphicHandler.transform.Find("Eye " + i).gameObject;
		c.HideAllEyes();
		c.ShowEye(1);
		c.ShowEye(2);
		// After hiding all eyes and calling ShowEye with 1 and then 2, only the second eye is
		// visible.
		Assert.True(!Eye(0).activeSelf && Eye(1).activeSelf);
		c.GotParried();
		// Getting parried with a partial set of eyes hides them, equips the knife and enters the
		// melee state.
		Assert.False(Eye(0).activeSelf || Eye(1).activeSelf);
		Assert.Equal(knife, e.getCurrentWeaponEquipped);
		Assert.Equal(melee, e.getAiController.getCurrentState);
		c.ShowAllEyes();
		c.GotParried();
		// With all eyes showing, GotParried leaves both visible.
		Assert.True(Eye(0).activeSelf && Eye(1).activeSelf);
		Ok();
	}

	[Fact]
	public void D19_FlowerFoe()
	{
		var w = World();
		var (up, down) = (StateOf(), StateOf());
		var rise = Asset<Data_AIBehaviour_Intention_ConditionedAnimationLoop>("playState", "Rise");
		// OnBurrowBehaviour is a private enum, set from the ints 0, 1 and 2 in the cases below.
		var mode = typeof(CharacterScript_FlowerFoe).GetNestedType("OnBurrowBehaviour", System.Reflection.BindingFlags.NonPublic);
		CharacterScript_FlowerFoe Foe(float x, int behaviour) => Idle(x, d =>
		{
			var g = d.characterGraphicHandlerPrefab.gameObject;
			var dust = new GameObject("Dust").AddComponent<ParticleSystem>();
			dust.transform.SetParent(g.transform, false);
			SceneLoader.Set(g.GetComponent<CharacterEffects>(), "effectsData", new[] { Set(new CharacterEffects.EffectData { playParticle = dust }, "header", "Burrow Start") });
			Set(g.AddComponent<CharacterScript_FlowerFoe>(), "onBurrowBehaviour", Enum.ToObject(mode, behaviour), "unburrowState", up, "burrowState", down,
				"teleportAwayEvent", Asset<Data_AnimationEvent_Special_TeleportToPoint>(), "teleportInIntention", rise);
		}).getGraphicHandler.GetComponent<CharacterScript_FlowerFoe>();

		var follow = Foe(-6, 0);
		var e = follow.GetComponentInParent<CharacterHandler>();
		// Behaviour 0 enters the burrow state, plays the "Burrow Start" dust and hides the UI
		// carrier; unburrowing enters the rise state.
		follow.FlowerFoe_Burrow();
		Assert.Equal(down, e.getAiController.getCurrentState);
		Assert.True(follow.transform.Find("Dust").GetComponent<ParticleSystem>().isPlaying);
		Assert.False(e.getUiCarrier.gameObject.activeSelf);
		follow.FlowerFoe_Unburrow();
		Assert.Equal(up, e.getAiController.getCurrentState);

		var away = Foe(-8, 1);
		var point = new GameObject("Teleport Point").transform;
		point.position = new Vector3(-14, 1, 0);
		SceneLoader.Set(away.GetComponentInParent<CharacterHandler>(), "teleportPoints", new[] { point });
		away.FlowerFoe_Burrow();
		EngineLoop.Step();
		// Behaviour 1 moves the character onto its only teleport point after one step.
		Assert.Equal(point.position, away.GetComponentInParent<CharacterHandler>().transform.position);

		var comeIn = Foe(-4, 2).GetComponentInParent<CharacterHandler>();
		comeIn.getAiController.getAiKnowledge.currentTarget = w.player;
		comeIn.SetFacingDirectionInstant(false);
		comeIn.getGraphicHandler.GetComponent<CharacterScript_FlowerFoe>().FlowerFoe_Burrow();
		EngineLoop.Run(5);
		Assert.True(Playing(comeIn, "Rise"));
		// Behaviour 2, with the player as target and the foe turned to face left, plays "Rise" and
		// ends facing direction 1.
		Assert.Equal(1, comeIn.getFacingDirection);
		Ok();
	}

	/// <summary>
	/// Builds a conditioned animation loop intention that plays the named state, so Playing can
	/// check for it.
	/// </summary>
	static Data_AIBehaviour_Intention Loop(string state) => Asset<Data_AIBehaviour_Intention_ConditionedAnimationLoop>("playState", state);

	// A named effect of the graphic's CharacterEffects, playing a particle of that name.
	static void Effect(Data_Character d, string name)
	{
		var ps = new GameObject(name).AddComponent<ParticleSystem>();
		ps.transform.SetParent(d.characterGraphicHandlerPrefab.transform, false);
		// The effect list is replaced with a one-entry array, so a second call would drop the
		// first effect.
		SceneLoader.Set(d.characterGraphicHandlerPrefab.GetComponent<CharacterEffects>(), "effectsData", new[] { Set(new CharacterEffects.EffectData { playParticle = ps }, "header", name) });
	}

	[Fact]
	public void D20_MasterApprentice()
	{
		var w = World();
		var duel = StateOf();
		var blades = Asset<Data_Item_Equipable_Weapon>("reachRange", 3f);
		var e = Enemy(-6, duel, d =>
		{
			var g = d.characterGraphicHandlerPrefab.gameObject;
			Effect(d, "Flash");
			var weapons = EngineLoop.CreatePrefab("Dancing Weapons");
			weapons.AddComponent<Rigidbody>().useGravity = false;
			var retarget = EngineLoop.CreatePrefab("Retarget");
			retarget.AddComponent<ParticleSystem>();
			var row = typeof(CharacterScript_MasterApprentice).GetNestedType("FlashIntentions", System.Reflection.BindingFlags.NonPublic);
			// Both the action's flash chance and the only row's chance are 1, so a flash that is
			// allowed always picks "Blink".
			Set(C_Combat.Wire(g.AddComponent<CharacterScript_MasterApprentice>(), g), "dancingWeapons_prefab", weapons, "dancingWeapons_retargetPSPrefab", retarget, "dancingWeapons_aiWeapon", blades,
				"dancingWeapons_launchForce", 4f, "dancingWeapons_accelerationSpeed", 2f, "flashChance_action", 1f, "flashState", duel, "dontFlashOnIntention", Asset<Data_AIBehaviour_Intention_Attack>(),
				"flashIntentions", Rows(row, Row(row, "chance", 1f, "intention", Loop("Blink"))), "whileFloatingHit_intention", Loop("Fall"));
		});
		var arena = new GameObject("Arena").transform;
		e.transform.SetParent(arena);
		EngineLoop.Run(20);
		var c = e.getGraphicHandler.GetComponent<CharacterScript_MasterApprentice>();
		c.CreateDancingWeapons();
		var rb = Object.FindObjectsOfType<Rigidbody>().Single(r => r.name.StartsWith("Dancing Weapons"));
		EngineLoop.Step();
		// The dancing weapons are placed under the enemy's parent, the arena, and launched toward
		// +x.
		Assert.True(rb.transform.parent == arena && rb.velocity.x > 0);
		// Creating the weapons also equips the blades on the enemy.
		Assert.Equal(blades, e.getCurrentWeaponEquipped);
		c.StoreDancingWeaponTargetPosition();
		EngineLoop.Run(30);
		Assert.True(rb.transform.position.x > -5);

		// In the duel with no intention running, the flash goes ahead.
		Assert.Null(e.getAiController.getCurrentIntention);
		c.FlashChance();
		EngineLoop.Run(50);
		Assert.True(Playing(e, "Blink"));
		e.getAiController.FinishCurrentIntention();
		EngineLoop.Run(360); // the flash's cooldown

		// With a looping intention other than the attack named in dontFlashOnIntention running,
		// the flash plays its particle and then "Blink".
		e.getAiController.ExecuteIntention(Loop("Cast"));
		c.FlashChance();
		Assert.True(e.getGraphicHandler.transform.Find("Flash").GetComponent<ParticleSystem>().isPlaying);
		EngineLoop.Run(50);
		Assert.True(Playing(e, "Blink"));

		c.ToggleFloatingVulnerabilityOn();
		EngineLoop.Run(5);
		e.getCharacterData.maximumHitPoints = 1000;
		float hp = e.getCharacterData.currentHitPoints;
		e.getCombatHandler.TakeHit(new HitParameters { hitter = w.player, hitPower = 10 });
		Assert.Equal(Vector3.zero, rb.velocity);
		// With the maximum raised to 1000, a power-10 hit while floating removes 290 points and
		// stops the weapons' motion.
		Assert.Equal(hp - 290, e.getCharacterData.currentHitPoints);
		EngineLoop.Run(5);
		Assert.True(Playing(e, "Fall"));
		Ok();
	}

	[Fact]
	public void D21_ShellLurker()
	{
		var w = World();
		var (shut, open, recoil) = (new List<string> { "Deflect" }, new List<string> { "Recoil" }, StateOf());
		var e = Idle(3, d =>
		{
			var g = d.characterGraphicHandlerPrefab.gameObject;
			Set(g.AddComponent<CharacterScript_ShellLurker>(), "hitablePoint", Hitable(g, open), "hitableNotes_inStance", shut, "hitableNotes_outStance", open, "onParryState", recoil);
		});
		var lurker = e.getGraphicHandler.GetComponent<CharacterScript_ShellLurker>();
		var point = e.getGraphicHandler.GetComponentInChildren<Gameplay_HitablePoint>();
		lurker.StanceEnter();
		// StanceEnter switches the point to the in-stance notes; a parry then enters the recoil
		// state and restores the open notes.
		Assert.Equal(shut, point.hitParamsNotes);
		ParryHitFrom(w, e);
		Assert.Equal(recoil, e.getAiController.getCurrentState);
		Assert.Equal(open, point.hitParamsNotes);
		Ok();
	}

	[Fact]
	public void D22_Servants()
	{
		var w = World();
		var dropped = StateOf();
		var e = Idle(-4, d =>
		{
			var g = d.characterGraphicHandlerPrefab.gameObject;
			var hammer = new GameObject("Hammer").AddComponent<Rigidbody>();
			hammer.transform.SetParent(g.transform, false);
			hammer.isKinematic = true;
			// Drop is an action that plays "Drop", and (2, 3, 0) is the force the hammer is thrown
			// with.
			Set(g.AddComponent<CharacterScript_Servant>(), "hammerRigidbody", hammer, "hammerDropState", dropped, "hammerDropAction", Act("Drop", 0.5f),
				"hammerForceOnDestroy", new Vector3(2, 3, 0), "hammerRenderers", new Renderer[] { hammer.gameObject.AddComponent<MeshRenderer>() });
		});
		var rb = e.getGraphicHandler.transform.Find("Hammer").GetComponent<Rigidbody>();
		e.OnAbsorb(w.player, w.player.transform.position + Vector3.up);
		// Absorbing the servant frees the hammer: it is reparented to the effect handler, made
		// non-kinematic, and the servant enters the drop state.
		Assert.True(rb.transform.parent == EffectHandler.instance.transform && !rb.isKinematic);
		Assert.Equal(dropped, e.getAiController.getCurrentState);
		Assert.True(Playing(e, "Drop"));
		EngineLoop.Step();
		// After one step the hammer's x velocity is 2 times the facing direction.
		Assert.Equal(2f * e.getFacingDirection, rb.velocity.x, 1);
		float Stagger() => e.getCharacterAnimator.GetFloat("Stagger State");
		e.getCombatHandler.TakeStagger(50, Vector3.right, 1);
		// A stagger right after the drop leaves Stagger State at 0; the same stagger 60 steps
		// later sets it to 1.
		Assert.Equal(0, Stagger());
		EngineLoop.Run(60);
		e.getCombatHandler.TakeStagger(50, Vector3.right, 1);
		Assert.Equal(1, Stagger());
		Assert.True(e.getIsAlive);
		e.getCombatHandler.TakeDamage(1);
		// After that, a single point of damage kills the servant.
		Assert.False(e.getIsAlive);

		var bomber = Idle(-3, d =>
		{
			var g = d.characterGraphicHandlerPrefab.gameObject;
			Hitable(g, new List<string>());
			Set(C_Combat.Wire(g.AddComponent<CharacterScript_ServantBomber>(), g), "explosionEvent", Asset<Data_AnimationEvent_Area>());
		});
		// The bomber is turned to face left before it is hit.
		bomber.SetFacingDirectionInstant(false);
		EngineLoop.Run(5);
		CombatHandler.HitTarget(bomber.getGraphicHandler.GetComponentInChildren<Gameplay_HitablePoint>(), new HitParameters { hitter = w.player, hitPower = 1 });
		// The hit on its hitable point plays the psOnBackstab particle.
		Assert.True(bomber.getGraphicHandler.transform.Find("psOnBackstab").GetComponent<ParticleSystem>().isPlaying);
		EngineLoop.Run(85);
		Assert.True(bomber.getIsAlive);
		EngineLoop.Run(10);
		// The bomber is still alive 85 steps later and dead within 10 more.
		Assert.False(bomber.getIsAlive);
		Ok();
	}
}
