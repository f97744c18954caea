using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The weapon a body wields: the asset name of its look and its class.
    /// </summary>
    [ProtoContract]
    public class Weapon
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public WeaponType Type;

        /// <summary>
        /// Equal when name and class are equal, so a body's equipment can be compared across
        /// updates.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Weapon;
            return other != null && other.Name == Name && other.Type == Type;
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
