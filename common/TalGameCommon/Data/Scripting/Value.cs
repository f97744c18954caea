using System;
using System.Globalization;
using ProtoBuf;

namespace TalGameCommon.Data.Scripting
{
    /// <summary>
    /// A value of the game's scripts and data store: nothing, a boolean, an integer, a float or
    /// a string. The As... accessors read it as the type the caller needs, converting where that
    /// makes sense (a number is true when not 0, a string is parsed, nothing reads as false, 0 or
    /// an empty string).
    /// </summary>
    [ProtoContract]
    public class Value
    {
        public enum ValueType
        {
            Nil = 0,
            Boolean,
            Integer,
            Float,
            String,
        }

        [ProtoMember(1)]
        public ValueType Type;

        [ProtoMember(2)]
        public bool BooleanValue;

        [ProtoMember(3)]
        public long IntegerValue;

        [ProtoMember(4)]
        public double FloatValue;

        [ProtoMember(5)]
        public string StringValue;

        /// <summary>
        /// A boolean value.
        /// </summary>
        public static Value Boolean(bool b)
        {
            return new Value { Type = ValueType.Boolean, BooleanValue = b };
        }

        public bool AsBoolean()
        {
            switch (Type)
            {
                case ValueType.Boolean:
                    return BooleanValue;
                case ValueType.Integer:
                    return IntegerValue != 0;
                case ValueType.Float:
                    return FloatValue != 0.0;
                case ValueType.String:
                    bool b;
                    if (bool.TryParse(StringValue, out b))
                    {
                        return b;
                    }
                    double d;
                    return double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d != 0.0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The value as an int; floats are rounded to the nearest whole number.
        /// </summary>
        public int AsInteger()
        {
            switch (Type)
            {
                case ValueType.Boolean:
                    return BooleanValue ? 1 : 0;
                case ValueType.Integer:
                    return (int)IntegerValue;
                case ValueType.Float:
                    return (int)Math.Round(FloatValue);
                case ValueType.String:
                    double d;
                    return double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)Math.Round(d) : 0;
                default:
                    return 0;
            }
        }

        public float AsFloat()
        {
            switch (Type)
            {
                case ValueType.Boolean:
                    return BooleanValue ? 1f : 0f;
                case ValueType.Integer:
                    return IntegerValue;
                case ValueType.Float:
                    return (float)FloatValue;
                case ValueType.String:
                    float f;
                    return float.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
                default:
                    return 0f;
            }
        }

        public string AsString()
        {
            switch (Type)
            {
                case ValueType.Boolean:
                    return BooleanValue ? "true" : "false";
                case ValueType.Integer:
                    return IntegerValue.ToString(CultureInfo.InvariantCulture);
                case ValueType.Float:
                    return FloatValue.ToString(CultureInfo.InvariantCulture);
                case ValueType.String:
                    return StringValue ?? "";
                default:
                    return "";
            }
        }

        public override string ToString()
        {
            return AsString();
        }
    }
}
