// Part of the engine stand-in: UnityEngine.Resources, ResourceRequest, TextAsset and
// ScriptableObject. A text asset is read from a data file shipped with the client, under
// Resources.Root (default: Application.dataPath/Resources), as path + .txt/.bytes/.json/...;
// an asset the start registered with Resources.Register is returned as is; any other asset type
// gets a blank placeholder of that type named after the path. Loads are cached per path and type,
// as the engine returns the same asset object each time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".bytes", ".json", ".xml", ".csv", ".yaml", ".html", ".htm", ".fnt" };
        static readonly object gate = new object();
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static string root;

        /// <summary>The folder text assets are read from; by default Application.dataPath/Resources.</summary>
        public static string Root {
            get { return root ?? Path.Combine(Application.dataPath ?? "", "Resources"); }
            set {
                lock (gate) {
                    root = value;
                    cache.Clear();
                }
            }
        }

        /// <summary>Makes Load(path) return <paramref name="asset"/> (e.g. a prefab the start built); null removes it.</summary>
        public static void Register(string path, Object asset)
        {
            lock (gate) {
                if (ReferenceEquals(asset, null)) {
                    registered.Remove(Normalize(path));
                } else {
                    registered[Normalize(path)] = asset;
                }
            }
        }

        public static Object Load(string path)
        {
            return Load(path, null);
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>Loads the asset at <paramref name="path"/>; <paramref name="systemTypeInstance"/> null means any type.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = Normalize(path);
            lock (gate) {
                Object asset;
                if (registered.TryGetValue(key, out asset) && asset && (systemTypeInstance == null || systemTypeInstance.IsInstanceOfType(asset))) {
                    return asset;
                }
                string cacheKey = key + "|" + (systemTypeInstance == null ? "" : systemTypeInstance.FullName);
                if (cache.TryGetValue(cacheKey, out asset) && asset) {
                    return asset;
                }
                asset = Create(key, systemTypeInstance);
                if (!ReferenceEquals(asset, null)) {
                    cache[cacheKey] = asset;
                }
                return asset;
            }
        }

        /// <summary>Loads at once; the request is already done when it is returned.</summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest(Load(path, type));
            request.Complete();
            return request;
        }

        /// <summary>Nothing is held that could be unloaded; the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        static string Normalize(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim('/');
        }

        static Object Create(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type == null || type == typeof(Object) || type == typeof(TextAsset)) {
                foreach (var ext in textExtensions) {
                    string file = Path.Combine(Root, path + ext);
                    if (File.Exists(file)) {
                        return new TextAsset(File.ReadAllBytes(file)) { name = name };
                    }
                }
                return null;
            }
            if (type == typeof(GameObject)) {
                // stands for a prefab: an empty object kept out of the scenes, as the engine keeps prefabs
                return GameObject.MakePrefab(new GameObject(name));
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) {
                var so = ScriptableObject.CreateInstance(type);
                so.name = name;
                return so;
            }
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) {
                return GameObject.MakePrefab(new GameObject(name)).AddComponent(type);
            }
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract) {
                var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null) {
                    var asset = (Object)ctor.Invoke(null);
                    asset.name = name;
                    return asset;
                }
            }
            return null;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        readonly Object loaded;

        internal ResourceRequest(Object asset)
        {
            loaded = asset;
        }

        public Object asset {
            get { return loaded; }
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] content;

        public TextAsset(string text)
        {
            content = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            content = bytes ?? new byte[0];
        }

        /// <summary>The content as UTF-8 text (a byte order mark is dropped).</summary>
        public string text {
            get {
                if (content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF) {
                    return Encoding.UTF8.GetString(content, 3, content.Length - 3);
                }
                return Encoding.UTF8.GetString(content);
            }
        }

        public byte[] bytes {
            get { return (byte[])content.Clone(); }
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>A data asset: CreateInstance makes one and sends it Awake and OnEnable, as the engine does.</summary>
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.Send("Awake");
            instance.Send("OnEnable");
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        void Send(string message)
        {
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType) {
                var method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) {
                    continue;
                }
                try {
                    method.Invoke(this, null);
                } catch (TargetInvocationException e) {
                    Debug.LogException(e.InnerException ?? e);
                }
                return;
            }
        }
    }
}
