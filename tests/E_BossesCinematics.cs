/*
 * Runs boss and mini-boss encounters from start to end in a built game world. World resets the
 * engine loop and clears the captured error log. Boss assembles an inactive character the way its
 * prefab would and then activates it, and Hit lands player-owned hits on it. E15 follows the boss
 * HUD from entry through a hit to exit. E14 runs a mini-boss arena from targeting the player to
 * death, then checks that targeting someone else opens no encounter. Each test ends by asserting
 * that no error was logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class E_BossesCinematics
{
    /// <summary>
    /// The list is static and shared by both tests, and the static constructor subscribes only
    /// once, so World must clear it or errors from an earlier test would fail a later one.
    /// </summary>
    static readonly List<string> errors = new List<string>();
    /// <summary>
    /// Only log lines starting with "Error" are kept; other lines pass through uncounted.
    /// </summary>
    static E_BossesCinematics() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

    static GameWorld World()
    {
        // Resetting before Build gives each test a fresh world; the clear comes after Build, so
        // errors logged while building are dropped.
        EngineLoop.Reset();
        var w = GameWorld.Build();
        w.player.tag = "Character";
        errors.Clear();
        return w;
    }

    /// <summary>
    /// On failure the message holds at most the first two captured errors.
    /// </summary>
    static void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors.Take(2)));

    /// <summary>
    /// Creates a named ScriptableObject and sets each (field, value) pair by name in order, so a
    /// later pair for the same field wins.
    /// </summary>
    static T Asset<T>(string name, params (string f, object v)[] fields) where T : ScriptableObject
    {
        var a = ScriptableObject.CreateInstance<T>();
        a.name = name;
        foreach (var (f, v) in fields) SceneLoader.Set(a, f, v);
        return a;
    }

    static GameObject Inactive(string name, Vector3 at = default, Transform parent = null)
    {
        var go = new GameObject(name);
        // Left inactive so callers can add components and set fields before any of them wakes.
        go.SetActive(false);
        if (parent) go.transform.SetParent(parent, false);
        // Position is set after parenting, so at is a world position whatever the parent.
        go.transform.position = at;
        return go;
    }

    // A component as a scene or prefab holds it: fields set, then each null serialized engine part gets a child carrying it.
    static T Wired<T>(GameObject go, params (string f, object v)[] fields) where T : Component => Wire(go.GetComponent<T>() ?? go.AddComponent<T>(), fields);

    static T Wire<T>(T c, params (string f, object v)[] fields) where T : Component
    {
        foreach (var (f, v) in fields) SceneLoader.Set(c, f, v);
        return C_Combat.Wire(c, c.gameObject);
    }

    // A boss or enemy as its prefab holds it: CharacterHandler with its Data_Character, graphic prefab and AIController.
    static CharacterHandler Boss(string name, float x, float hp = 100, Profile_Family family = null)
    {
        // The data carries the name, the family (E15 reads its name term for the HUD), the
        // hit-point ceiling and a default weapon with reach 1.
        var d = ScriptableObject.CreateInstance<Data_Character>();
        d.characterName = name;
        d.family = family;
        SceneLoader.Set(d.combatModule, "_maximumHitPoints", hp);
        d.aiStartingState = Asset<Data_AIBehaviour_State>("Idle State");
        var g = EngineLoop.CreatePrefab(name + " Graphic");
        g.AddComponent<Animator>().Play("Idle");
        d.characterGraphicHandlerPrefab = Wired<CharacterGraphicHandler>(g);
        Wired<CharacterEffects>(g);
        d.aiParameters.defaultWeaponMain = Asset<Data_Item_Equipable_Weapon>("Claws", ("reachRange", 1f));
        // The object stays inactive until every component is added and wired and characterData is
        // set, so none of them wakes without its data.
        var go = Inactive(name, new Vector3(x, 1, 0));
        go.layer = LayerMask.NameToLayer("Character");
        go.tag = "Character";
        // All nine components go onto the one inactive object in this order.
        foreach (var t in new[] { typeof(CharacterDelegates), typeof(CharacterEquipmentHandler), typeof(CharacterCombatHandler), typeof(CharacterModifierHandler), typeof(Rigidbody), typeof(CapsuleCollider), typeof(Syncer), typeof(CharacterHandler), typeof(AIController) })
            go.AddComponent(t);
        // Only MonoBehaviours are wired; Rigidbody and CapsuleCollider are engine components and
        // are skipped here.
        foreach (var c in go.GetComponents<MonoBehaviour>()) Wire(c);
        SceneLoader.Set(go.GetComponent<CharacterHandler>(), "characterData", d);
        go.SetActive(true);
        return go.GetComponent<CharacterHandler>();
    }

    /// <summary>
    /// The hit is attributed to the player character. Power acts as damage in these tests: 50
    /// halves a 100-HP boss, and two hits of 60 kill it.
    /// </summary>
    static void Hit(CharacterHandler target, float power) =>
        target.getCombatHandler.TakeHit(new HitParameters(new HitParametersConstructorArg(HitParametersConstructorEnum.Hitter, Character_CustomModule_PlayerController.playerCharacter),
            new HitParametersConstructorArg(HitParametersConstructorEnum.HitPower, power)), false);

    /// <summary>
    /// One second of mono audio: 44100 samples at 44100 Hz.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    [Fact]
    public void E15_BossHudShowsTheBossHp()
    {
        World();
        var hud = GUI_BossHud.instance;
        // Registers English text for the family's name term, so the HUD can be checked for "The
        // Vulture" rather than the raw term.
        I2.Loc.LocalizationManager.AddTerm("English", "Family/Vulture", "The Vulture");
        var boss = Boss("Vulture", 10, 100, Asset<Profile_Family>("Vulture", ("nameTerm", "Family/Vulture")));
        // Three frames let the boss run its startup before the HUD is entered.
        EngineLoop.Run(3);
        hud.EnterBossHud(boss);
        var fill = ((RectTransform[])SceneLoader.Get(hud, "hpBarFills"))[0];
        var delta = ((RectTransform[])SceneLoader.Get(hud, "hpBarDeltas"))[0];
        var bar = ((Animator[])SceneLoader.Get(hud, "hudAnimators"))[0];
        Assert.Equal("The Vulture", ((TMPro.TMP_Text)SceneLoader.Get(hud, "encounterNameText")).text);
        // At full health the fill's width offset is 0.
        Assert.Equal(0f, fill.sizeDelta.x);
        // Only the first HP bar is used for a single boss; the second bar's animator object stays
        // inactive.
        Assert.False(((Animator[])SceneLoader.Get(hud, "hudAnimators"))[1].gameObject.activeSelf);

        Hit(boss, 50);
        // Losing 50 of 100 HP is expected to move the fill's sizeDelta.x from 0 to -100, within
        // one decimal.
        Assert.Equal(-100f, fill.sizeDelta.x, 1);
        Assert.True(bar.GetCurrentAnimatorStateInfo(0).IsName("Shake"));
        Assert.True(delta.gameObject.activeSelf);
        // The delta bar, shown right after the hit, is expected to be hidden again within 300
        // frames.
        EngineLoop.Run(300);
        Assert.False(delta.gameObject.activeSelf);

        hud.ExitBossHud();
        Assert.True(bar.GetCurrentAnimatorStateInfo(0).IsName("Fade Out"));
        Assert.False(hud.getIsActive);
        EngineLoop.Run(120);
        Assert.False(((Transform)SceneLoader.Get(hud, "graphicCarrier")).gameObject.activeSelf);
        // A second exit on an already closed HUD must log no error.
        hud.ExitBossHud();
        NoErrors();
    }

    [Fact]
    public void E14_MiniBossEncounterRunsFromTargetToDeath()
    {
        World();
        var hud = GUI_BossHud.instance;
        var boss = Boss("Clawhound Alpha", 6, 100, Asset<Profile_Family>("Clawhound"));
        var wall = new GameObject("Shortcut Door");
        // Engaging the arena scene is what lets the encounter later mark it as encountered.
        LevelManager.instance.AddEngagedScene("_05_Arena");
        var go = Inactive("Mini Boss Arena");
        var track = new MusicHandler.MusicData { loop = Clip("Miniboss Loop") };
        // The wall is listed under onEncounter_disable, so it is expected off during the fight and
        // back on after the boss dies.
        var arena = Wired<Gameplay_MiniBossMechanic>(go, ("miniBoss", boss), ("encounterNameTerm", "Encounter/Alpha"), ("musicData", track), ("onEncounter_disable", new[] { wall }));
        go.SetActive(true);
        EngineLoop.Run(5);
        var colliders = (Transform)SceneLoader.Get(arena, "arenaColliderCarrier");
        // The arena colliders stay off until the encounter starts.
        Assert.False(colliders.gameObject.activeSelf);

        // Targeting the player starts the encounter: the HUD, the arena colliders, the disabled
        // wall, the encountered scene and the arena's music loop.
        boss.getAiController.SetTargetToPlayer();
        Assert.True(hud.getIsActive);
        Assert.True(colliders.gameObject.activeSelf);
        Assert.False(wall.activeSelf);
        Assert.True(LevelManager.instance.IsSceneEncountered("_05_Arena"));
        Assert.Same(track.loop, ((AudioSource)SceneLoader.Get(MusicHandler.instance, "musicSourceLoop")).clip);
        // After the first 60 of 100 damage the boss is still alive, and getDamageOnParry is
        // expected at 0.
        Hit(boss, 60);
        Assert.Equal(0f, boss.getCharacterData.combatModule.getDamageOnParry);

        // The second 60 exceeds the remaining 40 HP, so the boss dies and the encounter unwinds
        // within five frames.
        Hit(boss, 60);
        EngineLoop.Run(5);
        Assert.False(boss.getIsAlive);
        Assert.False(hud.getIsActive);
        Assert.False(colliders.gameObject.activeSelf);
        Assert.True(wall.activeSelf);
        Assert.False(LevelManager.instance.isInEncounter);

        // A mini-boss turning on another character first: no encounter, so no arena walls and the way stays open.
        var beta = Boss("Clawhound Beta", 4, 100, Asset<Profile_Family>("Clawhound"));
        var gate = new GameObject("Side Gate");
        var arena2 = Wired<Gameplay_MiniBossMechanic>(Inactive("Second Arena"), ("miniBoss", beta), ("musicData", track), ("onEncounter_disable", new[] { gate }));
        arena2.gameObject.SetActive(true);
        EngineLoop.Run(30);
        // The target is set straight on the AI knowledge to another character, not the player,
        // which must leave the arena colliders off and the gate active.
        beta.getAiController.getAiKnowledge.currentTarget = Boss("Stray", 8);
        Assert.False(((Transform)SceneLoader.Get(arena2, "arenaColliderCarrier")).gameObject.activeSelf);
        Assert.True(gate.activeSelf);
        NoErrors();
    }
}
