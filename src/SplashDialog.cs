/*
 * Plays a list of splash elements, each either a video or a still image, and then loads the main
 * scene asynchronously. playNext shows the element at elementIndex and moves the index on. An
 * image, or a video with a positive duration, sets nextElementTime so Update advances to the next
 * element. A video without a duration advances when it reaches its end. A nextElementTime of -1
 * means no timer is running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class SplashDialog : MonoBehaviour
{
    [System.Serializable]
    public class SplashElement
    {
        public VideoClip videoClip;
        public Sprite image;
        public AspectRatioFitter.AspectMode aspectMode;
        /// <summary>
        /// Seconds to show the element. For a video, zero or less lets it play to its end.
        /// </summary>
        public float duration = -1f;
        public Color bgColor = Color.white;
    }

    public Image mainPanelImage;
	public Image bgImage;
	public RawImage rawImage;
	public VideoPlayer videoPlayer;
	public AudioSource audioSource;
	
	public string gameMainSceneName = "main";
    public SplashElement[] splashElements;

    private int elementIndex;
    /// <summary>
    /// The Time.time at which Update calls playNext, or -1 for none.
    /// </summary>
    private float nextElementTime = -1f;
	
	private AspectRatioFitter aspectRatioFitter;

	private void Start()
	{
		aspectRatioFitter = bgImage.GetComponent<AspectRatioFitter>();
		// Subscribed once, so every clip end goes through playNext.
		videoPlayer.loopPointReached += onVideoEnd;

        playNext();
	}

    private void Update()
    {
        if(nextElementTime > -1f && nextElementTime <= Time.time)
            playNext();
    }

    private void playNext()
    {
        // A video left on its duration timer stops here, so it neither plays on under the next
        // element nor advances again when it ends.
        videoPlayer.Stop();
        audioSource.Stop();

        if(elementIndex < splashElements.Length)
        { 
            if(null != splashElements[elementIndex].videoClip)
            {
                nextElementTime = -1f;
                // StartCoroutine runs playClip up to its first yield before returning, so playClip
                // reads the current element before elementIndex is incremented below.
                StartCoroutine(playClip(splashElements[elementIndex].videoClip, splashElements[elementIndex].duration));
            }
            else
            {
                // Example: an image element with duration 2 shown at time 10 advances at 12.
                nextElementTime = Time.time + splashElements[elementIndex].duration;

                rawImage.gameObject.SetActive(false);

                mainPanelImage.color = splashElements[elementIndex].bgColor;

                bgImage.color = Color.white;
                bgImage.sprite = splashElements[elementIndex].image;
                // Gives the fitter the texture's width-to-height ratio; for example, 1920 by 1080
                // gives about 1.78.
                aspectRatioFitter.aspectRatio = (float)bgImage.sprite.texture.width / (float)bgImage.sprite.texture.height;
                aspectRatioFitter.aspectMode = splashElements[elementIndex].aspectMode;
            }

            elementIndex++;
        }
        else
        {
            nextElementTime = -1f;
            // Clearing the timer stops Update from calling playNext again while the scene loads.
            StartCoroutine(loadScene());
        }
    }

	private IEnumerator playClip(VideoClip clip, float duration)
	{
        mainPanelImage.color = splashElements[elementIndex].bgColor;

        bgImage.color = splashElements[elementIndex].bgColor;

		videoPlayer.playOnAwake = false;
		audioSource.playOnAwake = false;

		// The raw image stays transparent until the prepared texture is assigned, so no stale
		// frame shows.
		rawImage.color = new Color(1, 1, 1, 0);
		rawImage.gameObject.SetActive(true);

		videoPlayer.clip = clip;
		videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
		videoPlayer.EnableAudioTrack(0, true);
		videoPlayer.SetTargetAudioSource(0, audioSource);
		videoPlayer.Prepare();
		
		// One WaitForSeconds object is reused for every poll.
		WaitForSeconds waitTime = new WaitForSeconds(0.25f);
		
		float startLoadTime = Time.time;
		// wait until video is prepared
		while(!videoPlayer.isPrepared)
		{
			yield return waitTime;
			// If the clip is not prepared after 5 s, it is given up and the timer is set to now,
			// so Update moves to the next element on its next frame.
			if(Time.time - startLoadTime >= 5f)
			{
                nextElementTime = Time.time;
				yield break;
			}
		}

        // The timer starts only once playback starts, so preparation time does not count against
        // the duration.
        if(duration > 0f) nextElementTime = Time.time + duration;
        else nextElementTime = -1f;

		rawImage.texture = videoPlayer.texture;
		videoPlayer.Play();
		audioSource.Play();
		
		rawImage.color = new Color(1, 1, 1, 1);
	}
	
	/// <summary>
	/// Fires when a clip plays to its end; a clip left earlier on its duration timer was stopped.
	/// </summary>
	private void onVideoEnd(VideoPlayer vp)
	{
        playNext();
	}

	private IEnumerator loadScene()
	{
		AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(gameMainSceneName);
		while(!asyncLoad.isDone)
		{
			yield return null;
		}
	}
}
