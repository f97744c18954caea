// Part of the game-server stand-in (not the game's server): the data admin's tree, read and
// written by the DataAdminGetValueRequest, DataAdminSetValueRequest and
// DataAdminGetChildNamesRequest operations (the path under ParameterKey.DataPath). The tree is the
// world's own in-memory data: "/EntityWorld/Entities/Entity{id}" is the body or static (a placed
// workbench, construction site or siege tent) of that entity, and below it each public field and
// property, list item ("[i]") and dictionary entry by its key. A node's value is the text of a
// number, text, flag or enum and null for anything else; only those can be set (not inside a value
// such as a Vec2, nor a property without a setter), and setting a value of a body sends the changed
// body to the players in the world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Admin;

namespace Server
{
    public static class DataAdmin
    {
        private const string EntityPrefix = "Entity{";

        /// <summary>
        /// Answers the operation: null when done (answer holds the value or the children), else why
        /// it is refused.
        /// </summary>
        public static string Answer(GameServer server, OperationCode op, Dictionary<byte, object> request, out Dictionary<byte, object> answer)
        {
            answer = new Dictionary<byte, object>();
            object path;
            request.TryGetValue((byte)ParameterKey.DataPath, out path);
            var names = (path as string ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Body body;
            var node = Find(server.World, names, out body);
            if (node == null)
            {
                return "no such path " + path;
            }
            switch (op)
            {
                case OperationCode.DataAdminGetValueRequest:
                    // a node without a value answers without one
                    if (ValueOf(node.Value) != null)
                    {
                        answer[(byte)ParameterKey.DataValue] = ValueOf(node.Value);
                    }
                    return null;
                case OperationCode.DataAdminGetChildNamesRequest:
                    string parent = names.Length == 0 ? "" : "/" + string.Join("/", names);
                    var childs = new DataAdminChilds { Entries = Children(server.World, names, node.Value).Select(name => new DataAdminChilds.Entry { Name = name, Path = parent + "/" + name }).ToList() };
                    answer[(byte)ParameterKey.Buffer] = Data.Serialize(childs);
                    return null;
                default:
                    object value;
                    request.TryGetValue((byte)ParameterKey.DataValue, out value);
                    string refusal = node.Set(value as string);
                    if (refusal == null && body != null)
                    {
                        byte[] encoded = Data.Serialize(body);
                        foreach (var peer in server.PeersInGame())
                        {
                            peer.SendEvent(EventCode.UpdateBody, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, encoded } });
                        }
                    }
                    return refusal;
            }
        }

        /// <summary>
        /// A node of the tree: its value and how to set it (null for the fixed upper levels).
        /// </summary>
        private class Node
        {
            public object Value;
            public Func<string, string> Set = text => "not a value";
        }

        /// <summary>
        /// The node at the path, with the body it lies in (null above the bodies); null for no
        /// such node.
        /// </summary>
        private static Node Find(World world, string[] names, out Body body)
        {
            body = null;
            if (names.Length < 3)
            {
                string[] fixedPath = { "EntityWorld", "Entities" };
                return names.Where((name, i) => name != fixedPath[i]).Any() ? null : new Node();
            }
            if (names[0] != "EntityWorld" || names[1] != "Entities" || !names[2].StartsWith(EntityPrefix) || !names[2].EndsWith("}"))
            {
                return null;
            }
            int id;
            if (!int.TryParse(names[2].Substring(EntityPrefix.Length, names[2].Length - EntityPrefix.Length - 1), out id))
            {
                return null;
            }
            body = world.Bodies().FirstOrDefault(it => it.Id == id);
            var usable = body == null ? world.Items.FindUsable(id) : null;
            var node = new Node { Value = body ?? (object)(usable != null ? usable.Static : null) };
            for (int i = 3; i < names.Length && node != null && node.Value != null; i++)
            {
                node = Child(node.Value, names[i]);
            }
            return node != null && node.Value != null ? node : null;
        }

        private static IEnumerable<string> Children(World world, string[] names, object value)
        {
            if (names.Length == 0)
            {
                return new[] { "EntityWorld" };
            }
            if (names.Length == 1)
            {
                return new[] { "Entities" };
            }
            if (names.Length == 2)
            {
                return world.Bodies().Select(it => it.Id).Concat(world.Items.Statics().Select(it => it.Id)).OrderBy(id => id).Select(id => EntityPrefix + id + "}");
            }
            if (IsLeaf(value))
            {
                return new string[0];
            }
            var list = value as IList;
            if (list != null)
            {
                return Enumerable.Range(0, list.Count).Select(i => "[" + i + "]");
            }
            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                return dictionary.Keys.Cast<object>().Select(key => Convert.ToString(key, CultureInfo.InvariantCulture));
            }
            return Members(value).Where(m => m.GetValue(value) != null).Select(m => m.Name);
        }

        private static Node Child(object value, string name)
        {
            var list = value as IList;
            int index;
            if (list != null)
            {
                if (!name.StartsWith("[") || !name.EndsWith("]") || !int.TryParse(name.Substring(1, name.Length - 2), out index) || index < 0 || index >= list.Count)
                {
                    return null;
                }
                return new Node { Value = list[index], Set = text => SetIn(list[index], text, v => list[index] = v) };
            }
            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                var key = dictionary.Keys.Cast<object>().FirstOrDefault(k => Convert.ToString(k, CultureInfo.InvariantCulture) == name);
                return key == null ? null : new Node { Value = dictionary[key], Set = text => SetIn(dictionary[key], text, v => dictionary[key] = v) };
            }
            var field = Members(value).FirstOrDefault(m => m.Name == name);
            if (field == null)
            {
                return null;
            }
            // a member of a value (a Vec2) is a copy's, and a property without a setter is read
            // only: both are shown, not set
            if (value.GetType().IsValueType || !field.CanWrite)
            {
                return new Node { Value = field.GetValue(value) };
            }
            return new Node { Value = field.GetValue(value), Set = text => SetIn(field.GetValue(value), text, v => field.SetValue(value, v)) };
        }

        /// <summary>
        /// Sets a number, text, flag or enum from its text, as the same type as the old value.
        /// </summary>
        private static string SetIn(object old, string text, Action<object> set)
        {
            if (!IsLeaf(old))
            {
                return "not a value";
            }
            try
            {
                var type = old.GetType();
                set(type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
                return null;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                return string.Format("'{0}' is no {1}", text, old.GetType().Name);
            }
        }

        private static bool IsLeaf(object value)
        {
            return value is string || value is bool || value is Enum || (value != null && value.GetType().IsPrimitive);
        }

        private static string ValueOf(object value)
        {
            return IsLeaf(value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// The public fields and readable properties (without index) of the value.
        /// </summary>
        private static IEnumerable<Member> Members(object value)
        {
            var type = value.GetType();
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public).Select(f => new Member { Name = f.Name, GetValue = f.GetValue, SetValue = f.SetValue, CanWrite = true })
                .Concat(type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                    .Select(p => new Member { Name = p.Name, GetValue = p.GetValue, SetValue = p.SetValue, CanWrite = p.CanWrite }));
        }

        private class Member
        {
            public string Name;
            public Func<object, object> GetValue;
            public Action<object, object> SetValue;
            public bool CanWrite;
        }
    }
}
