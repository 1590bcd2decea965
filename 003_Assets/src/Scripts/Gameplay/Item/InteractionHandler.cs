/*
 * Keeps the interactables the player can currently use in a list whose first entry is the active
 * one, and shows that entry's prompt text at its message point. Callers add and remove entries,
 * and each change refreshes the prompt. InteractCommand forwards the input to the first entry, and
 * Update hides the prompt while player control is lost and restores it afterwards.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class InteractionHandler : MonoBehaviour
{
    #region Singleton
    /// <summary>
    /// Set in Awake with no guard, so the last InteractionHandler to wake is the one all callers
    /// reach.
    /// </summary>
    public static InteractionHandler instance;
    #endregion

    [SerializeField] private TextMeshPro messageText;
    [SerializeField] private GameObject messageFrame;

    private CharacterHandler playerCharacter;
    private List<InteractionDetails> interactionDetailsQueue = new List<InteractionDetails>();
    public Interactable getCurrentInteractable {
        get {
            if (interactionDetailsQueue.Count == 0) return null;
            return interactionDetailsQueue[0].interactable;
        }
    }

    private void Awake()
    {
        instance = this;
    }
    private void Start()
    {
        playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
    }
    private void Update()
    {
        if (messageText && messageText.gameObject.activeSelf) {
            // Text visibility is toggled through maxVisibleCharacters: 0 hides every character and
            // 9000 lets any prompt show in full; the frame follows the text.
            if (playerCharacter.canControl && messageText.maxVisibleCharacters == 0) {
                messageText.maxVisibleCharacters = 9000;
                messageFrame.SetActive(true);
                return;
            }
            if (!playerCharacter.canControl && messageText.maxVisibleCharacters != 0) {
                messageText.maxVisibleCharacters = 0;
                messageFrame.SetActive(false);
                return;
            }
        }
    }

    public void InteractCommand()
    {
        if (interactionDetailsQueue.Count == 0)
            return;
        interactionDetailsQueue[0].interactable.InteractCommand(false);
    }
    public void SetInteractionMessage(string text)
    {
        messageText.text = text;
    }

    private void UpdateMessageStatus()
    {
        if (messageText == null)
            return;
        if (interactionDetailsQueue.Count == 0) {
            messageText.gameObject.SetActive(false);
        }
        else {
            messageText.gameObject.SetActive(true);
            messageText.transform.position = interactionDetailsQueue[0].messagePoint;
            SetInteractionMessage(interactionDetailsQueue[0].messageText);
        }
    }
    public void AddInteractable(Interactable interactable, Vector3 messagePoint, string messageText = "")
    {
        foreach (var interactionDetails in interactionDetailsQueue) {
            if (interactionDetails.interactable == interactable)
                return;
        }
        // New entries go to the front, so the most recently added interactable becomes current.
        // One already in the list keeps its place and its old message point and text.
        interactionDetailsQueue.Insert(0, new InteractionDetails(interactable, messagePoint, messageText));
        UpdateMessageStatus();
    }
    public void RemoveInteractable(Interactable interactable)
    {
        foreach (var interactionDetail in interactionDetailsQueue) {
            if (interactionDetail.interactable == interactable) {
                // Removing inside the foreach is followed straight by return, so enumeration never
                // resumes over the changed list.
                interactionDetailsQueue.Remove(interactionDetail);
                this.UpdateMessageStatus();
                return;
            }
        }
    }

    private struct InteractionDetails
    {
        public Interactable interactable;
        public string messageText;
        public Vector3 messagePoint;

        public InteractionDetails(Interactable interactable, Vector3 messagePoint, string messageText = "")
        {
            this.interactable = interactable;
            this.messagePoint = messagePoint;
            this.messageText = messageText;
        }
    }
}
