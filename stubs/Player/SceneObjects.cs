// Part of the start (stubs/Player), the host's part of the engine: what a scene file holds, made
// in code. A scene names each object's scripts and gives their serialized field values; the
// engine finds a script by its class and leaves out one it cannot find (with a warning), and
// every serialized field it has no value for comes as an empty string, array or list, as the
// engine deserializes it. Scripts are named here the same way, so a scene keeps loading while a
// client class is still out of the build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class SceneObjects
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SceneObjects));

        private static readonly Assembly client = typeof(UKMessenger).Assembly;

        /// <summary>
        /// The client classes named by a scene that are not in the build (each is warned of once).
        /// </summary>
        private static readonly HashSet<string> missing = new HashSet<string>();

        public static GameObject Obj(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.AddComponent<RectTransform>();
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        /// <summary>
        /// Adds the client script of that class name (namespace-qualified, e.g. "PrilaRia.Game"),
        /// or returns null when the build does not hold it.
        /// </summary>
        public static Component Script(GameObject go, string className)
        {
            var type = client.GetType(className);
            if (type == null)
            {
                if (missing.Add(className) && log.IsWarnEnabled) log.WarnFormat("scene: script {0} is not in the build, left out", className);
                return null;
            }
            var component = go.AddComponent(type);
            foreach (var added in go.GetComponents<Component>())
            {
                // with the scripts its [RequireComponent] brought
                FillSerializedDefaults(added);
            }
            return component;
        }

        /// <summary>
        /// Sets a serialized field, as the scene file gives it. A string is read for an enum field;
        /// an array of components is turned into the field's list or array type. Nothing happens
        /// for a script that was left out.
        /// </summary>
        public static Component Set(Component script, string field, object value)
        {
            if (script == null)
            {
                return null;
            }
            var f = FindField(script.GetType(), field);
            if (f == null)
            {
                throw new ArgumentException(script.GetType().Name + " has no field " + field);
            }
            f.SetValue(script, Convert(value, f.FieldType));
            return script;
        }

        /// <summary>
        /// Wires a button to a method of a script without arguments, or with the text argument
        /// given, as the engine's persistent listeners do (kept by a copy made with Instantiate).
        /// </summary>
        public static void OnClick(Button button, Component target, string method, string argument = null)
        {
            if (target == null)
            {
                return;
            }
            var call = button.gameObject.AddComponent<PersistentCall>();
            call.Target = target;
            call.Method = method;
            call.Argument = argument;
        }

        /// <summary>
        /// Wires a toggle to a method of a script, as the engine's persistent listeners do: with
        /// the toggle's value, with a string argument the scene gives, or without arguments.
        /// </summary>
        public static void OnValueChanged(Toggle toggle, Component target, string method, string argument = null)
        {
            if (target == null)
            {
                return;
            }
            var call = toggle.gameObject.AddComponent<PersistentValueCall>();
            call.Target = target;
            call.Method = method;
            call.Argument = argument;
        }

        public static TextMeshProUGUI Label(string name, Transform parent, string text = "")
        {
            var label = Obj(name, parent).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        public static InputField Field(string name, Transform parent)
        {
            return Obj(name, parent).AddComponent<InputField>();
        }

        /// <summary>
        /// A button with its caption.
        /// </summary>
        public static Button Btn(string name, Transform parent)
        {
            var go = Obj(name, parent);
            var button = go.AddComponent<Button>();
            Label("Text", go.transform, name);
            return button;
        }

        /// <summary>
        /// A button sending a trigger to the out-of-game menu (UnityUIOutOfGameMenuTriggerButton).
        /// </summary>
        public static Button TriggerBtn(string name, Transform parent, string trigger)
        {
            var button = Btn(name, parent);
            Set(Script(button.gameObject, "UnityUIOutOfGameMenuTriggerButton"), "Trigger", trigger);
            return button;
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return f;
                }
            }
            return null;
        }

        private static object Convert(object value, Type type)
        {
            if (value is string && type.IsEnum)
            {
                return Enum.Parse(type, (string)value);
            }
            var items = value as IEnumerable;
            if (items == null || value is string || type.IsInstanceOfType(value))
            {
                return value;
            }
            var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            foreach (var item in items)
            {
                if (item != null)
                {
                    list.Add(item);
                }
            }
            if (!type.IsArray)
            {
                return list;
            }
            var array = Array.CreateInstance(element, list.Count);
            list.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// The engine deserializes a script's public and [SerializeField] fields that the scene
        /// gives no value: strings as "", arrays and lists empty, [Serializable] classes new.
        /// </summary>
        private static void FillSerializedDefaults(object script)
        {
            for (var t = script.GetType(); t != null && t.Assembly == client; t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.GetValue(script) != null)
                    {
                        continue;
                    }
                    var ft = f.FieldType;
                    if (ft == typeof(string))
                    {
                        f.SetValue(script, "");
                    }
                    else if (ft.IsArray)
                    {
                        f.SetValue(script, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        f.SetValue(script, Activator.CreateInstance(ft));
                    }
                    else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        f.SetValue(script, Activator.CreateInstance(ft));
                    }
                }
            }
        }
    }

    /// <summary>
    /// A listener a scene stores with a button: calls Method of Target on click, with Argument
    /// when it is set.
    /// </summary>
    public class PersistentCall : MonoBehaviour
    {
        public Component Target;
        public string Method;
        public string Argument;

        private void Awake()
        {
            var method = Target.GetType().GetMethod(Method, Argument == null ? Type.EmptyTypes : new[] { typeof(string) });
            var arguments = Argument == null ? null : new object[] { Argument };
            GetComponent<Button>().onClick.AddListener(() => method.Invoke(Target, arguments));
        }
    }

    /// <summary>
    /// A listener a scene stores with a toggle: calls Method of Target on a change of its value,
    /// with the value (a method taking a bool), with Argument (a method taking a string) or without
    /// arguments.
    /// </summary>
    public class PersistentValueCall : MonoBehaviour
    {
        public Component Target;
        public string Method;
        public string Argument;

        private void Awake()
        {
            var type = Target.GetType();
            var withValue = Argument == null ? type.GetMethod(Method, new[] { typeof(bool) }) : null;
            var method = withValue ?? type.GetMethod(Method, Argument != null ? new[] { typeof(string) } : Type.EmptyTypes);
            GetComponent<Toggle>().onValueChanged.AddListener(on => method.Invoke(Target, withValue != null ? new object[] { on } : Argument != null ? new object[] { Argument } : null));
        }
    }
}
