// Does the Unity host's part: the Splash scene, built in code as the scene file would hold it.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace VoxelPlayer
{
    public static class SplashScene
    {
        public static void Build()
        {
            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>();
            cameraObject.transform.position = new Vector3(0, 0, -10);

            new GameObject("EventSystem").AddComponent<EventSystem>();

            GameObject canvas = VoxelPlayer.Build.Canvas("Canvas");
            Image mainPanel = VoxelPlayer.Build.Image(canvas.transform, "MainPanel");
            mainPanel.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
            Image background = VoxelPlayer.Build.Image(mainPanel.transform, "BgImage");
            background.rectTransform.sizeDelta = new Vector2(800, 800);
            background.gameObject.AddComponent<AspectRatioFitter>();
            GameObject rawImageObject = VoxelPlayer.Build.Ui("RawImage", mainPanel.transform, 0, 0, Screen.width, Screen.height);
            RawImage rawImage = rawImageObject.AddComponent<RawImage>();
            rawImageObject.SetActive(false);

            GameObject videoObject = VoxelPlayer.Build.Node("VideoPlayer", canvas.transform);
            VideoPlayer videoPlayer = videoObject.AddComponent<VideoPlayer>();
            AudioSource audioSource = videoObject.AddComponent<AudioSource>();

            SplashDialog splash = canvas.AddComponent<SplashDialog>();
            splash.mainPanelImage = mainPanel;
            splash.bgImage = background;
            splash.rawImage = rawImage;
            splash.videoPlayer = videoPlayer;
            splash.audioSource = audioSource;
            splash.gameMainSceneName = "main";
            splash.splashElements = new SplashDialog.SplashElement[]
            {
                new SplashDialog.SplashElement { image = VoxelPlayer.Build.BlankSprite, aspectMode = AspectRatioFitter.AspectMode.FitInParent, duration = 1f, bgColor = Color.white },
                new SplashDialog.SplashElement { videoClip = VoxelPlayer.Build.VideoClip("SplashClip", 1f), duration = -1f, bgColor = Color.black }
            };
        }
    }
}
