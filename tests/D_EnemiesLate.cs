/*
 * Builds scene props, traps and bomber enemies from components in code, then steps the engine loop
 * and asserts how they detonate, respawn, break and toggle. Scene, Child, Set and Rend assemble
 * objects with fields set by name while inactive; BomberPrefab and BomberGraphic assemble the
 * explosive parts; Enemy and Chase assemble characters that chase the player. Each fact calls
 * World first and Ok last, and an "Error" line logged in between fails the fact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class D_EnemiesLate
{
	/// <summary>
	/// A list apart from D_EnemiesAi's, filled by this class's own static constructor; World here
	/// does not retag the player.
	/// </summary>
	static readonly List<string> errors = new List<string>();
	static D_EnemiesLate() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

	static GameWorld World()
	{
		EngineLoop.Reset();
		var w = GameWorld.Build();
		errors.Clear();
		return w;
	}

	static void Ok() => Assert.True(errors.Count == 0, string.Join("\n", errors));

	// A scene object built inactive, its fields set as the scene holds them, then enabled.
	static GameObject Scene(string name, Vector3 at, Action<GameObject> setup, params Type[] components)
	{
		// setup runs after every component is added and before activation, so components wake with
		// their fields set.
		var go = new GameObject(name);
		go.SetActive(false);
		go.transform.position = at;
		foreach (var t in components) go.AddComponent(t);
		setup(go);
		go.SetActive(true);
		return go;
	}

	static Trap_SpikeTrap Spikes(Vector3 at, string mode)
	{
		// The damage zone is its own trigger object at the same spot, handed to the trap below.
		var zone = Scene("Spikes Damage", at, z => z.GetComponent<Collider>().isTrigger = true, typeof(BoxCollider), typeof(Volume_DamageZone)).GetComponent<Volume_DamageZone>();
		return Scene("Spike Trap", at, g =>
		{
			g.GetComponent<BoxCollider>().isTrigger = true;
			var t = g.GetComponent<Trap_SpikeTrap>();
			SceneLoader.Set(t, "damageZone", zone);
			// ActivationMode is a non-public nested enum, so the mode is parsed by name, e.g.
			// "Automatic" or "Trigger".
			var mt = typeof(Trap_SpikeTrap).GetNestedType("ActivationMode", BindingFlags.NonPublic);
			SceneLoader.Set(t, "activationMode", Enum.Parse(mt, mode));
		}, typeof(Animator), typeof(BoxCollider), typeof(Trap_SpikeTrap)).GetComponent<Trap_SpikeTrap>();
	}

	/// <summary>
	/// Reads the trap's animator bool "trapActivated".
	/// </summary>
	static bool On(Component c) => c.GetComponent<Animator>().GetBool("trapActivated");

	/// <summary>
	/// Hit parameters carrying only a hit power.
	/// </summary>
	static HitParameters Hit(float power) => new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, power));

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		// Passing false keeps the child's local transform, so it starts at the parent's origin.
		var go = new GameObject(name, components);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	/// <summary>
	/// Sets name/value pairs and returns the object, so it can be used inline in field lists.
	/// </summary>
	static T Set<T>(T o, params object[] fields) where T : Object
	{
		for (int i = 0; i < fields.Length; i += 2) SceneLoader.Set(o, (string)fields[i], fields[i + 1]);
		return o;
	}

	static Renderer Rend(GameObject parent, string name, string property)
	{
		// A mesh renderer child with its own material; the named color property is set to white.
		var r = Child(parent, name, typeof(MeshRenderer)).GetComponent<Renderer>();
		r.sharedMaterial = new Material((Shader)null);
		r.sharedMaterial.SetColor(property, Color.white);
		return r;
	}

	// The buried bomber prefab (or a part of one, g): a trigger head with a glow, a light, and sliced body parts that fly off on explosion.
	static GameObject BomberPrefab(GameObject g = null)
	{
		// When a part g is given, the bomber is built into it; otherwise into a new prefab root.
		g ??= EngineLoop.CreatePrefab("Buried Bomber");
		g.AddComponent<SphereCollider>().isTrigger = true;
		g.AddComponent<Rigidbody>();
		g.AddComponent<Animator>();
		var part = Child(g, "Sliced Part", typeof(Rigidbody), typeof(BoxCollider));
		// The sliced part starts kinematic with its collider off; the facts expect it released
		// after an explosion.
		part.GetComponent<Rigidbody>().isKinematic = true;
		part.GetComponent<Collider>().enabled = false;
		var light = Child(g, "Glow Light", typeof(Light)).GetComponent<Light>();
		// Intensity 2 is the top of the range D24 accepts while the bomb glows.
		light.intensity = 2;
		Set(g.AddComponent<Gameplay_Prop_BuriedBomber>(), "explosionAreaEvent", ScriptableObject.CreateInstance<Data_AnimationEvent_Area>(), "headBase", Rend(g, "Head Base", "_EmissionColor").transform,
			"glowPngRenderer", Rend(g, "Glow", "_TintColor"), "glowLight", light, "slicedBodyParts", new[] { part.transform }, "slicedBodyRenderers", new[] { Rend(part, "Mesh", "_EmissiveStrength") },
			"psOnDeath", Child(g, "Death Particles", typeof(ParticleSystem)).GetComponent<ParticleSystem>(), "absorbableTransform", g.transform, "absorbableRenderer", g.transform.Find("Head Base").GetComponent<Renderer>());
		return g;
	}

	// An enemy as its prefab would be (as D_EnemiesAi builds it): CharacterHandler, its Data_Character and graphic prefab, AIController; placed facing the player.
	static CharacterHandler Enemy(float x, Data_AIBehaviour_State state, GameObject graphic)
	{
		var d = ScriptableObject.CreateInstance<Data_Character>();
		d.characterName = "Enemy";
		d.aiStartingState = state;
		graphic.AddComponent<Animator>().Play("Idle");
		d.characterGraphicHandlerPrefab = C_Combat.Wire(graphic.AddComponent<CharacterGraphicHandler>(), graphic);
		C_Combat.Wire(graphic.AddComponent<CharacterEffects>(), graphic);
		d.aiParameters.defaultWeaponMain = Set(ScriptableObject.CreateInstance<Data_Item_Equipable_Weapon>(), "reachRange", 1f);
		return Scene("Enemy", new Vector3(x, 1, 0), go =>
		{
			go.layer = LayerMask.NameToLayer("Character");
			go.tag = "Character";
			foreach (var c in go.GetComponents<MonoBehaviour>()) C_Combat.Wire(c, go);
			SceneLoader.Set(go.GetComponent<CharacterHandler>(), "characterData", d);
			// startingFacingDirection is private, so it is set by reflection: -1 when x > 0, else
			// 1, facing toward x 0; at x 0.9 it is -1.
			var facing = typeof(CharacterHandler).GetField("startingFacingDirection", BindingFlags.Instance | BindingFlags.NonPublic);
			facing.SetValue(go.GetComponent<CharacterHandler>(), Enum.ToObject(facing.FieldType, x > 0 ? -1 : 1));
		}, typeof(CharacterDelegates), typeof(CharacterEquipmentHandler), typeof(CharacterCombatHandler), typeof(CharacterModifierHandler), typeof(Rigidbody), typeof(CapsuleCollider),
			typeof(Syncer), typeof(CharacterHandler), typeof(AIController)).GetComponent<CharacterHandler>();
	}

	static Data_AIBehaviour_State Chase()
	{
		// A chase with no time limit, so the enemy keeps closing in on its target.
		var move = Set(ScriptableObject.CreateInstance<Data_AIBehaviour_Intention_MoveToTarget>(), "limitMovementTime", false);
		return Set(ScriptableObject.CreateInstance<Data_AIBehaviour_State>(), "actions", new[] { new Data_AIBehaviour_State.StateIntention { aiIntention = move } });
	}

	// The bomber enemy's graphic prefab with its head: a trigger sphere that glows, inflates, and bursts into sliced parts.
	static GameObject BomberGraphic()
	{
		var g = EngineLoop.CreatePrefab("Bomber Graphic");
		// The head sits one unit above the graphic root.
		var h = Child(g, "Head", typeof(SphereCollider), typeof(Rigidbody), typeof(Animator));
		h.transform.localPosition = Vector3.up;
		h.GetComponent<SphereCollider>().radius = 0.3f; // at 0.9 m from the player it is in reach without touching the player's hitable point
		var part = Child(h, "Sliced Part", typeof(Rigidbody), typeof(BoxCollider));
		part.transform.localPosition = Vector3.up * 0.3f;
		part.GetComponent<Rigidbody>().isKinematic = true;
		Set(h.AddComponent<CharacterScript_BomberHead>(), "instantExplode", false, "inflationDuration", 1f, "explosionAreaEvent", ScriptableObject.CreateInstance<Data_AnimationEvent_Area>(),
			"inflationLight", Child(h, "Light", typeof(Light)).GetComponent<Light>(), "headBase", Rend(h, "Head Base", "_EmissionColor").transform, "glowPngRenderer", Rend(h, "Glow", "_TintColor"),
			"slicedBodyParts", new[] { part.transform }, "slicedBodyRenderers", new[] { Rend(part, "Mesh", "_EmissiveStrength") }, "absorbableTransform", h.transform);
		return g;
	}

	[Fact]
	public void D23_Bomber()
	{
		var w = World();
		// At 0.9 the bomber starts in reach of the player; the other one at -6 starts far away.
		var bomber = Enemy(0.9f, Chase(), BomberGraphic());
		var other = Enemy(-6, Chase(), BomberGraphic());
		EngineLoop.Run(20);
		var head = bomber.GetComponentInChildren<CharacterScript_BomberHead>();
		var part = head.transform.Find("Sliced Part").GetComponent<Rigidbody>();
		var light = head.GetComponentInChildren<Light>();
		bool inflated = false;
		// Steps until the head is destroyed, at most 600 frames, noting whether the light was on
		// while the animator blended into Explode.
		for (int i = 0; i < 600 && head != null; i++)
		{
			EngineLoop.Step();
			inflated |= head != null && light.intensity > 0 && head.GetComponent<Animator>().GetNextAnimatorStateInfo(0).IsName("Explode");
		}
		Assert.True(inflated && head == null && bomber.getCharacterData.currentHitPoints <= 0);
		// After exploding, the sliced part is no longer kinematic and is moved under
		// EffectHandler.
		Assert.True(!part.isKinematic && part.transform.parent == EffectHandler.instance.transform);
		// A bomb-destroying trigger that closes on a bomber's head bursts it.
		bool entered = false;
		// The destroyer is placed right on the other bomber's head, so its trigger overlaps it at
		// once.
		var trap = Scene("Bomb Destroyer", other.GetComponentInChildren<CharacterScript_BomberHead>().transform.position, g =>
		{
			g.GetComponent<BoxCollider>().isTrigger = true;
			g.GetComponent<Prototype_DestroyBomb>().onEnterEvent.AddListener(() => entered = true);
		}, typeof(BoxCollider), typeof(Prototype_DestroyBomb));
		EngineLoop.Run(2);
		// Two frames later the destroyer's enter event fired, it deactivated itself, and the head
		// is gone.
		Assert.True(entered && !trap.activeSelf && other.GetComponentInChildren<CharacterScript_BomberHead>() == null);
		Ok();
	}

	[Fact]
	public void D24_BuriedBombers()
	{
		var w = World();
		var prefab = BomberPrefab();
		var respawner = Scene("Bomb Respawner", new Vector3(8, 1, 0), g =>
		{
			Set(g.GetComponent<Gameplay_Prop_BuriedBomber_Respawner>(), "bombPrefab", prefab, "newBombCreationDelay", 3f, "creationParticle", Child(g, "Creation", typeof(ParticleSystem)).GetComponent<ParticleSystem>(),
				"precreationParticle", Child(g, "Precreation", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
			foreach (var f in new[] { "whileClosedSEP", "precreationSEP", "creationSEP" }) SceneLoader.Set(g.GetComponent<Gameplay_Prop_BuriedBomber_Respawner>(), f, ScriptableObject.CreateInstance<Profile_SoundEffect>());
			// A bomb starts inside the respawner at its origin.
			Object.Instantiate(prefab, g.transform).transform.localPosition = Vector3.zero;
		}, typeof(BoxCollider), typeof(PropHandler), typeof(Gameplay_Prop_BuriedBomber_Respawner));
		var bomb = respawner.GetComponentInChildren<Gameplay_Prop_BuriedBomber>();
		var light = bomb.GetComponentInChildren<Light>();
		int explosions = 0;
		EngineLoop.Run(30);
		// With the player away the glow light is still off after 30 frames.
		Assert.Equal(0, light.intensity);
		bomb.delegate_onExplode += () => explosions++;
		// At x 4 the player is 4 units from the respawner at 8, and the light comes on within 60
		// frames.
		w.player.transform.position = new Vector3(4, 1, 0);
		EngineLoop.Run(60);
		Assert.InRange(light.intensity, 0.1f, 2f);
		// The player's pull launches it: it detaches, flies, and explodes on contact or after postDetachLifetime.
		bomb.OnAbsorb(w.player, w.player.transform.position + Vector3.up);
		EngineLoop.Step();
		Assert.True(bomb.didActivate && bomb.transform.parent == EffectHandler.instance.transform && !bomb.GetComponent<Rigidbody>().isKinematic);
		EngineLoop.Run(150);
		// The launched bomb exploded exactly once, and no bomb is left under the respawner.
		Assert.True(bomb == null && explosions == 1 && respawner.GetComponentInChildren<Gameplay_Prop_BuriedBomber>() == null);
		EngineLoop.Run(60);
		// Sixty frames later a new bomb exists and the creation particle is playing.
		var second = respawner.GetComponentInChildren<Gameplay_Prop_BuriedBomber>();
		Assert.True(second != null && respawner.transform.Find("Creation").GetComponent<ParticleSystem>().isPlaying);
		// The player's hitable point touching the buried bomb lights its 0.1 s fuse.
		second.delegate_onExplode += () => explosions++;
		var part = second.transform.Find("Sliced Part").GetComponent<Rigidbody>();
		// Moving the player onto the respawner touches the new bomb.
		w.player.transform.position = new Vector3(8, 1, 0);
		EngineLoop.Run(3);
		// Three frames in, the fuse has not burnt out yet: the count is still the first
		// explosion's 1.
		Assert.Equal(1, explosions);
		EngineLoop.Run(10);
		Assert.True(explosions == 2 && !part.isKinematic && part.transform.parent == EffectHandler.instance.transform);
		Ok();
	}

	[Fact]
	public void D24_VolatileCrawler()
	{
		var w = World();
		// Each crawler is an idle enemy whose graphic holds a hitable point on the Character layer
		// and a bomb two units up, both wired to the crawler script.
		Gameplay_Prop_BuriedBomber Crawler(float x) => D_EnemiesAi.Idle(x, d =>
		{
			var g = d.characterGraphicHandlerPrefab.gameObject;
			D_EnemiesMid.Hitable(g, new List<string>()).gameObject.layer = LayerMask.NameToLayer("Character");
			var bomb = BomberPrefab(Child(g, "Bomb")).GetComponent<Gameplay_Prop_BuriedBomber>();
			bomb.transform.localPosition = Vector3.up * 2;
			Set(g.AddComponent<CharacterScript_VolatileCrawler>(), "graphicHandler", d.characterGraphicHandlerPrefab, "bombHandler", bomb);
		}).GetComponentInChildren<Gameplay_Prop_BuriedBomber>();
		var bombs = new[] { Crawler(-5), Crawler(-10), Crawler(4) };
		var booms = new float[3];
		// j copies i so each handler writes its own slot; booms keeps 0 until that bomb explodes.
		for (int i = 0; i < 3; i++) { int j = i; bombs[j].delegate_onExplode += () => booms[j] = Time.time; }
		float t0 = Time.time;
		// A backstab lights the bomb, bursting 1.5 s later; the crawler's death drops it, bursting 0.65 s later.
		var stabbed = bombs[0].GetComponentInParent<CharacterHandler>();
		stabbed.SetFacingDirectionInstant(false);
		CombatHandler.HitTarget(stabbed.GetComponentInChildren<Gameplay_HitablePoint>(), new HitParameters { hitter = w.player, hitPower = 1 });
		// Killing the second crawler detaches its bomb to EffectHandler at once.
		bombs[1].GetComponentInParent<CharacterHandler>().Kill();
		Assert.True(bombs[1].transform.parent == EffectHandler.instance.transform);
		EngineLoop.Run(100);
		// Explosion times relative to t0: about 1.5 s for the backstab and 0.65 s for the death.
		Assert.InRange(booms[0] - t0, 1.5f, 1.55f);
		Assert.InRange(booms[1] - t0, 0.65f, 0.7f);
		// Touching the player (within 0.2 units) bursts it only in the leap's contact window, opened by an animation event.
		var leaper = bombs[2].GetComponentInParent<CharacterHandler>();
		SceneLoader.Set(leaper.getMovementHandler, "initialZ", 0f); // its graphic's random depth offset (up to 0.35) set to the player's plane
		EngineLoop.Run(10);
		// Placed on the player, the crawler's bomb is in contact but the contact window is still
		// closed.
		leaper.transform.position = w.player.transform.position;
		EngineLoop.Step();
		Assert.Equal(0, booms[2]);
		// The animation event method opens the window, so the next frame's contact bursts the
		// bomb.
		leaper.getGraphicHandler.SendMessage("EnableExplodeOnContact");
		EngineLoop.Step();
		Assert.Equal(Time.time, booms[2]);
		Ok();
	}

	[Fact]
	public void D25_BoulderheadHead()
	{
		World();
		var head = Scene("Boulderhead Head", new Vector3(3, 2, 0), g =>
		{
			g.GetComponent<Rigidbody>().isKinematic = true;
			var pieces = Child(g, "Big Pieces");
			Child(pieces, "Piece", typeof(Rigidbody));
			pieces.SetActive(false);
			// Fields set by name, including the death particles, the inactive big pieces and the
			// faces parent.
			foreach (var (f, v) in new (string, object)[] { ("autoActivate", true), ("usingFaces", false), ("ps_onDeath", Child(g, "Death Particles", typeof(ParticleSystem)).GetComponent<ParticleSystem>()),
				("bigPieceCarrier", pieces), ("collisionFacesParent", Child(g, "Faces").transform) })
				SceneLoader.Set(g.GetComponent<CharacterScript_Boulderhead_Head>(), f, v);
		}, typeof(Rigidbody), typeof(SphereCollider), typeof(Animator), typeof(CharacterScript_Boulderhead_Head)).GetComponent<CharacterScript_Boulderhead_Head>();
		var rb = head.GetComponent<Rigidbody>();
		// With autoActivate on, one frame is enough for the head to drop kinematic and move to the
		// Effects layer.
		EngineLoop.Step();
		Assert.False(rb.isKinematic);
		Assert.Equal(LayerMask.NameToLayer("Effects"), head.gameObject.layer);
		EngineLoop.Run(60 * 2);
		// After 120 frames it has landed below 1.6, turned kinematic again and changed layer.
		Assert.True(rb.isKinematic && head.transform.position.y < 1.6f);
		Assert.Equal(LayerMask.NameToLayer("Default (Ignore Ghost)"), head.gameObject.layer);
		// A power-25 hit only shakes the head; a further power-15 hit destroys it.
		CombatHandler.HitTarget(head, Hit(25));
		EngineLoop.Step();
		Assert.True(head.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Shake"));
		var piece = head.transform.Find("Big Pieces/Piece").GetComponent<Rigidbody>();
		CombatHandler.HitTarget(head, Hit(15));
		EngineLoop.Step();
		Assert.True(head == null);
		// The big pieces come out active, moving and tagged, and camera shake has started.
		Assert.True(piece.gameObject.activeInHierarchy && piece.velocity != Vector3.zero && piece.CompareTag("Effect_BlockNextShockwave"));
		Assert.NotEmpty(EZCameraShake.CameraShaker.Instance.ShakeInstances);
		Ok();
	}

	[Fact]
	public void D26_SpikeTrap()
	{
		var w = World();
		var auto = Spikes(new Vector3(-20, 1, 0), "Automatic");
		var trig = Spikes(new Vector3(6, 1, 0), "Trigger");
		EngineLoop.Step();
		// Expected damage intervals on the zones: 3.5 for the automatic trap and 2 for the
		// triggered one.
		Assert.Equal(3.5f, ((Volume_DamageZone)SceneLoader.Get(auto, "damageZone")).damageInterval);
		Assert.Equal(2f, ((Volume_DamageZone)SceneLoader.Get(trig, "damageZone")).damageInterval);
		Assert.True(On(auto));
		var seen = new List<(float, bool)>();
		// Records the time and on/off state every frame for 360 frames.
		for (int i = 0; i < 60 * 6; i++) { EngineLoop.Step(); seen.Add((Time.time, On(auto))); }
		// flips holds the time of each frame where the state differs from the frame before.
		var flips = seen.Where((s, i) => i > 0 && s.Item2 != seen[i - 1].Item2).Select(s => s.Item1).ToArray();
		// The first flip turns the automatic trap off; it then stays off about 2 s and on again
		// about 1.5 s.
		Assert.True(flips.Length >= 3 && !seen.First(s => s.Item1 >= flips[0]).Item2);
		Assert.InRange(flips[1] - flips[0], 1.95f, 2.05f);
		Assert.InRange(flips[2] - flips[1], 1.45f, 1.55f);
		Assert.False(On(trig));
		// The triggered trap turns on once the player stands on it and is off again 90 frames
		// later.
		w.player.transform.position = trig.transform.position;
		EngineLoop.Run(20);
		Assert.True(On(trig));
		EngineLoop.Run(90);
		Assert.False(On(trig));
		Ok();
	}
}
