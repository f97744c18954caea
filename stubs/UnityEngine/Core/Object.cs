// Stand-in for UnityEngine.Object: names, instance ids, the engine's "destroyed equals null" rule,
// deferred Destroy, DontDestroyOnLoad, Instantiate (a clone of the hierarchy holding what the engine
// serializes, with references inside the clone remapped) and FindObjectOfType(s) over the live scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int lastInstanceId;

        readonly int instanceId = Interlocked.Increment(ref lastInstanceId);
        string objectName = "";

        /// <summary>Set once the engine has destroyed the object; from then on it compares equal to null.</summary>
        internal bool IsDestroyed;

        public virtual string name {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) {
                return false;
            }
            return Same(this, (Object)other);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        static bool Alive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.IsDestroyed;
        }

        static bool Same(Object a, Object b)
        {
            if (!Alive(a) && !Alive(b)) {
                return true;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b)
        {
            return Same(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !Same(a, b);
        }

        public static implicit operator bool(Object o)
        {
            return Alive(o);
        }

        // --- destruction ---------------------------------------------------------------------

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        /// <summary>Destroys at the end of the current frame, or after <paramref name="t"/> seconds.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) {
                return;
            }
            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored, so a prefab made by GameObject.MakePrefab is destroyed
        /// like any other object, unlike Unity, which refuses to destroy an asset unless this
        /// argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!Alive(obj)) {
                return;
            }
            obj.DestroyNow();
        }

        /// <summary>Runs the engine's destruction of this object; overridden by GameObject and Component.</summary>
        internal virtual void DestroyNow()
        {
            IsDestroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) {
                go = ((Component)target).gameObject;
            }
            if (go != null) {
                go.transform.root.gameObject.MoveToScene(Scene.DontDestroyOnLoadScene);
            }
        }

        // --- finding -------------------------------------------------------------------------

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        /// <summary>All live, active objects of the type in the loaded scenes.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (var go in GameObject.AllLive()) {
                if (!go.activeInHierarchy) {
                    continue;
                }
                if (type.IsInstanceOfType(go)) {
                    result.Add(go);
                }
                foreach (var c in go.ComponentList) {
                    if (type.IsInstanceOfType(c)) {
                        result.Add(c);
                    }
                }
            }
            return result.ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        // --- instantiation -------------------------------------------------------------------

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, false, Vector3.zero, Quaternion.identity, false);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Instantiate(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, parent, false, Vector3.zero, Quaternion.identity, instantiateInWorldSpace);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, true, position, rotation, true);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Clone(original, parent, true, position, rotation, true);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation, bool worldStays)
        {
            if (!Alive(original)) {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (sourceGo == null) {
                // a plain asset: a shallow copy with its fields
                var copy = (Object)original.MemberwiseCloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = sourceGo.CloneHierarchy(map, parent);
            clone.name = sourceGo.name + "(Clone)";
            foreach (var pair in map) {
                if (pair.Key is Component && !(pair.Key is Transform)) {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            if (placed) {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            } else if (parent != null && worldStays) {
                clone.transform.position = sourceGo.transform.position;
                clone.transform.rotation = sourceGo.transform.rotation;
            }
            clone.RunAwakeAfterClone();
            return original is GameObject ? (Object)clone : map[original];
        }

        internal object MemberwiseCloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.IsDestroyed = false;
            typeof(Object).GetField("instanceId", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(copy, Interlocked.Increment(ref lastInstanceId));
            return copy;
        }

        /// <summary>
        /// Copies what the engine serializes of a component, pointing references into the source
        /// hierarchy at their clones. The engine's own classes copy all their state; a script copies
        /// its public and [SerializeField] fields of a serializable type, and its other fields keep
        /// the values the new instance was made with.
        /// </summary>
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType) {
                if (t == typeof(Behaviour) || t == typeof(MonoBehaviour)) {
                    continue;
                }
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (engine) {
                        f.SetValue(to, Remap(f.GetValue(from), map));
                    } else if (IsSerialized(f)) {
                        f.SetValue(to, CopySerialized(f.GetValue(from), f.FieldType, map, 0));
                    }
                }
            }
            if (from is Behaviour) {
                ((Behaviour)to).enabled = ((Behaviour)from).enabled;
            }
        }

        static bool IsEngineType(Type t)
        {
            return t.Assembly.GetName().Name.StartsWith("UnityEngine", StringComparison.Ordinal);
        }

        static bool IsSerialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                && IsSerializable(f.FieldType, true);
        }

        /// <summary>The types the engine serializes in a script's field: one level of array or list.</summary>
        static bool IsSerializable(Type t, bool allowCollection)
        {
            if (allowCollection && t.IsArray && t.GetArrayRank() == 1) {
                return IsSerializable(t.GetElementType(), false);
            }
            if (allowCollection && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                return IsSerializable(t.GetGenericArguments()[0], false);
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) {
                return true;
            }
            if (IsEngineType(t)) {
                // the engine's structs and data classes; its events carry only persistent listeners, which the stand-in has none of
                return t.Namespace != "UnityEngine.Events";
            }
            // a [Serializable] class or struct of the scripts (the runtime's own types, such as dictionaries, are not)
            bool runtime = t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal));
            return !runtime && !t.IsAbstract && !t.IsArray && !t.IsGenericTypeDefinition && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(t) && (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
        }

        /// <summary>A serialized value as the engine copies it: objects remapped, collections and [Serializable] values copied field by field.</summary>
        static object CopySerialized(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a [Serializable] class stays null in the clone here, while Unity's
            // serializer gives such a field a new default instance.
            if (value == null || value is string || type.IsPrimitive || type.IsEnum) {
                return value;
            }
            var o = value as Object;
            if (!ReferenceEquals(o, null)) {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (type.IsArray) {
                var array = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < copy.Length; ++i) {
                    copy.SetValue(CopySerialized(array.GetValue(i), type.GetElementType(), map, depth), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                var copy = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (var item in (System.Collections.IList)value) {
                    copy.Add(CopySerialized(item, type.GetGenericArguments()[0], map, depth));
                }
                return copy;
            }
            // Past depth 10 the same nested object is shared between original and clone here,
            // while Unity stops serializing at that depth instead.
            if (IsEngineType(type) || depth >= 10) {
                return value;
            }
            // The copy takes the value's runtime type, so a subclass stored in a field stays a
            // subclass here, unlike Unity, which without SerializeReference serializes the field
            // as its declared type and drops the subclass.
            var result = Activator.CreateInstance(value.GetType(), true);
            for (Type t = value.GetType(); t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (IsSerialized(f)) {
                        f.SetValue(result, CopySerialized(f.GetValue(value), f.FieldType, map, depth + 1));
                    }
                }
            }
            return result;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            var o = value as Object;
            if (!ReferenceEquals(o, null)) {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            var list = value as System.Collections.IList;
            if (list != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
                var copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            var array = value as Array;
            if (array != null) {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; ++i) {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            return value;
        }
    }
}
