using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class H_LevelObjects
{
    public class Probe : Volume_Base
    {
        public string type = "";
        public List<string> log = new List<string>();
        public override string GetVolumeType() => type;
        protected override void OnCharacterEnter(CharacterHandler c) => log.Add("enter " + c.name);
        protected override void OnCharacterExit(CharacterHandler c) => log.Add("exit " + c.name);
        protected override void OnNonCharacterEnter(Collider c) => log.Add("other " + c.name);
    }

    static readonly List<string> errors = new List<string>();
    static H_LevelObjects() => Debug.onLog += l => { if (l.StartsWith("Error:")) errors.Add(l); };

    static void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));

    static GameWorld World()
    {
        EngineLoop.Reset();
        errors.Clear();
        var w = GameWorld.Build();
        // What the player's prefab and the parameters asset hold that GameWorld leaves out.
        w.player.tag = "Character";
        SceneLoader.Set(w.player.getGraphicHandler, "deathAnimation", "Death");
        SceneLoader.Set(w.parameters, "damageFlashMaterial", new Material(Shader.Find("Flash")));
        return w;
    }

    // A volume as a scene holds it: a trigger box at x, fields set before Awake.
    static T Volume<T>(float x, params (string f, object v)[] fields) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2, 3, 4);
        go.transform.position = new Vector3(x, 2, 0);
        var t = go.AddComponent<T>();
        foreach (var (f, v) in fields) SceneLoader.Set(t, f, v);
        go.SetActive(true);
        return t;
    }

    static void Walk(GameWorld w, float x, int frames = 10)
    {
        var p = w.player.transform.position;
        w.player.transform.position = new Vector3(x, p.y, p.z);
        EngineLoop.Run(frames);
    }

    [Fact]
    public void H1_VolumeBase()
    {
        var w = World();
        var v = Volume<Probe>(5);
        Assert.Equal(LayerMask.NameToLayer("Volume"), v.gameObject.layer);
        Walk(w, 5);
        Walk(w, 10, 40);
        Assert.Equal(new[] { "enter Player", "exit Player" }, v.log);
        var rock = new GameObject("Rock");
        rock.AddComponent<Rigidbody>().useGravity = false;
        rock.AddComponent<SphereCollider>();
        rock.transform.position = new Vector3(5, 2, 0);
        EngineLoop.Step();
        Assert.Equal("other Rock", v.log[^1]);

        var low = Volume<Probe>(20, ("type", "Camera Positioning"), ("volumePriority", 1));
        var high = Volume<Probe>(20, ("type", "Camera Positioning"), ("volumePriority", 3));
        var fog = Volume<Volume_Fog>(20);
        Walk(w, 20);
        Assert.Equal("exit Player", low.log[^1]);
        Assert.Equal(new[] { "enter Player" }, high.log);
        Assert.True(Volume_Base.HasActiveVolumeOfType("Fog"));
        high.gameObject.SetActive(false);
        Assert.Equal("enter Player", low.log[^1]);
        Walk(w, 30, 40);
        Assert.False(Volume_Base.HasActiveVolumeOfType("Fog"));
        NoErrors();
    }

    static float Hp(GameWorld w) => w.player.getCharacterData.currentHitPoints;

    [Fact]
    public void H2_DamageHealKillZones()
    {
        var w = World();
        EngineLoop.Run(130); // the opening's 2 s of protection
        var zone = Volume<Volume_DamageZone>(5, ("hasOnHitEvent", true));
        SceneLoader.Set(zone.hitParameters, "hitPowerMultiplier", 10f);
        int hits = 0;
        zone.onHitEvent.AddListener(() => hits++);
        Walk(w, 5, 2);
        float hp = Hp(w);
        Assert.True(hp < 100 && hits == 1, $"hp {hp} hits {hits} {string.Join(";", errors)}");
        EngineLoop.Run(40);
        Assert.True(Hp(w) < hp);
        Walk(w, 10, 40);

        var effect = new GameObject("Glow");
        effect.SetActive(false);
        var heal = Volume<Volume_HealZone>(15, ("effectOnEnter", new GameObject("Burst").AddComponent<ParticleSystem>()), ("attachedEffect", effect));
        SceneLoader.Set(heal.targets, "allies", true);
        hp = Hp(w);
        Walk(w, 15, 2);
        Assert.Equal(hp + 5, Hp(w), 3);
        Assert.Contains(heal.transform.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Glow") && Mathf.Abs(t.position.x - 15) < 0.01f);

        Volume<Volume_KillZone>(25);
        Walk(w, 25, 2);
        Assert.False(w.player.getIsAlive);
        Assert.True(Character_CustomModule_PlayerController.instance.nextDeathIsQuick);
        NoErrors();
    }

    [Fact]
    public void H3_PlayerMovementVolumes()
    {
        var w = World();
        var move = w.player.getMovementHandler;
        var point = new GameObject("Reform").transform;
        Volume<Volume_Player_FallDamageImmunity>(5);
        Volume<Volume_SetSafeReformPoint>(5, ("reformPoints", new[] { point }));
        Volume<Volume_BlockMobilityConsumables>(5);
        Walk(w, 5);
        Assert.True(move.isImmuneToFallDamage);
        Assert.Equal(point, move.safeReformPoint);
        Assert.Equal(1, Character_CustomModule_PlayerController.instance.getBlockMobilityConsumables);
        Walk(w, 10, 40);
        Assert.False(move.isImmuneToFallDamage);
        Assert.Null(move.safeReformPoint);
        Assert.Equal(0, Character_CustomModule_PlayerController.instance.getBlockMobilityConsumables);

        Volume<Volume_ForcePush>(15);
        Walk(w, 15, 2);
        Assert.True(w.player.getRigidBody.velocity.y > 15, $"{w.player.getRigidBody.velocity} {w.player.transform.position}");
        for (int i = 0; i < 300 && w.player.getRigidBody.velocity.y > 0; i++) EngineLoop.Step();
        EngineLoop.Run(2);
        Assert.True(move.getEnterAirPoint.y > 20, $"{move.getEnterAirPoint}");
        NoErrors();
    }
}
