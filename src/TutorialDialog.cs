/*
 * Plays a tutorial's clips one at a time, with a title and a row of bullets marking the current
 * clip. Init must store the tutorial info before Start, which builds one video player and one
 * bullet per clip and then plays the first clip. The next and close actions, swipes and replay all
 * go through playNext. playNext shows the clip at currentClipIdx and then advances the index, so
 * the index always sits one past the clip on screen. The dialog destroys itself only once the last
 * clip has been passed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TutorialDialog : MonoBehaviour
{
    #region Выставляются из кода
    private TutorialsManager.TutorialInfo info;
    #endregion

    public GameObject mainPanel;

    public GameObject bulletItemPrefab;
    public Transform bulletsPanel;

    public Text titleText;

    public GameObject replayButton;

    public Transform videosParent;
    public GameObject tutorialVideoPlayerPrefab;

    private bool mouseDownFlag = false;
    private Vector3 mouseDownPos;
    
    /// <summary>
    /// One past the clip now shown, or 0 before the first playNext.
    /// </summary>
    private int currentClipIdx;

    private List<TutorialVideoPlayer> videoPlayers = new List<TutorialVideoPlayer>();
    private List<TutorialBulletItem> bullets = new List<TutorialBulletItem>();

    public void Init(TutorialsManager.TutorialInfo info)
    {  
        this.info = info;
    }

    void Start()
    {
        int index = 0;
        foreach(TutorialsManager.TutorialVideoInfo videoInf in info.videosInfo)
        {
            TutorialVideoPlayer videoPlayer = GameObject.Instantiate(tutorialVideoPlayerPrefab).GetComponent<TutorialVideoPlayer>();
            videoPlayer.transform.SetParent(videosParent, false);

            videoPlayer.Init(this, index, videoInf.videoClip, onVideoStart, onVideoEnd, index == 0);

            index++;

            videoPlayers.Add(videoPlayer);
        }

        for(int i = 0; i < info.videosInfo.Length; i++)
        {
            TutorialBulletItem item = GameObject.Instantiate(bulletItemPrefab).GetComponent<TutorialBulletItem>();
            item.transform.SetParent(bulletsPanel, true);
            item.Init(i, OnBulletItemClicked);
            item.SetActive(i == 0);

            bullets.Add(item);
        }

        playNext();
    }

    public void OnBulletItemClicked(TutorialBulletItem item)
    {
    }
    
    public void OnMouseDown()
    {
        mouseDownFlag = true;
        mouseDownPos = Input.mousePosition;
    }

    private void playNext()
    {
        if(currentClipIdx < videoPlayers.Count)
        {
            // Moving the player to the last sibling position draws it above the other players.
            videoPlayers[currentClipIdx].transform.SetSiblingIndex(videosParent.transform.childCount);
            StartCoroutine(videoPlayers[currentClipIdx].Play());

            if(currentClipIdx > 0)
            {
                videoPlayers[currentClipIdx - 1].Stop();
            }

            titleText.text = LocalizationManager.Get(info.videosInfo[currentClipIdx].title);
            for(int i = 0; i < info.videosInfo.Length; i++)
                bullets[i].SetActive(i == currentClipIdx);

            // The replay button stays hidden until onVideoEnd reports the end of the current clip.
            replayButton.SetActive(false);

            currentClipIdx++;
        }
        else
        {
            // Past the last clip, OnCloseButtonClicked finds the index equal to the count and
            // destroys the dialog.
            OnCloseButtonClicked();
        }
    }

    private void onVideoStart(TutorialVideoPlayer videoPlayer)
    {
        if(videoPlayer.id == 0)
        {
            // The main panel appears when the first clip starts playing.
            mainPanel.SetActive(true);
        }

        // Each clip prepares the next one as it starts, so the next clip is ready before it is
        // needed.
        if(videoPlayer.id < videoPlayers.Count - 1)
            videoPlayers[videoPlayer.id + 1].Prepare();
    }

    private void onVideoEnd(TutorialVideoPlayer videoPlayer)
    {
        // Only the end of the clip on screen, at index minus one, shows the replay button.
        if(videoPlayer.id == currentClipIdx - 1)
        {
            replayButton.SetActive(true);
        }
    }

    public void OnReplayButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);

        // Stepping the index back by one makes playNext show the same clip again. For example,
        // index 2 becomes 1, clip 1 replays, and the index returns to 2.
        if(currentClipIdx > 0)
            currentClipIdx--;
        playNext();
    }

    public void OnCloseButtonClicked()
    {
        SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PopupClose);

        // Before the last clip, closing skips ahead to the next clip; only after the last clip
        // does it destroy the dialog.
        if(currentClipIdx < videoPlayers.Count)
        {
            playNext();
        }
        else
            Destroy(gameObject);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
            OnCloseButtonClicked();

        if(mouseDownFlag && !Input.GetMouseButton(0))
        {
            mouseDownFlag = false;

            // The press must move more than 100 pixels: a leftward move goes to the next clip and
            // a rightward move to the previous one, while smaller moves do nothing.
            if(Input.mousePosition.x - mouseDownPos.x < -100f)
            {
                playNext();
            }
            else if(Input.mousePosition.x - mouseDownPos.x > 100f)
            {
                // Subtracting 2 returns to the previous clip, because the index sits one past the
                // current clip. Example: index 3 shows clip 2, and swiping right goes to index 1,
                // which plays clip 1. Clip 2 is stopped once clip 1 is on top.
                int leftClipIdx = currentClipIdx - 1;
                currentClipIdx = Mathf.Max(0, currentClipIdx - 2);
                playNext();
                // At the first clip the index goes from 1 to 0 and back to 1. leftClipIdx 0 is
                // then below the index, so clip 0 keeps playing instead of being stopped.
                if(leftClipIdx >= currentClipIdx)
                    videoPlayers[leftClipIdx].Stop();
            }
        }
    }
}
