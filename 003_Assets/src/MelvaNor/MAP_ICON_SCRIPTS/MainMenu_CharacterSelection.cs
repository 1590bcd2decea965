/*
 * Lists the save files and fills the character frames from them, then hands the chosen file name
 * to SyncHandler before loading the game scene. OnEnable reads every file with the saving
 * extension in the save folder and sorts the names. Each frame at an index below the file count
 * shows that file's general data. The frame at the index equal to the file count is passed true to
 * SetEmpty, and any later frames get false. Deleting goes through the confirmation window, then
 * removes the file and rebuilds the frames, so frame indices and fileNames indices must stay in
 * step.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;

// Lists the save files in the character frames; choosing a frame loads (or starts) that character, deleting asks first.
public class MainMenu_CharacterSelection : MonoBehaviour
{
    public static MainMenu_CharacterSelection instance;

    [SerializeField] private MainMenu_CharacterSelection_Frame[] characterFrames;
    [SerializeField] private GameObject deleteConfirmationWindow;
    [SerializeField] private string gameSceneName = "Game Scene";

    private List<string> fileNames = new List<string>();
    private int selectedCharacterIndex = -1;
    private int deleteCharacterIndex = -1;

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        RefreshFrames();
    }

    private void RefreshFrames()
    {
        // Creating the folder first means GetFiles below does not fail on a first run with no save
        // folder; the call does nothing when the folder already exists.
        Directory.CreateDirectory(SyncHandler.getSaveFilesFolder);
        fileNames.Clear();
        foreach (string path in Directory.GetFiles(SyncHandler.getSaveFilesFolder, "*" + SyncHandler.savingFormat))
        {
            fileNames.Add(Path.GetFileNameWithoutExtension(path));
        }
        // Frame index i maps to fileNames[i], so this sort fixes which frame shows which file;
        // being a string sort, "Character 10" comes before "Character 2".
        fileNames.Sort();

        for (int i = 0; i < characterFrames.Length; i++)
        {
            if (i < fileNames.Count)
            {
                SyncHandler.GeneralData data = LoadGeneralData(fileNames[i]);
                characterFrames[i].SetCharacterInfo(i, data.playerStatus_level, data.currentAreaNameTerm, null, data.timePlayed, fileNames[i]);
            }
            else
            {
                // With 2 files and 4 frames, frame 2 gets true and frame 3 gets false.
                characterFrames[i].SetEmpty(i == fileNames.Count);
            }
        }
    }

    private SyncHandler.GeneralData LoadGeneralData(string fileName)
    {
        using (FileStream saveFile = File.Open(SyncHandler.getSaveFilesFolder + "/" + fileName + SyncHandler.savingFormat, FileMode.Open))
        {
            return (SyncHandler.GeneralData)new BinaryFormatter { Binder = new SyncHandler.SaveFileBinder() }.Deserialize(saveFile);
        }
    }

    public void SelectCharacterFrame(int index)
    {
        selectedCharacterIndex = index;
    }

    public void ChooseCharacter(string fileName)
    {
        if (fileName == "")
        {
            // An empty name picks the lowest unused number: with "Character 1" and "Character 3"
            // saved, the loop stops at 2.
            int number = 1;
            while (fileNames.Contains("Character " + number)) number++;
            fileName = "Character " + number;
        }
        SyncHandler.currentCharacterFileName = fileName;
        SceneManager.LoadSceneAsync(gameSceneName, LoadSceneMode.Single);
    }

    public void DeleteCharacterIntention(int index)
    {
        if (index < 0) return;
        deleteCharacterIndex = index;
        deleteConfirmationWindow.SetActive(true);
    }

    public void ConfirmDeleteCharacter(bool doDelete)
    {
        deleteConfirmationWindow.SetActive(false);
        if (doDelete)
        {
            // deleteCharacterIndex comes from DeleteCharacterIntention and indexes fileNames,
            // which holds the names from the last refresh.
            File.Delete(SyncHandler.getSaveFilesFolder + "/" + fileNames[deleteCharacterIndex] + SyncHandler.savingFormat);
            RefreshFrames();
        }
        deleteCharacterIndex = -1;
    }
}
