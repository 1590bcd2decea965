/*
 * Types a message onto an animated board one character at a time, pausing after sentence
 * punctuation, while a second coroutine fades each character's vertex alpha in. WriteMessage shows
 * the board and starts ScrollTextIn, which starts FadeTextIn once the text has been laid out.
 * FadeTextIn runs until textScrollCoroutine is null and then forces every character to full alpha.
 * AccelerateTextScroll reveals the rest at once, and ClearMessage hides the board and stops the
 * jitter and the scroll.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System.Collections.Generic;

public class GUI_KinMessageBoard : MonoBehaviour
{
    public static GUI_KinMessageBoard instance;

    #region Public fields
    [SerializeField] private TextMeshProUGUI messageText;
    #endregion






    #region Private fields

    /// <summary>
    /// The alpha step per frame is 255 divided by this value, at least 1; the default 20 gives 12,
    /// so a character reaches full alpha in 22 frames. Zero would divide by zero.
    /// </summary>
    [SerializeField] int RolloverCharacterSpread = 20;


    private TextJitterHandler textJitterHandler;
    private Coroutine textScrollCoroutine;
    private Animator boardAnim;
    private bool isShowing, accelerateScrollSpeed;
    #endregion

    #region Properties

    /// <summary>
    /// Also the stop signal for FadeTextIn.
    /// </summary>
    public bool isWritingMessage { get { return textScrollCoroutine != null; } }
    #endregion



    #region Unity functions
    void Start ()
	{
        instance = this;
        boardAnim = GetComponent<Animator>();
        textJitterHandler = messageText.GetComponent<TextJitterHandler>();

        // clears the template text if there is any
        messageText.text = "";


        ClearMessage();
    }
	
	/// <summary>
	/// Only acts while showing; nulling textScrollCoroutine also ends FadeTextIn's loop, which then
	/// sets all characters opaque.
	/// </summary>
	public void ClearMessage()
    {
        if (!isShowing)
            return;

        boardAnim.Play("Hide");
        isShowing = false;

        textJitterHandler.StopTextJitter();

        if (textScrollCoroutine != null)
            StopCoroutine(textScrollCoroutine);

        textScrollCoroutine = null;
    }
    public void WriteMessage(string message)
    {
        boardAnim.Play("Show");
        // Update(0) applies the Show state at once instead of on the next animator tick.
        boardAnim.Update(0);

        textScrollCoroutine = StartCoroutine(ScrollTextIn(message));

        isShowing = true;
    }

    public void SetJitterData (List<TextJitterHandler.JitterData> jitterData)
    {
        textJitterHandler.StartTextJitter(jitterData);
    }

    IEnumerator ScrollTextIn(string message)
    {
        messageText.text = message;
        messageText.maxVisibleCharacters = 0;

        // Waiting to the end of the frame lets TextMeshPro build textInfo for the new text before
        // its character count is read.
        yield return new WaitForEndOfFrame();

        StartCoroutine(FadeTextIn());

        bool blockWaiting = false;
        //currently used index
        float floatIndexCount = 0;

        //last played
        int lastPlayedIndex = -1;
        while (lastPlayedIndex + 1 < messageText.textInfo.characterCount)
        {
            // About 25 characters per second: at 60 fps the counter grows by about 0.42 a frame,
            // so a new character appears every two or three frames.
            floatIndexCount += 25*Time.deltaTime; //information count * speed
            if (accelerateScrollSpeed)
                floatIndexCount = messageText.textInfo.characterCount;


            // While the counter is below 1 the index is -1 and nothing is shown.
            int index = ((int)floatIndexCount)-1;
           
            messageText.maxVisibleCharacters = index + 1;

           

            // Spaces and an index already handled skip the pause logic and just wait a frame.
            if (index != lastPlayedIndex && index < messageText.textInfo.characterInfo.Length && messageText.textInfo.characterInfo[index].character != ' ' && index <= messageText.textInfo.characterInfo.Length)
            {
                char character = messageText.textInfo.characterInfo[index].character;

                float toWait = 0;
                if (character == '.')
                    toWait = 0.7f;
                else if (character == '!')
                    toWait = 0.7f;
                else if (character == ',')
                    toWait = 0.5f;
                else if (character == '?')
                    toWait = 0.7f;

                // Each character that is not a letter or digit ends its pass with continue,
                // skipping the frame yield below, so the counter advances again within the same
                // frame.
                if (!char.IsLetterOrDigit(character))
                {
                    lastPlayedIndex = index;

                    if (toWait > 0 && !blockWaiting && !accelerateScrollSpeed)
                    {
                        // blockWaiting limits pauses to the first punctuation mark of a run: in
                        // "?!" only the ? waits, until a letter or digit clears the flag.
                        blockWaiting = true;

                        while (toWait > 0)
                        {
                            if (accelerateScrollSpeed)
                                break;

                            toWait -= Time.deltaTime;
                            yield return null;
                        }
                    }

                    if (toWait <= 0)
                        continue;
                }
                else
                {
                    // toWait is always 0 here, since only punctuation sets it.
                    if (toWait == 0)
                        blockWaiting = false;
                }

                if (!char.IsLetterOrDigit(character))
                {
                    lastPlayedIndex = index;
                    continue;
                }
            }

            lastPlayedIndex = index;

            yield return null;
        }

        // The acceleration flag is cleared only here, so a call made while no message is scrolling
        // carries over to the next one.
        accelerateScrollSpeed = false;
        textScrollCoroutine = null;
    }

    IEnumerator FadeTextIn()
    {
        TMP_TextInfo textInfo = messageText.textInfo;

        //this value sets how fast the characters appear
        byte fadeSteps = (byte)Mathf.Max(1, 255 / RolloverCharacterSpread);

        // Make all characters invisible
        for (int i = 0; i < messageText.textInfo.characterCount; i++)
        {
            // Each character is a quad, so the four vertices starting at vertexIndex in its
            // material's mesh get the same alpha.
            int meshIndex = textInfo.characterInfo[i].materialReferenceIndex;
            Color32[] newVertexColors = textInfo.meshInfo[meshIndex].colors32;

            int vertexIndex = textInfo.characterInfo[i].vertexIndex;

            newVertexColors[vertexIndex + 0].a = 0;
            newVertexColors[vertexIndex + 1].a = 0;
            newVertexColors[vertexIndex + 2].a = 0;
            newVertexColors[vertexIndex + 3].a = 0;
        }
        messageText.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

        // Make characters fade in until complete
        while (textScrollCoroutine != null)
        {
            for (int i = 0; i < messageText.textInfo.characterCount; i++)
            {
                // Only characters flagged visible are faded; the new alpha is the first vertex's
                // alpha plus the step, clamped to 255.
                if (messageText.textInfo.characterInfo[i].isVisible)
                {
                    int meshIndex2 = textInfo.characterInfo[i].materialReferenceIndex;
                    Color32[] newVertexColors2 = textInfo.meshInfo[meshIndex2].colors32;

                    int vertexIndex2 = textInfo.characterInfo[i].vertexIndex;

                    byte newA = (byte)Mathf.Clamp(newVertexColors2[vertexIndex2 + 0].a + fadeSteps, 0, 255);

                    newVertexColors2[vertexIndex2 + 0].a = newA;
                    newVertexColors2[vertexIndex2 + 1].a = newA;
                    newVertexColors2[vertexIndex2 + 2].a = newA;
                    newVertexColors2[vertexIndex2 + 3].a = newA;
                }
            }

            messageText.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

            yield return null;
        }

        // Forces all values visible in case anyone missed
        for (int i = 0; i < messageText.textInfo.characterCount; i++)
        {
            int meshIndex2 = textInfo.characterInfo[i].materialReferenceIndex;
            Color32[] newVertexColors2 = textInfo.meshInfo[meshIndex2].colors32;

            int vertexIndex2 = textInfo.characterInfo[i].vertexIndex;

            newVertexColors2[vertexIndex2 + 0].a = 255;
            newVertexColors2[vertexIndex2 + 1].a = 255;
            newVertexColors2[vertexIndex2 + 2].a = 255;
            newVertexColors2[vertexIndex2 + 3].a = 255;
        }

        messageText.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }

    public void AccelerateTextScroll()
    {
        accelerateScrollSpeed = true;
    }
    #endregion
}
