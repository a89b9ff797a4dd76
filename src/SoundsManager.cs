/*
 * Singleton that plays UI sound effects and looping per-screen music through two 2D AudioSources
 * created in Awake. Awake turns the inspector arrays into lookup tables: one music clip per
 * Dialog, with later duplicates only logged, and for each SoundType a group of clips from which
 * one is picked at random per play. The group keeps the first entry's maxInterval as a throttle
 * against rapid repeats. Mute flags are read from UserData in Start and written back whenever a
 * mute button toggles them. OnDialogOpened switches the music track and PlaySound fires a one-shot
 * effect, both doing nothing while the matching flag is muted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundsManager : MonoBehaviour
{
    public enum Dialog
    {
        HomeDialog,
        Painter,
        World
    }

    public enum SoundType
    {
        BreakCube,
        ButtonClick,
        ChooseColor,
        CompleteColor,
        CompleteModel,
        PlaceModelOnWorld,
        PopupClose,
        PopupOpen,
        RemoveModelFromWorld,
        PaintCube,
        WaterSplash,
        Spinning
    }

    [Serializable]
    public class MusicInfo
    {
        public Dialog dialog;
        public AudioClip audioClip;
    }

    [Serializable]
    public class SoundInfo
    {
        public SoundType type;
        public AudioClip audioClip;
        /// <summary>
        /// Seconds that must pass before this type plays again; for a type listed several times,
        /// only the first entry's value is kept.
        /// </summary>
        public float maxInterval = 0.1f;
    }


    public MusicInfo[] music;
    public SoundInfo[] sounds;

    AudioSource soundsAudioSource;
    AudioSource musicAudioSource;

    Dictionary<Dialog, AudioClip> musicDict = new Dictionary<Dialog, AudioClip>();
    Dictionary<SoundType, SoundTypeList> soundsDict = new Dictionary<SoundType, SoundTypeList>();

    bool muteSound;
    bool muteMusic;

    /// <summary>
    /// Interchangeable clips for one SoundType sharing a single throttle timestamp.
    /// </summary>
    class SoundTypeList
    {
        public float maxInterval;
        public List<AudioClip> audioClips;
        /// <summary>
        /// Starting at -1 lets the first request through, since -1 + maxInterval stays below
        /// Time.time for small intervals.
        /// </summary>
        public float lastPlayTime = -1;

        public SoundTypeList(float maxInterval, AudioClip audioClip)
        {
            this.maxInterval = maxInterval;
            this.audioClips = new List<AudioClip>();
            this.audioClips.Add(audioClip);
        }

        public void Add(AudioClip audioClip)
        {
            this.audioClips.Add(audioClip);
        }

        public void Play(AudioSource audioSource)
        {
            // Example: maxInterval 0.1 and last play at 3.00; a call at 3.05 is dropped (3.10 >
            // 3.05), one at 3.12 plays. Dropped calls do not move the timestamp.
            if (lastPlayTime + maxInterval > Time.time)
            {
                return;
            }

            lastPlayTime = Time.time;

            if (audioClips.Count == 1)
            {
                audioSource.PlayOneShot(audioClips[0]);
            }
            else if (audioClips.Count > 1)
            {
                // The integer Random.Range excludes its upper bound, so every index from 0 to
                // Count - 1 can be chosen.
                audioSource.PlayOneShot(audioClips[UnityEngine.Random.Range(0, audioClips.Count)]);
            }
        }
    }

    static SoundsManager instance = null;

    public static SoundsManager GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        // The first SoundsManager to wake keeps the slot; later copies destroy their whole
        // GameObject.
        if (null != instance)
        {
            Debug.Log("Only one instance of SoundsManager is allowed!");
            Destroy(gameObject);
            return;
        }
        instance = this;

        soundsAudioSource = gameObject.AddComponent<AudioSource>();
        // spatialBlend 0 makes playback fully 2D, independent of where this object sits.
        soundsAudioSource.spatialBlend = 0.0f;
        soundsAudioSource.bypassEffects = true;
        soundsAudioSource.bypassListenerEffects = true;
        soundsAudioSource.bypassReverbZones = true;
        soundsAudioSource.playOnAwake = false;

        musicAudioSource = gameObject.AddComponent<AudioSource>();
        // Music loops until stopped or paused.
        musicAudioSource.loop = true;
        musicAudioSource.spatialBlend = 0.0f;
        musicAudioSource.bypassEffects = true;
        musicAudioSource.bypassListenerEffects = true;
        musicAudioSource.bypassReverbZones = true;

        foreach (MusicInfo musicInfo in music)
        {
            if (!musicDict.ContainsKey(musicInfo.dialog))
            {
                musicDict.Add(musicInfo.dialog, musicInfo.audioClip);
            }
            else
            {
                Debug.Log("Duplicate music found for dialog " + musicInfo.dialog.ToString());
            }
        }

        foreach (SoundInfo soundInfo in sounds)
        {
            if (!soundsDict.ContainsKey(soundInfo.type))
            {
                soundsDict.Add(soundInfo.type, new SoundTypeList(soundInfo.maxInterval, soundInfo.audioClip));
            }
            else
            {
                // Repeated entries for a type add clips to its random pool instead of replacing
                // it.
                soundsDict[soundInfo.type].Add(soundInfo.audioClip);
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Runs in Start rather than Awake, so UserData's instance must exist by the first frame.
        muteSound = UserData.GetInstance().muteSound;
        muteMusic = UserData.GetInstance().muteMusic;
    }

    public bool IsSoundMuted()
    {
        return muteSound;
    }

    public bool IsMusicMuted()
    {
        return muteMusic;
    }

    public void OnMuteSoundButtonClicked()
    {
        muteSound = !muteSound;
        UserData.GetInstance().muteSound = muteSound;
    }

    public void OnMuteMusicButtonClicked()
    {
        muteMusic = !muteMusic;
        UserData.GetInstance().muteMusic = muteMusic;

        // Pause and UnPause keep the playback position, so unmuting resumes the last assigned clip
        // where it stopped.
        if (muteMusic)
        {
            musicAudioSource.Pause();
        }
        else
        {
            musicAudioSource.UnPause();
        }
    }

    public void OnDialogOpened(Dialog dialog)
    {
        // While music is muted the current clip is left unchanged, even when a different dialog
        // opens.
        if (muteMusic)
        {
            return;
        }

        // Stopped before the swap, so a dialog with no music entry leaves silence.
        musicAudioSource.Stop();

        if (musicDict.ContainsKey(dialog))
        {
            musicAudioSource.clip = musicDict[dialog];
            musicAudioSource.Play();
        }
    }

    public void PlaySound(SoundType type)
    {
        if (muteSound)
        {
            return;
        }

        // Types with no configured clips are silently ignored.
        if (soundsDict.ContainsKey(type))
        {
            soundsDict[type].Play(soundsAudioSource);
        }
    }
}
