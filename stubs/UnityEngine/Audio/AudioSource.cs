// Part of the engine stand-in: AudioSource, AudioClip, AudioListener, AudioSettings and
// AudioRolloffMode. No sound is made; a source keeps its settings and plays in time only: it is
// playing from Play() until Stop() or, without loop, until its clip has run through, and its
// time advances with the game clock.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public sealed class AudioClip : Object
    {
        AudioClip()
        {
        }

        int samples;
        int channels = 1;
        int frequency = 44100;

        /// <summary>In seconds.</summary>
        public float length {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) {
                throw new ArgumentException("AudioClip.Create: length, channels and frequency must be greater than 0");
            }
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;      // Time.unscaledTime when the current position was 0

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public bool loop { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }

        float Elapsed {
            get { return (Time.unscaledTime - startedAt) * Math.Abs(pitch); }
        }

        public bool isPlaying {
            get {
                if (!playing) {
                    return false;
                }
                if (!loop && clip != null && Elapsed >= clip.length) {
                    playing = false;
                }
                return playing;
            }
        }

        /// <summary>The play position in seconds.</summary>
        public float time {
            get {
                if (!isPlaying) {
                    return 0f;
                }
                float t = Elapsed;
                if (loop && clip != null && clip.length > 0f) {
                    t %= clip.length;
                }
                return t;
            }
            set {
                float position = Math.Max(0f, value);
                startedAt = Time.unscaledTime - position / Math.Max(Math.Abs(pitch), 1e-6f);
            }
        }

        public void Play()
        {
            playing = true;
            startedAt = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }

    public static class AudioSettings
    {
        public static int outputSampleRate {
            get { return 48000; }
        }

        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
        {
            bufferLength = 1024;
            numBuffers = 4;
        }
    }
}
