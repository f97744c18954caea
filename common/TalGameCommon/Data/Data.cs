using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ProtoBuf;
using ProtoBuf.Meta;

namespace TalGameCommon.Data
{
    /// <summary>
    /// Turns the shared data classes into bytes and back with protobuf-net: what the game server
    /// sends in its operation and event parameters, and what the client keeps in its storage
    /// (maps, settings).
    ///
    /// Classes marked [ProtoContract] are used as they are. A class that marks its members with
    /// [ProtoMember] but lacks [ProtoContract] (some client settings classes do) is registered
    /// with those members on first use, so it is serialized the same way.
    ///
    /// Both methods are extension methods too: bytes.Deserialize&lt;T&gt;(), obj.Serialize().
    /// </summary>
    public static class Data
    {
        private static readonly RuntimeTypeModel model = CreateModel();
        private static readonly HashSet<Type> preparedTypes = new HashSet<Type>();
        private static readonly object modelLock = new object();

        private static RuntimeTypeModel CreateModel()
        {
            var m = RuntimeTypeModel.Create("TalGameCommon.Data");
            m.AutoAddMissingTypes = true;
            return m;
        }

        /// <summary>
        /// The protobuf bytes of obj. A null obj gives an empty array.
        /// </summary>
        public static byte[] Serialize<T>(this T obj)
        {
            Prepare(typeof(T));
            using (var stream = new MemoryStream())
            {
                if (obj != null)
                {
                    model.Serialize(stream, obj);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads an object of type T from the protobuf bytes data. Empty data gives an object
        /// with all members at their defaults (an empty collection for collection types).
        /// </summary>
        public static T Deserialize<T>(this byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            Prepare(typeof(T));
            using (var stream = new MemoryStream(data))
            {
                return (T)model.Deserialize(stream, null, typeof(T));
            }
        }

        /// <summary>
        /// Registers type, and the types its members and elements use, when they carry
        /// [ProtoMember] members without [ProtoContract].
        /// </summary>
        private static void Prepare(Type type)
        {
            lock (modelLock)
            {
                PrepareLocked(type);
            }
        }

        private static void PrepareLocked(Type type)
        {
            if (type == null || type.IsPrimitive || type == typeof(string) || type.IsEnum || !preparedTypes.Add(type))
            {
                return;
            }

            if (type.IsArray)
            {
                PrepareLocked(type.GetElementType());
                return;
            }
            if (type.IsGenericType)
            {
                foreach (Type argument in type.GetGenericArguments())
                {
                    PrepareLocked(argument);
                }
                if (typeof(IEnumerable).IsAssignableFrom(type) || Nullable.GetUnderlyingType(type) != null)
                {
                    return;
                }
            }

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var members = type.GetFields(flags).Cast<MemberInfo>()
                .Concat(type.GetProperties(flags).Cast<MemberInfo>())
                .Select(it => new { Member = it, Attribute = it.GetCustomAttribute<ProtoMemberAttribute>() })
                .Where(it => it.Attribute != null)
                .ToList();
            if (members.Count == 0)
            {
                return;
            }

            if (!type.IsDefined(typeof(ProtoContractAttribute), false))
            {
                MetaType metaType = model.Add(type, false);
                foreach (var it in members.OrderBy(it => it.Attribute.Tag))
                {
                    metaType.Add(it.Attribute.Tag, it.Member.Name);
                    ValueMember valueMember = metaType[it.Attribute.Tag];
                    valueMember.OverwriteList = it.Attribute.OverwriteList;
                    valueMember.IsRequired = it.Attribute.IsRequired;
                    valueMember.DataFormat = it.Attribute.DataFormat;
                }
            }

            foreach (var it in members)
            {
                var field = it.Member as FieldInfo;
                PrepareLocked(field != null ? field.FieldType : ((PropertyInfo)it.Member).PropertyType);
            }
        }
    }
}
