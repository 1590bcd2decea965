/*
 * Shows one banner message at a time through a single CanvasGroup, with four message styles that
 * each have their own text object and carrier. WriteMessage takes messages and, depending on the
 * write mode, either queues them in the sequence list or clears the list and restarts the display.
 * FadeIn is the main coroutine: it takes messages from the front of the list, writes each one,
 * fades it in, holds it, fades it out, and hides the banner once the list is empty. Kin messages
 * are instead revealed character by character by AnimateVertexColors. Other objects reach the
 * component through the static instance and can end an untimed message with StopInfiniteMessage.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using I2.Loc;

public class UIMessageHandler : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it stays null until this object's Start has run.
    /// </summary>
    public static UIMessageHandler instance;

    [SerializeField, ReadOnly] private CanvasGroup alphaController = null;
    [SerializeField, ReadOnly] private Image background = null;
    [SerializeField, ReadOnly] private RectTransform graphicCarrier = null;
    [SerializeField, Tooltip("Extra size for the background image")] private Vector2 backgroundExtraSize = new Vector2(20f, 10f);

    [SerializeField] private TextMeshProUGUI text_normal;
    [SerializeField] private TextMeshProUGUI text_kin;
    [SerializeField] private TextMeshProUGUI text_specialItem;

    [SerializeField] private GameObject messageCarrier_normal;
    [SerializeField] private GameObject messageCarrier_kin;
    [SerializeField] private GameObject messageCarrier_specialItem;
    [SerializeField] private Image specialItemIconImage;

    [SerializeField] private TextMeshProUGUI text_huntPoint;
    [SerializeField] private GameObject messageCarrier_huntPoint;


    [SerializeField, Tooltip("Duration of the fade in and fade out animation")] private float fadeTime_normal = 0.5f;
    [SerializeField, Tooltip("Duration of the fade in and fade out animation")] private float fadeTime_specialItem = 0.25f;

    /// <summary>
    /// Pending messages in display order; FadeIn always reads and removes index 0.
    /// </summary>
    private List<Volume_Message.MessageSetting> sequence = new List<Volume_Message.MessageSetting>();

    public enum MessageType
    {
        Normal,
        Kin,
        SpecialItem,
        HuntPoint
    }

    /// <summary>
    /// One type applies to the whole banner: each WriteMessage call replaces it, and FadeIn reads
    /// it on every pass, so messages already queued are shown in the style of the latest call.
    /// </summary>
    private MessageType currentMessageType;

    void Start()
    {
        instance = this;
        graphicCarrier.gameObject.SetActive(false);
    }

    public enum WriteMode
    {
        Sequence,
        Override,
        OverrideTransition
    }
    /// <summary>
    /// Every message in one call shares the given type. Override and OverrideTransition both clear
    /// the queue, so in a mixed call only the last of those and any Sequence messages after it are
    /// kept.
    /// </summary>
    public void WriteMessage(MessageType messageType, params Volume_Message.MessageSetting[] messages)
    {
        currentMessageType = messageType;

        //Cycle throw messages
        foreach (Volume_Message.MessageSetting message in messages)
        {
            switch (message.mode)
            {
                case WriteMode.Override:
                    OverwriteMessage(message);
                    break;

                case WriteMode.OverrideTransition:
                    FadeWritenMessage(message);
                    break;

                case WriteMode.Sequence:
                    {
                        //Add to sequence
                        sequence.Add(message);

                        //Fade in
                        if (!graphicCarrier.gameObject.activeInHierarchy)
                            StartCoroutine(FadeIn());
                    }
                    break;
            }            
        }
    }

    private void FadeWritenMessage(Volume_Message.MessageSetting text)
    {
        // Stops FadeIn, FadeOut and any kin animation started by this component, so the old
        // message is cut off at whatever alpha it had.
        StopAllCoroutines();

        sequence.Clear();
        sequence.Add(text);

        StartCoroutine(FadeWritenMessageHandler());
    }
    private IEnumerator FadeWritenMessageHandler()
    {
        // Fades fully to zero before the new message fades in, but only when the banner is
        // currently shown.
        if (graphicCarrier.gameObject.activeInHierarchy)
            yield return FadeOut();

        StartCoroutine(FadeIn());
    }

    private void OverwriteMessage(Volume_Message.MessageSetting text)
    {
        // Same reset as the transition mode, except that FadeIn starts at once from the current
        // alpha, with no fade-out first.
        StopAllCoroutines();

        sequence.Clear();
        sequence.Add(text);

        StartCoroutine(FadeIn());
    }

    private IEnumerator FadeIn()
    {
        //Set on
        graphicCarrier.gameObject.SetActive(true);

        //Set proper message carrier
        messageCarrier_normal.SetActive(currentMessageType == MessageType.Normal);
        messageCarrier_kin.SetActive(currentMessageType == MessageType.Kin);
        messageCarrier_specialItem.SetActive(currentMessageType == MessageType.SpecialItem);
        messageCarrier_huntPoint.SetActive(currentMessageType == MessageType.HuntPoint);

        yield return new WaitForEndOfFrame();

        //Fade in - write in each given message
        while (sequence.Count > 0)
        {
            // Each pass writes sequence[0]: the raw text when textTerm is null, empty or "-",
            // otherwise the term's translation passed through RewiredInputAdapter.InputizeText.
            // The entry is then removed before its fades run.
            TextMeshProUGUI currentText = null;

            //Keep message carrier in line with the current type
            messageCarrier_normal.SetActive(currentMessageType == MessageType.Normal);
            messageCarrier_kin.SetActive(currentMessageType == MessageType.Kin);
            messageCarrier_specialItem.SetActive(currentMessageType == MessageType.SpecialItem);
            messageCarrier_huntPoint.SetActive(currentMessageType == MessageType.HuntPoint);

            switch (currentMessageType)
            {
                //Display
                case MessageType.Normal:
                    currentText = text_normal;
                    break;

                case MessageType.Kin:
                    currentText = text_kin;
                    break;

                case MessageType.SpecialItem:
                    currentText = text_specialItem;
                    // Special item messages must carry a Sprite or null in additionalInfo; any
                    // other object makes this cast throw.
                    specialItemIconImage.sprite = (Sprite)sequence[0].additionalInfo;
                    break;

                case MessageType.HuntPoint:
                    currentText = text_huntPoint;
                    break;
            }

            //Text
            if (sequence[0].textTerm == null || sequence[0].textTerm == "" || sequence[0].textTerm == "-")
                currentText.text = sequence[0].text;
            else
                currentText.text = RewiredInputAdapter.InputizeText(LocalizationManager.GetTranslation(sequence[0].textTerm), -1);

            //Visual output
            currentText.SendMessage("RefreshCurrentText");

            // A duration of -1 keeps the message until StopInfiniteMessage is called; any other
            // value is the number of seconds held at full opacity.
            onScreenTime = sequence[0].duration;

            sequence.RemoveAt(0);

            if (currentMessageType != MessageType.Kin)
            {
                while (alphaController.alpha < 1f)
                {
                    // Alpha moves by deltaTime divided by the fade time, so with 0.5 a fade from 0
                    // to 1 takes about 0.5 seconds; every type except Normal uses the special item
                    // fade time.
                    alphaController.alpha += Time.deltaTime / (currentMessageType == MessageType.Normal ? fadeTime_normal : fadeTime_specialItem);
                    yield return new WaitForEndOfFrame();
                }    //End fade in
            }
            else
            {
                // Kin messages skip the banner fade and reveal their characters instead; the loop
                // goes on only after that animation ends.
                alphaController.alpha = 1f;

                //Start kin transition
                yield return StartCoroutine(AnimateVertexColors(currentText));
            }    //End kin transition

            //Display message
            if (onScreenTime != -1f)
            {
                yield return new WaitForSeconds(onScreenTime);

                while (alphaController.alpha > 0f)
                {
                    alphaController.alpha -= Time.deltaTime / (currentMessageType == MessageType.Normal ? fadeTime_normal : fadeTime_specialItem);
                    yield return new WaitForEndOfFrame();
                }

            }
            else
            {
                // The flag is cleared only after the whole queue is done, so once set it also ends
                // any later untimed message in the same run at once. An untimed message leaves
                // alpha at 1, so the next message appears without a fade.
                while (!stopInfiniteMessage)
                {
                    yield return null;
                }
            }
            //End fade out
        }

        //Fade out
        stopInfiniteMessage = false;

        StartCoroutine(FadeOut());
    }

    /// <summary>
    /// Sets the alpha step per frame in the kin reveal: with 10, each revealed character gains 255
    /// / 10 = 25 alpha per frame, and the step never drops below 1.
    /// </summary>
    [SerializeField] private int RolloverCharacterSpread = 10;
    [SerializeField] private Color ColorTint = Color.red;

    /// <summary>
    /// Seconds between adding one more character to the kin reveal; nextCharacterScrollInTime keeps
    /// the due time across frames and across messages.
    /// </summary>
    [SerializeField] private float characterScrollInInterval = 0.1f;

    private float nextCharacterScrollInTime;
    /// <summary>
    /// Hides every character, then each frame raises the alpha of characters 0 through
    /// currentCharacter by the step and multiplies their colors by ColorTint, so with the default
    /// red the green and blue channels drop to zero. One more character joins per interval. The
    /// reveal ends when the second-to-last character reaches 255; with step 25 and the default
    /// tint, that takes 11 frames after it joins (0, 25, … 250, 255).
    /// </summary>
    private IEnumerator AnimateVertexColors(TextMeshProUGUI text)
    {
        // Need to force the text object to be generated so we have access to text generation information for the text object.
        text.ForceMeshUpdate();

        TMP_TextInfo textInfo = text.textInfo;

        int currentCharacter = 0;

        bool isRangeMax = false;


        //Opacity off
        for (int i = 0; i < textInfo.characterCount; i++)
        {
            //Get the index of the material / sub text object used by this character.
            int meshIndex = textInfo.characterInfo[i].materialReferenceIndex;

            // colors32 is the mesh's own array, so edits to it appear once UpdateVertexData pushes
            // them.
            Color32[] newVertexColors = textInfo.meshInfo[meshIndex].colors32;

            //Get the index of the first vertex of this character.
            int vertexIndex = textInfo.characterInfo[i].vertexIndex;

            //Set new alpha values.
            newVertexColors[vertexIndex + 0].a = 0;
            newVertexColors[vertexIndex + 1].a = 0;
            newVertexColors[vertexIndex + 2].a = 0;
            newVertexColors[vertexIndex + 3].a = 0;
        }

        // Pushes the cleared alpha to the rendered mesh before the first reveal frame.
        text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

        while (!isRangeMax)
        {
            //Get the number of visible characters in the text object.
            int characterCount = textInfo.characterCount;


            //Range tint animation
            byte colorTint = (byte)Mathf.Max(1, 255 / RolloverCharacterSpread);

            for (int i = 0; i < currentCharacter + 1; i++)
            {
                //Get the index of the material / sub text object used by this character.
                int meshIndex = textInfo.characterInfo[i].materialReferenceIndex;

                Color32[] newVertexColors = textInfo.meshInfo[meshIndex].colors32;

                //Get the index of the first vertex of this character.
                int vertexIndex = textInfo.characterInfo[i].vertexIndex;

                // The clamp keeps the byte from wrapping: 250 + 25 becomes 255, not 19.
                byte alpha = (byte)Mathf.Clamp(newVertexColors[vertexIndex + 0].a + colorTint, 0, 255);

                //Set new alpha values.
                newVertexColors[vertexIndex + 0].a = alpha;
                newVertexColors[vertexIndex + 1].a = alpha;
                newVertexColors[vertexIndex + 2].a = alpha;
                newVertexColors[vertexIndex + 3].a = alpha;

                //Apply color
                newVertexColors[vertexIndex + 0] *= ColorTint;
                newVertexColors[vertexIndex + 1] *= ColorTint;
                newVertexColors[vertexIndex + 2] *= ColorTint;
                newVertexColors[vertexIndex + 3] *= ColorTint;

                //Reset range if tint is max
                if (alpha == 255 && i == characterCount - 2)
                {
                    // Rebuilding the mesh from the text replaces the per-vertex edits, so the
                    // finished message is drawn with its normal colors.
                    text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
                    text.ForceMeshUpdate();

                    currentCharacter = 0;
                    isRangeMax = true;
                }
            } 
            
            //Apply extra update
            text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

            // A character is added only while another one remains and the interval has passed, so
            // the index stops at characterCount - 1.
            if (currentCharacter + 1 < characterCount)
            {
                if (Time.time >= nextCharacterScrollInTime)
                {
                    currentCharacter++;
                    nextCharacterScrollInTime = Time.time + characterScrollInInterval;
                }
            }

            yield return null;
        }
    }

    private float onScreenTime = 3f;
    private bool stopInfiniteMessage;

    public void StopInfiniteMessage()
    {
        stopInfiniteMessage = true;
    }
    private IEnumerator FadeOut()
    {
        while (alphaController.alpha > 0f)
        {
            alphaController.alpha -= Time.deltaTime / (currentMessageType == MessageType.Normal ? fadeTime_normal : fadeTime_specialItem);
            yield return new WaitForEndOfFrame();
        }

        // Hiding the carrier is what lets the next Sequence write start a fresh FadeIn.
        graphicCarrier.gameObject.SetActive(false);
    }

    /// <summary>
    /// If an untimed message was already told to stop, this call only clears that flag and leaves
    /// the banner as it is. Otherwise it fades the banner out when any of it is visible. FadeOut
    /// runs alongside any running FadeIn and does not stop it.
    /// </summary>
    public void FadeOutCurrentMessage()
    {
        if (stopInfiniteMessage)
        {
            stopInfiniteMessage = false;
            return;
        }

        if (alphaController.alpha > 0f) StartCoroutine(FadeOut());
    }
}
