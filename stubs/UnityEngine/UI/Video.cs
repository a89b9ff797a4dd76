// Stand-in for Unity's UnityEngine.Video: nothing is decoded; a player is prepared on the frame after Prepare and
// plays for its clip's length (a url plays for UrlLength seconds) in game time, then raises loopPointReached.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

    public class VideoClip : Object
    {
        public double length;
        public double frameRate = 30;

        public VideoClip() { }

        // Stand-in only: a placeholder clip for the Player.
        public VideoClip(string name, double length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public const double UrlLength = 5;

        public VideoSource source = VideoSource.VideoClip;
        [SerializeField] private VideoClip clipValue;
        [SerializeField] private string urlValue = "";
        public bool playOnAwake = true;
        public bool isLooping;
        public VideoRenderMode renderMode = VideoRenderMode.RenderTexture;
        public Camera targetCamera;
        public RenderTexture targetTexture;
        public VideoAudioOutputMode audioOutputMode = VideoAudioOutputMode.AudioSource;
        public double time;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        [NonSerialized] private bool preparing;
        [NonSerialized] private int prepareFrame;
        [NonSerialized] private Texture frameTexture;

        // As in Unity, assigning a clip or url selects the source and a change drops the preparation.
        public VideoClip clip
        {
            get { return clipValue; }
            set { if (clipValue != value) Stop(); clipValue = value; source = VideoSource.VideoClip; }
        }

        public string url
        {
            get { return urlValue; }
            set { if (urlValue != value) Stop(); urlValue = value; source = VideoSource.Url; }
        }

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double length { get { return source == VideoSource.Url ? UrlLength : clip != null ? clip.length : 0; } }
        public long frame { get { return (long)(time * (clip != null ? clip.frameRate : 30)); } }
        public Texture texture { get { return renderMode == VideoRenderMode.RenderTexture && targetTexture != null ? targetTexture : frameTexture; } }

        private void OnEnable()
        {
            if (playOnAwake && (clip != null || !string.IsNullOrEmpty(url))) Play();
        }

        private void OnDisable()
        {
            Stop();
        }

        public void Prepare()
        {
            if (isPrepared || preparing) return;
            if (source == VideoSource.VideoClip ? clip == null : string.IsNullOrEmpty(url))
            {
                errorReceived?.Invoke(this, "No video to prepare");
                return;
            }
            preparing = true;
            prepareFrame = Time.frameCount;
        }

        public void Play()
        {
            Prepare();
            if (isPrepared || preparing) isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            preparing = false;
            time = 0;
        }

        /// <summary>
        /// Empty in this stub, as is SetTargetAudioSource below, so no audio track is switched or
        /// routed. Unity's VideoPlayer applies both calls to its audio output.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        private void Update()
        {
            if (preparing && Time.frameCount > prepareFrame)
            {
                preparing = false;
                isPrepared = true;
                if (frameTexture == null) frameTexture = new Texture2D(16, 16);
                prepareCompleted?.Invoke(this);
                return;
            }
            if (!isPlaying || !isPrepared) return;
            time += Time.deltaTime;
            if (time < length) return;
            if (isLooping)
            {
                time = length > 0 ? time % length : 0;
            }
            else
            {
                time = 0;
                isPlaying = false;
            }
            loopPointReached?.Invoke(this);
        }
    }
}
