// Part of the engine stand-in: Animator and the animation assets (RuntimeAnimatorController,
// AnimatorOverrideController, AnimationClip, Avatar), AnimatorControllerParameter(+Type),
// AnimatorStateInfo, StateMachineBehaviour and the legacy Animation component. No state machine
// runs and nothing moves: the animator keeps its parameters (by name and hash), layer weights,
// look-at target and the state last played, so everything set reads back. Replacing the controller
// resets parameter values to their defaults, as the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        internal string parameterName;
        internal AnimatorControllerParameterType parameterType;

        public string name {
            get { return parameterName; }
        }

        public int nameHash {
            get { return Animator.StringToHash(parameterName); }
        }

        public AnimatorControllerParameterType type {
            get { return parameterType; }
        }
    }

    public struct AnimatorStateInfo
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>The clip that replaces the controller's clip of that name (null when not overridden).</summary>
        public AnimationClip this[string name] {
            get {
                AnimationClip clip;
                return overrides.TryGetValue(name, out clip) ? clip : null;
            }
            set {
                if (value == null) {
                    overrides.Remove(name);
                } else {
                    overrides[name] = value;
                }
            }
        }
    }

    public class AnimationClip : Object
    {
        /// <summary>In seconds. The engine computes it from the clip's keys; the stand-in lets a scene builder set it (default 1).</summary>
        public float length { get; set; } = 1f;
    }

    public class Avatar : Object
    {
        public bool isValid {
            get { return true; }
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    /// <summary>The legacy animation component: nothing plays.</summary>
    public class Animation : Behaviour
    {
        public bool isPlaying {
            get { return false; }
        }

        /// <summary>No clip plays, so this answers false as the engine does for a clip it cannot play.</summary>
        public bool Play(string animation)
        {
            return false;
        }
    }

    public class Animator : Behaviour
    {
        sealed class Parameter
        {
            public string Name;
            public AnimatorControllerParameterType Type;
            public float Float;
            public int Int;
            public bool Bool;
        }

        Dictionary<int, Parameter> parameterTable = new Dictionary<int, Parameter>();
        Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        int ownerId;
        RuntimeAnimatorController controller;

        /// <summary>The tables of this animator; a clone made by Instantiate gets its own copies.</summary>
        void Own()
        {
            if (ownerId == GetInstanceID()) {
                return;
            }
            ownerId = GetInstanceID();
            var copy = new Dictionary<int, Parameter>();
            foreach (var pair in parameterTable) {
                copy[pair.Key] = new Parameter { Name = pair.Value.Name, Type = pair.Value.Type, Float = pair.Value.Float, Int = pair.Value.Int, Bool = pair.Value.Bool };
            }
            parameterTable = copy;
            layerWeights = new Dictionary<int, float>(layerWeights);
        }

        public Avatar avatar { get; set; }

        /// <summary>Setting a controller resets the parameters' values.</summary>
        public RuntimeAnimatorController runtimeAnimatorController {
            get { return controller; }
            set {
                Own();
                controller = value;
                foreach (var p in parameterTable.Values) {
                    p.Float = 0f;
                    p.Int = 0;
                    p.Bool = false;
                }
            }
        }

        /// <summary>The parameters set on this animator so far.</summary>
        public AnimatorControllerParameter[] parameters {
            get {
                Own();
                var result = new List<AnimatorControllerParameter>();
                foreach (var p in parameterTable.Values) {
                    result.Add(new AnimatorControllerParameter { parameterName = p.Name, parameterType = p.Type });
                }
                return result.ToArray();
            }
        }

        /// <summary>The layers: the base layer and every layer a weight was set for.</summary>
        public int layerCount {
            get {
                Own();
                int count = 1;
                foreach (var layer in layerWeights.Keys) {
                    count = Math.Max(count, layer + 1);
                }
                return count;
            }
        }

        /// <summary>The state last started with Play.</summary>
        internal string PlayedState { get; private set; }

        internal Vector3 LookAtPosition { get; private set; }

        internal float LookAtWeight { get; private set; }

        /// <summary>The engine's parameter hash (CRC-32 of the name).</summary>
        internal static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? "")) {
                crc ^= b;
                for (int k = 0; k < 8; ++k) {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return (int)~crc;
        }

        Parameter Param(string name, AnimatorControllerParameterType type)
        {
            Own();
            int hash = StringToHash(name);
            Parameter p;
            if (!parameterTable.TryGetValue(hash, out p)) {
                p = new Parameter { Name = name, Type = type };
                parameterTable[hash] = p;
            }
            return p;
        }

        Parameter Param(int hash, AnimatorControllerParameterType type)
        {
            Own();
            Parameter p;
            if (!parameterTable.TryGetValue(hash, out p)) {
                p = new Parameter { Name = "#" + hash, Type = type };
                parameterTable[hash] = p;
            }
            return p;
        }

        Parameter Find(int hash)
        {
            Own();
            Parameter p;
            return parameterTable.TryGetValue(hash, out p) ? p : null;
        }

        public void SetFloat(string name, float value) { Param(name, AnimatorControllerParameterType.Float).Float = value; }
        public void SetFloat(int id, float value) { Param(id, AnimatorControllerParameterType.Float).Float = value; }
        /// <summary>Moves the parameter toward <paramref name="value"/> as the engine damps it: the gap shrinks
        /// by deltaTime / dampTime each call (reaching the value when dampTime is 0 or deltaTime is long enough).</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            var p = Param(name, AnimatorControllerParameterType.Float);
            float k = dampTime <= 0f ? 1f : Mathf.Clamp01(deltaTime / dampTime);
            p.Float += (value - p.Float) * k;
        }

        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }

        public float GetFloat(int id)
        {
            var p = Find(id);
            return p == null ? 0f : p.Float;
        }

        public void SetInteger(string name, int value) { Param(name, AnimatorControllerParameterType.Int).Int = value; }
        public void SetInteger(int id, int value) { Param(id, AnimatorControllerParameterType.Int).Int = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }

        public int GetInteger(int id)
        {
            var p = Find(id);
            return p == null ? 0 : p.Int;
        }

        public void SetBool(string name, bool value) { Param(name, AnimatorControllerParameterType.Bool).Bool = value; }
        public void SetBool(int id, bool value) { Param(id, AnimatorControllerParameterType.Bool).Bool = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }

        public bool GetBool(int id)
        {
            var p = Find(id);
            return p != null && p.Bool;
        }

        /// <summary>A trigger stays set until ResetTrigger (no state machine consumes it).</summary>
        public void SetTrigger(string name) { Param(name, AnimatorControllerParameterType.Trigger).Bool = true; }
        public void ResetTrigger(string name) { Param(name, AnimatorControllerParameterType.Trigger).Bool = false; }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            Own();
            layerWeights[layerIndex] = weight;
        }

        public void Play(string stateName)
        {
            PlayedState = stateName;
        }

        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight)
        {
            LookAtWeight = weight;
        }

        public void SetLookAtPosition(Vector3 lookAtPosition)
        {
            LookAtPosition = lookAtPosition;
        }
    }
}
