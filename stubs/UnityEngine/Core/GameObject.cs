// Stand-in for UnityEngine.GameObject: components, active state, tag and layer, Find, messages,
// the scene it lives in, and the hierarchy cloning behind Object.Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> live = new List<GameObject>();
        static int suspendCount;
        static readonly List<GameObject> pendingActivation = new List<GameObject>();

        internal readonly List<Component> ComponentList = new List<Component>();
        internal Scene SceneOf;
        Transform transformComponent;
        bool activeFlag = true;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transformComponent = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transformComponent.owner = this;
            ComponentList.Add(transformComponent);
            SceneOf = SceneManager.SceneForNewObjects;
            lock (live) {
                live.Add(this);
            }
            foreach (var type in components) {
                if (type != typeof(RectTransform) && type != typeof(Transform)) {
                    AddComponent(type);
                }
            }
        }

        internal static List<GameObject> AllLive()
        {
            lock (live) {
                return live.Where(go => !go.IsDestroyed).ToList();
            }
        }

        /// <summary>While set, new components get Awake/OnEnable only when activation resumes (scene building, Instantiate).</summary>
        internal static bool ActivationSuspended {
            get { return suspendCount > 0; }
        }

        internal static void SuspendActivation()
        {
            ++suspendCount;
        }

        internal static void ResumeActivation()
        {
            if (--suspendCount > 0) {
                return;
            }
            var pending = pendingActivation.ToList();
            pendingActivation.Clear();
            foreach (var go in pending) {
                if (!go.IsDestroyed) {
                    go.RefreshHierarchy();
                }
            }
        }

        public Transform transform {
            get { return transformComponent; }
        }

        public GameObject gameObject {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored as the layer here, unlike Unity, which accepts only layers 0 to 31 and
        /// logs an error for any other value.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public Scene scene {
            get { return SceneOf; }
        }

        public string tag {
            get { return tagName; }
            // A tag that is not defined is accepted and stored as given here, unlike Unity, which
            // throws when the tag is missing from the project's tag list.
            set { tagName = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            return tagName == tag;
        }

        public bool activeSelf {
            get { return activeFlag; }
        }

        public bool activeInHierarchy {
            get {
                if (!activeFlag || IsDestroyed) {
                    return false;
                }
                var parent = transformComponent.parent;
                return parent == null ? !isPrefab : parent.gameObject.activeInHierarchy;
            }
        }

        bool isPrefab;

        /// <summary>
        /// Stand-in control: makes a built object a prefab asset, as the engine keeps prefabs: outside
        /// every scene, never awake or updated, found by no search; Instantiate makes live copies.
        /// </summary>
        public static GameObject MakePrefab(GameObject root)
        {
            root.transform.SetParent(null, false);
            root.isPrefab = true;
            root.MoveToScene(Scene.DontDestroyOnLoadScene);
            return root;
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value) {
                return;
            }
            activeFlag = value;
            RefreshHierarchy();
        }

        /// <summary>Runs Awake/OnEnable/OnDisable for this object and its children as their active state now asks.</summary>
        internal void RefreshHierarchy()
        {
            if (ActivationSuspended) {
                if (!pendingActivation.Contains(this)) {
                    pendingActivation.Add(this);
                }
                return;
            }
            foreach (var c in ComponentList.ToArray()) {
                if (!c.IsDestroyed) {
                    c.RefreshActivation();
                }
            }
            foreach (var child in transformComponent.Children.ToArray()) {
                child.gameObject.RefreshHierarchy();
            }
        }

        internal void MoveToScene(Scene target)
        {
            SceneOf = target;
            foreach (var child in transformComponent.Children) {
                child.gameObject.MoveToScene(target);
            }
        }

        // --- components ----------------------------------------------------------------------

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform)) {
                if (componentType == typeof(RectTransform) && !(transformComponent is RectTransform)) {
                    var rect = new RectTransform();
                    rect.owner = this;
                    rect.TakeOver(transformComponent);
                    ComponentList[ComponentList.IndexOf(transformComponent)] = rect;
                    transformComponent = rect;
                }
                return transformComponent;
            }
            // No check for DisallowMultipleComponent is made, so a second copy of such a component
            // is always added, unlike Unity, which refuses to add it and logs an error; an
            // abstract type throws from Activator here instead of being refused.
            foreach (var required in RequiredComponents(componentType)) {
                if (GetComponent(required) == null) {
                    AddComponent(required);
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.owner = this;
            ComponentList.Add(component);
            if (ActivationSuspended) {
                if (!pendingActivation.Contains(this)) {
                    pendingActivation.Add(this);
                }
            } else {
                component.RefreshActivation();
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        static IEnumerable<Type> RequiredComponents(Type componentType)
        {
            for (Type t = componentType; t != null && t != typeof(Component); t = t.BaseType) {
                foreach (var data in t.GetCustomAttributesData()) {
                    if (data.AttributeType.Name != "RequireComponentAttribute") {
                        continue;
                    }
                    foreach (var arg in data.ConstructorArguments) {
                        var type = arg.Value as Type;
                        if (type != null && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) {
                            yield return type;
                        }
                    }
                }
            }
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in ComponentList) {
                if (type.IsInstanceOfType(c) && !c.IsDestroyed) {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in ComponentList) {
                if (c is T && !c.IsDestroyed) {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(string type)
        {
            return ComponentList.FirstOrDefault(c => c.GetType().Name == type && !c.IsDestroyed);
        }

        public Component[] GetComponents(Type type)
        {
            return ComponentList.Where(c => type.IsInstanceOfType(c) && !c.IsDestroyed).ToArray();
        }

        public T[] GetComponents<T>()
        {
            return ComponentList.Where(c => c is T && !c.IsDestroyed).Cast<object>().Cast<T>().ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) {
                yield break;
            }
            yield return this;
            foreach (var child in transformComponent.Children.ToArray()) {
                foreach (var go in child.gameObject.SelfAndDescendants(includeInactive)) {
                    yield return go;
                }
            }
        }

        IEnumerable<GameObject> SelfAndAncestors()
        {
            for (var t = transformComponent; t != null; t = t.parent) {
                yield return t.gameObject;
            }
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            // the object itself is searched even when inactive, like the engine does for the caller's own object
            var own = GetComponent(type);
            if (own != null && (includeInactive || activeInHierarchy)) {
                return own;
            }
            return SelfAndDescendants(includeInactive).Skip(1).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents(type)).ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
        }

        public Component GetComponentInParent(Type type)
        {
            return SelfAndAncestors().Where(go => go.activeInHierarchy).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return SelfAndAncestors().Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.GetComponents<T>()).ToArray();
        }

        // --- messages ------------------------------------------------------------------------

        public void SendMessage(string methodName) { Send(new[] { this }, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { Send(new[] { this }, methodName, value, true, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(new[] { this }, methodName, value, true, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { Send(new[] { this }, methodName, null, false, options); }
        public void SendMessageUpwards(string methodName) { Send(SelfAndAncestors(), methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, object value) { Send(SelfAndAncestors(), methodName, value, true, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Send(SelfAndAncestors(), methodName, value, true, options); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { Send(SelfAndAncestors(), methodName, null, false, options); }
        public void BroadcastMessage(string methodName) { Send(SelfAndDescendants(false), methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { Send(SelfAndDescendants(false), methodName, parameter, true, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Send(SelfAndDescendants(false), methodName, parameter, true, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { Send(SelfAndDescendants(false), methodName, null, false, options); }

        void Send(IEnumerable<GameObject> targets, string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = false;
            foreach (var go in targets.ToArray()) {
                foreach (var c in go.ComponentList.ToArray()) {
                    if (c is MonoBehaviour && !c.IsDestroyed && EngineMessages.Call(c, methodName, value, hasValue)) {
                        received = true;
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // --- finding -------------------------------------------------------------------------

        /// <summary>Finds an active object by name, or by a path such as "Root/Child".</summary>
        public static GameObject Find(string name)
        {
            if (name == null) {
                return null;
            }
            string path = name.TrimStart('/');
            string first = path.Split('/')[0];
            foreach (var go in AllLive()) {
                if (!go.activeInHierarchy) {
                    continue;
                }
                if (path.Contains("/")) {
                    if (go.transform.parent == null && go.name == first) {
                        var t = go.transform.Find(path.Substring(first.Length + 1));
                        if (t != null && t.gameObject.activeInHierarchy) {
                            return t.gameObject;
                        }
                    }
                } else if (go.name == name) {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null here, and an empty array from
            // FindGameObjectsWithTag below, unlike Unity, which throws for an undefined tag.
            return AllLive().FirstOrDefault(go => go.activeInHierarchy && go.tagName == tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return AllLive().Where(go => go.activeInHierarchy && go.tagName == tag).ToArray();
        }

        // --- destruction and cloning ---------------------------------------------------------

        internal override void DestroyNow()
        {
            if (IsDestroyed) {
                return;
            }
            foreach (var child in transformComponent.Children.ToArray()) {
                child.gameObject.DestroyNow();
            }
            foreach (var c in ComponentList.ToArray()) {
                if (!(c is Transform)) {
                    c.DestroyNow();
                }
            }
            transformComponent.DetachFromParent();
            transformComponent.IsDestroyed = true;
            lock (live) {
                live.Remove(this);
            }
            base.DestroyNow();
        }

        internal GameObject CloneHierarchy(Dictionary<Object, Object> map, Transform parent)
        {
            SuspendActivation();
            try {
                return CloneInto(map, parent);
            } finally {
                --suspendCount;
            }
        }

        GameObject CloneInto(Dictionary<Object, Object> map, Transform parent)
        {
            var clone = new GameObject(name, transformComponent is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            clone.activeFlag = activeFlag;
            clone.tagName = tagName;
            clone.layer = layer;
            clone.hideFlags = hideFlags;
            map[this] = clone;
            map[transformComponent] = clone.transformComponent;
            clone.transformComponent.CopyLocal(transformComponent);
            if (parent != null) {
                clone.transformComponent.SetParent(parent, false);
            }
            foreach (var c in ComponentList) {
                if (c is Transform || c.IsDestroyed) {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = clone;
                clone.ComponentList.Add(copy);
                map[c] = copy;
            }
            foreach (var child in transformComponent.Children) {
                child.gameObject.CloneInto(map, clone.transformComponent);
            }
            return clone;
        }

        internal void RunAwakeAfterClone()
        {
            pendingActivation.Remove(this);
            RefreshHierarchy();
        }
    }
}
