/*
 * Plays a video once no key press or mouse movement has come for delayTime seconds, but only while
 * SetVideoAvailability has turned it on, and stops it on the next input. The render-texture
 * animator's Visible flag follows playback. Play and Stop do nothing when already in that state,
 * so calling them each frame is harmless.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoPlayerHandler : MonoBehaviour {

	public static VideoPlayerHandler instance;
	[SerializeField] private float delayTime = 6;
	[SerializeField] private Animator renderTextureAnimator;
	private VideoPlayer videoPlayer;
	private bool videoEnabled;
	private float lastInputTime;

	private Vector3 lastMousePosition;

	private void Start()
	{
		instance = this;
		videoPlayer = GetComponent<VideoPlayer>();
		SetVideoAvailability(false);
	}

	private void Update()
	{
		if (!videoEnabled)
			return;
		
		if (Time.time > (lastInputTime + delayTime))
		{
			Play();
		}
		// This check runs after the idle check, so input in the frame the video would start stops
		// it and resets the timer.
		if (Input.anyKeyDown || Input.mousePosition != lastMousePosition)
		{
			lastInputTime = Time.time;
			Stop();
		}
		lastMousePosition = Input.mousePosition;
	}

	public void SetVideoAvailability(bool enabled)
	{
		videoEnabled = enabled;
		if (!enabled)
		{
			Stop();
		}
		else
		{
			// Resets the idle timer so the video cannot start right after being enabled.
			lastInputTime = Time.time;
		}
	}

	private void Play()
	{
		if (videoPlayer.isPlaying)
			return;

		renderTextureAnimator.SetBool("Visible", true);
		videoPlayer.Play();
	}
	private void Stop()
	{
		if (!videoPlayer.isPlaying)
			return;

		videoPlayer.Stop();

		renderTextureAnimator.SetBool("Visible", false);
	}
}
