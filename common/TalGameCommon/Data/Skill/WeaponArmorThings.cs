using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace TalGameCommon.Data.Skill
{
    /// <summary>
    /// What it costs to take up a weapon or armor class: the items (by readable id) to pay when
    /// a skill bar is set up for a class the character does not wear.
    /// </summary>
    [ProtoContract]
    public class WeaponArmorThings
    {
        [ProtoContract]
        public class WeaponCosts
        {
            [ProtoMember(1)]
            public WeaponType Weapon;

            /// <summary>
            /// Item readable id to the number needed.
            /// </summary>
            [ProtoMember(2)]
            public Dictionary<string, int> Costs;
        }

        [ProtoContract]
        public class ArmorCosts
        {
            [ProtoMember(1)]
            public ArmorType Armor;

            /// <summary>
            /// Item readable id to the number needed.
            /// </summary>
            [ProtoMember(2)]
            public Dictionary<string, int> Costs;
        }

        [ProtoMember(1)]
        public List<WeaponCosts> Weapons;

        [ProtoMember(2)]
        public List<ArmorCosts> Armors;

        /// <summary>
        /// The costs of switching to the weapon class, or null when there are none.
        /// </summary>
        public Dictionary<string, int> FindCosts(WeaponType weapon)
        {
            WeaponCosts entry = Weapons != null ? Weapons.FirstOrDefault(it => it != null && it.Weapon == weapon) : null;
            return entry != null ? entry.Costs : null;
        }

        /// <summary>
        /// The costs of switching to the armor class, or null when there are none.
        /// </summary>
        public Dictionary<string, int> FindCosts(ArmorType armor)
        {
            ArmorCosts entry = Armors != null ? Armors.FirstOrDefault(it => it != null && it.Armor == armor) : null;
            return entry != null ? entry.Costs : null;
        }
    }
}
