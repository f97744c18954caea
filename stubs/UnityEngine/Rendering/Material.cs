// Part of the engine stand-in: Shader and Material. A material keeps its shader and every property
// set on it (floats, ints, colours, vectors, matrices, textures and their offsets/scales) so they read
// back; Shader keeps the global values set with SetGlobal*. Nothing is compiled or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        Shader(string name)
        {
            this.name = name;
        }

        /// <summary>Every shader name is known: the same Shader object is returned for a name each time.</summary>
        public static Shader Find(string name)
        {
            // Unity's Shader.Find returns null for a name that no shader has, but here any
            // non-null name yields a Shader.
            if (name == null) {
                return null;
            }
            lock (byName) {
                Shader shader;
                if (!byName.TryGetValue(name, out shader) || !shader) {
                    shader = new Shader(name);
                    byName[name] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (ids) {
                int id;
                if (!ids.TryGetValue(name, out id)) {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static void SetGlobalFloat(string name, float value) { SetGlobal(name, value); }
        public static void SetGlobalColor(string name, Color value) { SetGlobal(name, value); }
        public static void SetGlobalVector(string name, Vector4 value) { SetGlobal(name, value); }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { SetGlobal(name, value); }
        public static void SetGlobalTexture(string name, Texture value) { SetGlobal(name, value); }

        static void SetGlobal(string name, object value)
        {
            int id = PropertyToID(name);
            lock (globals) {
                globals[id] = value;
            }
        }
    }

    public class Material : Object
    {
        Dictionary<int, object> properties = new Dictionary<int, object>();
        int ownerId;

        internal Material() : this(Shader.Find("Standard"))
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            ownerId = GetInstanceID();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            properties = new Dictionary<int, object>(source.Properties());
            ownerId = GetInstanceID();
        }

        /// <summary>The property table of this material; a copy made by Instantiate gets its own.</summary>
        Dictionary<int, object> Properties()
        {
            if (ownerId != GetInstanceID()) {
                properties = new Dictionary<int, object>(properties);
                ownerId = GetInstanceID();
            }
            return properties;
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = -1;

        public Color color {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        void Set(int id, object value)
        {
            Properties()[id] = value;
        }

        T Get<T>(int id, T fallback)
        {
            object value;
            if (Properties().TryGetValue(id, out value) && value is T) {
                return (T)value;
            }
            return fallback;
        }

        public void SetFloat(string name, float value) { Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { Set(nameID, value); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }

        public float GetFloat(int nameID)
        {
            object value;
            if (!Properties().TryGetValue(nameID, out value)) {
                return 0f;
            }
            return value is int ? (int)value : value is float ? (float)value : 0f;
        }

        public void SetInt(string name, int value) { Set(Shader.PropertyToID(name), value); }

        public int GetInt(string name)
        {
            object value;
            if (!Properties().TryGetValue(Shader.PropertyToID(name), out value)) {
                return 0;
            }
            return value is int ? (int)value : value is float ? (int)(float)value : 0;
        }

        public void SetColor(string name, Color value) { Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { Set(nameID, value); }

        /// <summary>An unset colour reads white for _Color (the shaders' default) and clear otherwise.</summary>
        public Color GetColor(string name)
        {
            object value;
            if (Properties().TryGetValue(Shader.PropertyToID(name), out value)) {
                if (value is Color) {
                    return (Color)value;
                }
                if (value is Vector4) {
                    return (Vector4)value;
                }
            }
            return name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
        }

        public void SetVector(string name, Vector4 value) { Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { Set(nameID, value); }

        public Vector4 GetVector(string name)
        {
            object value;
            if (Properties().TryGetValue(Shader.PropertyToID(name), out value)) {
                if (value is Vector4) {
                    return (Vector4)value;
                }
                if (value is Color) {
                    var c = (Color)value;
                    return new Vector4(c.r, c.g, c.b, c.a);
                }
            }
            return Vector4.zero;
        }

        public void SetMatrix(string name, Matrix4x4 value) { Set(Shader.PropertyToID(name), value); }

        public void SetTexture(string name, Texture value) { Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { Set(nameID, value); }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name), null); }

        public void SetTextureOffset(string name, Vector2 value) { Set(Shader.PropertyToID(name + "_ST.offset"), value); }
        public Vector2 GetTextureOffset(string name) { return Get(Shader.PropertyToID(name + "_ST.offset"), Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { Set(Shader.PropertyToID(name + "_ST.scale"), value); }
        public Vector2 GetTextureScale(string name) { return Get(Shader.PropertyToID(name + "_ST.scale"), Vector2.one); }

        /// <summary>Activates a pass for GL drawing in the engine; nothing is drawn here.</summary>
        public bool SetPass(int pass)
        {
            // This is always true here, whatever the pass. In Unity, SetPass returns false when
            // the pass should not be rendered.
            return true;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            properties = new Dictionary<int, object>(mat.Properties());
            ownerId = GetInstanceID();
        }
    }
}
