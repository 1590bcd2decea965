using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>This is a MonoBehaviour tasked with ensuring an environment's Syncers and other objects synchronize properly between scene loadup and unload.</summary>
/// <remarks>
/// Order of Execution:
/// 1. SyncHandler.instance.Awake >> Loads any save data as applicable
/// 2. Syncer.Awake >> Syncer registers as a valid Syncer
/// 3. PlayerController.instance.Awake >> Player data is loaded
/// 4. SyncHandler.instance.Awake >> Player data is loaded
/// 5. Syncer.Start >> Syncers receive data to load as a save file/their prefab
/// 
/// As far as removing garbage data (object pickups by ID and enemies that are dead), running the following code once will ensure that the save folder is nice and clean again:
/// Debug.Log(Directory.GetCurrentDirectory()); and then files will need to be deleted, this needs to be done once every time garbage data is defined in an object
/// </remarks>
public class SyncHandler : MonoBehaviour
{
    public static SyncHandler instance;
    [SerializeField] private Transform gameEndingDestroyPoint;
    public Transform getGameEndingDestroyPoint
    {
        get{return gameEndingDestroyPoint;}
    }
    [SerializeField] private Transform gameEndingWeaknessoint;

    [Space] [Tooltip("Do not edit here.")] [ReadOnly] public GeneralData generalData;
    public static GeneralData getGeneralData 
    {
        get {return instance.generalData;}
    }
    public const string savingFormat = ".gd";
    public static string currentCharacterFileName = "";
    public const string saveFolderName = "Save Files";
    public string getMostRecentDataVersion
    {
        get {return dataVersions[dataVersions.Length-1];}
    }
    private string[] dataVersions = new string[]{"", "1", "2"}; //Do not edit or remove existing values here; always add version data to the END. This data is only relevant for w/e legacy save data transfers are needed by the next major version
    public static string getSaveFilesFolder {get {return Application.persistentDataPath + "/" + saveFolderName;}}
    public const string editorSaveName = "EditorSave";
    private string getFilePath {get {return getSaveFilesFolder + "/" + currentCharacterFileName + savingFormat;}}
    public static List<string> syncedList = new List<string>(); //All room names in this list must be set up with a syncHandler prefab to work
    
    /// <summary>This delegate is invoked whenever a gsf Syncer is used or when any gsf value is changed in the global array</summary>
    public Delegate_OnGlobalSyncerFlagChange delegate_onGlobalSyncerFlagChange;
    public delegate void Delegate_OnGlobalSyncerFlagChange(string flagName, int flagValue);

    private float lastTimeCount;
    public float getTotalPlayTime 
    {
        get
        {
            f = generalData.timePlayed + Time.time - lastTimeCount;
            lastTimeCount = Time.time;
            return f;
        }
    }
    private float f;
    private float lastSaveTime;
    public Delegate_Simple onSyncSaveStart;
    public Delegate_Simple onSyncLoadFinish;









    private void Awake()
    {
        instance = this;
        lastTimeCount = Time.time;
        StartCoroutine(FirstInit());
    }
    private void OnApplicationQuit()
    {
        if (LevelManager.instance.getIsMovingToNewPosition) return;
        PlayerData.instance.SaveData();
    }
    IEnumerator FirstInit()
    {
        if (!Directory.Exists(getSaveFilesFolder))
        {
            Directory.CreateDirectory(getSaveFilesFolder);
        }
        if (currentCharacterFileName == "") currentCharacterFileName = editorSaveName;
        if (File.Exists(getFilePath))
        {
            BinaryFormatter formatter = new BinaryFormatter { Binder = new SaveFileBinder() };
            FileStream saveFile = File.Open(getFilePath, FileMode.Open);
            generalData = (GeneralData)formatter.Deserialize(saveFile);
            saveFile.Close();

            PostProcessGeneralDataAfterLoad();
        }

        //mark characters created in the demo
        if (GlobalParameters.instance.getGeneralToggles.isSteamDemo && !HasGlobalFlag("Demo Character") && !HasGlobalFlag("Demo Character v2")) SetGlobalFlagValue("Demo Character v2", 1);
        while (Character_CustomModule_PlayerController.instance == null) yield return null;

        PlayerData.instance.LoadData();
        PostProcessGeneralDataHotfix();

        yield return null;

        //currentHP resetting on char load
        if (generalData.playerStatus_hitPoints > 0)
        {
            Character_CustomModule_PlayerController.playerCharacter.getCharacterData.currentHitPoints = generalData.playerStatus_hitPoints;
            Character_CustomModule_PlayerAttributesHandler.instance.breath = generalData.playerStatus_breath;
            Character_CustomModule_PlayerAttributesHandler.instance.ardor = generalData.playerStatus_ardor;
        }
        AchievementsManager.instance.ReunlockGSFAchievements();


        if (generalData.engagedWithBoss)
        {
            if (!Application.isEditor || Time.time > 1f) StartCoroutine(EngagedWithBossHandler());
        }
        
        isReady = true;
    }
    private IEnumerator EngagedWithBossHandler()
    {
        yield return new WaitForSeconds(0.5f);
        Character_CustomModule_PlayerController.playerCharacter.Kill(true, true);
    }
    private void PostProcessGeneralDataAfterLoad()
    {
        if (generalData.dataVersion != getMostRecentDataVersion) //Legacy save segmenting
        {
            if (generalData.dataVersion == null) generalData.dataVersion = "";

            if (generalData.dataVersion == "")
            {
                generalData.mapData_customMarkers["Custom Marker 1"] += 4;
                generalData.mapData_customMarkers["Custom Marker 2"] += 4;
                generalData.mapData_customMarkers["Custom Marker 3"] += 4;
                if(generalData.beaconsActivated == null) getGeneralData.beaconsActivated = new List<string>();

                generalData.dataVersion = "1";
            }
        }

        //v1.1 hotfix delete 100% completion if not demo
        if (!GlobalParameters.instance.getGeneralToggles.isSteamDemo && generalData.globalFlags.ContainsKey("Demo Character v2"))
        {
            //reset the demo flag
            generalData.globalFlags.Remove("Demo Character v2");
            StartCoroutine(DemoUpdateDelay());

            //kick back kill progress if needed
            if (generalData.count_greatPreyConsumed > 0)
            {
                generalData.currentCheckpoint_id = -617679;
                generalData.currentCheckpoint_position = new Vector3(645.7f, 184.8f);
                generalData.playerPosition = new Vector3(762.9f, 188.5f);
                generalData.engagedScenes.Clear();
                generalData.engagedScenes.AddRange(new string[] {
                    "_02_Cavity_10_CavityExit_split",
                    "_02_Cavity_BG",
                    "_02_Cavity_09_BossArena",
                    "_02_Cavity_07",
                    "_03_Unformed_Desert_BG",
                    "_03_Cavity_Desert_BG",
                });
                generalData.deadVessel_isActive = false;
                generalData.engagedWithBoss = false;
            }
        }

        //v1.1.3 ending destroy hotfix
        if (GetGlobalFlagValue("To Apply Ending Destroy") == 1)
        {
            SetGlobalFlagValue("To Apply Ending Destroy", 0);
            generalData.currentCheckpoint_id = 80512;
            generalData.currentCheckpoint_position = gameEndingDestroyPoint.position;
            generalData.playerPosition = gameEndingDestroyPoint.position;
            generalData.engagedScenes.Clear();
            generalData.engagedScenes.AddRange(new string[]{
                "00_Epilogue_Master",
                "00_Hub_AlwaysOn",
                "00_Hub_01",
                "00_Hub_02",
            });
            generalData.deadVessel_isActive = false;
            generalData.engagedWithBoss = false;
        }
        //v1.1.3 ending weakness hotfix
        if (GetGlobalFlagValue("To Apply Ending Weakness") == 1)
        {
            SetGlobalFlagValue("To Apply Ending Weakness", 0);
            generalData.currentCheckpoint_id = -285100;
            generalData.currentCheckpoint_position = gameEndingWeaknessoint.position;
            generalData.playerPosition = gameEndingWeaknessoint.position;
            generalData.engagedScenes.Clear();
            generalData.engagedScenes.AddRange(new string[]{
                "00_Hub_AlwaysOn",
                "00_Hub_02",
            });
            generalData.deadVessel_isActive = false;
            generalData.engagedWithBoss = false;
        }
    }

    private IEnumerator DemoUpdateDelay()
    {
        while (AchievementsManager.instance == null) yield return null;
        yield return new WaitForSeconds(1f);
        AchievementsManager.instance.UnlockAchievementsFromDemoTransferal();
    }
    private void PostProcessGeneralDataHotfix()
    {
        //talent 205 activation hotfix
        if (PlayerData_Hunt.instance.getHunts != null && PlayerData_Hunt.instance.getHunts.Count > 0)
        {
            foreach (PlayerData_Hunt.Hunt hunt in PlayerData_Hunt.instance.getHunts)
            {
                if (hunt.familyProfile != null && hunt.familyProfile.getIsBoss && PlayerData_Talents.instance.GetTalentRank(hunt.familyProfile.linkedTalent) == -1)
                {
                    PlayerData_Talents.instance.SetTalentRank(hunt.familyProfile.linkedTalent, 0);
                }
            }
        }
    }













    public void Save(string saveScene = "")
    {
        if (saveScene != "" && !syncedList.Contains(saveScene)) return;

        onSyncSaveStart?.Invoke();

        generalData.engagedScenes = LevelManager.instance.getEngagedScenes;

        CharacterHandler c = Character_CustomModule_PlayerController.instance.getCharacter;;
        if (GetGlobalFlagValue("Special Intro 0") == 1)
        {
            if (c.getMovementHandler.safeReformPoint != null) generalData.playerPosition = c.getMovementHandler.safeReformPoint.position;
            else if (c.getMovementHandler.getFlag_currentGroundTransform != null && c.getMovementHandler.getFlag_currentGroundTransform.gameObject.layer != LayerMask.NameToLayer("Default (Unsafe)")) generalData.playerPosition = c.transform.position;
            else if (c.getMovementHandler.enterAirPoint_safe != Vector3.zero) generalData.playerPosition = c.getMovementHandler.enterAirPoint_safe;
        }
        generalData.playerStatus_hitPoints = c.getCharacterData.combatModule.currentHitPoints;
        generalData.playerStatus_breath = Character_CustomModule_PlayerAttributesHandler.instance.breath;
        generalData.playerStatus_ardor = Character_CustomModule_PlayerAttributesHandler.instance.ardor;
        generalData.playerStatus_level = PlayerData_Attributes.instance.getLevel;
        generalData.timePlayed = getTotalPlayTime;
        generalData.mapData_revealedPieces = MapHandler.instance.getMapRevealData;
        generalData.mapData_futureRevealPieces = MapHandler.instance.getFutureRevealData;
        generalData.mapData_canRevealPieces = MapHandler.instance.getCanRevealData;
        
        if (saveScene == "" && Time.time - lastSaveTime > 1)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            if (File.Exists(getFilePath))
            {
                FileStream saveFile = File.Create(getFilePath + ".tmp");
                formatter.Serialize(saveFile, generalData);
                saveFile.Close();
                File.Replace(getFilePath + ".tmp", getFilePath, null);
            }
            else
            { 
                FileStream saveFile = File.Create(getFilePath);
                formatter.Serialize(saveFile, generalData); 
                saveFile.Close();
            }
        }
        lastSaveTime = Time.time;
    }
    public void RegisterNewScene(string sceneName)
    {
        if (generalData.savedSyncData.ContainsKey(sceneName)) return;
        generalData.savedSyncData.Add(sceneName, new List<Syncer.SyncData>());
    }
    public Syncer.SyncData RegisterNewSyncer(Syncer syncer)
    {
        string scene = syncer.gameObject.scene.name;
        if (!generalData.savedSyncData.ContainsKey(scene)) RegisterNewScene(scene);
        foreach (Syncer.SyncData data_d in generalData.savedSyncData[scene])
        {
            if (data_d.id == syncer.getSyncerID) return data_d;
        }
        Syncer.SyncData data = new Syncer.SyncData(syncer.getSyncerID);
        generalData.savedSyncData[scene].Add(data);
        return data;
    }





    public void DeleteSaveData()
    {
        string path = getSaveFilesFolder + "/" + editorSaveName + savingFormat;
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        generalData = new GeneralData();

        if (Application.isEditor && Time.time <= 1f) return;

        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.Consumable1);
        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.Consumable2);
        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.Consumable3);
        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.Consumable4);
        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.MainWeapon);
        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.SecondWeapon);
        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.Head);
        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.Chest);
        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.Hands);
        PlayerData_Inventory.instance.getEquippedItems.UnequipSlot(PlayerData_Inventory.EquipmentSlot.Legs);
        PlayerData_Inventory.instance.ModifyCurrency(-PlayerData_Inventory.instance.getCurrencyAmount, true);
        PlayerData_Inventory.instance.getItemMetas.Clear();
    }








    /// <summary>Sets a global flag value, and invokes the global Syncer that's holding the flag.</summary>
    public static void SetGlobalFlagValue(GlobalSyncerFlag flag, int flagValue = 1)
    {
        if(flag == null) return;
        //achievement unlockings, hardcoded in as it's easier to manage this way
        if (AchievementsManager.instance.getGsfAchievements.ContainsKey(flag)) 
        {
            foreach(KeyValuePair<int, Data_Achievement> achData in AchievementsManager.instance.getGsfAchievements[flag]) 
            {
                if (achData.Key == flagValue)
                {
                    AchievementsManager.instance.UnlockAchievement(achData.Value);
                }
            }
        }
            
        instance._SetGlobalFlagValue(flag.name, flagValue);
    }
    /// <summary>Sets a global flag value.</summary>
    public static void SetGlobalFlagValue(string flagName, int flagValue = 1)
    {
        instance._SetGlobalFlagValue(flagName, flagValue);
    }
    /// <summary>Returns the current value of a global flag value, returns 0 if value is not found.</summary>
    public static int GetGlobalFlagValue(GlobalSyncerFlag flag)
    {
        if (flag == null) return 0;
        return instance._GetGlobalFlagValue(flag.name);
    }
    /// <summary>Returns the current value of a global flag value, returns 0 if value is not found.</summary>
    public static int GetGlobalFlagValue(string flagName)
    {
        return instance._GetGlobalFlagValue(flagName);
    }
    /// <summary>Returns true if a global flag value is found.</summary>
    public static bool HasGlobalFlag(GlobalSyncerFlag flag)
    {
        if (flag == null) return false;
        return instance._HasGlobalFlag(flag.name);
    }
    /// <summary>Returns true if a global flag value is found.</summary>
    public static bool HasGlobalFlag(string flagName)
    {
        return instance._HasGlobalFlag(flagName);
    }

    /// <summary>Creates or rewrites a flag value in the globalFlags dictionary.</summary>
    public void _SetGlobalFlagValue(string flagName, int flagValue=0)
    {
        if (generalData.globalFlags.ContainsKey(flagName)) generalData.globalFlags[flagName] = flagValue;
        else generalData.globalFlags.Add(flagName, flagValue);

        //Invoke global Syncers
        delegate_onGlobalSyncerFlagChange?.Invoke(flagName, flagValue);
    }
    /// <summary>Finds a flag value in the globalFlags dictionary and returns its int value if it exists. Otherwise, just returns 0.</summary>
    public int _GetGlobalFlagValue(string flagName)
    {
        if (generalData.globalFlags.ContainsKey(flagName)) return generalData.globalFlags[flagName];
        else return 0;
    }
    /// <summary>Finds a flag value in the globalFlags dictionary and returns true if it exists. Otherwise, returns false.</summary>
    public bool _HasGlobalFlag(string flagName)
    {
        if (generalData.globalFlags.ContainsKey(flagName)) return true;
        else return false;
    }


    public void CheckpointActivated(CheckpointAltar checkpoint)
    {
        generalData.currentCheckpoint_id = checkpoint.getCheckpointId;
        generalData.currentCheckpoint_position = checkpoint.transform.position;
        if (!generalData.unlockedCheckpoints.Contains(checkpoint.getAreaNameTerm)) generalData.unlockedCheckpoints.Add(checkpoint.getAreaNameTerm);
        if (checkpoint.getAreaNameTerm != "") generalData.currentAreaNameTerm = checkpoint.getAreaNameTerm;

        UpdateMapMarker("Checkpoint: " + checkpoint.getSyncer.getSyncerID, checkpoint.transform.position);
    }
    public void UpdateMapMarker(string marker, Vector3 position)
    {
        if (generalData.mapData_markers.ContainsKey(marker)) generalData.mapData_markers[marker] = position;
        else generalData.mapData_markers.Add(marker, position);
    }
    
    


    public bool getIsReady
    {
        get {return isReady;}
    }
    private bool isReady;



    //-----GSF utility functions



    public static void UpdateSyncerFlagUseageLegend_RemoveAllMatchingText(GlobalSyncerFlag flag, string info)
    {
        if (flag == null) return;

        foreach (KeyValuePair<int, GlobalSyncerFlag.StringHolder> holder in flag.useageLegend)
        {
            if (holder.Value == null) continue;
            if (holder.Value.text == null) holder.Value.text = info;
            else if (holder.Value.text.Contains(info)) holder.Value.text = holder.Value.text.Replace(info, "");
        }

        Dictionary<int, GlobalSyncerFlag.StringHolder> newLegend = new Dictionary<int, GlobalSyncerFlag.StringHolder>();
        foreach (KeyValuePair<int, GlobalSyncerFlag.StringHolder> holder in flag.useageLegend)
        {
            if (holder.Value != null && !string.IsNullOrEmpty(holder.Value.text) && !string.IsNullOrWhiteSpace(holder.Value.text))
            {
                newLegend.Add(holder.Key, holder.Value);
            }
        }
        flag.useageLegend = newLegend;
    }

    /// <summary>Attempts to insert a string into the value, creates that if it can't be found </summary>
    public static void UpdateSyncerFlagUseageLegend(GlobalSyncerFlag flag, int index, string info)
    {
        if (flag == null || index < 0) return;
        if (flag.useageLegend.ContainsKey(index))
        {
            flag.useageLegend[index].text = flag.useageLegend[index].text + info;
        }
        else
        {
            flag.useageLegend.Add(index, new GlobalSyncerFlag.StringHolder(info));
        }
    }




    /// <summary>Save data relevant to a player's game information independent of scenes.</summary>
    /// <remarks> 
    /// 
    /// Do not delete any variables once published, as the save file has to be able to handle it. 
    /// Rename only if there are no instances of it in another file, use Unity search to verify that's the case. 
    /// </remarks>
    [Serializable] public class GeneralData //DATA: master save data
    {
        //metadata
        public string dataVersion = "";

        public string playerDataJson;

        /// <summary>The amount of time this save file has been played for. For stats.</summary>
        public float timePlayed;
        /// <summary>The current game level of this player. Defaults to 0.</summary>
        public float currentGameLevel;
        
        /// <summary>The highest game level this player has finished the game at.</summary>
        public float highestGameLevelFinished;

        /// <summary>The position of the most recent checkpoint</summary>
        public SerializableVector3 currentCheckpoint_position;
        /// <summary>The id of the most recent checkpoint. When resaving a checkpoint this ID gets stored to intentionally delete the previous checkpoint.</summary>
        public int currentCheckpoint_id;
        public int getCurrentCheckpointID
        {
            get
            {
                if (currentCheckpoint_id == 0) return LevelManager.instance.getFirstCheckpointId; //v1.0.8.1 hotfix
                return currentCheckpoint_id;
            }
        }

        /// <summary>A list of all eligible scenes for this save file.</summary>
        public List<string> eligibleScenes = new List<string>();

        /// <summary>The point that the player's lantern is located at. Will not be active if the player didn't take damage.</summary>
        public SerializableVector3 deadVessel_point = new Vector3(0,0,0);
        /// <summary>Whether the player's lantern is lit or not. Only activates on player death.</summary>
        public bool deadVessel_isActive;
        /// <summary>The amount of ardor the lantern has.</summary>
        public int deadVessel_ardorAmount;

        /// <summary>The amount of HP the player has. NOTE this variable is INTENTIONALLY named wrong, originally it was going to be the player's max hp that had carried best practices of the time</summary>
        public float playerStatus_hitPoints;
        /// <summary>The amount of currentBreath the player has. Gets saved only on sitting at a checkpoint.</summary>
        public float playerStatus_breath;
        /// <summary>The amount of currentArdor the player has. Gets saved only on sitting at a checkpoint.</summary>
        public int playerStatus_ardor;
        /// <summary>The amount of player level the player has.</summary>
        public int playerStatus_level;

        /// <summary>True if the player has a set objective marker on the map and the world.</summary>
        public bool objectiveMarkerActive;
        /// <summary>The location of the objective marker.</summary>
        public SerializableVector2 objectiveMarkerLocation;

        /// <summary>A list of all saved data for syncers in all scenes.</summary>
        public Dictionary<string, List<Syncer.SyncData>> savedSyncData = new Dictionary<string, List<Syncer.SyncData>>();

        /// <summary>The position of the player at last save.</summary>
        public SerializableVector3 playerPosition = Vector3.zero;
        /// <summary>The last game time that a forced reset was triggered by the engagedWithBoss flag.</summary>
        public long lastResetTime;

        /// <summary>True if the player died to a boss enemy, causes a force-respawn into the next load.</summary>
        public bool engagedWithBoss;

        /// <summary>A list of the names of all saved checkpoints, for cosmetic purposes only.</summary>
        public List<string> unlockedCheckpoints = new List<string>();

        /// <summary>The amount of preys the player has consumed since the start of the game</summary>
        public int count_totalPreyConsumes;
        /// <summary>The amount of great preys the player has consumed since the start of the game</summary>
        public int count_greatPreyConsumed;
        /// <summary>The amount of hunt points the player has collected since the start of the game</summary>
        public int count_huntPointsCollected;
        /// <summary>The amount of breath hearts consumed since the start of the game</summary>
        public int count_breathHeartsConsumed;

        /// <summary>The map's state of revealage.</summary>
        public List<bool> mapData_revealedPieces = new List<bool>();
        public List<bool> mapData_futureRevealPieces = new List<bool>();
        public List<bool> mapData_canRevealPieces = new List<bool>();
        /// <summary>A list of all unlocked custom markers and their numbers.</summary>
        public Dictionary<string, int> mapData_customMarkers = new Dictionary<string, int>();
        /// <summary>A list of all unlocked markers, waygates, checkpoints and more, as well as their positions.</summary>
        public Dictionary<string, SerializableVector2> mapData_markers = new Dictionary<string, SerializableVector2>();
        public List<string> beaconsActivated = new List<string>();

        /// <summary>A list of all unlocked global syncer flags.</summary>
        public Dictionary<string, int> globalFlags = new Dictionary<string, int>();

        /// <summary>The scenes that must be active when loading a save file. No syncer checks are made when populating this.</summary>
        public List<string> engagedScenes = new List<string>();

        /// <summary>The current area that the player resides in.</summary>
        public string currentAreaNameTerm = "";
        /// <summary>A list of all areas that the player has visited since importing this save file.</summary>
        public List<string> visitedAreaNameTerms = new List<string>();

        /// <summary>A list of all unlocked achievements in the Unity version of this game.</summary>
        public List<string> unlockedAchievements = new List<string>();


        /// <summary>A struct that holds all checkpoint data, it must be copyable to persist.</summary> 
        [Serializable] struct CheckpointData { public int id; public SerializableVector3 position; public string areaTerm; }
    }
    [Serializable] public struct SerializableVector2 { public float x; public float y; public SerializableVector2(float rX, float rY) { x = rX; y = rY; }
        public override string ToString() { return String.Format("[{0}, {1}]", x, y); }
        public static implicit operator Vector2(SerializableVector2 rValue) { return new Vector2(rValue.x, rValue.y); }
        public static implicit operator SerializableVector2(Vector3 rValue) { return new SerializableVector2(rValue.x, rValue.y); }
    } //simple construct to save up on space, as neither unicode nor json is supported for savefiles
    [Serializable] public struct SerializableVector3 { public float x; public float y; public float z; public SerializableVector3(float rX, float rY, float rZ) {x = rX; y = rY; z = rZ;}
        public override string ToString() { return String.Format("[{0}, {1}, {2}]", x, y, z); }
        public static implicit operator Vector3(SerializableVector3 rValue) { return new Vector3(rValue.x, rValue.y, rValue.z); }
        public static implicit operator SerializableVector3(Vector3 rValue) { return new SerializableVector3(rValue.x, rValue.y, rValue.z); }
    } //simple construct to save up on space, as neither unicode nor json is supported for savefiles
    /// <summary>Lets a save file's reader build only the types that GeneralData holds, whatever other types the file names.</summary>
    public class SaveFileBinder : SerializationBinder
    {
        static readonly HashSet<Type> allowedTypes = new HashSet<Type>();
        static SaveFileBinder() { Allow(typeof(GeneralData)); }
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !allowedTypes.Contains(type)) throw new SerializationException("Not a save file type: " + typeName);
            return type;
        }
        static void Allow(Type type)
        {
            if (!allowedTypes.Add(type)) return;
            if (type.IsArray) Allow(type.GetElementType());
            foreach (Type argument in type.GetGenericArguments()) Allow(argument);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) //a dictionary is saved as its pairs and its key comparer
            {
                Allow(typeof(KeyValuePair<,>).MakeGenericType(type.GetGenericArguments()));
                Allow(Type.GetType("System.Collections.Generic.GenericEqualityComparer`1").MakeGenericType(type.GetGenericArguments()[0]));
            }
            if (type.Assembly == typeof(GeneralData).Assembly)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!field.IsNotSerialized) Allow(field.FieldType);
        }
    }
}
