// Part of the engine stand-in: ParticleSystem with the modules the client touches. No particle is
// simulated, but the system's life is: it plays from creation (play on awake) or Play(), emits after
// startDelay for its duration (forever while looping, until emission is switched off), and
// particleCount stays above zero until the last emitted particle's lifetime has run out.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        const float duration = 5f;

        int startedFor;            // instance id the start time belongs to (a clone starts on its own)
        float startTime;
        float emissionEnd = float.PositiveInfinity;
        bool loopFlag = true;

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            /// <summary>Switching emission off lets the living particles run out; on starts emitting again.</summary>
            public bool enabled {
                get { return system.emissionEnabled; }
                set {
                    system.Started();
                    if (value == system.emissionEnabled) {
                        return;
                    }
                    system.emissionEnabled = value;
                    system.emissionEnd = value ? system.CycleEnd(float.PositiveInfinity) : Math.Min(system.emissionEnd, Time.time);
                }
            }
        }

        bool emissionEnabled = true;

        public EmissionModule emission {
            get { return new EmissionModule(this); }
        }

        public float startDelay { get; set; }

        public float startLifetime { get; set; } = 5f;

        /// <summary>Clearing it while playing ends emission with the current cycle.</summary>
        public bool loop {
            get { return loopFlag; }
            set {
                Started();
                if (loopFlag == value) {
                    return;
                }
                loopFlag = value;
                if (emissionEnabled) {
                    emissionEnd = CycleEnd(float.PositiveInfinity);
                }
            }
        }

        public void Play()
        {
            startedFor = GetInstanceID();
            startTime = Time.time;
            emissionEnd = emissionEnabled ? CycleEnd(float.PositiveInfinity) : startTime;
        }

        /// <summary>Particles are alive from the first emission until a lifetime after the last one.</summary>
        public int particleCount {
            get {
                Started();
                float now = Time.time;
                float first = startTime + startDelay;
                if (now < first) {
                    return 0;
                }
                float last = Math.Min(now, emissionEnd);
                if (last < first) {
                    return 0;
                }
                return now < last + startLifetime ? 1 : 0;
            }
        }

        void Started()
        {
            if (startedFor != GetInstanceID()) {
                Play();
            }
        }

        /// <summary>When emission stops: never while looping, else at the end of the cycle under way.</summary>
        float CycleEnd(float whenLooping)
        {
            if (loopFlag) {
                return whenLooping;
            }
            float first = startTime + startDelay;
            float elapsed = Math.Max(0f, Time.time - first);
            float cycles = Math.Max(1f, (float)Math.Ceiling(elapsed / duration));
            return first + cycles * duration;
        }
    }
}
