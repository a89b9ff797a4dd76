using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// One clip of a tutorial dialog: a video player drawn into the object's RawImage, which is shown
/// only while this clip is the one played.
/// </summary>
public class TutorialVideoPlayer : MonoBehaviour
{
    public int id;

    private VideoPlayer videoPlayer;
    private RawImage rawImage;
    private Action<TutorialVideoPlayer> onStart;
    private Action<TutorialVideoPlayer> onEnd;
    // Counts Play and Stop calls, so a Play still waiting for preparation ends when overtaken.
    private int playCount;

    public void Init(TutorialDialog dialog, int id, VideoClip clip, Action<TutorialVideoPlayer> onStart, Action<TutorialVideoPlayer> onEnd, bool prepareNow)
    {
        this.id = id;
        this.onStart = onStart;
        this.onEnd = onEnd;

        videoPlayer = GetComponent<VideoPlayer>();
        if (null == videoPlayer)
        {
            videoPlayer = gameObject.AddComponent<VideoPlayer>();
        }
        rawImage = GetComponentInChildren<RawImage>();
        if (null == rawImage)
        {
            rawImage = gameObject.AddComponent<RawImage>();
        }

        videoPlayer.playOnAwake = false;
        videoPlayer.isLooping = false;
        videoPlayer.clip = clip;
        videoPlayer.loopPointReached += onLoopPointReached;

        show(false);
        if (prepareNow)
        {
            Prepare();
        }
    }

    public void Prepare()
    {
        if (!videoPlayer.isPrepared)
        {
            videoPlayer.Prepare();
        }
    }

    public IEnumerator Play()
    {
        int thisPlay = ++playCount;
        Prepare();
        while (!videoPlayer.isPrepared)
        {
            yield return null;
            if (thisPlay != playCount)
            {
                yield break;
            }
        }

        show(true);
        videoPlayer.Play();
        if (null != onStart)
        {
            onStart(this);
        }
    }

    public void Stop()
    {
        playCount++;
        videoPlayer.Stop();
        show(false);
    }

    private void onLoopPointReached(VideoPlayer source)
    {
        if (null != onEnd)
        {
            onEnd(this);
        }
    }

    private void show(bool visible)
    {
        if (null != rawImage)
        {
            rawImage.enabled = visible;
            if (visible)
            {
                rawImage.texture = videoPlayer.texture;
            }
        }
    }
}
