/*
 * Plays a sound-effect profile when enabled and then every minimum interval while enabled. It
 * plays only when the main camera is within range or boundless is set.
 */
using UnityEngine;

public class PlaySEPByRef : MonoBehaviour
{
    [SerializeField] Profile_SoundEffect SEP_toplay;
    /// <summary>
    /// Assigning through the setter recomputes range and interval. Assigning null disables the
    /// script.
    /// </summary>
    public Profile_SoundEffect SEP_ToPlay
    {
        get
        {
            return SEP_toplay;
        }
        set
        {
            SEP_toplay = value;
            if (SEP_toplay == null)
            {
                print("No SEP assigned to script of " + gameObject.name + ", turning script off.");
                enabled = false;
                return;
            }
            // Uses the midpoint of the profile's distance pair, for example (10, 30) gives 20.
            distanceNeededToPlay = (SEP_ToPlay.getCommonSoundData.getDistance.x + SEP_ToPlay.getCommonSoundData.getDistance.y) / 2.0f;
            playInterval = SEP_ToPlay.getCommonSoundData.getMinimumInterval;
        }
    }
    [SerializeField][Tooltip("Should this sound originate form the gameobject's location? Else, originates from the camera.")] bool playAtLocation;
    [SerializeField][Tooltip("If true, this script will play audio as long as it's enabled, regardless of the player's distance from it.")] bool boundless;

    float playInterval;
    float timeToNextPlay;

    float distanceNeededToPlay;

    void OnEnable()
    {
        if (SEP_toplay == null)
        {
            print("No SEP assigned to script of " + gameObject.name + ", turning script off.");
            enabled = false;
            return;
        }
        distanceNeededToPlay = (SEP_ToPlay.getCommonSoundData.getDistance.x + SEP_ToPlay.getCommonSoundData.getDistance.y) / 2.0f;
        playInterval = SEP_ToPlay.getCommonSoundData.getMinimumInterval;
        PlaySEP();
        timeToNextPlay = playInterval;
    }
    /// <summary>
    /// The countdown keeps running while out of range, so a skipped play waits for the next
    /// interval.
    /// </summary>
    void Update()
    {
        timeToNextPlay -= Time.deltaTime;
        if(timeToNextPlay <= 0.0f)
        {
            // Resets to the full interval and drops any overshoot, so the timing drifts slightly
            // later each time.
            timeToNextPlay = playInterval;
            PlaySEP();
        }        
    }

    void PlaySEP()
    {
        // Vector2 conversion drops z, so only the x and y distance counts.
        if (Vector2.Distance(transform.position, Camera.main.transform.position) <= distanceNeededToPlay || boundless)
        {
            if (playAtLocation)
            {
                SEP_ToPlay.PlayAtOrigin(transform);
            }
            else
            {
                SEP_ToPlay.Play();
            }
        }
    }
}
