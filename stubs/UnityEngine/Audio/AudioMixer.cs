// Part of the engine stand-in: UnityEngine.Audio.AudioMixer and AudioMixerSnapshot. A mixer keeps
// the exposed parameters set on it and the snapshot it last moved to; its snapshots are made on
// demand by name (FindSnapshot), since mixer assets are not loaded. A mixer itself comes from a
// scene builder or Resources.Load<AudioMixer>.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();

        AudioMixer()
        {
        }

        /// <summary>The snapshot the last transition went to (the heaviest weight).</summary>
        internal AudioMixerSnapshot CurrentSnapshot { get; private set; }

        public bool SetFloat(string name, float value)
        {
            exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return exposed.TryGetValue(name, out value);
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (name == null) {
                return null;
            }
            AudioMixerSnapshot snapshot;
            if (!snapshots.TryGetValue(name, out snapshot)) {
                snapshot = new AudioMixerSnapshot(this, name);
                snapshots[name] = snapshot;
            }
            return snapshot;
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            AudioMixerSnapshot best = null;
            float bestWeight = float.NegativeInfinity;
            for (int i = 0; i < snapshots.Length; ++i) {
                float w = weights != null && i < weights.Length ? weights[i] : 0f;
                if (snapshots[i] != null && w > bestWeight) {
                    best = snapshots[i];
                    bestWeight = w;
                }
            }
            if (best != null) {
                CurrentSnapshot = best;
            }
        }
    }

    public class AudioMixerSnapshot : Object
    {
        readonly AudioMixer mixer;

        internal AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            this.mixer = mixer;
            this.name = name;
        }

        public void TransitionTo(float timeToReach)
        {
            mixer.TransitionToSnapshots(new[] { this }, new[] { 1f }, timeToReach);
        }
    }
}
