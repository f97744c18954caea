using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The armor a body wears: the asset name of its look and its class.
    /// </summary>
    [ProtoContract]
    public class Armor
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public ArmorType Type;

        /// <summary>
        /// Names of the armor's mesh parts to show; null or empty for all of them.
        /// </summary>
        [ProtoMember(3)]
        public List<string> Parts;

        /// <summary>
        /// Equal when name, class and parts are equal, so a body's equipment can be compared across
        /// updates.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Armor;
            return other != null && other.Name == Name && other.Type == Type
                && (other.Parts ?? new List<string>()).SequenceEqual(Parts ?? new List<string>());
        }

        public override int GetHashCode()
        {
            return (Name != null ? Name.GetHashCode() : 0) ^ (int)Type;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, Type);
        }
    }
}
