/*
 * Scene-wide singleton for the game's start, its endings and a set of debug and demo shortcuts.
 * Awake publishes the instance, records the start time and activates the listed objects. Start
 * hides the cursor and sets test mode from the debug-build flag. Update polls keys every frame,
 * and most cheats act only while test mode is on in editor or debug builds. The public methods
 * stun the player briefly and teleport through LevelManager, grant items, talents and currencies,
 * or end the game by writing global flags, saving and loading the credits scene.
 */
using System;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameHandler : MonoBehaviour
{
	public static GameHandler instance;

	[SerializeField]
	private UnityEngine.Object[] preloadedObjects;

	[SerializeField]
	private Transform[] enableOnStart;

	[Space]
	[SerializeField]
	private Transform[] nervepassPoint;

	[Space]
	[SerializeField]
	private GlobalSyncerFlag gsf_gameEnding;

	[SerializeField]
	private Data_Achievement achiev_ending_kinship;

	[SerializeField]
	private Data_Achievement achiev_ending_weakness;

	[Space(20f)]
	[Header("Test Params")]
	[SerializeField]
	private Transform ccDemo_bossTeleportPoint;

	[SerializeField]
	private Transform testPoint;

	[SerializeField]
	private Transform[] bossPoints;

	[SerializeField]
	private Transform[] teleportPoints;

	[Space]
	[SerializeField]
	private Data_Talent[] unlockSkillsTalents;

	[Space]
	[SerializeField]
	private GameObject testModeGraphic;

	[SerializeField]
	private TextMeshProUGUI gameVersionText;

	[SerializeField]
	private Data_Item_Equipable_Weapon ccDemo_teleportToBoss_mainWeapon;

	[SerializeField]
	private Data_Item_Equipable_Weapon ccDemo_teleportToBoss_secondWeapon;

	[SerializeField]
	private Data_Item_Equipable_Weapon[] ccDemo_teleportToBoss_moreWeapons;

	[SerializeField]
	private Data_Item[] test_itemsGiven;

	[SerializeField]
	private Data_Item_Consumable destroyVesselConsumable;

	[SerializeField]
	private bool test_extraFastAcceleration;

	[SerializeField]
	private Vector3[] test_teleportPoints;

	private int test_teleportPointsCounter;

	/// <summary>
	/// God-mode stage: 0 is off, 1 is invincible, 2 sets physical power to 9000. Stage 2 is
	/// reachable only in the editor, where ToggleGodMode cycles modulo 3 instead of 2.
	/// </summary>
	private int invinsibleMode;

	/// <summary>
	/// Physical power captured on entering stages 1 and 2, and restored when the cycle returns to
	/// 0.
	/// </summary>
	private float preInvinsiblePower;

	/// <summary>
	/// Shared by the F11 and F12 handlers, so pressing one key after the other returns the speed to
	/// normal.
	/// </summary>
	private int debugTimeScale;

	private static float gameStartTime;

	private bool _testModeEnabled;

	public int getInvinsibleModeValue
	{
		get
		{
			return invinsibleMode;
		}
	}

	public static float getGameStartTime
	{
		get
		{
			// Seconds since the most recent GameHandler Awake, because the static start time is
			// reset there.
			return Time.time - gameStartTime;
		}
	}

	public bool testMode
	{
		get
		{
			return _testModeEnabled;
		}
		set
		{
			_testModeEnabled = value;
			testModeGraphic.SetActive(_testModeEnabled);
			if (!value)
			{
				// Presets the last stage so that the ToggleGodMode call wraps to 0 and restores
				// power. In the editor 2 becomes (2+1)%3 = 0, and in a build 1 becomes (1+1)%2 =
				// 0.
				if (invinsibleMode != 0)
				{
					invinsibleMode = Application.isEditor ? 2 : 1;
					ToggleGodMode();
				}
				debugTimeScale = 0;
				Time.timeScale = 1f;
			}
		}
	}

	private void OnApplicationFocus(bool focus)
	{
		// When the window regains focus, any running player absorb is ended.
		if (focus && Character_CustomModule_Player_Absorb.instance != null)
		{
			Character_CustomModule_Player_Absorb.instance.AbsorbEnd();
		}
	}

	private void Awake()
	{
		instance = this;
		gameStartTime = Time.time;
		// Null entries are skipped.
		for (int i = 0; i < enableOnStart.Length; i++)
		{
			if (enableOnStart[i] != null)
			{
				enableOnStart[i].gameObject.SetActive(true);
			}
		}
		gameVersionText.text = Application.version;
	}

	private void Start()
	{
		RewiredInputAdapter.SetCursorVisiblity(false);
		// Release players start with test mode off, which also hides the test graphic and resets
		// the time scale.
		testMode = Debug.isDebugBuild;
	}

	private void Update()
	{
		// In demo builds, F6 opens a store page in the Steam overlay.
		if (Input.GetKeyDown(KeyCode.F6) && GlobalParameters.instance.getGeneralToggles.isSteamDemo)
		{
			SteamFriends.ActivateGameOverlayToWebPage("https://store.steampowered.com/app/YOUR_APP_ID/GRIME/", EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
		}

		if (Application.isEditor || Debug.isDebugBuild)
		{
			if (testMode)
			{
				// Left Control+F5 turns test mode off here, and the else branch below turns it
				// back on.
				if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F5))
				{
					testMode = false;
				}
				if (Input.GetKeyDown(KeyCode.F4))
				{
					ToggleGodMode();
				}
				if (Input.GetKeyDown(KeyCode.F11))
				{
					// F11 flips between normal speed and 15x, or 50x when extra fast acceleration
					// is set.
					debugTimeScale++;
					if (debugTimeScale > 1)
					{
						debugTimeScale = 0;
					}
					Time.timeScale = debugTimeScale == 0 ? 1f : (test_extraFastAcceleration ? 50f : 15f);
				}
				// F12, editor only, flips between normal speed and quarter speed, or 50x when
				// extra fast acceleration is set.
				if (Application.isEditor && Input.GetKeyDown(KeyCode.F12))
				{
					debugTimeScale++;
					if (debugTimeScale > 1)
					{
						debugTimeScale = 0;
					}
					Time.timeScale = debugTimeScale == 0 ? 1f : (test_extraFastAcceleration ? 50f : 0.25f);
				}
				if (Application.isEditor || Debug.isDebugBuild)
				{
					// G and H each change breath by 0.75 and ardor by 10 on the same key press.
					if (Input.GetKeyDown(KeyCode.G))
					{
						Character_CustomModule_PlayerAttributesHandler.instance.breath += 0.75f;
					}
					if (Input.GetKeyDown(KeyCode.H))
					{
						Character_CustomModule_PlayerAttributesHandler.instance.breath -= 0.75f;
					}
					if (Input.GetKeyDown(KeyCode.G))
					{
						Character_CustomModule_PlayerAttributesHandler.instance.ardor += 10;
					}
					if (Input.GetKeyDown(KeyCode.H))
					{
						Character_CustomModule_PlayerAttributesHandler.instance.ardor -= 10;
					}
				}
			}
			else if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F5))
			{
				testMode = true;
			}

			if (Input.GetKeyDown(KeyCode.F10))
			{
				// Logs the rounded x and y, so (12.6, -3.4) prints "Cords: 13 , -3".
				Vector3 playerPosition = Character_CustomModule_PlayerController.playerCharacter.transform.position;
				Debug.Log("Cords: " + Mathf.RoundToInt(playerPosition.x) + " , " + Mathf.RoundToInt(playerPosition.y));
			}
		}
	}

	public void NervepassTeleport(int pointIndex)
	{
		// A brief 0.2 s stun comes before each teleport. pointIndex must lie inside the point
		// array, or the access throws.
		Character_CustomModule_PlayerController.playerCharacter.Stun(0.2f);
		LevelManager.instance.TeleportPlayerToPosition(nervepassPoint[pointIndex].position, false, false, false, false, -1);
	}

	public void ToggleGodMode()
	{
		// Advances the stage: 0→1→0 in builds, 0→1→2→0 in the editor. Moving from stage 1 to 2
		// keeps invincible set. Only stage 0 clears it and restores the saved power.
		invinsibleMode = (invinsibleMode + 1) % (Application.isEditor ? 3 : 2);
		if (invinsibleMode == 0)
		{
			Character_CustomModule_PlayerController.instance.getCharacter.getCharacterData.combatModule.physicalPower = preInvinsiblePower;
			Character_CustomModule_PlayerController.instance.getCharacter.invincible = false;
			UI_PlayerHud.instance.ToggleExtraPowerMode(false);
			return;
		}
		if (invinsibleMode == 1)
		{
			preInvinsiblePower = Character_CustomModule_PlayerController.instance.getCharacter.getCharacterData.combatModule.physicalPower;
			Character_CustomModule_PlayerController.instance.getCharacter.invincible = true;
			return;
		}
		if (invinsibleMode == 2)
		{
			preInvinsiblePower = Character_CustomModule_PlayerController.instance.getCharacter.getCharacterData.combatModule.physicalPower;
			Character_CustomModule_PlayerController.instance.getCharacter.getCharacterData.combatModule.physicalPower = 9000f;
			UI_PlayerHud.instance.ToggleExtraPowerMode(true);
		}
	}

	public void ReturnToCheckpoint()
	{
		LevelManager.instance.LoadLastCheckpoint();
	}

	public void ResetDemo()
	{
		LevelManager.instance.TeleportPlayerToPosition(LevelManager.instance.getGameStartingPoint.position, false, false, true, true, 0);
		// Needs a child named Item Drops Carrier. Enumerating a Transform yields its children, and
		// Destroy defers removal, so the loop is not disturbed.
		foreach (Transform itemDrop in transform.Find("Item Drops Carrier"))
		{
			Destroy(itemDrop.gameObject);
		}
	}

	public void CCDemo_MovePlayerToBoss()
	{
		CharacterHandler player = Character_CustomModule_PlayerController.playerCharacter;
		if (!player.getIsAlive)
		{
			return;
		}
		player.Stun(0.2f);
		// Refills breath to its overall maximum, then gives and equips a weapon only in an empty
		// slot, so weapons already equipped are kept.
		Character_CustomModule_PlayerAttributesHandler.instance.breath = Character_CustomModule_PlayerAttributesHandler.instance.getOverallMaxBreath;
		PlayerData_Inventory inventory = PlayerData_Inventory.instance;
		if (inventory.getEquippedItems.getMainWeapon.getItemMeta == null)
		{
			inventory.GiveItem(ccDemo_teleportToBoss_mainWeapon, 1, true, 0);
			inventory.getEquippedItems.EquipItem(inventory.GetItemMeta((Data_Item)ccDemo_teleportToBoss_mainWeapon), PlayerData_Inventory.EquipmentSlot.MainWeapon);
		}
		if (inventory.getEquippedItems.getSecondaryWeapon.getItemMeta == null)
		{
			inventory.GiveItem(ccDemo_teleportToBoss_secondWeapon, 1, true, 0);
			inventory.getEquippedItems.EquipItem(inventory.GetItemMeta((Data_Item)ccDemo_teleportToBoss_secondWeapon), PlayerData_Inventory.EquipmentSlot.SecondWeapon);
		}
		LevelManager.instance.TeleportPlayerToPosition(ccDemo_bossTeleportPoint.position, false, false, false, false, -1);
	}

	public void MoveToTestPoint()
	{
		CharacterHandler player = Character_CustomModule_PlayerController.playerCharacter;
		if (!player.getIsAlive)
		{
			return;
		}
		player.Stun(0.2f);
		LevelManager.instance.TeleportPlayerToPosition(testPoint.position, false, false, false, false, -1);
	}

	public void TeleportToBoss(int pointIndex)
	{
		CharacterHandler player = Character_CustomModule_PlayerController.playerCharacter;
		// Unlike MoveToTestPoint, this also requires the player to have control.
		if (!player.getIsAlive || !player.canControl)
		{
			return;
		}
		player.Stun(0.2f);
		LevelManager.instance.TeleportPlayerToPosition(bossPoints[pointIndex].position, false, false, false, false, -1);
	}

	public void TeleportToTestPoint(int pointIndex)
	{
		CharacterHandler player = Character_CustomModule_PlayerController.playerCharacter;
		if (!player.getIsAlive || !player.canControl)
		{
			return;
		}
		player.Stun(0.2f);
		LevelManager.instance.TeleportPlayerToPosition(teleportPoints[pointIndex].position, false, false, false, false, -1);
	}

	public void GiveItems()
	{
		PlayerData_Inventory inventory = PlayerData_Inventory.instance;
		foreach (Data_Item item in test_itemsGiven)
		{
			inventory.GiveItem(item, 1, true, 0);
		}
	}

	public void DestroyVessel()
	{
		// Does nothing if the player can't die or mobility consumables are blocked. A grounded
		// player uses the destroy consumable, and an airborne player is killed directly.
		if (!Character_CustomModule_PlayerController.playerCharacter.canDie)
		{
			return;
		}
		if (Character_CustomModule_PlayerController.instance.getBlockMobilityConsumables > 0)
		{
			return;
		}
		if (Character_CustomModule_PlayerController.playerCharacter.onGround)
		{
			Character_CustomModule_PlayerController.playerCharacter.UseConsumable(destroyVesselConsumable);
			return;
		}
		Character_CustomModule_PlayerController.playerCharacter.Kill(true, true);
	}

	public void GiveSkills()
	{
		foreach (Data_Talent talent in unlockSkillsTalents)
		{
			// Sets each talent to its top rank index, so a talent with 3 ranks goes to rank 2.
			PlayerData_Talents.instance.SetTalentRank(talent, talent.getRanksData.Length - 1);
		}
		PlayerData_Attributes.instance.IncreaseMaximumBreath(9000f);
	}

	public void GiveCurrencies()
	{
		PlayerData_Inventory.instance.ModifyCurrency(10000, false);
		PlayerData_Hunt.instance.ModifyHuntPoints(10, false);
	}

	public void GameFinished(int endingType)
	{
		// The ending type is always stored. Types 0 and 1 add their own apply flag and
		// achievement, and other values only save and load the credits.
		SyncHandler.SetGlobalFlagValue(gsf_gameEnding, endingType);
		Gameplay_CreditsScreen.gameFinished = false;
		if (endingType == 0)
		{
			SyncHandler.SetGlobalFlagValue("To Apply Ending Destroy", 1);
			// Raises the highest finished level only when the current level equals it: current 2
			// and highest 2 gives 3, while replaying level 1 leaves it at 2.
			if (SyncHandler.getGeneralData.currentGameLevel == SyncHandler.getGeneralData.highestGameLevelFinished)
			{
				SyncHandler.getGeneralData.highestGameLevelFinished++;
			}
			Gameplay_CreditsScreen.gameFinished = true;
			achiev_ending_kinship.UnlockAchievement();
		}
		else if (endingType == 1)
		{
			SyncHandler.SetGlobalFlagValue("To Apply Ending Weakness", 1);
			achiev_ending_weakness.UnlockAchievement();
		}
		// Saves before loading so that flags and progress persist. Single mode replaces every open
		// scene with the credits scene.
		PlayerData.instance.SaveData();
		SceneManager.LoadSceneAsync("Credits Scene", LoadSceneMode.Single);
	}
}
