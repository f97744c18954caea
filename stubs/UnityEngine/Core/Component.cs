// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: components on a GameObject,
// the engine's message calls (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy,
// OnApplicationFocus/Pause/Quit), coroutines, Invoke and SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject {
            get { return owner; }
        }

        public Transform transform {
            get { return owner == null ? null : owner.transform; }
        }

        public override string name {
            get { return owner == null ? base.name : owner.name; }
            set {
                if (owner == null) {
                    base.name = value;
                } else {
                    owner.name = value;
                }
            }
        }

        public string tag {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return owner.CompareTag(tag);
        }

        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public Component GetComponent(string type) { return owner.GetComponent(type); }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponentInChildren(Type type) { return owner.GetComponentInChildren(type); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInParent(Type type) { return owner.GetComponentInParent(type); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
        public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T[] GetComponentsInParent<T>() { return owner.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return owner.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { owner.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }
        public void SendMessageUpwards(string methodName) { owner.SendMessageUpwards(methodName); }
        public void SendMessageUpwards(string methodName, object value) { owner.SendMessageUpwards(methodName, value); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { owner.SendMessageUpwards(methodName, value, options); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { owner.SendMessageUpwards(methodName, options); }
        public void BroadcastMessage(string methodName) { owner.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { owner.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { owner.BroadcastMessage(methodName, parameter, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { owner.BroadcastMessage(methodName, options); }

        /// <summary>Brings the component's engine state in line with its GameObject (awake, enabled, disabled).</summary>
        internal virtual void RefreshActivation()
        {
        }

        internal override void DestroyNow()
        {
            if (IsDestroyed) {
                return;
            }
            OnDestroyedByEngine();
            if (owner != null) {
                owner.ComponentList.Remove(this);
            }
            base.DestroyNow();
        }

        internal virtual void OnDestroyedByEngine()
        {
        }
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled {
            get { return enabledFlag; }
            set {
                if (enabledFlag == value) {
                    return;
                }
                enabledFlag = value;
                RefreshActivation();
            }
        }

        public bool isActiveAndEnabled {
            get { return enabledFlag && owner != null && owner.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool running;

        public bool useGUILayout { get; set; }

        public static void print(object message)
        {
            Debug.Log(message);
        }

        internal override void RefreshActivation()
        {
            if (IsDestroyed || owner == null || GameObject.ActivationSuspended) {
                return;
            }
            bool active = owner.activeInHierarchy;
            if (active && !awoken) {
                awoken = true;
                PlayerLoop.Register(this);
                EngineMessages.Call(this, "Awake");
                if (IsDestroyed || owner == null) {
                    return;
                }
            }
            bool shouldRun = active && enabled && awoken;
            if (shouldRun && !running) {
                running = true;
                EngineMessages.Call(this, "OnEnable");
            } else if (!shouldRun && running) {
                running = false;
                EngineMessages.Call(this, "OnDisable");
            }
            if (!active) {
                PlayerLoop.StopCoroutines(this);
            }
        }

        internal override void OnDestroyedByEngine()
        {
            if (running) {
                running = false;
                EngineMessages.Call(this, "OnDisable");
            }
            PlayerLoop.StopCoroutines(this);
            PlayerLoop.CancelInvokes(this, null);
            if (awoken) {
                EngineMessages.Call(this, "OnDestroy");
            }
            PlayerLoop.Unregister(this);
        }

        // --- coroutines ----------------------------------------------------------------------

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutineNamed(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var method = EngineMessages.Find(GetType(), methodName);
            if (method == null) {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
            return StartCoroutineNamed(routine, methodName);
        }

        Coroutine StartCoroutineNamed(IEnumerator routine, string methodName)
        {
            if (routine == null) {
                throw new NullReferenceException("routine is null");
            }
            if (owner == null || !owner.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            PlayerLoop.StopCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            PlayerLoop.StopCoroutine(this, routine);
        }

        public void StopCoroutine(string methodName)
        {
            PlayerLoop.StopCoroutine(this, methodName);
        }

        public void StopAllCoroutines()
        {
            PlayerLoop.StopCoroutines(this);
        }

        // --- Invoke --------------------------------------------------------------------------

        public void Invoke(string methodName, float time)
        {
            PlayerLoop.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            PlayerLoop.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            PlayerLoop.CancelInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            PlayerLoop.CancelInvokes(this, methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return PlayerLoop.IsInvoking(this, methodName);
        }

        public bool IsInvoking()
        {
            return PlayerLoop.IsInvoking(this, null);
        }
    }

    /// <summary>Finds and calls the engine's message methods (Awake, Update, ...) by name, private ones and those of base classes included.</summary>
    internal static class EngineMessages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            MethodInfo found;
            lock (cache) {
                if (cache.TryGetValue((type, name), out found)) {
                    return found;
                }
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType) {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) {
                        if (found == null || m.GetParameters().Length < found.GetParameters().Length) {
                            found = m;
                        }
                    }
                }
                if (found != null) {
                    break;
                }
            }
            lock (cache) {
                cache[(type, name)] = found;
            }
            return found;
        }

        /// <summary>Calls the message if the component has it; an exception is logged as the engine does and does not escape.</summary>
        public static bool Call(Component target, string name, object arg = null, bool hasArg = false)
        {
            var method = Find(target.GetType(), name);
            if (method == null) {
                return false;
            }
            try {
                var parameters = method.GetParameters();
                object result;
                if (parameters.Length == 0) {
                    result = method.Invoke(target, null);
                } else {
                    object value = hasArg ? arg : (parameters[0].HasDefaultValue ? parameters[0].DefaultValue : null);
                    if (value == null && parameters[0].ParameterType.IsValueType) {
                        value = Activator.CreateInstance(parameters[0].ParameterType);
                    }
                    result = method.Invoke(target, new[] { value });
                }
                var routine = result as IEnumerator;
                var behaviour = target as MonoBehaviour;
                if (routine != null && behaviour != null && behaviour.gameObject != null && behaviour.gameObject.activeInHierarchy) {
                    PlayerLoop.StartCoroutine(behaviour, routine, null);
                }
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e);
            } catch (ArgumentException e) {
                Debug.LogException(e);
            }
            return true;
        }
    }
}
