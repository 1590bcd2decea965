/*
 * Sends a configured list of messages to UIMessageHandler when the player enters, or when Trigger
 * is called directly. A duration of -1 marks a message that stays until stopped; the volume
 * remembers that it sent one and stops it when the player leaves or the component is disabled.
 * With disableOnEnter the volume fires once, tells an attached Syncer it is dead, and deactivates
 * itself.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Volume_Message : Volume_Base
{
    [System.Serializable]
    public class MessageSetting {
        public MessageSetting(string text, float duration, UIMessageHandler.WriteMode mode, object additionalInfo = null) {
            this.text = text;
            this.duration = duration;
            this.mode = mode;
            this.additionalInfo = additionalInfo;
        }

        [I2.Loc.TermsPopup("")]
        [SerializeField] public string textTerm;

        [Multiline()]
        [Tooltip("Message that will appear on screen.")] 
        public string text;
        [Tooltip("Time it will stay on screen without consider the fade time.")]
        public float duration;
        [Tooltip("How the message will behave. " +
            "SEQUENCE, it waits for the previous message to end and show it self without fade the text. " +
            "OVERRIDE, Clean all previous messages and appear on screen, " +
            "OVERRIDE_TRANSITION, Clean all previous messages, fade out the current showing and fade in the new one.")] 
        public UIMessageHandler.WriteMode mode;

        public object additionalInfo;
    }

    [SerializeField] bool disableOnEnter = true; 
    [SerializeField] private UIMessageHandler.MessageType messageType;
    [SerializeField] private MessageSetting[] messages;

    /// <summary>
    /// Set when the last Trigger sent a message with duration -1, so the exit or disable path knows
    /// to stop it.
    /// </summary>
    bool toStopAnInfiniteMessage;

    private Color getTextColor {
        get {
            if (messageType == UIMessageHandler.MessageType.Kin) {
                return new Color(1, 0.9f, 1);
            }
            return new Color(0.9f, 1, 0.9f);
        }
    }

    protected override void OnCharacterEnter(CharacterHandler character) {
        if (!character.getIsPlayer) {
            return;
        }

        Trigger();
    }

    public void Trigger() {
        UIMessageHandler.instance.WriteMessage(messageType, messages);

        // One infinite message is enough; the scan stops at the first one found.
        foreach (var m in messages) {
            if (m.duration == -1) {
                toStopAnInfiniteMessage = true;
                break;
            }
        }

        if (disableOnEnter) {
            if (GetComponent<Syncer>() != null) {
                GetComponent<Syncer>().FlagAsDead();
            }
            // Cleared before SetActive(false), since that runs OnDisable, which would otherwise
            // stop the infinite message that was just written.
            toStopAnInfiniteMessage = false;
            gameObject.SetActive(false);
        }
    }

    protected override void OnCharacterExit(CharacterHandler character) {
        if (!character.getIsPlayer) {
            return;
        }

        if (toStopAnInfiniteMessage) {
            UIMessageHandler.instance.StopInfiniteMessage();
            toStopAnInfiniteMessage = false;
        }
    }

    protected override void OnDisable() {
        base.OnDisable();
        
        if (toStopAnInfiniteMessage) {
            UIMessageHandler.instance.StopInfiniteMessage();
            toStopAnInfiniteMessage = false;
        }
    }
}
