/*
 * Exercises combat: damage, parry, block, modifiers, projectiles, weapon hit windows and weapon
 * abilities, each test building the world and usually an enemy through the helpers in this class.
 * Enemy assembles a character object from the components the player carries, fills its empty
 * engine references through Wire, gives it fresh data assets and a graphic prefab with four body
 * sockets and a trigger hit point, and activates it only at the end, so every component starts
 * fully set up. Enemy, Projectile and Acquire are internal and also used by B_Player. World
 * doesn't clear the shared errors list, so tests that assert on it clear it after setup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class C_Combat
{
	// The game world with the player, and an enemy built as its prefab would be (the player's parts, without the player's modules).
	internal static (GameWorld w, CharacterHandler enemy) World(float x = 2)
	{
		EngineLoop.Reset();
		var w = GameWorld.Build();
		w.player.tag = "Character";
		return (w, Enemy(new Vector3(x, 1, 0)));
	}

	internal static CharacterHandler Enemy(Vector3 at, Action<Data_Character> data = null)
	{
		var go = new GameObject("Enemy");
		// Inactive until the end, so no component starts before the data, wiring and modifier
		// frame are set.
		go.SetActive(false);
		// Rigidbody and CapsuleCollider aren't MonoBehaviours, so the Wire loop on the next line
		// passes over them.
		foreach (var t in new[] { typeof(CharacterDelegates), typeof(CharacterEquipmentHandler), typeof(CharacterCombatHandler), typeof(CharacterModifierHandler), typeof(Rigidbody), typeof(CapsuleCollider), typeof(Syncer), typeof(CharacterHandler), typeof(AIController) })
			go.AddComponent(t);
		foreach (var c in go.GetComponents<MonoBehaviour>()) Wire(c, go);
		var frame = new GameObject("Modifier Frame");
		frame.transform.SetParent(go.transform, false);
		((List<UI_ModifierEffectsHandler_Frame>)SceneLoader.Get(go.GetComponent<CharacterHandler>(), "modifierEffectFrames")).Add(Wire(frame.AddComponent<UI_ModifierEffectsHandler_Frame>(), frame));
		go.layer = LayerMask.NameToLayer("Character");
		go.tag = "Character";
		go.transform.position = at;
		var d = ScriptableObject.CreateInstance<Data_Character>();
		d.characterName = "Enemy";
		// Fresh, empty assets for the AI starting state and the default main weapon.
		d.aiStartingState = ScriptableObject.CreateInstance<Data_AIBehaviour_State>();
		d.aiParameters.defaultWeaponMain = ScriptableObject.CreateInstance<Data_Item_Equipable_Weapon>();
		// The graphic is a prefab with an Animator and a CharacterGraphicHandler, which becomes
		// the data's characterGraphicHandlerPrefab.
		var g = EngineLoop.CreatePrefab("Enemy Graphic");
		g.AddComponent<Animator>();
		d.characterGraphicHandlerPrefab = g.AddComponent<CharacterGraphicHandler>();
		Wire(d.characterGraphicHandlerPrefab, g);
		// Head, Chest, HandRight and HandLeft, each a BodySocket row built by Row; tests fetch
		// them with GetGraphicSocket.
		foreach (var s in new[] { "Head", "Chest", "HandRight", "HandLeft" })
		{
			var t = new GameObject(s).transform;
			t.SetParent(g.transform, false);
			d.characterGraphicHandlerPrefab.getBodySockets.Add((CharacterGraphicHandler.BodySocket)Row(typeof(CharacterGraphicHandler.BodySocket), "socketName", s, "socketTransform", t));
		}
		// A trigger capsule centered one unit up carries Gameplay_HitablePoint, the target C5 hits
		// directly.
		var point = new GameObject("Hitable Point");
		point.transform.SetParent(g.transform, false);
		var pc = point.AddComponent<CapsuleCollider>();
		pc.isTrigger = true;
		pc.center = Vector3.up;
		point.AddComponent<Gameplay_HitablePoint>();
		// The callback runs after the default graphic is built, so it can add components to that
		// prefab.
		data?.Invoke(d);
		var ch = go.GetComponent<CharacterHandler>();
		SceneLoader.Set(ch, "characterData", d);
		// Data and alwaysCalculate are set by name before activation.
		SceneLoader.Set(ch, "alwaysCalculate", true);
		go.SetActive(true);
		return ch;
	}

	/// <summary>
	/// Creates an instance even through a non-public constructor, then sets fields from alternating
	/// name and value pairs; an odd count throws IndexOutOfRangeException on the last name.
	/// </summary>
	static object Row(Type t, params object[] fields)
	{
		var o = Activator.CreateInstance(t, true);
		for (int i = 0; i < fields.Length; i += 2) SceneLoader.Set(o, (string)fields[i], fields[i + 1]);
		return o;
	}

	// Each null serialized reference to an engine part gets a child object carrying it, as the prefab holds it.
	internal static T Wire<T>(T target, GameObject owner) where T : Object
	{
		// Walks from the runtime type up its base types, stopping at MonoBehaviour,
		// ScriptableObject or object, and reads only each level's own instance fields, so none is
		// seen twice.
		for (var t = target.GetType(); t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				var ft = f.FieldType;
				// Only public or [SerializeField] fields still holding null pass; the cast to
				// Object uses Unity's equality, so a destroyed object counts as null too.
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(target) as Object != null) continue;
				// The field must be GameObject or a concrete Component type from the engine's own
				// assembly, so game script types and abstract types are left alone.
				if (ft != typeof(GameObject) && !(typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(Object).Assembly && !ft.IsAbstract)) continue;
				var child = new GameObject(f.Name);
				child.transform.SetParent(owner.transform, false);
				// A GameObject field gets the child itself, a Transform field its transform, and
				// any other component type a new component of exactly that type on the child.
				f.SetValue(target, ft == typeof(GameObject) ? child : ft == typeof(Transform) ? child.transform : child.AddComponent(ft));
			}
		return target;
	}

	static readonly List<string> errors = new List<string>();
	static C_Combat() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

	[Fact]
	public void C1_CharacterCore()
	{
		var (w, e) = World();
		errors.Clear();
		EngineLoop.Run(5);
		Assert.True(e.didInit);
		Assert.NotNull(e.transform.Find("graphicCarrier/Character Graphic"));
		// Stun(1) sets stunned and the animator's "Is Busy"; both are clear after 70 steps.
		e.Stun(1);
		Assert.True(e.getIsStunned && e.getCharacterAnimator.GetBool("Is Busy"));
		EngineLoop.Run(70);
		Assert.False(e.getIsStunned || e.getCharacterAnimator.GetBool("Is Busy"));
		// WriteSpeechText puts "hi" into the enemy's private speechText.
		e.WriteSpeechText("hi", 2);
		Assert.Equal("hi", ((TMPro.TextMeshProUGUI)SceneLoader.Get(e, "speechText")).text);
		int died = 0;
		e.getDelegates.delegate_onDeath += c => died++;
		// A hunted prey worth hunt points and currency dies whole, its hunt point flying to the player.
		SceneLoader.Set(e.getCharacterData, "huntPointsGiven", 3);
		SceneLoader.Set(e.getCharacterData, "currencyDropAmount", 5);
		int currency = PlayerData_Inventory.instance.getCurrencyAmount;
		// Kill brings HP to 0, fires delegate_onDeath once, counts one "Death Count" on the
		// Syncer, gives the 3 hunt points and adds 5 to currency.
		e.Kill();
		Assert.Equal(0, e.getCharacterData.currentHitPoints);
		Assert.Equal(1, died);
		Assert.Equal(1, e.GetComponent<Syncer>().GetFlagValue("Death Count"));
		Assert.Equal(3, PlayerData_Hunt.instance.getHuntPoints);
		Assert.Equal(currency + 5, PlayerData_Inventory.instance.getCurrencyAmount);
		// The currency drop lives under EffectHandler; its distance to the player must shrink over
		// 5 steps.
		var point = EffectHandler.instance.GetComponentInChildren<Gameplay_CurrencyDrop>().transform;
		float far = Vector3.Distance(point.position, w.player.transform.position);
		EngineLoop.Run(5);
		Assert.True(Vector3.Distance(point.position, w.player.transform.position) < far);
		Assert.Empty(errors);
	}

	static HitParameters Hit(CharacterHandler hitter, float power, params HitParametersConstructorArg[] more)
	{
		var h = new HitParameters(more);
		h.hitter = hitter;
		h.hitPower = power;
		return h;
	}

	[Fact]
	public void C2_CharacterData()
	{
		var (w, e) = World();
		var d = e.getCharacterData;
		// A fresh enemy starts at full HP and poise, its collider radius equals characterWidth,
		// and its data is a separate object from the original data.
		Assert.Equal(d.maximumHitPoints, d.currentHitPoints);
		Assert.Equal(d.maximumPoisePoints, d.currentPoisePoints);
		Assert.Equal(d.othersModule.characterWidth, e.getCharacterCollider.radius);
		Assert.NotSame(e.getOriginalData, d);
		// SetWeaponPower(10) makes the current physical attack power the module's physical power
		// plus 10.
		d.SetWeaponPower(10);
		Assert.Equal(d.combatModule.physicalPower + 10, d.getCurrentPhysicalAttackPower);
		var a = ScriptableObject.CreateInstance<Data_Character_Action>();
		SceneLoader.Set(a, "animationBlendSpeed", -1f);
		// OnValidate is non-public, so it is invoked by reflection; a blend speed of -1 must come
		// back as 0.
		typeof(Data_Character_Action).GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(a, null);
		Assert.Equal(0f, (float)SceneLoader.Get(a, "animationBlendSpeed"));
	}

	[Fact]
	public void C3_GlobalParameters()
	{
		var (w, e) = World();
		Assert.Same(w.parameters, GlobalParameters.instance);
		// 0.2 meets the heavy hit effect threshold; 0.05 doesn't.
		Assert.True(GlobalParameters.instance.getCombatParameters.IsMatchingHeavyHitEffectThreshold(0.2f));
		Assert.False(GlobalParameters.instance.getCombatParameters.IsMatchingHeavyHitEffectThreshold(0.05f));
		var refs = GlobalParameters.instance.getReferences;
		// First Area's checkpoint starts at Vector3.up and can be replaced.
		Assert.Equal(Vector3.up, refs.GetCheckpointPosition("AreaTitle/First Area"));
		refs.SetCheckpointPosition("AreaTitle/First Area", new Vector3(3, 4, 0));
		Assert.Equal(new Vector3(3, 4, 0), refs.GetCheckpointPosition("AreaTitle/First Area"));
		// Setting with an empty key leaves (3, 4, 0) in place, and reading with a null key returns
		// that same position.
		refs.SetCheckpointPosition("", Vector3.one);
		Assert.Equal(new Vector3(3, 4, 0), refs.GetCheckpointPosition(null));
		Assert.Equal(": ", GlobalParameters.getColon);
	}

	[Fact]
	public void C4_CombatResolution()
	{
		var (w, e) = World();
		EngineLoop.Run(3);
		// Cleared after the 3 steps, so only errors from the hits below count.
		errors.Clear();
		var d = e.getCharacterData;
		float hp = d.currentHitPoints;
		int taken = 0, changed = 0;
		e.getDelegates.delegate_combat_hitTaken += h => taken++;
		e.getDelegates.delegate_onHpChange += (c, m) => changed++;
		// A plain 10-power hit from the player lowers HP by 10, fires hitTaken once and onHpChange
		// at least once.
		e.getCombatHandler.TakeHit(Hit(w.player, 10));
		Assert.Equal(hp - 10, d.currentHitPoints, 1);
		Assert.Equal(1, taken);
		Assert.True(changed > 0);
		EngineLoop.Run(40);
		// A 0.3 parry window; the parryable melee hit that follows leaves HP and the hitTaken
		// count unchanged.
		e.getCombatHandler.StartParryAction(0.3f, null);
		var parried = Hit(w.player, 10);
		parried.canBeParried = parried.isMeleeHit = true;
		e.getCombatHandler.TakeHit(parried);
		Assert.Equal(hp - 10, d.currentHitPoints, 1);
		Assert.Equal(1, taken);
		Assert.True(w.player.getIsStunned && !e.getIsStunned); // the parried hitter is stunned, not the parrier
		EngineLoop.Run(40);
		// A block raised by the Deflect event of the enemy's clip: a hit from the side it faces plays the block action.
		var guard = D_EnemiesAi.Act("Block");
		int blocked = 0;
		e.getDelegates.delegate_onBlock += c => blocked++;
		// The enemy faces the player before the Deflect event, and one step passes before the hit.
		e.FaceTowardsTransform(w.player.transform, true);
		e.getGraphicHandler.Special(D_EnemiesAi.Asset<Data_AnimationEvent_Special_Deflect>("onDeflectAction", guard));
		EngineLoop.Step();
		e.getCombatHandler.TakeHit(Hit(w.player, 10));
		Assert.Equal(1, blocked);
		Assert.Same(guard, e.getCurrentCharacterAction);
		// HP is still one hit down: the block takes the whole 10.
		Assert.Equal(hp - 10, d.currentHitPoints, 1);
		EngineLoop.Run(40);
		// With zero maximum poise and a non-kinematic body, an impact of (5, 0, 0) gives positive
		// x velocity.
		d.combatModule.maximumPoisePoints = 0;
		e.SetKinematic(false);
		e.getCombatHandler.TakeImpact(new Vector3(5, 0, 0));
		Assert.True(e.getRigidBody.velocity.x > 0);
		// GrabCharacter returns true and parents the player's graphic carrier to the enemy's right
		// hand socket.
		Assert.True(e.getCombatHandler.GrabCharacter(w.player, e.GetGraphicSocket("HandRight").getSocketTransform));
		Assert.Same(e.GetGraphicSocket("HandRight").getSocketTransform, w.player.getGraphicCarrier.parent);
		Assert.Empty(errors);
	}

	[Fact]
	public void C5_HitCharacter()
	{
		var (w, e) = World();
		EngineLoop.Run(3);
		float hp = e.getCharacterData.currentHitPoints;
		float got = 0;
		e.getDelegates.delegate_combat_hitTaken += h => got = h.hitPower;
		// 50 added to AllDamageDone turns the player's 10-power hit into 15: hitTaken reports 15
		// and HP drops by 15.
		w.player.getModifierHandler.ChangeModifierStat(CharacterModifierHandler.ModifierStatType.AllDamageDone, 50);
		CombatHandler.HitCharacter(e, Hit(w.player, 10));
		Assert.Equal(15, got, 2);
		Assert.Equal(hp - 15, e.getCharacterData.currentHitPoints, 1);
		got = 0;
		var ally = Enemy(new Vector3(-2, 1, 0));
		// An enemy hits another enemy built the same way; the ally's HP must stay at maximum,
		// checked below.
		CombatHandler.HitCharacter(ally, Hit(e, 10));
		// Default AffectTargets refuse with the first flag false and accept with it true, the
		// second flag false both times.
		Assert.False(CombatHandler.CanHitTarget(new AffectTargets(), false, false));
		Assert.True(CombatHandler.CanHitTarget(new AffectTargets(), true, false));
		Assert.Equal(ally.getCharacterData.maximumHitPoints, ally.getCharacterData.currentHitPoints);
		var point = e.GetComponentInChildren<Gameplay_HitablePoint>();
		// The hit point passes hits on to the enemy that owns it.
		Assert.Same(e, point.getPassHitCharacter);
		// Hits from the right are refused, and "Eye" is added to each hit it passes on.
		point.canBeHitFromRight = false;
		point.hitParamsNotes.Add("Eye");
		hp = e.getCharacterData.currentHitPoints;
		var seen = new List<string>();
		e.getDelegates.delegate_combat_hitTaken += h => seen.AddRange(h.hitNotes);
		// From where the player stands the hit goes through, carrying "Eye" and dealing 15; from x
		// 4, right of the enemy at 2, it is refused and HP is unchanged.
		CombatHandler.HitTarget(point, Hit(w.player, 10));
		Assert.Contains("Eye", seen);
		Assert.Equal(hp - 15, e.getCharacterData.currentHitPoints, 1);
		w.player.transform.position = new Vector3(4, 1, 0);
		CombatHandler.HitTarget(point, Hit(w.player, 10));
		Assert.Equal(hp - 15, e.getCharacterData.currentHitPoints, 1);
		// With ally as the one listed character, the enemy is invincible after one step and no
		// longer once ally is killed.
		var guard = new GameObject("Seal");
		guard.SetActive(false);
		var until = guard.AddComponent<Gameplay_IndestructibleUntil>();
		SceneLoader.Set(until, "target", e.transform);
		SceneLoader.Set(until, "charactersDie", new[] { ally });
		guard.SetActive(true);
		EngineLoop.Step();
		Assert.True(e.invincible);
		ally.Kill();
		Assert.False(e.invincible);
	}

	[Fact]
	public void C6_AffectTargets()
	{
		var (w, e) = World();
		var prop = new GameObject("Prop");
		prop.tag = "Prop";
		var t = new AffectTargets();
		// Default targets accept a Prop-tagged object and the enemy but not the player; with the
		// enemy itself as first argument, its own transform is refused.
		Assert.True(t.CanAffectTransform(true, prop.transform));
		Assert.False(t.CanAffectTransform(true, w.player.transform));
		Assert.True(t.CanAffectTransform(true, e.transform));
		Assert.False(t.CanAffectTransform(e, e.transform));
		// Each HitParametersConstructorArg sets the field its enum value names: HitPower, Hitter,
		// CanBeParried.
		Assert.Equal(50, new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, 50)).hitPower);
		var h = new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.Hitter, w.player), new HitParametersConstructorArg(HitParametersConstructorEnum.CanBeParried, true));
		Assert.Same(w.player, h.hitter);
		Assert.True(h.canBeParried);
	}

	[Fact]
	public void C17_TimedModifiers()
	{
		var (w, e) = World();
		EngineLoop.Run(3);
		var m = e.getModifierHandler;
		var fx = ScriptableObject.CreateInstance<Profile_ModifierEffect>();
		Profile_ModifierEffect added = null, removed = null;
		m.delegate_timedModifierEffectAdded += (p, c, x, n) => added = p;
		m.delegate_timedModifierEffectRemoved += p => removed = p;
		// With a duration of 5, the added modifier is reported to
		// delegate_timedModifierEffectAdded and keeps its source profile; it is still active at
		// step 290 and removed by step 310.
		var active = m.ApplyTimedModifier(fx, 5);
		Assert.Same(active, added);
		Assert.Same(fx, active.originalProfile);
		Assert.Contains(active, m.getActiveTimedModifiers);
		EngineLoop.Run(290);
		Assert.Null(removed);
		EngineLoop.Run(20);
		Assert.Same(active, removed);
		Assert.Empty(m.getActiveTimedModifiers);
		float v = 0;
		m.delegate_ModifierValueChanged += (k, n) => v = n;
		m.ChangeModifierStat(CharacterModifierHandler.ModifierStatType.AllDamageDone, 10);
		Assert.Equal(10, m.GetModifierValue(CharacterModifierHandler.ModifierStatType.AllDamageDone));
		Assert.Equal(10, v);
		// The exit conditions are read, edited and written back by name, so the change holds
		// whether the getter returns a copy or not.
		var onDamage = ScriptableObject.CreateInstance<Profile_ModifierEffect>();
		object exit = onDamage.getExitConditions;
		SceneLoader.Set(exit, "OnTakingDamage", true);
		SceneLoader.Set(onDamage, "exitConditions", exit);
		var live = m.ApplyTimedModifier(onDamage, 30);
		// Damage of 0 doesn't end the modifier; damage of 5 does.
		e.getDelegates.delegate_combat_onDamageTaken(0);
		Assert.Contains(live, m.getActiveTimedModifiers);
		e.getDelegates.delegate_combat_onDamageTaken(5);
		Assert.DoesNotContain(live, m.getActiveTimedModifiers);
		// Increasing the stacks by 2 must give 3.
		live.IncreaseStacksCount(2);
		Assert.Equal(3, live.getStacksCount);
	}

	static T Prop<T>(Vector3 at, Action<T> set = null) where T : MonoBehaviour
	{
		var go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		go.transform.position = at;
		go.AddComponent<BoxCollider>();
		var c = go.AddComponent<T>();
		set?.Invoke(c);
		go.SetActive(true);
		return c;
	}

	[Fact]
	public void C7_SimpleHitables()
	{
		var (w, e) = World();
		int hits = 0, kills = 0;
		// One hit from the player fires onHit once.
		var ev = Prop<Gameplay_SimpleHitableEvent>(Vector3.zero);
		((UnityEngine.Events.UnityEvent)SceneLoader.Get(ev, "onHit")).AddListener(() => hits++);
		CombatHandler.HitTarget(ev, Hit(w.player, 5));
		Assert.Equal(1, hits);
		// Player-only killable. In C9 one 10-power hit leaves it at 20 hp, so 30 to start: the
		// enemy's 50 is refused, the player's first 20 doesn't kill, the second does.
		var k = Prop<Gameplay_SimpleKillable>(Vector3.zero, c => SceneLoader.Set(c, "canBeHitByPlayerOnly", true));
		k.onKillEvents.AddListener(() => kills++);
		CombatHandler.HitTarget(k, Hit(e, 50));
		CombatHandler.HitTarget(k, Hit(w.player, 20));
		Assert.Equal(0, kills);
		CombatHandler.HitTarget(k, Hit(w.player, 20));
		Assert.Equal(1, kills);
		EngineLoop.Step();
		// Unity's overloaded equality makes a destroyed object compare equal to null; one step
		// after the kill it has been destroyed.
		Assert.True(k == null);
	}

	[Fact]
	public void C8_DamageNumbers()
	{
		var (w, e) = World();
		EngineLoop.Run(3);
		// Ten pooled texts, inactive ones included.
		var texts = CombatTextHandler.instance.GetComponentsInChildren<TMPro.TextMeshPro>(true);
		Assert.Equal(10, texts.Length);
		// 25 damage shows one text "25" in the Pop state; a further 10 changes a shown text to
		// "35" rather than taking a second one, so the extra pop below makes only 2 active.
		e.getCombatHandler.TakeDamage(25);
		var shown = Array.FindAll(texts, t => t.gameObject.activeSelf);
		Assert.Single(shown);
		Assert.Equal("25", shown[0].text);
		Assert.True(shown[0].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Pop"));
		e.getCombatHandler.TakeDamage(10);
		Assert.Contains(texts, t => t.gameObject.activeSelf && t.text == "35");
		CombatTextHandler.instance.PopDamageText(Vector3.zero, 1, "x");
		Assert.Equal(2, Array.FindAll(texts, t => t.gameObject.activeSelf).Length);
		// After 100 steps an active text is fading; after 60 more none is active.
		EngineLoop.Run(100);
		Assert.True(Array.Find(texts, t => t.gameObject.activeSelf).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Fade"));
		EngineLoop.Run(60);
		Assert.DoesNotContain(texts, t => t.gameObject.activeSelf);
	}

	internal static ProjectileHandler Projectile(Vector3 at, CharacterHandler owner)
	{
		var prefab = EngineLoop.CreatePrefab("Projectile");
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<SphereCollider>().radius = 0.2f;
		prefab.AddComponent<ProjectileHandler>().hitPower = 10;
		var p = Object.Instantiate(prefab, at, Quaternion.identity).GetComponent<ProjectileHandler>();
		p.Init(owner);
		return p;
	}

	[Fact]
	public void C9_Projectile()
	{
		var (w, e) = World();
		EngineLoop.Run(3);
		errors.Clear();
		// A killable at (3, 5) lies in the path of a shot from (0, 5) moving at 5 along x; within
		// 45 steps it is hit and left at 20 hp.
		var k = Prop<Gameplay_SimpleKillable>(new Vector3(3, 5, 0));
		var p = Projectile(new Vector3(0, 5, 0), e);
		IHitable hit = null;
		int launched = 0;
		p.delegate_onLaunch += () => launched++;
		p.delegate_onHit += h => hit = h;
		p.LaunchProjectile(new Vector3(5, 0, 0), ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight);
		Assert.Equal(new Vector3(5, 0, 0), p.getRigidbody.velocity);
		// Straight flight keeps the given velocity and turns gravity off.
		Assert.False(p.getRigidbody.useGravity);
		Assert.Equal(1, launched);
		EngineLoop.Run(45);
		Assert.Same(k, hit);
		Assert.Equal(20f, (float)SceneLoader.Get(k, "hp"));
		EngineLoop.Run(3);
		// Three steps after the hit the projectile is destroyed.
		Assert.True(p == null);
		var stray = Projectile(new Vector3(0, 20, 0), e);
		// Lifetime 0.5 with nothing above to hit: destroyed within 35 steps.
		stray.SetLifetime(0.5f);
		stray.LaunchProjectile(Vector3.up, ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight);
		EngineLoop.Run(35);
		Assert.True(stray == null);

		// Reaching the grounded player, a projectile waits a moment for the parry; parried then, it is the player's to reflect.
		var shot = Projectile(new Vector3(-2, 1.5f, 0), e);
		shot.LaunchProjectile(new Vector3(10, 0, 0), ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight);
		// Up to 30 steps until the shot turns kinematic at the player.
		for (int i = 0; i < 30 && !shot.getRigidbody.isKinematic; i++) EngineLoop.Step();
		Assert.True(shot.getRigidbody.isKinematic);
		// Parry pressed for one step, then released; the shot's owner becomes the player.
		HostInput.SetButton("Parry", true);
		EngineLoop.Step();
		HostInput.SetButton("Parry", false);
		EngineLoop.Step();
		Assert.Same(w.player, shot.owner);
		Assert.Empty(errors);
	}

	// A weapon prefab as the game holds it: WeaponGraphicHandler, its hit triggers (WeaponGraphic_Collider) and swing trail.
	internal static GameObject WeaponPrefab()
	{
		// A 2 by 1 by 1 trigger box with WeaponGraphic_Collider goes into hitTriggers by name;
		// Wire fills the remaining empty references.
		var g = EngineLoop.CreatePrefab("Weapon Graphic");
		var w = g.AddComponent<WeaponGraphicHandler>();
		var triggers = new GameObject("Hit Triggers");
		triggers.transform.SetParent(g.transform, false);
		var box = triggers.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(2, 1, 1);
		triggers.AddComponent<WeaponGraphic_Collider>();
		SceneLoader.Set(w, "hitTriggers", triggers.transform);
		Wire(w, g);
		return g;
	}

	[Fact]
	public void C12_WeaponHitWindow()
	{
		var (w, e) = World();
		EngineLoop.Run(3);
		errors.Clear();
		var weapon = Object.Instantiate(WeaponPrefab(), e.GetGraphicSocket("HandRight").getSocketTransform);
		var wg = weapon.GetComponent<WeaponGraphicHandler>();
		// Instantiated into the enemy's right hand and initialised with the enemy as holder; one
		// step later the triggers are off.
		wg.Init(e, e.getGraphicHandler, e.getCurrentWeaponEquipped, false, 0);
		EngineLoop.Step();
		var triggers = (Transform)SceneLoader.Get(wg, "hitTriggers");
		Assert.False(triggers.gameObject.activeSelf);
		// An item event without an automatic front hit and a multiplier of 1 switches on the
		// triggers and the swing graphic.
		var item = ScriptableObject.CreateInstance<Data_AnimationEvent_Item>();
		SceneLoader.Set(item, "autoHitFront", false);
		SceneLoader.Set(item.getHitParameters, "hitPowerMultiplier", 1f);
		int hits = 0;
		// A 1 hp killable placed far off is moved onto the triggers while they are on and dies
		// within 2 steps; 12 steps later the window has closed.
		var k = Prop<Gameplay_SimpleKillable>(new Vector3(20, 20, 0));
		k.onKillEvents.AddListener(() => hits++);
		SceneLoader.Set(k, "hp", 1f);
		e.getGraphicHandler.Item(item);
		EngineLoop.Step();
		Assert.True(triggers.gameObject.activeSelf && wg.getIsHitting);
		Assert.True(((Transform)SceneLoader.Get(wg, "onSwingGraphic")).gameObject.activeSelf);
		k.transform.position = triggers.position;
		EngineLoop.Run(2);
		Assert.Equal(1, hits);
		EngineLoop.Run(12);
		Assert.False(triggers.gameObject.activeSelf || wg.getIsHitting);
		Assert.Empty(errors);
	}

	// The player's sword: its hit carries its weapon type's stagger power, which the enemy's poise takes.
	[Fact]
	public void C12_PlayerSwordStaggers()
	{
		// The enemy at x 1 is within the sword's reach; one item event from the player must damage
		// it.
		var (w, e) = World(1);
		var inv = PlayerData_Inventory.instance;
		inv.getEquippedItems.EquipItem(inv.GiveItem(D_EnemiesAi.Asset<Data_Item_Equipable_Weapon_Melee>("weaponGraphics", new[] { new Data_Item_Equipable_Weapon.WeaponGraphics(WeaponPrefab(), "HandRight") })));
		EngineLoop.Run(3);
		errors.Clear();
		var d = e.getCharacterData;
		float poise = d.currentPoisePoints;
		var item = ScriptableObject.CreateInstance<Data_AnimationEvent_Item>();
		SceneLoader.Set(item.getHitParameters, "hitPowerMultiplier", 1f);
		w.player.getGraphicHandler.Item(item);
		EngineLoop.Run(3);
		Assert.True(d.currentHitPoints < d.maximumHitPoints);
		Assert.Equal(poise - 10, d.currentPoisePoints, 1); // a Default weapon's stagger power
		Assert.Empty(errors);
	}

	[Fact]
	public void C19_ShieldedEnemy()
	{
		// Built without World so the shield callback can be passed to Enemy.
		EngineLoop.Reset();
		var w = GameWorld.Build();
		// The two actions the shield plays, identified by their animation state names.
		Data_Character_Action block = ScriptableObject.CreateInstance<Data_Character_Action>(), broke = ScriptableObject.CreateInstance<Data_Character_Action>();
		SceneLoader.Set(block, "animationStateName", "Block");
		SceneLoader.Set(broke, "animationStateName", "Shield Break");
		var e = Enemy(new Vector3(2, 1, 0), d =>
		{
			var g = d.characterGraphicHandlerPrefab.gameObject;
			var shield = new GameObject("Shield");
			shield.transform.SetParent(g.transform, false);
			var rb = shield.AddComponent<Rigidbody>();
			rb.isKinematic = true;
			var s = g.AddComponent<CharacterScript_ShieldedCharacter>();
			// breaksOn is a non-public nested enum, so Damage is parsed by name; on break the
			// weapon phase goes to 2 and the shield gets a force of (3, 2, 0).
			foreach (var (f, v) in new (string, object)[] { ("shield", rb), ("actionOnBlock", block), ("actionOnShieldBreak", broke), ("breaksOn", Enum.Parse(s.GetType().GetNestedType("BreaksOn", BindingFlags.NonPublic), "Damage")), ("onBreakSetWeaponPhase", 2), ("forceOnDestroy", new Vector3(3, 2, 0)) })
				SceneLoader.Set(s, f, v);
		});
		EngineLoop.Run(5);
		errors.Clear();
		e.FaceTowardsTransform(w.player.transform, true);
		float hp = e.getCharacterData.currentHitPoints;
		// A 60-power melee hit on the shielded side is noted "Recoil", makes the player recoil,
		// costs no HP and plays the block action.
		var h = Hit(w.player, 60);
		h.isMeleeHit = true;
		e.TakeHit(h);
		Assert.Contains("Recoil", h.hitNotes);
		Assert.True(w.player.getCharacterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Recoil")); // the player recoils
		Assert.Equal(hp, e.getCharacterData.currentHitPoints);
		Assert.Same(block, e.getCurrentCharacterAction);
		// The second 60-power hit breaks the shield: noted "Cancel Hit", Shield Break played and
		// the weapon phase set to 2.
		h = Hit(w.player, 60);
		e.TakeHit(h);
		Assert.Contains("Cancel Hit", h.hitNotes);
		Assert.Equal(hp - 60, e.getCharacterData.currentHitPoints); // the breaking hit goes through
		Assert.Same(broke, e.getCurrentCharacterAction);
		Assert.Equal(2f, e.getCharacterAnimator.GetFloat("Weapon Phase"));
		// The shield ends up under EffectHandler, no longer kinematic; one step later its x
		// velocity is -3, the force's x turned toward the side the enemy faces.
		var sh = EffectHandler.instance.transform.Find("Shield").GetComponent<Rigidbody>();
		Assert.False(sh.isKinematic);
		EngineLoop.Step();
		Assert.Equal(-3f, sh.velocity.x, 2);
		// A shielded enemy with a break effect but no shield object: its shield breaks all the same.
		var bare = Enemy(new Vector3(-2, 1, 0), d =>
		{
			var s = d.characterGraphicHandlerPrefab.gameObject.AddComponent<CharacterScript_ShieldedCharacter>();
			SceneLoader.Set(s, "breaksOn", Enum.Parse(s.GetType().GetNestedType("BreaksOn", BindingFlags.NonPublic), "Damage"));
			SceneLoader.Set(s, "onBreakCEP", D_EnemiesAi.Asset<Profile_CombatEffect>());
		});
		EngineLoop.Run(5);
		bare.FaceTowardsTransform(w.player.transform, true);
		h = Hit(w.player, 100);
		// A 100-power hit breaks the shield even with no shield object, noted "Cancel Hit".
		bare.TakeHit(h);
		Assert.Contains("Cancel Hit", h.hitNotes);
		Assert.Empty(errors);
	}

	[Fact]
	public void C16_Shockwave()
	{
		var (w, e) = World();
		// With gravity off and tagged Effect_DontAddMoreDust, the crate sits 2 to the right of the
		// shockwave center at (10, 5) and must be pushed toward positive x.
		var crate = new GameObject("Crate", typeof(SphereCollider), typeof(Rigidbody));
		crate.transform.position = new Vector3(12, 5, 0);
		crate.GetComponent<Rigidbody>().useGravity = false;
		crate.tag = "Effect_DontAddMoreDust";
		var anim = new GameObject("Chains").AddComponent<Animator>();
		var sensitive = anim.gameObject.AddComponent<Gameplay_ShockwaveSensetiveAnimator>();
		SceneLoader.Set(sensitive, "anim", anim);
		int activated = 0;
		// A threshold of 5 at (8, 5) that passes the shockwave on to the chains' animator.
		var th = Prop<ShockwaveThreshold>(new Vector3(8, 5, 0), t => { t.shockwaveTreshold = 5; SceneLoader.Set(t, "passShockwaveToTarget", anim.gameObject); });
		th.onActivate.AddListener(() => activated++);
		// Each pulse prop gets a renderer using a material from the Pulse shader and one
		// dictionary entry.
		Action<MaterialModifier> pulse = m => { m.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Pulse")); SceneLoader.Set(m, "dictionary", new[] { new MaterialModifier.Dictionary() }); };
		var (near, far) = (Prop(new Vector3(10, 8, 0), pulse), Prop(new Vector3(10, -1, 0), pulse)); // far: 6 m away, its big collider reaching into range
		// near at (10, 8) is 3 from the center; far's box of size 4 reaches up to y 1, 4 from it.
		far.GetComponent<BoxCollider>().size = Vector3.one * 4;
		EngineLoop.Step();
		// Center (10, 5) with 5 and 10 as the other arguments: near's _FloatProperty reaches 1 at
		// once, far's stays 0.
		ShockwaveEffectHandler.instance.CreateShockwave(new Vector3(10, 5, 0), 5, 10);
		Assert.Equal(1f, near.GetComponent<Renderer>().material.GetFloat("_FloatProperty"), 3);
		Assert.Equal(0f, far.GetComponent<Renderer>().material.GetFloat("_FloatProperty"));
		EngineLoop.Step();
		Assert.True(crate.GetComponent<Rigidbody>().velocity.x > 0);
		Assert.Equal(1, activated);
		// The chains' "Shake" float is 6 after one step, and the Shake state plays within 20 more.
		Assert.Equal(6f, anim.GetFloat("Shake"), 3);
		EngineLoop.Run(20);
		Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Shake"));
		// Parry start pauses the chains' animator; parry release sets its speed back to 1.
		Character_CustomModule_Player_Parry.instance.delegate_onParryStart(e);
		Assert.Equal(0f, anim.speed);
		Character_CustomModule_Player_Parry.instance.delegate_onParryRelease(e);
		Assert.Equal(1f, anim.speed);
		// With the threshold raised to 7, the same shockwave no longer activates it.
		th.shockwaveTreshold = 7;
		ShockwaveEffectHandler.instance.CreateShockwave(new Vector3(10, 5, 0), 5, 10);
		Assert.Equal(1, activated);
	}

	[Fact]
	public void C11_Shooter()
	{
		var (w, e) = World();
		// The bolt prefab has a 0.1 sphere collider.
		var prefab = EngineLoop.CreatePrefab("Bolt");
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<SphereCollider>().radius = 0.1f;
		prefab.AddComponent<ProjectileHandler>();
		var go = new GameObject("Turret");
		go.SetActive(false);
		go.transform.position = new Vector3(-20, 30, 0);
		// The turret at (-20, 30) shoots from its own transform with a 1.5 lifetime.
		var t = go.AddComponent<Gameplay_Projectile_Shooter>();
		SceneLoader.Set(t, "projectilePrefab", prefab);
		SceneLoader.Set(t, "shootPoint", go.transform);
		SceneLoader.Set(t, "projectileLifetime", 1.5f);
		go.SetActive(true);
		var carrier = EffectHandler.instance.getProjectilesCarrier;
		// No bolt after 55 steps, one by step 65 flying at 5 along x; 120 steps later it is gone
		// and exactly one newer bolt is in the carrier.
		EngineLoop.Run(55);
		Assert.Empty(carrier.GetComponentsInChildren<ProjectileHandler>());
		EngineLoop.Run(10);
		var bolt = carrier.GetComponentInChildren<ProjectileHandler>();
		Assert.Equal(new Vector3(5, 0, 0), bolt.getRigidbody.velocity);
		EngineLoop.Run(120);
		Assert.True(bolt == null);
		Assert.Single(carrier.GetComponentsInChildren<ProjectileHandler>());
		// A shooter added with none of its fields set destroys itself within one step.
		var broken = Prop<Gameplay_Projectile_Shooter>(Vector3.zero);
		EngineLoop.Step();
		Assert.True(broken == null);
	}

	// A formation spawner: a projectile made on each "Point" of its "Formation", launched one per batch.
	[Fact]
	public void C11_FormationSpawner()
	{
		var (w, e) = World();
		EngineLoop.Run(3);
		errors.Clear();
		var prefab = EngineLoop.CreatePrefab("Orb");
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<ProjectileHandler>();
		// Each spawner gets four Point children under Formation, a launch rate of 0.5 and a 0.1
		// delay; only creationRate differs.
		Func<float, Gameplay_Projectile_FormationHandler> spawner = creationRate =>
		{
			var go = new GameObject("Spawner");
			go.SetActive(false);
			go.transform.position = new Vector3(-20, 30, 0);
			var formation = new GameObject("Formation").transform;
			formation.SetParent(go.transform, false);
			for (int i = 0; i < 4; i++) new GameObject("Point " + i).transform.SetParent(formation, false);
			var f = go.AddComponent<Gameplay_Projectile_FormationHandler>();
			foreach (var (n, v) in new (string, object)[] { ("projectilePrefab", prefab), ("projectileCreationRate", creationRate), ("launchProjectilesRate", 0.5f), ("launchProjectilesDelayTime", 0.1f), ("launchDelayBasedOnAnimator", false) })
				SceneLoader.Set(f, n, v);
			go.SetActive(true);
			return f;
		};
		var carrier = EffectHandler.instance.getProjectilesCarrier;
		// With creationRate 0 there is one projectile in the carrier after 10 steps.
		var all = spawner(0);
		EngineLoop.Run(10);
		Assert.Single(carrier.GetComponentsInChildren<ProjectileHandler>());
		var slow = spawner(1); // the launch comes before the second projectile is made: it waits for it
		// After 300 steps both spawners are destroyed and the carrier holds 8 projectiles, four
		// per spawner.
		EngineLoop.Run(300);
		Assert.Empty(errors);
		Assert.True(all == null && slow == null);
		Assert.Equal(8, carrier.GetComponentsInChildren<ProjectileHandler>().Length);
	}

	// The player acquires the talent the object asks for (the start's, one rank with a passive amount of 1).
	internal static void Acquire(Object owner, string field) => PlayerData_Talents.instance.SetTalentRank((Data_Talent)SceneLoader.Get(owner, field), 0);

	[Fact]
	public void C18_TalentsInCombat()
	{
		var (w, e) = World();
		EngineLoop.Run(3);
		errors.Clear();
		var talents = Character_CustomModule_Player_TalentsHandler.instance;
		var parry = Character_CustomModule_Player_Parry.instance;
		// At 50 HP, a release without the talent heals nothing; with talent_parryHeal it heals 1%
		// of maximum, e.g. 51 for a maximum of 100.
		w.player.getCharacterData.currentHitPoints = 50;
		parry.delegate_onParryRelease(e);
		Assert.Equal(50, w.player.getCharacterData.currentHitPoints);
		Acquire(talents, "talent_parryHeal");
		parry.delegate_onParryRelease(e);
		Assert.Equal(50 + 0.01f * w.player.getCharacterData.maximumHitPoints, w.player.getCharacterData.currentHitPoints, 2);
		Assert.Equal(0, talents.getRepelDamage);
		// talent_parryBlock_damage makes the repel damage 30, which a parry block then deals to
		// the enemy.
		Acquire(talents, "talent_parryBlock_damage");
		Assert.Equal(30, talents.getRepelDamage, 2);
		float hp = e.getCharacterData.currentHitPoints;
		parry.delegate_onParryBlock(e);
		Assert.Equal(hp - 30, e.getCharacterData.currentHitPoints, 1);
		Assert.Empty(errors);
	}

	[Fact]
	public void C20_LaserBeam()
	{
		var (w, e) = World();
		// A unit box at x 8.5 has its near face at 8, where the beam's line and burn effect stop.
		var wall = new GameObject("Wall", typeof(BoxCollider));
		wall.transform.position = new Vector3(8.5f, 5, 0);
		// A trigger killable on layer 20 at x 4 lies in the beam; it is reported after 25 steps
		// but not after 10.
		var k = Prop<Gameplay_SimpleKillable>(new Vector3(4, 5, 0), c => { c.GetComponent<BoxCollider>().isTrigger = true; c.gameObject.layer = 20; });
		var prefab = EngineLoop.CreatePrefab("Laser");
		// Wire creates the laser's empty references, among them lineRenderersCarrier, where a
		// LineRenderer is added before the prefab is instantiated.
		var laser = Wire(prefab.AddComponent<Gameplay_LaserHandler>(), prefab);
		var line = new GameObject("Beam").AddComponent<LineRenderer>();
		line.transform.SetParent(((Transform)SceneLoader.Get(laser, "lineRenderersCarrier")), false);
		var beam = Object.Instantiate(prefab, new Vector3(0, 5, 0), Quaternion.identity).GetComponent<Gameplay_LaserHandler>();
		var hits = new List<IHitable>();
		beam.delegate_onHittingObjects += h => hits.AddRange(h);
		EngineLoop.Run(10);
		var lr = beam.GetComponentInChildren<LineRenderer>();
		Assert.Equal(8f, lr.GetPosition(3).x, 3);
		Assert.Equal(8f, ((ParticleSystem)SceneLoader.Get(beam, "burnEffect")).transform.position.x, 3);
		Assert.Empty(hits);
		EngineLoop.Run(15);
		Assert.Contains(k, hits);
		// After StopHitting no hits are reported over 5 steps.
		beam.StopHitting();
		hits.Clear();
		EngineLoop.Run(5);
		Assert.Empty(hits);
	}

	[Fact]
	public void C15_DashEcho()
	{
		var (w, e) = World();
		var echo = Gameplay_Talent_ClawhoundEcho.instance;
		var col = echo.GetComponent<BoxCollider>();
		// The talent is granted, then 130 steps pass before the dash.
		Acquire(echo, "talent_clawhound");
		EngineLoop.Run(130);
		errors.Clear();
		var stamina = Character_CustomModule_PlayerAttributesHandler.instance;
		// Stamina is lowered by 50 before the dash, so it isn't at its maximum when the echo's hit
		// adds 1.
		stamina.AdjustStamina(-50);
		HostInput.SetAxis("MoveDirection", 1);
		// Dash is held for one step with the axis right, then every input is cleared; the echo's
		// collider is on and lies 0 to 1 behind the player.
		HostInput.SetButton("Dash", true);
		EngineLoop.Step();
		HostInput.ClearAll();
		Assert.True(col.enabled);
		float before = stamina.currentStaminaPoints;
		Assert.InRange(w.player.transform.position.x - col.transform.position.x, 0f, 1f);
		var h = Hit(e, 10);
		h.isMeleeHit = true;
		// An enemy melee hit on the echo gives 1 stamina and turns the collider off.
		CombatHandler.HitTarget(echo, h);
		Assert.Equal(before + 1, stamina.currentStaminaPoints, 1);
		Assert.False(col.enabled);
		Assert.Empty(errors);
	}

	[Fact]
	public void C13_WeaponAbility()
	{
		// Built without World so the enemy can be given a weapon carrying
		// Gameplay_Item_PryingSickle.
		EngineLoop.Reset();
		var w = GameWorld.Build();
		var buff = ScriptableObject.CreateInstance<Profile_ModifierEffect>();
		var e = Enemy(new Vector3(3, 1, 0), d =>
		{
			var g = WeaponPrefab();
			SceneLoader.Set(g.AddComponent<Gameplay_Item_PryingSickle>(), "specialBuffTME", buff);
			d.aiParameters.defaultWeaponMain.weaponGraphics = new[] { new Data_Item_Equipable_Weapon.WeaponGraphics(g, "HandRight") };
		});
		EngineLoop.Run(5);
		errors.Clear();
		Assert.Single(e.getCurrentlyEquippedWeaponGraphicHandlers);
		// Activate costs the enemy 20% of its maximum HP and applies the buff with a 30 duration.
		Send(e, "Activate");
		EngineLoop.Step();
		var d0 = e.getCharacterData;
		Assert.Equal(0.8f * d0.maximumHitPoints, d0.currentHitPoints, 1);
		var fx = e.getModifierHandler.getActiveTimedModifiers.Find(m => m.originalProfile == buff);
		Assert.Equal(30f, fx.maxDuration);
		Assert.Empty(errors);
	}

	// The animation event of the caster's clip that sends a message to the weapon it holds.
	static void Send(CharacterHandler caster, string message) => caster.getGraphicHandler.Special(D_EnemiesAi.Asset<Data_AnimationEvent_Special_ActivateWeapon>("activateName", message));

	// The player's weapon with its ability: an item carrying the weapon graphic, given and equipped from the inventory.
	static T Equip<T>(Action<T> set = null) where T : MonoBehaviour
	{
		// Adds T to a fresh weapon prefab, lets set fill it, wires it and equips an item carrying
		// the prefab in the right hand; the T returned is the one on the player's instantiated
		// weapon, not the prefab's.
		var g = WeaponPrefab();
		var c = g.AddComponent<T>();
		set?.Invoke(c);
		Wire(c, g);
		var inv = PlayerData_Inventory.instance;
		inv.getEquippedItems.EquipItem(inv.GiveItem(D_EnemiesAi.Asset<Data_Item_Equipable_Weapon_Melee>("weaponGraphics", new[] { new Data_Item_Equipable_Weapon.WeaponGraphics(g, "HandRight") })));
		EngineLoop.Run(3);
		errors.Clear();
		return Character_CustomModule_PlayerController.playerCharacter.getCurrentlyEquippedWeaponGraphicHandlers[0].GetComponent<T>();
	}

	static Profile_ModifierEffect Stacking(string name)
	{
		// A stackable modifier profile given a readable name.
		var p = D_EnemiesAi.Asset<Profile_ModifierEffect>("canStack", true);
		p.name = name;
		return p;
	}

	[Fact]
	public void C13_Crossblades()
	{
		EngineLoop.Reset();
		var w = GameWorld.Build();
		// 300 maximum poise; the parry must take 100 of it.
		var e = Enemy(new Vector3(2, 1, 0), d => d.combatModule.maximumPoisePoints = 300);
		var parry = D_EnemiesAi.Act("Crossblades Parry");
		Equip<Gameplay_Item_Crossblades>(c => { SceneLoader.Set(c, "parryAction", parry); SceneLoader.Set(c, "parryCEP", D_EnemiesAi.Asset<Profile_CombatEffect>()); });
		float hp = w.player.getCharacterData.currentHitPoints;
		// Activate, then 20 steps: a parryable melee hit is recoiled, the Crossblades parry is
		// played, poise drops to 200 and the player's HP is untouched.
		Send(w.player, "Activate");
		EngineLoop.Run(20);
		var h = Hit(e, 10);
		h.isMeleeHit = h.canBeParried = true;
		w.player.TakeHit(h);
		Assert.Contains("Recoil", h.hitNotes);
		Assert.Same(parry, w.player.getCurrentCharacterAction);
		Assert.Equal(200, e.getCharacterData.currentPoisePoints, 1);
		Assert.Equal(hp, w.player.getCharacterData.currentHitPoints);
		// After a second Activate and 80 steps, the same kind of hit is no longer recoiled.
		Send(w.player, "Activate");
		EngineLoop.Run(80);
		h = Hit(e, 10);
		h.isMeleeHit = h.canBeParried = true;
		w.player.TakeHit(h);
		Assert.DoesNotContain("Recoil", h.hitNotes);
		Assert.Empty(errors);
	}

	[Fact]
	public void C13_DiscardedDevice()
	{
		var (w, e) = World();
		var burn = Stacking("Combustion");
		Equip<Gameplay_Item_DiscardedDevice>(d => { SceneLoader.Set(d, "me_combustion", burn); SceneLoader.Set(d, "me_projectilesBurst", Stacking("Burst")); SceneLoader.Set(d, "me_talentsBuffer", Stacking("Buffer")); });
		// An item event without an automatic front hit; the enemy moved onto the hit triggers is
		// among the characters hit within 3 steps.
		w.player.getGraphicHandler.Item(D_EnemiesAi.Asset<Data_AnimationEvent_Item>("autoHitFront", false));
		e.transform.position = ((Transform)SceneLoader.Get(w.player.getCurrentlyEquippedWeaponGraphicHandlers[0], "hitTriggers")).position;
		EngineLoop.Run(3);
		Assert.Contains(e, w.player.getWeaponHittedCharacters);
		// Applied with 3 stacks; Activate brings them to 6 and the duration to 10 without adding a
		// second modifier.
		var fx = e.getModifierHandler.ApplyTimedModifier(burn, 10, 10, 3);
		EngineLoop.Run(60);
		Send(w.player, "Activate");
		Assert.Equal(6, fx.getStacksCount);
		Assert.Equal(10, fx.currentDuration, 2);
		Assert.Single(e.getModifierHandler.getActiveTimedModifiers);
		Assert.Empty(errors);
	}

	[Fact]
	public void C13_Lantern()
	{
		// The enemy is placed at x 4.
		var (w, e) = World(4);
		var burn = Stacking("Combustion");
		var fire = EngineLoop.CreatePrefab("Combustion");
		fire.AddComponent<SphereCollider>().isTrigger = true;
		// A trigger damage zone that doesn't deal damage instantly, used as the combustion prefab.
		fire.AddComponent<Volume_DamageZone>().instantDamage = false;
		Equip<Gameplay_Item_Lantern>(l =>
		{
			// ActivateFunction is a non-public nested enum, set to its value 1.
			SceneLoader.Set(l, "activateFunction", Enum.ToObject(typeof(Gameplay_Item_Lantern).GetNestedType("ActivateFunction", BindingFlags.NonPublic), 1));
			SceneLoader.Set(l, "tme_combustion", burn);
			SceneLoader.Set(l, "combustionPrefab", fire);
		});
		e.getModifierHandler.ApplyTimedModifier(burn, 10, 10, 3);
		float hp = e.getCharacterData.currentHitPoints;
		// ActivateLantern puts a damage zone under the enemy's head socket and clears the
		// combustion stacks; there is no damage after 25 steps and GetCombustionDamage(3) after
		// 35.
		Send(w.player, "ActivateLantern");
		Assert.NotNull(e.GetGraphicSocket("Head").getSocketTransform.GetComponentInChildren<Volume_DamageZone>());
		Assert.Equal(0, e.getModifierHandler.TimedModifierStacksCount(burn));
		EngineLoop.Run(25);
		Assert.Equal(hp, e.getCharacterData.currentHitPoints);
		EngineLoop.Run(10);
		Assert.Equal(hp - Gameplay_Item_Lantern.GetCombustionDamage(3), e.getCharacterData.currentHitPoints, 1);
		Assert.Empty(errors);
	}

	// The Ascended Greatsword's echo: Activate places the echo at the player; an enemy's melee hit on it within 0.5 s triggers the sword.
	[Fact]
	public void C15_WeaponEcho()
	{
		var (w, e) = World();
		var echo = Gameplay_Item_WeaponEchoTrigger.instance;
		var col = echo.GetComponent<BoxCollider>();
		var swing = D_EnemiesAi.Act("Greatsword Echo");
		// The echo's collider is off until Activate places it at the player; 35 steps later it is
		// off again.
		Equip<Gameplay_Item_AscendedGreatsword>(s => SceneLoader.Set(s, "onTriggerAction", swing));
		Assert.False(col.enabled);
		Send(w.player, "Activate");
		Assert.True(col.enabled);
		Assert.Equal(w.player.transform.position, echo.transform.position);
		EngineLoop.Run(35);
		Assert.False(col.enabled);
		// Within the window the enemy's melee hit triggers the swing: collider off, swing action
		// played, the player protected with hyperarmor and timeScale at 0.2.
		Send(w.player, "Activate");
		var h = Hit(e, 10);
		h.isMeleeHit = true;
		CombatHandler.HitTarget(echo, h);
		Assert.False(col.enabled);
		Assert.Same(swing, w.player.getCurrentCharacterAction);
		Assert.True(w.player.isProtected && w.player.hasHyperarmor);
		Assert.Equal(0.2f, Time.timeScale, 3);
		Assert.Empty(errors);
	}

	[Fact]
	public void C10_ProjectileBomb()
	{
		// Enemy at x 6, past the wall that spans x 4.5 to 5.5.
		var (w, e) = World(6);
		EngineLoop.Run(3);
		errors.Clear();
		var wall = new GameObject("Wall", typeof(BoxCollider));
		wall.transform.position = new Vector3(5, 1.5f, 0);
		var p = Projectile(new Vector3(1, 1.5f, 0), w.player);
		p.gameObject.SetActive(false);
		var area = ScriptableObject.CreateInstance<Data_AnimationEvent_Area>();
		SceneLoader.Set(area, "effectRadius", 2.5f);
		// With raw values the 12 multiplier is the damage itself; the bomb stopped at the wall
		// reaches the enemy with its 2.5 radius, and it loses exactly 12.
		SceneLoader.Set(area.getHitParameters, "multipliersAreRawValues", true);
		SceneLoader.Set(area.getHitParameters, "hitPowerMultiplier", 12f);
		SceneLoader.Set(p.gameObject.AddComponent<Projectile_Bomb>(), "area", area);
		p.gameObject.SetActive(true);
		EngineLoop.Step();
		float hp = e.getCharacterData.currentHitPoints;
		p.LaunchProjectile(new Vector3(8, 0, 0), ProjectileHandler.LaunchParameters.ProjectileFlightMethod.Straight);
		EngineLoop.Run(40);
		Assert.Equal(hp - 12, e.getCharacterData.currentHitPoints, 1);
		Assert.True(p == null);

		// A pull-reflect shot the player pulls at the end of its life: it expires mid-pull, and the player gets control back.
		var q = Projectile(new Vector3(3, 1.5f, 0), e);
		// Lifetime 0.05 set after one step, then absorbed toward a point one unit above the
		// player; within 10 steps it has expired, and input blocking and protection are off.
		var pull = q.gameObject.AddComponent<Projectile_PullReflect>();
		EngineLoop.Step();
		q.SetLifetime(0.05f);
		pull.OnAbsorb(w.player, w.player.transform.position + Vector3.up);
		EngineLoop.Run(10);
		Assert.True(q == null);
		Assert.False(Character_CustomModule_PlayerController.instance.hardBlockInput);
		Assert.False(w.player.isProtected);

		// A self-homing orb: kicked up, then launched at the player and homing on it; it hits the player and takes HP.
		var orb = Projectile(new Vector3(3, 1.5f, 0), e);
		// Homing is set by name while inactive, then the self-homing launcher is added; within 180
		// steps the orb hits the player.
		orb.gameObject.SetActive(false);
		SceneLoader.Set(orb, "homingFactor", 8f);
		SceneLoader.Set(orb, "enableHomingFactor", true);
		SceneLoader.Set(orb, "fullHoming", true);
		SceneLoader.Set(orb, "homingAcceleration", 20f);
		orb.gameObject.AddComponent<Projectile_SelfHomingLauncher>();
		orb.gameObject.SetActive(true);
		hp = w.player.getCharacterData.currentHitPoints;
		EngineLoop.Run(180);
		Assert.True(w.player.getCharacterData.currentHitPoints < hp);
		Assert.Empty(errors);
	}

	[Fact]
	public void C14_FingerBladeShots()
	{
		EngineLoop.Reset();
		var w = GameWorld.Build();
		// A Stab action of solid length 2 and a burst event that makes 2 Needle projectiles.
		var shoot = ScriptableObject.CreateInstance<Data_Character_Action>();
		SceneLoader.Set(shoot, "animationStateName", "Stab");
		SceneLoader.Set(shoot, "solidActionLength", 2f);
		var burst = ScriptableObject.CreateInstance<Data_AnimationEvent_Special_ProjectileBurst>();
		SceneLoader.Set(burst, "projectilePrefab", EngineLoop.CreatePrefab("Needle").AddComponent<Rigidbody>().gameObject.AddComponent<ProjectileHandler>());
		SceneLoader.Set(burst, "projectileCount", 2);
		var e = Enemy(new Vector3(3, 1, 0), d =>
		{
			var g = WeaponPrefab();
			var f = g.AddComponent<Gameplay_Item_Weapon_FingerBlade>();
			SceneLoader.Set(f, "shootActions_normal", new List<Data_Character_Action> { shoot });
			SceneLoader.Set(f, "shootEventNormal", burst);
			d.aiParameters.defaultWeaponMain.weaponGraphics = new[] { new Data_Item_Equipable_Weapon.WeaponGraphics(g, "HandRight") };
		});
		EngineLoop.Run(5);
		errors.Clear();
		var item = ScriptableObject.CreateInstance<Data_AnimationEvent_Item>();
		SceneLoader.Set(item, "autoHitFront", false);
		// ExecuteAction must accept the shoot action; an item event during it, with a killable
		// placed on the triggers, yields 2 projectiles owned by the enemy.
		Assert.True(e.ExecuteAction(shoot));
		e.getGraphicHandler.Item(item);
		EngineLoop.Step();
		var triggers = (Transform)SceneLoader.Get(e.getCurrentlyEquippedWeaponGraphicHandlers[0], "hitTriggers");
		Prop<Gameplay_SimpleKillable>(triggers.position);
		EngineLoop.Run(4);
		var shots = EffectHandler.instance.getProjectilesCarrier.GetComponentsInChildren<ProjectileHandler>();
		Assert.Equal(2, shots.Length);
		Assert.All(shots, s => Assert.Same(e, s.owner));
		Assert.Empty(errors);
	}
}
