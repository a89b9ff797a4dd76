/*
 * Shows one ad, a still image or a video, as a dialog parented under the ads manager. Init
 * prepares the media and marks the dialog ready when the image download or video preparation
 * finishes. Show hides the current game dialog and starts a countdown, and Update reveals the
 * close button once ad.minSecondsToView has passed. For video, the main camera is turned off so
 * the ad camera, onto whose far plane the video is drawn, does the rendering. Every close path
 * (button, click-through, video end) restores the game dialog and camera, reports the view end and
 * reward, and destroys the dialog object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

using SimpleJSON;

public class AdDialog : MonoBehaviour
{
    public Camera adCamera;
    public Image adImage;
    public GameObject uiPanel;
    public Button closeButton;
    public Image countDownImage;
    public Text countDownText;

    /// <summary>
    /// Captured in Show so the close path can switch the game camera back on; it is set only for
    /// video ads.
    /// </summary>
    Camera mainCamera;

    AdsDataManager.Ad ad;
    /// <summary>
    /// When true, setReady calls Show as soon as the media has loaded; otherwise a caller polls
    /// IsReady and calls Show itself.
    /// </summary>
    bool showOnReady;

    VideoPlayer videoPlayer;
    AudioSource audioSource;

    bool isReady;

    /// <summary>
    /// Time.time when the countdown began; -1 means no countdown is running, which is what Update
    /// tests.
    /// </summary>
    float countDownStartTime = -1;

    public void Init(AdsDataManager.Ad ad, bool showOnReady)
    {
        transform.SetParent(AdsManager.GetInstance().transform);

        uiPanel.SetActive(false);
        adCamera.gameObject.SetActive(false);

        this.ad = ad;
        this.showOnReady = showOnReady;

        if (ad.mediaType == AdsDataManager.Ad.MediaType.Video)
        {
            adImage.gameObject.SetActive(false);

            videoPlayer = gameObject.AddComponent<VideoPlayer>();
            videoPlayer.targetCamera = adCamera;
            // Frames are drawn on the ad camera's far plane, so the video is only visible while
            // that camera is active, as Show arranges.
            videoPlayer.renderMode = VideoRenderMode.CameraFarPlane;
            videoPlayer.playOnAwake = false;
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            videoPlayer.EnableAudioTrack(0, true);
            // Audio track 0 goes to the added AudioSource, which Show starts together with the
            // video.
            videoPlayer.SetTargetAudioSource(0, audioSource);
            videoPlayer.url = ad.mediaUrl;
            videoPlayer.prepareCompleted += onVideoReady;
            videoPlayer.loopPointReached += onVideoEnd;
            // Preparation runs asynchronously; readiness is reported later through
            // prepareCompleted and onVideoReady.
            videoPlayer.Prepare();
        }
        else
        {
            adImage.gameObject.SetActive(true);
            // The callback ignores the returned id and texture and only marks the dialog ready
            // once the download finishes.
            StartCoroutine(UtilsUnity.DownloadThumb(ad.mediaUrl, adImage, 0.5f, -1, -1, (int id, Texture2D tex) =>
            {
                setReady();
            }));
        }
    }

    public bool IsReady()
    {
        return isReady;
    }

    public void Show()
    {
        ad.OnView();

        // Hides the current game dialog; OnCloseButtonClicked shows it again by passing true.
        GameManager.GetInstance().ShowCurrentDialog(false);

        countDownStartTime = Time.time;
        closeButton.gameObject.SetActive(false);
        countDownImage.fillAmount = 1;
        // Initial label; Update leaves it unchanged during the first second.
        countDownText.text = ad.minSecondsToView.ToString();
        uiPanel.SetActive(true);

        if (ad.mediaType == AdsDataManager.Ad.MediaType.Video)
        {
            // Camera.main is the camera tagged MainCamera; switching it off leaves adCamera as the
            // one rendering.
            mainCamera = Camera.main;
            mainCamera.gameObject.SetActive(false);
            adCamera.gameObject.SetActive(true);

            videoPlayer.Play();
            audioSource.Play();
        }
    }

    void onVideoReady(VideoPlayer vp)
    {
        setReady();
    }

    void setReady()
    {
        isReady = true;
        if (showOnReady)
        {
            Show();
        }
    }

    void onVideoEnd(VideoPlayer vp)
    {
        OnCloseButtonClicked();
    }

    public void OnClick()
    {
        ad.OnClick();

        Application.OpenURL(ad.url);
        // A click-through also closes the dialog, so it grants the reward just as the close button
        // does.
        OnCloseButtonClicked();
    }

    public void OnCloseButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.ButtonClick);

        GameManager.GetInstance().ShowCurrentDialog(true);

        if (ad.mediaType == AdsDataManager.Ad.MediaType.Video)
        {
            mainCamera.gameObject.SetActive(true);

            if (null != videoPlayer)
            {
                videoPlayer.prepareCompleted -= onVideoReady;

                Destroy(videoPlayer);
                Destroy(audioSource);
                videoPlayer = null;
            }
        }

        ad.OnViewEnded();

        // Reached on every close path, including video end and click-through.
        AdsManager.GetInstance().OnAdRewarded();

        Destroy(gameObject);
    }

    void Update()
    {
        if (countDownStartTime >= 0)
        {
            // Fill falls linearly from 1 to 0, e.g. with minSecondsToView 5 and 2 seconds elapsed
            // it is 1 - 2/5 = 0.6.
            countDownImage.fillAmount = 1 - ((Time.time - countDownStartTime) / ad.minSecondsToView);
            if (Time.time - countDownStartTime >= 1)
            {
                if (Time.time - countDownStartTime >= ad.minSecondsToView)
                {
                    countDownStartTime = -1;
                    countDownImage.gameObject.SetActive(false);
                    closeButton.gameObject.SetActive(true);
                }
                else
                {
                    // Rounds the remaining time up: with 5 seconds required and 2.3 elapsed, 2.7
                    // becomes "3".
                    countDownText.text = Mathf.CeilToInt(ad.minSecondsToView - (Time.time - countDownStartTime)).ToString();
                }
            }
        }
    }
}
