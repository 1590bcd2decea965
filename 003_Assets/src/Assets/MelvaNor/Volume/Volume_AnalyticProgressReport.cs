/*
 * When the player enters the volume, builds a plain-text progress report and writes it under the
 * persistent data path. The report covers the save file and area, attribute ranks, death and
 * currency totals, equipped and carried items, hunt progress and global flags. Every line goes
 * into the text field, either through LogText, which adds a newline, or by direct appends inside
 * the loops. After the write, the volume flags its Syncer dead and deactivates its object.
 */
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using Steamworks;
using UnityEngine;

public class Volume_AnalyticProgressReport : Volume_Base
{
    [SerializeField] private string reportName = "Report";

	protected override void OnCharacterEnter(CharacterHandler character)
	{
		// Non-player characters produce no report.
		if (!character.getIsPlayer)
		{
			return;
		}

        // Counts entries on the current output line so the loops can break long lists; the item
        // and flag loops share it, and it is reset between them.
        int i = 0;

		LogText("Character File Name: " + SyncHandler.currentCharacterFileName);
        LogText("Area Name: " + LocalizationManager.GetTermTranslation(SyncHandler.getGeneralData.currentAreaNameTerm));
        LogText("\n----------------\n");

		LogText("Level: " + PlayerData_Attributes.instance.getLevel);
        LogText("Health: " + PlayerData_Attributes.instance.GetAttributeRank(GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Health)));
        LogText("Stamina: " + PlayerData_Attributes.instance.GetAttributeRank(GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Stamina)));
        LogText("Strength: " + PlayerData_Attributes.instance.GetAttributeRank(GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Strength)));
        LogText("Dexterity: " + PlayerData_Attributes.instance.GetAttributeRank(GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Dexterity)));
        LogText("Resonance: " + PlayerData_Attributes.instance.GetAttributeRank(GlobalParameters.instance.getReferences.GetAttributeData(GlobalParameters.References.AttributeEnum.Intensity)));
        LogText("Max Breath: " + PlayerData_Attributes.instance.getMaximumBreath);
        LogText("\n----------------\n");

        LogText("Total Times Died: " + PlayerData_Inventory.instance.getTotalTimesDied);
        LogText("Total Mass Acquired: " + PlayerData_Inventory.instance.getTotalCurrencyEverAcquired);
        LogText("Total Mass Lost By Death: " + PlayerData_Inventory.instance.getTotalCurrencyLostOnDeath);
        LogText("\n----------------\n");

        LogText("Current Mass Amount: " + PlayerData_Inventory.instance.getCurrencyAmount + "\n");
        LogText("Equipped Items: ");
        PlayerData_Inventory.EquippedItems equip = PlayerData_Inventory.instance.getEquippedItems;
        LogText("Main Weapon: " + GetItemMetaName(equip.getMainWeapon.getItemMeta));
        LogText("Second Weapon: " + GetItemMetaName(equip.getSecondaryWeapon.getItemMeta));
        LogText("Chest: " + GetItemMetaName(equip.getChest.getItemMeta));
        LogText("Legs: " + GetItemMetaName(equip.getLegs.getItemMeta));
        LogText("Hands: " + GetItemMetaName(equip.getHands.getItemMeta));
        LogText("Head: " + GetItemMetaName(equip.getHead.getItemMeta));
        // Indexes 0 to 3 require the loadout to hold at least four consumable slots.
        LogText("Consumable 1: " + GetItemMetaName(equip.getLoadoutConsumables[0].getItemMeta));
        LogText("Consumable 2: " + GetItemMetaName(equip.getLoadoutConsumables[1].getItemMeta));
        LogText("Consumable 3: " + GetItemMetaName(equip.getLoadoutConsumables[2].getItemMeta));
        LogText("Consumable 4: " + GetItemMetaName(equip.getLoadoutConsumables[3].getItemMeta));
        LogText("");

        LogText("Items In Bag: ");
        // Because i is raised before the check, the first line holds three items and each later
        // line holds four: the break comes before the 4th, 8th, 12th item and so on.
        for (int j = 0; j < PlayerData_Inventory.instance.getItemMetas.Count; j++)
        {
            i += 1;
            if (i == 4)
            {
                text += "\n";
                i = 0;
            }

            // Counts appear only for stacks above one, as a prefix such as x3.
            if (PlayerData_Inventory.instance.getItemMetas[j].quantity > 1)
            {
                text += "x" + PlayerData_Inventory.instance.getItemMetas[j].quantity + " ";
            }

            // An item with an empty name term falls back to its raw name, the same rule
            // GetItemMetaName uses.
            text += PlayerData_Inventory.instance.getItemMetas[j].getItem.getNameTerm != "" ? (LocalizationManager.GetTermTranslation(PlayerData_Inventory.instance.getItemMetas[j].getItem.getNameTerm)) : PlayerData_Inventory.instance.getItemMetas[j].getItem.getRawItemName;
            if (PlayerData_Inventory.instance.getItemMetas[j].getUpgradeLevel > 0)
            {
                text += " +" + PlayerData_Inventory.instance.getItemMetas[j].getUpgradeLevel;
            }

            // Separators go only between items, so the list never ends with a comma.
            if (j < PlayerData_Inventory.instance.getItemMetas.Count - 1)
            {
                text += ", ";
            }
        }

        LogText("\n\n----------------\n");

        LogText("Hunt Points: " + PlayerData_Hunt.instance.getHuntPoints);
        LogText("Advanced Hunt Points: " + PlayerData_Hunt.instance.getAdvancedHuntPoints);
        LogText("");

        LogText("Hunts: ");
        for (int j = 0; j < PlayerData_Talents.instance.getTalentMetas.Count; j++)
        {
            // Only talents whose unlocking family has a nonzero absorb count are listed. Each gets
            // one line ending with that count, prefixed by the family name and talent rank when
            // the talent was acquired.
            if (PlayerData_Talents.instance.getTalentMetas[j].getTalent.getUnlockedByFamily.getAbsorbCount != 0)
            {
                if (PlayerData_Talents.instance.getTalentMetas[j].didAcquire)
                {
                    text += LocalizationManager.GetTermTranslation(PlayerData_Talents.instance.getTalentMetas[j].getTalent.getUnlockedByFamily.getNameTerm) + " Lv." + PlayerData_Talents.instance.getTalentMetas[j].getTalentRank + ", ";
                }

                text += "Absorb Count: " + PlayerData_Talents.instance.getTalentMetas[j].getTalent.getUnlockedByFamily.getAbsorbCount + "\n";
            }
        }

        LogText("\n----------------\n");

        LogText("Global Syncer Flags: ");
        i = 0;
        // Each flag prints as key=value; as with items, a line break goes before the 4th, 8th and
        // later flags.
        foreach (KeyValuePair<string, int> savePair in SyncHandler.getGeneralData.globalFlags)
        {
            i += 1;


            if (i == 4)
            {
                text += "\n";
                i = 0;
            }

            text += savePair.Key + "=" + savePair.Value + "   ";
        }

        string dirPath = Application.persistentDataPath;
		dirPath += "/Progress Logs";
		// CreateDirectory does nothing when the folder already exists, so repeat reports reuse it.
		Directory.CreateDirectory(dirPath);
        // The name combines the scene name and reportName, so a later report from the same volume
        // in the same scene replaces the earlier file.
        string file = dirPath + "/Progress Report " +gameObject.scene.name + "-" + reportName + ".txt";
        print(file + " / " + text);

        // Any exception from the write is caught and discarded, so the volume still disables
        // itself below.
        try
        {
			File.WriteAllText(file, text);
		}
		catch
		{

		}


		// Disabling the object stops later entries from appending to text; the Syncer is flagged
		// dead as well.
		GetComponent<Syncer>().FlagAsDead();
		this.gameObject.SetActive(false);
    }

    private string GetItemMetaName(PlayerData_Inventory.ItemMeta itemMeta)
    {
        // A null slot prints as Empty instead of being dereferenced.
        if (itemMeta == null) return "Empty";
        return itemMeta.getItem.getNameTerm != "" ? (LocalizationManager.GetTermTranslation(itemMeta.getItem.getNameTerm)) : itemMeta.getItem.getRawItemName;
    }

    private void LogText(string s)
    {
        text += s + "\n";
    }

    /// <summary>
    /// Holds the whole report; LogText and the loops both append to it.
    /// </summary>
    private string text = "";
}
