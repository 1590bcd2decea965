/*
 * Drives the game through whole simulated sessions to check that progress survives saving,
 * restarting and scene streaming. Each fact starts the game through World, which resets the engine
 * loop, clears the shared error log and builds a fresh world, optionally on a save folder. Passing
 * the same folder to a second World after EngineLoop.Quit stages a restart that reads the earlier
 * save. Helpers build assets and inactive scene objects, set their fields by name through
 * SceneLoader, and only then activate them. Frames advance only through EngineLoop.Step and Run,
 * so each assert follows a counted number of frames. Most facts also require the shared error list
 * to stay empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class G_ProgressSave
{
    /// <summary>
    /// Each call yields a new GUID-named temp folder, so save files from different facts never mix;
    /// a fact reuses the one returned value when it needs a restart to read back its own save.
    /// </summary>
    static string Folder() => Path.Combine(Path.GetTempPath(), "grime-g-" + System.Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Shared by every fact in the class and cleared at the start of each World call, so it only
    /// holds errors logged since the latest start.
    /// </summary>
    static readonly List<string> errors = new List<string>();
    /// <summary>
    /// Subscribes once for the class; every log line beginning with "Error" is recorded, and facts
    /// assert the list is empty or print its first two entries as the failure message.
    /// </summary>
    static G_ProgressSave() => Debug.onLog += l => { if (l.StartsWith("Error")) errors.Add(l); };

    // The game as a fresh process starts it; `before` runs on the assets the scene registers, before the game reads them.
    static GameWorld World(string folder = null, System.Action before = null)
    {
        // Reset and clear must come before Build so that nothing from an earlier fact's world or
        // log leaks into the checks of this one.
        EngineLoop.Reset();
        errors.Clear();
        // Hooked before Build so the callback fires while Build loads the scene; that is how G2
        // edits the default preset and G4, G5, G6 register families before the game reads its
        // tables.
        if (before != null) UnityEngine.SceneManagement.SceneManager.sceneLoaded += (s, m) => before();
        var w = GameWorld.Build(folder);
        // The tag is set after Build returns, so anything that reads the player's tag during Build
        // does not see it yet.
        w.player.tag = "Character";
        return w;
    }

    /// <summary>
    /// Each (field, value) pair is applied by field name on a new ScriptableObject, after the asset
    /// name is set.
    /// </summary>
    static T Asset<T>(string name, params (string f, object v)[] fields) where T : ScriptableObject
    {
        var a = ScriptableObject.CreateInstance<T>();
        a.name = name;
        foreach (var (f, v) in fields) SceneLoader.Set(a, f, v);
        return a;
    }

    // A hunt family and the talent it unlocks, as their asset files hold them, listed in the game's hashtables.
    static Profile_Family Family(string name, bool boss = false, int currency = 0)
    {
        // The family name doubles as its ID, which is the key Profile_Family_By later looks up.
        var f = Asset<Profile_Family>(name, ("familyName", name), ("familyID", name), ("isBoss", boss), ("currencyOnUnlock", currency));
        // Two ranks of 10 and 20 give rank indices 0 and 1 only, which is why G5 expects a
        // requested rank of 9 to come back as 1; the "Talent/" + name term is the one G4 localizes
        // to read "Max HP +10%" for rank 0.
        var t = Asset<Data_Talent>(name + " Talent", ("talentID", name + " Talent"), ("unlockedByFamily", f), ("bonusTerm", "Talent/" + name),
            ("passiveModifier", CharacterModifierHandler.ModifierStatType.MaxHP_Flat), ("ranksData", new[] { Rank(10), Rank(20) }));
        // The link runs both ways: the talent names its family through unlockedByFamily and the
        // family points back through linkedTalent, so acquiring by kill can reach the talent.
        f.linkedTalent = t;
        Hashtable_Families.getHashtable.AddFamilyToTable(name, f);
        // Registered under its talent ID, name + " Talent", so repeated Family calls after a
        // restart register fresh assets under the same keys.
        Hashtable_Talents.getHashtable.AddTalentToTable(t.getTalentID, t);
        return f;
    }

    // A component as a scene holds it, built inactive: fields set, then each null serialized engine part gets a child carrying it.
    static T Wired<T>(GameObject go, params (string f, object v)[] fields) where T : Component
    {
        // Reuses a component the object already has, so calling this on an object that carries T
        // keeps one instance and only overwrites the given fields.
        var c = go.GetComponent<T>() ?? go.AddComponent<T>();
        foreach (var (f, v) in fields) SceneLoader.Set(c, f, v);
        // Fields are set before Wire runs, so Wire only fills in the engine parts the fields left
        // empty.
        return C_Combat.Wire(c, go);
    }

    static GameObject Inactive(string name, Vector3 at = default)
    {
        var go = new GameObject(name);
        // Deactivated before the position and any component are added, so Awake and OnEnable of
        // later components wait for the caller's SetActive(true).
        go.SetActive(false);
        go.transform.position = at;
        return go;
    }

    static void Press(string button, int frames = 1)
    {
        // The button stays down for the given number of frames; the release is set without
        // stepping, so the game sees it on the next Step or Run.
        HostInput.SetButton(button, true);
        EngineLoop.Run(frames);
        HostInput.SetButton(button, false);
    }

    // A checkpoint altar as its prefab holds it: a trigger box, its Syncer, floating shards under their carrier.
    static CheckpointAltar Altar(int id, string area, Vector3 at)
    {
        var go = Inactive("Checkpoint " + area, at);
        go.AddComponent<BoxCollider>().isTrigger = true;
        // A 3 by 3 by 4 trigger around the altar; G8 places the altar one unit right of the player
        // so the player starts inside it.
        go.GetComponent<BoxCollider>().size = new Vector3(3, 3, 4);
        SceneLoader.Set(go.AddComponent<Syncer>(), "syncerID", id);
        // Added after the Syncer and before Wired, so the carrier with its two shards exists when
        // its field is set.
        var carrier = new GameObject("Shards").transform;
        carrier.SetParent(go.transform, false);
        for (int i = 0; i < 2; i++)
        {
            var shard = new GameObject("Shard " + i);
            shard.transform.SetParent(carrier, false);
            // Gravity is off so the shards stay where the floating effect puts them instead of
            // falling.
            shard.AddComponent<Rigidbody>().useGravity = false;
            shard.AddComponent<Effect_FloatingRigidbody>();
        }
        var altar = Wired<CheckpointAltar>(go, ("areaName", area), ("floatingRigidbodiesCarrier", carrier));
        ((MeshRenderer)SceneLoader.Get(altar, "cpRenderer")).material = new Material(Shader.Find("Checkpoint"));
        // Activation comes last, so the altar wakes with area, carrier and renderer all in place.
        go.SetActive(true);
        return altar;
    }

    static Data_Talent.RanksData Rank(float amount)
    {
        var r = new Data_Talent.RanksData();
        SceneLoader.Set(r, "passiveModifierAmount", amount);
        // An empty array means the rank carries no event-based effects, only its flat passive
        // amount.
        SceneLoader.Set(r, "eventBasedModifierEffects", new Character_CustomModule_PlayerAttributesHandler.EventBasedModifierEffect[0]);
        r.bonusTermOverride = "";
        return r;
    }

    // An object a scene holds with its Syncer (id as the scene gives it), built inactive so its fields are set before Awake.
    static T Synced<T>(string name, int id, params System.Type[] more) where T : Component
    {
        // Built inactive so the Syncer ID and any extra components are in place before Awake;
        // callers activate it themselves.
        var go = new GameObject(name);
        go.SetActive(false);
        SceneLoader.Set(go.AddComponent<Syncer>(), "syncerID", id);
        // Extra types are added before T, so a component T that needs, say, a BoxCollider finds it
        // already there (G6).
        foreach (var t in more) go.AddComponent(t);
        // When T is Syncer the one just added is returned; otherwise T is fetched or added on the
        // same object.
        return typeof(T) == typeof(Syncer) ? go.GetComponent<T>() : go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    [Fact]
    public void G1_SyncerAndGlobalFlagsSurviveTheSaveFile()
    {
        var folder = Folder();
        World(folder);
        // Syncer ID 7 is what ties this object to its saved state across the restart below.
        var s = Synced<Syncer>("Door", 7);
        s.gameObject.SetActive(true);
        EngineLoop.Step();
        s.SetFlagValue("X", 2);
        // Setting Disabled to 1 is what makes the object come back inactive after the restart.
        s.SetFlagValue("Disabled", 1);
        Assert.Equal(2, s.GetFlagValue("X"));
        var changed = new List<string>();
        SyncHandler.instance.delegate_onGlobalSyncerFlagChange += (f, v) => changed.Add(f + "=" + v);
        SyncHandler.SetGlobalFlagValue("F", 1);
        // The delegate fires once for the global change, with flag name and new value.
        Assert.Equal(new[] { "F=1" }, changed);
        // Quitting writes the save file under the folder passed to World.
        EngineLoop.Quit();
        Assert.True(File.Exists(folder + "/Save Files/EditorSave.gd"));

        // Same folder, so this second start loads what the first one saved.
        World(folder);
        Assert.Equal(1, SyncHandler.GetGlobalFlagValue("F"));
        // A flag that was never set is reported as absent, not as stored zero.
        Assert.False(SyncHandler.HasGlobalFlag("G"));
        // A new object with the same ID 7 stands for the scene holding the door again; after two
        // frames it carries X=2 and has turned itself off because of Disabled.
        var again = Synced<Syncer>("Door", 7);
        again.gameObject.SetActive(true);
        EngineLoop.Run(2);
        Assert.Equal(2, again.GetFlagValue("X"));
        Assert.False(again.gameObject.activeSelf);
    }

    [Fact]
    public void G2_NewGamePresetAndPlayerDataRoundTrip()
    {
        var folder = Folder();
        World(folder, () =>
        {
            // Runs during scene load, so the preset is changed before the game copies it into a
            // new save.
            var preset = Resources.Load<PlayerDataPreset>("Internal/Player Data Presets/_Default");
            SceneLoader.Set(preset, "huntPoints", 3);
            SceneLoader.Set(preset, "unlockedCheckpoints", new[] { "AreaTitle/Hub" });
            SceneLoader.Set(preset, "visitedAreas", new[] { "AreaTitle/Hub" });
            SceneLoader.Set(preset.getInventory, "currencyAmount", 40);
        });
        Assert.Equal(3, PlayerData_Hunt.instance.getHuntPoints);
        Assert.Equal(40, PlayerData_Inventory.instance.getCurrencyAmount);
        Assert.Contains("AreaTitle/Hub", SyncHandler.getGeneralData.unlockedCheckpoints);
        // A new game also sets this intro flag to 1 on its own.
        Assert.Equal(1, SyncHandler.GetGlobalFlagValue("Special Intro 0"));

        PlayerData_Hunt.instance.ModifyHuntPoints(4);
        // SaveData writes the player data JSON into the general data, where the serialized hunt
        // points show 3 + 4 = 7.
        PlayerData.instance.SaveData();
        Assert.Contains("\"huntPoints\": 7", SyncHandler.getGeneralData.playerDataJson);
        EngineLoop.Run(5);
        EngineLoop.Quit();
        World(folder);
        Assert.Equal(7, PlayerData_Hunt.instance.getHuntPoints);
        Assert.Equal(40, PlayerData_Inventory.instance.getCurrencyAmount);
        // Exactly one entry after the restart: loading the save does not add the preset's
        // checkpoint a second time.
        Assert.Equal(new[] { "AreaTitle/Hub" }, SyncHandler.getGeneralData.unlockedCheckpoints);
        Assert.Empty(errors);
    }

    [Fact]
    public void G3_AttributeRankRaisesTheStatAndTheLevel()
    {
        var w = World();
        var health = w.parameters.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Health);
        var thresholds = (SortedDictionary<int, float>)SceneLoader.Get(health, "modifiersThresholdValues");
        // Threshold entries are edited in place on the shared attribute data, so the changes hold
        // only for this world.
        thresholds[10] = 2;
        thresholds[99] = 1;
        // With these thresholds, rank 15 of Health is expected to give 25, and rank 16 raises
        // maximum HP by 26 over the starting value.
        Assert.Equal(25, health.GetModifierValue(15));
        int level = -1;
        PlayerData_Attributes.instance.delegate_onLevelChange += l => level = l;
        float hp = w.player.getCharacterData.maximumHitPoints;
        // Setting the rank directly and then raising it once leaves Health at 16, and the level
        // delegate reports 16 as well.
        PlayerData_Attributes.instance.SetAttributeRank(health, 15);
        PlayerData_Attributes.instance.IncreaseAttributeRank(health);
        Assert.Equal(16, PlayerData_Attributes.instance.getLevel);
        Assert.Equal(16, level);
        Assert.Equal(hp + 26, w.player.getCharacterData.maximumHitPoints);
        // Train cost is asked per level index; the expected values for indices 0 and 1 are fixed
        // numbers.
        Assert.Equal(93, PlayerData_Attributes.instance.GetTrainCostOfLevel(0));
        Assert.Equal(142, PlayerData_Attributes.instance.GetTrainCostOfLevel(1));
        // Reset brings maximum HP back to the value read before any rank was set and the level to
        // 0.
        PlayerData_Attributes.instance.ResetAllAttributes();
        Assert.Equal(hp, w.player.getCharacterData.maximumHitPoints);
        Assert.Equal(0, PlayerData_Attributes.instance.getLevel);
    }

    [Fact]
    public void G4_AbsorbingPreyCountsTheHuntAndABossGrantsItsTalent()
    {
        // The family is registered during load so the hunt tables already hold it when the game
        // starts.
        var w = World(null, () => Family("Clawhound"));
        var beast = Profile_Family_By("Clawhound");
        var counts = new List<int>();
        PlayerData_Hunt.instance.delegate_onAbsorbCountChange += (f, c) => counts.Add(c);
        PlayerData_Hunt.instance.IncreaseAbsorbCount(beast);
        PlayerData_Hunt.instance.IncreaseAbsorbCount(beast);
        Assert.Equal(2, beast.getAbsorbCount);
        // The delegate reports the running count after each absorb, 1 then 2, and the general data
        // keeps a separate total of consumes.
        Assert.Equal(new[] { 1, 2 }, counts);
        Assert.Equal(2, SyncHandler.getGeneralData.count_totalPreyConsumes);

        // A boss family made after the start is still found, since Family puts it in the tables
        // immediately.
        var boss = Family("Shidra", boss: true, currency: 500);
        // HP is lowered first so that the restoring effect of absorbing the boss can be seen as a
        // rise above this value.
        w.player.getCharacterData.currentHitPoints -= 30;
        float hp = w.player.getCharacterData.currentHitPoints;
        PlayerData_Hunt.instance.IncreaseAbsorbCount(boss);
        // Absorbing the boss leaves its talent at rank 0, counts one great prey and pays its 500
        // currency.
        Assert.Equal(0, PlayerData_Talents.instance.GetTalentRank(boss.linkedTalent));
        Assert.Equal(1, SyncHandler.getGeneralData.count_greatPreyConsumed);
        Assert.Equal(500, PlayerData_Inventory.instance.getCurrencyAmount);
        Assert.True(w.player.getCharacterData.currentHitPoints > hp);
        I2.Loc.LocalizationManager.AddTerm("English", "Talent/Shidra", "Max HP +<n>");
        // The rank's 10 replaces the term's placeholder and the text gains a percent sign.
        Assert.Equal("Max HP +10%", boss.linkedTalent.GetRankText(0));
        Assert.Empty(errors);
    }

    /// <summary>
    /// Looks a family up by its ID; after a restart this returns the newly registered asset rather
    /// than an earlier one.
    /// </summary>
    static Profile_Family Profile_Family_By(string name) => Hashtable_Families.getHashtable.GetFamilyByID(name);

    [Fact]
    public void G5_TalentRanksClampAndResetAndSurviveTheSave()
    {
        var folder = Folder();
        World(folder, () => Family("Vulture", boss: true));
        var talent = Profile_Family_By("Vulture").linkedTalent;
        var told = new List<string>();
        // Each acquisition reports the new and old rank; -1 as the old value marks a talent that
        // was not acquired before.
        PlayerData_Talents.instance.delegate_talentAcquisition += (t, n, o) => told.Add(n + "/" + o);
        Assert.False(PlayerData_Talents.instance.IsTalentAquired(talent));
        // A kill count on the boss family acquires its linked talent at rank 0, which gives the
        // "0/-1" entry.
        Profile_Family_By("Vulture").GiveFamilyKillCount();
        Assert.True(PlayerData_Talents.instance.IsTalentAquired(talent));
        // Nine exceeds the two ranks the talent has, so the rank is held at 1, giving the "1/0"
        // entry.
        PlayerData_Talents.instance.SetTalentRank(talent, 9);
        Assert.Equal(1, PlayerData_Talents.instance.GetTalentRank(talent));
        Assert.Equal(new[] { "0/-1", "1/0" }, told);
        Assert.Equal(1, SyncHandler.getGeneralData.count_greatPreyConsumed);
        PlayerData_Inventory.instance.GiveItem(GlobalParameters.instance.getItemParameters.getRefundPointItem, 2); // the start's own item, in its hashtable
        Data_Talent Teleport() => (Data_Talent)SceneLoader.Get(GUI_CheckpointOptionsMenu.instance, "talentRequired_teleport"); // the start's, in its hashtable
        PlayerData_Talents.instance.SetTalentRank(Teleport(), 0);
        Assert.Equal(0, PlayerData_Talents.instance.GetTalentRank(Teleport()));
        // Frames run before Quit so the game has time to write its state before the save file is
        // closed.
        EngineLoop.Run(100);
        EngineLoop.Quit();

        // The family must be registered again on the new start, and the talent fetched again,
        // because the hunt tables are rebuilt.
        World(folder, () => Family("Vulture", boss: true));
        talent = Profile_Family_By("Vulture").linkedTalent;
        Assert.Equal(1, PlayerData_Talents.instance.GetTalentRank(talent));
        Assert.Equal(0, PlayerData_Talents.instance.GetTalentRank(Teleport()));
        GUI_CheckpointOptionsMenu.instance.OpenMenu();
        // Panel button 2 is expected visible once the teleport talent is held, even at rank 0.
        Assert.True(((UnityEngine.UI.Button[])SceneLoader.Get(GUI_CheckpointOptionsMenu.instance, "panelButtons"))[2].gameObject.activeSelf);
        Assert.Equal(1, Profile_Family_By("Vulture").getAbsorbCount);
        Assert.Equal(2, PlayerData_Inventory.instance.getRefundPointsCount);
        PlayerData_Talents.instance.Reset();
        Assert.False(PlayerData_Talents.instance.IsTalentAquired(talent));
        // A null talent counts as acquired, even right after Reset cleared every rank.
        Assert.True(PlayerData_Talents.instance.IsTalentAquired(null));
        Assert.Empty(errors);
    }

    [Fact]
    public void G6_HuntVolumeCountsOnceAndStaysSpent()
    {
        var w = World(null, () => Family("Rat"));
        var v = Synced<Volume_IncreaseHunt>("Hunt Volume", 31, typeof(BoxCollider));
        v.GetComponent<BoxCollider>().isTrigger = true;
        // The 2 by 3 by 4 box centred at (5, 2, 0) spans y from 0.5 to 3.5, so the player at (5,
        // 1, 0) stands inside it.
        v.GetComponent<BoxCollider>().size = new Vector3(2, 3, 4);
        v.transform.position = new Vector3(5, 2, 0);
        SceneLoader.Set(v, "targetFamily", Profile_Family_By("Rat"));
        v.gameObject.SetActive(true);
        w.player.transform.position = new Vector3(5, 1, 0);
        EngineLoop.Run(5);
        Assert.Equal(1, Profile_Family_By("Rat").getAbsorbCount);
        Assert.False(v.gameObject.activeSelf);
        // The spent state is kept as the Syncer's Disabled flag, which is what keeps the volume
        // off rather than only the inactive object.
        Assert.Equal(1, v.GetComponent<Syncer>().GetFlagValue("Disabled"));
        Assert.Empty(errors);
    }

    [Fact]
    public void G7_AchievementAsksSteamWhichIsNotRunning()
    {
        World();
        var a = Asset<Data_Achievement>("Ending", ("defaultID", "ACH_ENDING"));
        Assert.Equal("ACH_ENDING", a.getAchievementID);
        // Once an override ID is set, unlock requests use it instead of the default ID.
        SceneLoader.Set(a, "overrideSteamId", "STEAM_ENDING");
        Steamworks.SteamUserStats.AchievementRequests.Clear();
        a.UnlockAchievement();
        a.UnlockAchievement();
        // Two unlocks send two requests; repeats are not filtered on this side.
        Assert.Equal(new[] { "STEAM_ENDING", "STEAM_ENDING" }, Steamworks.SteamUserStats.AchievementRequests);
        SceneLoader.Set(a, "availableOnPlatform_steam", false);
        a.UnlockAchievement();
        // With Steam marked unavailable for this achievement, a third unlock sends nothing more.
        Assert.Equal(2, Steamworks.SteamUserStats.AchievementRequests.Count);
    }

    [Fact]
    public void G8_CheckpointAltarActivatesSavesAndOpensItsMenu()
    {
        var w = World();
        var menu = GUI_CheckpointOptionsMenu.instance;
        var altar = Altar(100, "AreaTitle/Hub", w.player.transform.position + Vector3.right);
        int activations = 0;
        ((UnityEngine.Events.UnityEvent)SceneLoader.Get(altar, "eventOnActivation")).AddListener(() => activations++);
        // Standing in the trigger for ten frames is not enough; the altar waits for Interact.
        EngineLoop.Run(10);
        Assert.False(altar.getIsActive);
        Press("Interact");
        // During activation the player is held in hard stun, and the altar records itself as the
        // current checkpoint and unlocks its area.
        EngineLoop.Run(150);
        Assert.True(w.player.getIsHardStun);
        Assert.True(altar.getIsActive);
        Assert.Equal(1, activations);
        Assert.Equal(100, SyncHandler.getGeneralData.currentCheckpoint_id);
        Assert.Contains("AreaTitle/Hub", SyncHandler.getGeneralData.unlockedCheckpoints);
        Assert.Equal("AreaTitle/Hub", SyncHandler.getGeneralData.currentAreaNameTerm);
        EngineLoop.Run(600);
        // The checkpoint menu shows only after the long activation sequence, and Cancel closes it
        // and releases the stun.
        Assert.True(((GameObject)SceneLoader.Get(menu, "graphicCarrier")).activeSelf);
        Press("Cancel");
        EngineLoop.Run(200);
        Assert.False(((GameObject)SceneLoader.Get(menu, "graphicCarrier")).activeSelf);
        Assert.False(w.player.getIsHardStun);
        Assert.True(errors.Count == 0, string.Join("\n", errors.Take(2)));

        // An altar whose area is not unlocked stays inactive even after frames run.
        var other = Altar(200, "AreaTitle/Desert", new Vector3(60, 1, 0));
        EngineLoop.Run(2);
        Assert.False(other.getIsActive);
        SyncHandler.getGeneralData.unlockedCheckpoints.Add("AreaTitle/Desert");
        // Once its area is in the unlocked list, a new altar is active as soon as it is built.
        Assert.True(Altar(201, "AreaTitle/Desert", new Vector3(80, 1, 0)).isActiveAndEnabled);
        EngineLoop.Run(2);
        // The point at x 79 is closest to altar 201 at x 80, not altar 200 at x 60.
        Assert.True(CheckpointAltar.GetClosestCheckpointToPoint(new Vector3(79, 0, 0)).getIsActive);
        // Being unlocked does not make the altar current; only the activated altar 100 is.
        Assert.Equal(100, SyncHandler.getGeneralData.currentCheckpoint_id);
    }

    [Fact]
    public void G9_NervepassActivatesAndCarriesThePlayer()
    {
        var w = World();
        var flag = Asset<GlobalSyncerFlag>("Nervepass Desert");
        var npcGo = Inactive("Nervepass NPC", new Vector3(20, 1, 0));
        npcGo.AddComponent<BoxCollider>().isTrigger = true;
        SceneLoader.Set(npcGo.AddComponent<Syncer>(), "syncerID", 41);
        var mouth = new GameObject("Mouth").transform;
        mouth.position = new Vector3(21, 1, 0);
        // The mouth is script point 0 of the NPC, one unit right of it.
        var npc = Wired<NpcHandler>(npcGo, ("scriptPoints", new[] { mouth }));
        ((GameObject)SceneLoader.Get(npc, "targetNpc")).AddComponent<Animator>();
        var go = Inactive("Nervepass", new Vector3(20, 1, 0));
        var pass = Wired<Gameplay_Nervepass>(go, ("npcHandler", npc), ("ownerFlag", flag));
        var root = new GameObject("Root").AddComponent<Animator>();
        // A root placed under the locked roots carrier is what Activate plays Dissolve on.
        root.transform.SetParent((Transform)SceneLoader.Get(pass, "lockedRootsCarrier"));
        npcGo.SetActive(true);
        go.SetActive(true);
        EngineLoop.Run(5);
        Assert.True(((GameObject)SceneLoader.Get(pass, "isInactiveCarrier")).activeSelf);
        // Before activation the inactive carrier shows and its particles play.
        Assert.True(((ParticleSystem)SceneLoader.Get(pass, "ps_inactive")).isPlaying);

        pass.Activate();
        pass.RevealInMap();
        Assert.Equal(1, flag.GetFlagValue());
        Assert.True(root.GetCurrentAnimatorStateInfo(0).IsName("Dissolve"));
        Assert.True(((Animator)SceneLoader.Get(pass, "nervepassAnimator")).GetCurrentAnimatorStateInfo(0).IsName("Active"));
        Assert.Equal(1, SyncHandler.GetGlobalFlagValue("Achievement Count: NervepassActivate"));
        // The map marker key is "Nervepass: " plus the owner flag's name, and the marker sits at
        // the pass's x of 20.
        Assert.Equal(20f, ((Vector2)SyncHandler.getGeneralData.mapData_markers["Nervepass: Nervepass Desert"]).x);

        npc.NervepassActivate(0); // carries the player to the scene's nervepass point 0, its starting point
        EngineLoop.Run(400);
        // Checked to one decimal place, since the carried position is not exact.
        Assert.Equal(0f, w.player.transform.position.x, 1);
        Assert.False(LevelManager.instance.getIsMovingToNewPosition);
        Assert.True(errors.Count == 0, string.Join("\n", errors.Take(2)));
    }

    [Fact]
    public void G10_TeleportMenuPagesAndTravels()
    {
        var w = World();
        var areas = Enumerable.Range(0, 7).Select(i => "AreaTitle/Area" + i).ToArray();
        // CheckpointData is a non-public nested type, so the seven rows are made through
        // reflection.
        var cd = typeof(GlobalParameters.References).GetNestedType("CheckpointData", System.Reflection.BindingFlags.NonPublic);
        var data = System.Array.CreateInstance(cd, 7);
        for (int i = 0; i < 7; i++)
        {
            var row = System.Activator.CreateInstance(cd, true);
            SceneLoader.Set(row, "areaNameTerm", areas[i]);
            // Row i sits at x = 30 + 10 * i, so the last area, index 6, lies at x 90, where the
            // destination altar is placed.
            SceneLoader.Set(row, "checkpointPosition", new Vector3(30 + 10 * i, 1, 0));
            SceneLoader.Set(row, "areaSprite", Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero));
            data.SetValue(row, i);
        }
        SceneLoader.Set(w.parameters.getReferences, "checkpointsData", data);
        SyncHandler.getGeneralData.unlockedCheckpoints.AddRange(areas);
        var destination = Altar(300, areas[6], new Vector3(90, 1, 0));

        var menu = GUI_CheckpointOptionsMenu.instance;
        var teleport = Object.FindObjectOfType<GUI_Menu_TeleportMenu>(true);
        var frames = (GUI_Menu_TeleportMenu_PointFrame[])SceneLoader.Get(teleport, "pointFrames");
        EngineLoop.Run(3);
        menu.OpenMenu();
        menu.OpenPanel(2);
        EngineLoop.Step();
        // Seven areas fill two pages; page 2 begins with area 5 in frame 0, so each page holds
        // five.
        Assert.Equal("1/2", ((TMPro.TextMeshProUGUI)SceneLoader.Get(teleport, "pagesText")).text);
        Press("NextCategory");
        Assert.Equal("2/2", ((TMPro.TextMeshProUGUI)SceneLoader.Get(teleport, "pagesText")).text);
        Assert.Equal(areas[5], SceneLoader.Get(frames[0], "area"));
        // Frame 2 on page 2 has no area, since only areas 5 and 6 remain.
        Assert.Null(SceneLoader.Get(frames[2], "area"));
        Assert.False(((GameObject)SceneLoader.Get(frames[2], "isUnlockedCarrier")).activeSelf);
        UnityEngine.EventSystems.EventSystemHost.Click(frames[2].gameObject);
        EngineLoop.Step();
        // Clicking the empty frame does nothing; the menu stays open.
        Assert.True(((GameObject)SceneLoader.Get(menu, "graphicCarrier")).activeSelf);

        // Frame 1 on page 2 is area 6, so the player travels to x 90 and altar 300 becomes current
        // and active.
        UnityEngine.EventSystems.EventSystemHost.Click(frames[1].gameObject);
        EngineLoop.Run(500);
        Assert.False(((GameObject)SceneLoader.Get(menu, "graphicCarrier")).activeSelf);
        Assert.Equal(90f, w.player.transform.position.x, 1);
        Assert.Equal(300, SyncHandler.getGeneralData.currentCheckpoint_id);
        Assert.True(destination.getIsActive);
        Assert.True(Character_CustomModule_PlayerController.instance.inputActive);
        Assert.True(errors.Count == 0, string.Join("\n", errors.Take(2)));
    }

    [Fact]
    public void G11_SessionControlEndingsAndTheLockedCheats()
    {
        var folder = Folder();
        var w = World(folder);
        Assert.Equal(Application.version, ((TMPro.TMP_Text)SceneLoader.Get(GameHandler.instance, "gameVersionText")).text);
        GameHandler.instance.GiveCurrencies();
        Assert.Equal(10000, PlayerData_Inventory.instance.getCurrencyAmount);
        Assert.Equal(10, PlayerData_Hunt.instance.getHuntPoints);
        HostInput.SetKey(KeyCode.LeftControl, true);
        // Ctrl+F5 and then F4 are pressed one frame each with all input cleared in between;
        // neither test mode nor invincibility turns on.
        HostInput.SetKey(KeyCode.F5, true);
        EngineLoop.Step();
        HostInput.ClearAll();
        HostInput.SetKey(KeyCode.F4, true);
        EngineLoop.Step();
        HostInput.ClearAll();
        Assert.False(GameHandler.instance.testMode);
        Assert.False(w.player.invincible);

        EngineLoop.Run(70);
        // Finishing the game loads the credits scene and requests the ending achievement.
        GameHandler.instance.GameFinished(0);
        EngineLoop.Step();
        Assert.Equal("Credits Scene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Contains("ENDING_KINSHIP", Steamworks.SteamUserStats.AchievementRequests);

        w = World(folder);
        // After the restart the saved checkpoint ID and position are those the ending set, its two
        // flags are back to 0 and the highest finished level is 1.
        Assert.Equal(80512, SyncHandler.getGeneralData.currentCheckpoint_id);
        Assert.Equal(SyncHandler.instance.getGameEndingDestroyPoint.position, (Vector3)SyncHandler.getGeneralData.currentCheckpoint_position);
        Assert.Equal(0, SyncHandler.GetGlobalFlagValue("To Apply Ending Destroy"));
        Assert.Equal(0, SyncHandler.GetGlobalFlagValue("Game Ending"));
        Assert.Equal(1f, SyncHandler.getGeneralData.highestGameLevelFinished);

        Object.FindObjectOfType<SettingsManager>().ReturnToMenu();
        EngineLoop.Run(30);
        // Returning to the menu first blocks all input, and the main menu scene is active forty
        // frames later.
        Assert.True(Character_CustomModule_PlayerController.instance.hardBlockInput);
        EngineLoop.Run(40);
        Assert.Equal("Main Menu Scene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(errors.Count == 0, string.Join("\n", errors.Take(2)));
    }

    // A level scene as the build holds it: a lever with its Syncer.
    static void LevelScene(string name) => SceneLoader.Register(name, () =>
    {
        var lever = Synced<Syncer>("Lever", 9);
        lever.transform.position = new Vector3(40, 1, 0);
        lever.gameObject.SetActive(true);
    });

    /// <summary>
    /// Returns null when no loaded scene holds a lever, which is how unloading is checked.
    /// </summary>
    static Syncer Lever() => Object.FindObjectsOfType<Syncer>().FirstOrDefault(s => s.name == "Lever");

    [Fact]
    public void G12_SceneStreamingKeepsItsStateAndTeleportPlacesThePlayer()
    {
        var w = World();
        LevelScene("_01_Cave");
        var log = new List<string>();
        var lm = LevelManager.instance;
        lm.onStartLoadingLevel += n => log.Add("start " + n);
        lm.onFinishLoadingLevel += n => log.Add("finish " + n);
        lm.onReloadGame += () => log.Add("reload");
        lm.AddEngagedScene("_01_Cave");
        EngineLoop.Run(10);
        // Engaging a scene fires start and then finish loading, and the lever is placed in that
        // scene.
        Assert.Equal(new[] { "start _01_Cave", "finish _01_Cave" }, log);
        Assert.Contains("_01_Cave", LevelManager.getReadyScenes);
        Assert.Equal("_01_Cave", Lever().gameObject.scene.name);
        Lever().SetFlagValue("Pulled", 1);

        lm.RemoveEngagedScene("_01_Cave");
        EngineLoop.Run(10);
        Assert.Null(Lever());
        Assert.DoesNotContain("_01_Cave", LevelManager.getReadyScenes);
        // Unloading stores the lever's flags under the scene name and Syncer ID, and loading again
        // restores Pulled.
        Assert.Equal(1, SyncHandler.getGeneralData.savedSyncData["_01_Cave"].Single(d => d.id == 9).customFlags["Pulled"]);
        lm.AddEngagedScene("_01_Cave");
        EngineLoop.Run(10);
        Assert.Equal(1, Lever().GetFlagValue("Pulled"));

        lm.TeleportPlayerToPosition(new Vector3(60, 5, 0));
        EngineLoop.Run(5);
        // The move is still in progress five frames after the teleport call.
        Assert.True(lm.getIsMovingToNewPosition);
        EngineLoop.Run(300);
        Assert.False(lm.getIsMovingToNewPosition);
        // The teleport ends in a reload, which unloads the streamed scene, so the lever is gone.
        Assert.Equal("reload", log[^1]);
        Assert.Null(Lever());
        // The player ends at y 1, not the requested y 5.
        Assert.Equal(new Vector3(60, 1, 0), w.player.transform.position);
        Assert.True(errors.Count == 0, string.Join("\n", errors.Take(2)));
    }

    [Fact]
    public void G13_SceneVolumesStreamByTheCameraAndTogglers()
    {
        World();
        LevelScene("_02_Desert");
        var go = Inactive("Desert Scene Volume", new Vector3(40, 1, 0));
        go.transform.localScale = new Vector3(5, 5, 1);
        var volume = go.AddComponent<Effect_Volumed_Scene>();
        SceneLoader.Set(volume, "sceneName", "_02_Desert");
        go.SetActive(true);
        var toggler = Inactive("Desert Toggler", new Vector3(40, 1, 0));
        toggler.AddComponent<BoxCollider>().size = new Vector3(30, 30, 10);
        // The toggler's 30 by 30 by 10 box around the volume lists that volume as the one it
        // controls.
        SceneLoader.Set(toggler.AddComponent<Volume_VolumedScenesToggler>(), "affectedVols", new List<Effect_Volumed_Scene> { volume });
        toggler.SetActive(true);
        EngineLoop.Run(70);
        Assert.DoesNotContain("_02_Desert", LevelManager.instance.getEngagedScenes);
        Assert.Empty(Effect_Volumed_Scene.GetSceneVolumesAtPoint(Vector2.zero));
        // With player and camera away from the volume, the scene is not engaged and the volume
        // object is off.
        Assert.False(go.activeSelf);

        var player = Character_CustomModule_PlayerController.playerCharacter.transform;
        player.position = new Vector3(38, 1, 0);
        // Camera and player are moved together, near the volume's centre at (40, 1).
        Camera.main.transform.position = new Vector3(40, 1, -10);
        EngineLoop.Run(70);
        Assert.True(go.activeSelf);
        // At (40, 1) only this volume is found, and its scene is both engaged and ready.
        Assert.Equal(new[] { volume }, Effect_Volumed_Scene.GetSceneVolumesAtPoint(new Vector2(40, 1)));
        Assert.Contains("_02_Desert", LevelManager.instance.getEngagedScenes);
        Assert.Contains("_02_Desert", LevelManager.getReadyScenes);

        player.position = new Vector3(0, 1, 0);
        Camera.main.transform.position = new Vector3(0, 1, -10);
        // Moving back to the origin disengages the scene within 130 frames, which unloads the
        // lever.
        EngineLoop.Run(130);
        Assert.DoesNotContain("_02_Desert", LevelManager.instance.getEngagedScenes);
        Assert.Null(Lever());
        Assert.True(errors.Count == 0, string.Join("\n", errors.Take(2)));
    }
}
