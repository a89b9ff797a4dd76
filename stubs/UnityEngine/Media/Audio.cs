// Stand-in for Unity's AudioSource and AudioClip (no Unity code; written from the game's calls).
// Nothing is heard: playback is logged and timed by Time.time from the clip's length.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        private int samples;
        private int frequency;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        /// <summary>
        /// The channels and stream arguments are ignored here. Length is still lengthSamples over
        /// frequency as in Unity, so 44100 samples at 22050 Hz give 2 seconds.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool mute;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public bool bypassEffects;
        public bool bypassListenerEffects;
        public bool bypassReverbZones;

        private bool playing;
        private bool paused;
        private float playedBeforePause;
        private float startTime;

        public bool isPlaying
        {
            get
            {
                return playing && !paused && clip != null && (loop || playedBeforePause + Time.time - startTime < clip.length);
            }
        }

        public void Play()
        {
            Debug.Log("AudioSource.Play: " + (clip != null ? clip.name : "(no clip)"));
            playing = clip != null;
            paused = false;
            playedBeforePause = 0f;
            startTime = Time.time;
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            Debug.Log("AudioSource.PlayOneShot: " + (oneShot != null ? oneShot.name : "(no clip)"));
        }

        public void Stop()
        {
            if (playing)
            {
                Debug.Log("AudioSource.Stop: " + (clip != null ? clip.name : "(no clip)"));
            }
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            if (playing && !paused)
            {
                Debug.Log("AudioSource.Pause: " + clip.name);
                paused = true;
                playedBeforePause += Time.time - startTime;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                Debug.Log("AudioSource.UnPause: " + clip.name);
                paused = false;
                startTime = Time.time;
            }
        }
    }
}
