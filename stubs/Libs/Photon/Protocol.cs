// Stand-in for the Photon client SDK's wire protocol, not a copy of it: a small binary protocol
// over TCP, spoken by the PhotonPeer stand-in (stubs/Libs/Photon) and the game-server stand-in
// (stubs/Server/Server.csproj compiles this same file).
//
// A frame is: int32 length of the rest (little-endian), one MessageType byte, the body.
// Bodies:
//   Init              string application name (client -> server, first frame)
//   InitResponse      (empty; server -> client, the connection is accepted)
//   Operation         byte operation code, parameters
//   OperationResponse byte operation code, int16 return code, string debug message, parameters
//   Event             byte event code, parameters
//   Ping              int32 client time in ms
//   Pong              int32 client time echoed, int32 server time in ms
//   Disconnect        byte DisconnectReason (either side, before it closes the connection)
// Parameters are a dictionary of byte keys to values (see WriteValue). A value is its type
// descriptor followed by its data: 0 null, 'b' byte, 'o' bool, 'k' short, 'i' int, 'l' long,
// 'f' float, 'd' double, 's' string (int32 byte count, -1 for null, UTF-8), 'x' byte[],
// 'y' array (element descriptor, int32 count, elements), 'D' dictionary (key descriptor, value
// descriptor, int32 count or -1 for null, entries), '*' object (as element or value descriptor:
// each item carries its own descriptor). Enums travel as their underlying integer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExitGames.Client.Photon
{
    internal enum MessageType : byte
    {
        Init = 1,
        InitResponse = 2,
        Operation = 3,
        OperationResponse = 4,
        Event = 5,
        Ping = 6,
        Pong = 7,
        Disconnect = 8,
    }

    /// <summary>
    /// Why a side closes the connection, sent in a Disconnect frame.
    /// </summary>
    internal enum DisconnectReason : byte
    {
        ClientDisconnect = 0,
        ServerDisconnect = 1,
        ServerUserLimit = 2,
        ServerLogic = 3,
    }

    internal static class Protocol
    {
        /// <summary>
        /// Frames above this size are refused as corrupt.
        /// </summary>
        public const int MaxFrameLength = 64 * 1024 * 1024;

        public static byte[] Frame(MessageType type, Action<BinaryWriter> writeBody)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(0);
                writer.Write((byte)type);
                if (writeBody != null)
                {
                    writeBody(writer);
                }
                writer.Flush();
                byte[] frame = stream.ToArray();
                int length = frame.Length - 4;
                frame[0] = (byte)length;
                frame[1] = (byte)(length >> 8);
                frame[2] = (byte)(length >> 16);
                frame[3] = (byte)(length >> 24);
                return frame;
            }
        }

        /// <summary>
        /// Reads one frame. False at the end of the stream (the other side closed it).
        /// </summary>
        public static bool ReadFrame(Stream stream, out MessageType type, out BinaryReader body)
        {
            type = 0;
            body = null;
            var head = new byte[4];
            if (!ReadExactly(stream, head, 4))
            {
                return false;
            }
            int length = head[0] | (head[1] << 8) | (head[2] << 16) | (head[3] << 24);
            if (length < 1 || length > MaxFrameLength)
            {
                throw new InvalidDataException("invalid frame length " + length);
            }
            var data = new byte[length];
            if (!ReadExactly(stream, data, length))
            {
                return false;
            }
            type = (MessageType)data[0];
            body = new BinaryReader(new MemoryStream(data, 1, length - 1), Encoding.UTF8);
            return true;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        public static void WriteParameters(BinaryWriter writer, Dictionary<byte, object> parameters)
        {
            WriteData(writer, typeof(Dictionary<byte, object>), parameters);
        }

        public static Dictionary<byte, object> ReadParameters(BinaryReader reader)
        {
            return (Dictionary<byte, object>)ReadData(reader, typeof(Dictionary<byte, object>));
        }

        public static void WriteString(BinaryWriter writer, string value)
        {
            WriteData(writer, typeof(string), value);
        }

        public static string ReadString(BinaryReader reader)
        {
            return (string)ReadData(reader, typeof(string));
        }

        /// <summary>
        /// Writes a value with its type descriptor.
        /// </summary>
        public static void WriteValue(BinaryWriter writer, object value)
        {
            if (value == null)
            {
                writer.Write((byte)0);
                return;
            }
            Type type = Normalize(value.GetType());
            WriteType(writer, type);
            WriteData(writer, type, value);
        }

        public static object ReadValue(BinaryReader reader)
        {
            Type type = ReadType(reader);
            return type == null ? null : ReadData(reader, type);
        }

        /// <summary>
        /// Enums are sent as their underlying integer type; the receiver's unboxing cast to the
        /// enum accepts that.
        /// </summary>
        private static Type Normalize(Type type)
        {
            return type.IsEnum ? Enum.GetUnderlyingType(type) : type;
        }

        private static void WriteType(BinaryWriter writer, Type type)
        {
            if (type == typeof(object)) { writer.Write((byte)'*'); return; }
            if (type == typeof(byte)) { writer.Write((byte)'b'); return; }
            if (type == typeof(bool)) { writer.Write((byte)'o'); return; }
            if (type == typeof(short)) { writer.Write((byte)'k'); return; }
            if (type == typeof(int)) { writer.Write((byte)'i'); return; }
            if (type == typeof(long)) { writer.Write((byte)'l'); return; }
            if (type == typeof(float)) { writer.Write((byte)'f'); return; }
            if (type == typeof(double)) { writer.Write((byte)'d'); return; }
            if (type == typeof(string)) { writer.Write((byte)'s'); return; }
            if (type == typeof(byte[])) { writer.Write((byte)'x'); return; }
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                writer.Write((byte)'y');
                WriteType(writer, Normalize(type.GetElementType()));
                return;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                writer.Write((byte)'D');
                Type[] arguments = type.GetGenericArguments();
                WriteType(writer, Normalize(arguments[0]));
                WriteType(writer, Normalize(arguments[1]));
                return;
            }
            throw new NotSupportedException("the protocol can't carry a " + type);
        }

        private static Type ReadType(BinaryReader reader)
        {
            byte code = reader.ReadByte();
            switch ((char)code)
            {
                case '\0': return null;
                case '*': return typeof(object);
                case 'b': return typeof(byte);
                case 'o': return typeof(bool);
                case 'k': return typeof(short);
                case 'i': return typeof(int);
                case 'l': return typeof(long);
                case 'f': return typeof(float);
                case 'd': return typeof(double);
                case 's': return typeof(string);
                case 'x': return typeof(byte[]);
                case 'y': return ReadType(reader).MakeArrayType();
                case 'D':
                    Type key = ReadType(reader);
                    Type value = ReadType(reader);
                    return typeof(Dictionary<,>).MakeGenericType(key, value);
                default:
                    throw new InvalidDataException("unknown type code " + code);
            }
        }

        private static void WriteData(BinaryWriter writer, Type type, object value)
        {
            if (type == typeof(object)) { WriteValue(writer, value); return; }
            if (value != null && value.GetType().IsEnum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            }
            if (type == typeof(byte)) { writer.Write((byte)value); return; }
            if (type == typeof(bool)) { writer.Write((bool)value); return; }
            if (type == typeof(short)) { writer.Write((short)value); return; }
            if (type == typeof(int)) { writer.Write((int)value); return; }
            if (type == typeof(long)) { writer.Write((long)value); return; }
            if (type == typeof(float)) { writer.Write((float)value); return; }
            if (type == typeof(double)) { writer.Write((double)value); return; }
            if (type == typeof(string))
            {
                if (value == null)
                {
                    writer.Write(-1);
                    return;
                }
                byte[] bytes = Encoding.UTF8.GetBytes((string)value);
                writer.Write(bytes.Length);
                writer.Write(bytes);
                return;
            }
            if (type == typeof(byte[]))
            {
                var bytes = (byte[])value;
                writer.Write(bytes == null ? -1 : bytes.Length);
                if (bytes != null)
                {
                    writer.Write(bytes);
                }
                return;
            }
            if (type.IsArray)
            {
                var array = (Array)value;
                writer.Write(array == null ? -1 : array.Length);
                if (array != null)
                {
                    Type elementType = Normalize(type.GetElementType());
                    foreach (object element in array)
                    {
                        WriteData(writer, elementType, element);
                    }
                }
                return;
            }
            // a dictionary
            var dictionary = (IDictionary)value;
            writer.Write(dictionary == null ? -1 : dictionary.Count);
            if (dictionary != null)
            {
                Type[] arguments = type.GetGenericArguments();
                Type keyType = Normalize(arguments[0]);
                Type valueType = Normalize(arguments[1]);
                foreach (DictionaryEntry entry in dictionary)
                {
                    WriteData(writer, keyType, entry.Key);
                    WriteData(writer, valueType, entry.Value);
                }
            }
        }

        private static object ReadData(BinaryReader reader, Type type)
        {
            if (type == typeof(object)) return ReadValue(reader);
            if (type == typeof(byte)) return reader.ReadByte();
            if (type == typeof(bool)) return reader.ReadBoolean();
            if (type == typeof(short)) return reader.ReadInt16();
            if (type == typeof(int)) return reader.ReadInt32();
            if (type == typeof(long)) return reader.ReadInt64();
            if (type == typeof(float)) return reader.ReadSingle();
            if (type == typeof(double)) return reader.ReadDouble();
            if (type == typeof(string))
            {
                int length = reader.ReadInt32();
                return length < 0 ? null : Encoding.UTF8.GetString(reader.ReadBytes(length));
            }
            if (type == typeof(byte[]))
            {
                int length = reader.ReadInt32();
                return length < 0 ? null : reader.ReadBytes(length);
            }
            if (type.IsArray)
            {
                int count = reader.ReadInt32();
                if (count < 0)
                {
                    return null;
                }
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, count);
                for (int i = 0; i < count; i++)
                {
                    array.SetValue(ReadData(reader, elementType), i);
                }
                return array;
            }
            int entries = reader.ReadInt32();
            if (entries < 0)
            {
                return null;
            }
            var dictionary = (IDictionary)Activator.CreateInstance(type);
            Type[] arguments = type.GetGenericArguments();
            for (int i = 0; i < entries; i++)
            {
                object key = ReadData(reader, arguments[0]);
                dictionary[key] = ReadData(reader, arguments[1]);
            }
            return dictionary;
        }
    }
}
