/*
 * Sets up an NPC's dialog from a global flag once its Syncer has loaded. It finds the preset whose
 * flagValue equals the global value and builds a dialog list from that preset plus the constant
 * options. It hands the list and the current dialog id to the NpcHandler. It also records the
 * chosen preset in the Syncer so that a later preset change resets the dialog id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gameplay_DynamicNpcUpdater : MonoBehaviour
{
    [Header("Dynamic Dyalogs Mycrowave")]
    [SerializeField] DialogPreset[] dialogPresets;

    [System.Serializable]
    public struct DialogPreset
    {
        public string header;
        /// <summary>
        /// Matched against the global flag. The first preset with an equal value wins, so
        /// duplicates after it are never chosen.
        /// </summary>
        public int flagValue;
        public List<NpcHandler.Dialog> dialog;
    }

    public DialogPreset[] getDialogPresets { get { return dialogPresets; } }

    [Space(20)]
    [Header("Constant Dialogs")]
    [SerializeField] List<NpcHandler.Dialog> constantDialogOptions = new List<NpcHandler.Dialog>();

    public List<NpcHandler.Dialog> getConstantDialogOptions { get { return constantDialogOptions; } }

    [Space(20)]
    [SerializeField] GlobalSyncerFlag npcFlag;

    [Header("Others")]
    [SerializeField] NpcHandler npcHandler;
    Syncer syncer;

    void Start()
    {
        syncer = GetComponent<Syncer>();
        // Init reads Syncer flags, so it runs either now or when the Syncer reports ready.
        if (syncer.getIsLoaded)
        {
            OnSyncerReady();
        }
        else
        {
            syncer.OnSyncerReady(OnSyncerReady);
        }
    }
    void OnSyncerReady()
    {
        // Checks only this GameObject's own active flag. An inactive object cannot start
        // coroutines.
        if (!gameObject.activeSelf)
        {
            return;
        }

        StartCoroutine(Init());
    }
    IEnumerator Init()
    {
        // Waiting to the end of the frame lets the other components' Start calls in this frame run
        // first.
        yield return new WaitForEndOfFrame();

        int syncer_SelectedDialogCustomTaskOption = syncer.GetFlagValue("Current Dialog Id");
        int syncer_lastAttachedPreset = syncer.GetFlagValue("Last Preset Value");

        int global_currentValue = SyncHandler.GetGlobalFlagValue(npcFlag);

        int selectedDialogueIndex = -1;

        for (int i = 0; i < dialogPresets.Length; i++)
        {
            if (dialogPresets[i].flagValue == global_currentValue)
            {
                selectedDialogueIndex = i;
                break;
            }
        }

        // If no preset matches, the NPC is switched off rather than left with an empty dialog.
        if (selectedDialogueIndex == -1)
        {
            Debug.LogError("Npc Updater have failed to set up on: " + gameObject + ". GlobalSyncerFlag value: " + global_currentValue, gameObject);
            npcHandler.gameObject.SetActive(false);
            yield break;
        }

        //Resets dialog custom option to 0 if the selected dialog preset has changed
        if (selectedDialogueIndex != syncer_lastAttachedPreset)
        {
            //Custom Dialog option zero being the default one
            syncer_SelectedDialogCustomTaskOption = 0;
        }

        // The stored "Last Preset Value" is an array index, not a flagValue, so reordering the
        // presets also resets the saved dialog id.
        npcHandler.SetNewSyncer(syncer);
        List<NpcHandler.Dialog> d = new List<NpcHandler.Dialog>();

        d.AddRange(dialogPresets[selectedDialogueIndex].dialog);
        // Preset dialogs come first, so the dialog id indexes the preset's entries before the
        // constant ones.
        d.AddRange(constantDialogOptions);

        npcHandler.setNewDialog = d.ToArray();
        npcHandler.SetNewDialogID(syncer_SelectedDialogCustomTaskOption, true);

        syncer.SetFlagValue("Last Preset Value", selectedDialogueIndex);
    }
}
