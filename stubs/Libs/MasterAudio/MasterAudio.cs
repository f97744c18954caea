// Stand-in for the Master Audio asset (namespace DarkTonic.MasterAudio): the MasterAudio object of
// a scene, its sound groups and their variations. Only the members the client calls. A sound group
// is a child object of the MasterAudio object, named after the group; its variations are
// SoundGroupVariation components on the group's children, each playing its own AudioSource. The
// engine stand-in makes no sound, so a variation plays in time only (AudioSource.isPlaying until
// its clip has run through) and reports SoundFinished when it stops.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    /// <summary>
    /// The scene's audio hub. The static calls act on the one MasterAudio object of the scene; with
    /// none, or with no group of the given name, they log an error and play nothing.
    /// </summary>
    public class MasterAudio : MonoBehaviour
    {
        private static MasterAudio instance;

        private static MasterAudio Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<MasterAudio>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Plays a variation of the group where the MasterAudio object is; null when nothing
        /// played.
        /// </summary>
        public static PlaySoundResult PlaySound(string sType)
        {
            var ma = Instance;
            return ma == null ? null : ma.Play(sType, null);
        }

        public static bool PlaySoundAndForget(string sType)
        {
            var result = PlaySound(sType);
            return result != null && result.SoundPlayed;
        }

        /// <summary>
        /// Plays a variation of the group at the given world position; null when nothing played.
        /// </summary>
        public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition)
        {
            var ma = Instance;
            return ma == null ? null : ma.Play(sType, sourcePosition);
        }

        public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition)
        {
            var result = PlaySound3DAtVector3(sType, sourcePosition);
            return result != null && result.SoundPlayed;
        }

        /// <summary>
        /// Custom events are heard by the event receivers set up in a scene; the client sets up
        /// none, so the event is only logged.
        /// </summary>
        public static void FireCustomEvent(string customEventName, Transform originObject)
        {
            if (Instance == null)
            {
                LogNoMasterAudio();
                return;
            }
            Debug.Log(string.Format("MasterAudio: custom event '{0}' fired from {1}", customEventName, originObject != null ? originObject.name : "nothing"));
        }

        private PlaySoundResult Play(string sType, Vector3? position)
        {
            Transform group = string.IsNullOrEmpty(sType) ? null : transform.Find(sType);
            if (group == null)
            {
                Debug.LogError(string.Format("MasterAudio: no sound group named '{0}'", sType));
                return null;
            }

            // The first variation that is not playing takes the sound; with all busy nothing plays.
            SoundGroupVariation free = null;
            foreach (var variation in group.GetComponentsInChildren<SoundGroupVariation>())
            {
                if (!variation.IsPlaying)
                {
                    free = variation;
                    break;
                }
            }
            if (free == null)
            {
                return new PlaySoundResult();
            }

            if (position.HasValue)
            {
                free.transform.position = position.Value;
            }
            free.Play();
            return new PlaySoundResult { SoundPlayed = true, ActingVariation = free };
        }

        private static void LogNoMasterAudio()
        {
            Debug.LogError("MasterAudio: there is no MasterAudio object in the scene");
        }
    }

    /// <summary>
    /// What a play call did: whether a sound played and which variation plays it.
    /// </summary>
    public class PlaySoundResult
    {
        public bool SoundPlayed;
        public SoundGroupVariation ActingVariation;
    }

    /// <summary>
    /// One playable variation of a sound group, on an object with an AudioSource.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class SoundGroupVariation : MonoBehaviour
    {
        public delegate void SoundFinishedEventHandler();

        /// <summary>
        /// Raised once each time the variation stops: its clip ran through, or a fade ended.
        /// </summary>
        public event SoundFinishedEventHandler SoundFinished;

        private AudioSource source;
        private bool playing;
        private float fadeTime;
        private float fadeLeft;
        private float volumeBeforeFade;

        private AudioSource Source
        {
            get
            {
                if (source == null)
                {
                    source = GetComponent<AudioSource>();
                }
                return source;
            }
        }

        public bool IsPlaying
        {
            get { return playing; }
        }

        internal void Play()
        {
            fadeLeft = 0f;
            Source.Play();
            playing = true;
        }

        /// <summary>
        /// Lowers the volume to silence over fadeTime seconds of real time, then stops.
        /// </summary>
        public void FadeOutNow(float fadeTime)
        {
            if (!playing)
            {
                return;
            }
            if (fadeTime <= 0f)
            {
                Stop();
                return;
            }
            if (fadeLeft <= 0f)
            {
                volumeBeforeFade = Source.volume;
            }
            this.fadeTime = fadeTime;
            fadeLeft = fadeTime;
        }

        private void Update()
        {
            if (!playing)
            {
                return;
            }
            if (fadeLeft > 0f)
            {
                fadeLeft -= Time.unscaledDeltaTime;
                Source.volume = volumeBeforeFade * Mathf.Clamp01(fadeLeft / fadeTime);
                if (fadeLeft <= 0f)
                {
                    Stop();
                    return;
                }
            }
            if (!Source.isPlaying)
            {
                Stop();
            }
        }

        private void Stop()
        {
            Source.Stop();
            if (fadeLeft > 0f || fadeTime > 0f)
            {
                Source.volume = volumeBeforeFade;
            }
            fadeLeft = 0f;
            fadeTime = 0f;
            playing = false;
            var handler = SoundFinished;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
