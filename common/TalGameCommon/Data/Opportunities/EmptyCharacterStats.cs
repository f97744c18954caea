using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TalGameCommon.Data.Item;

namespace TalGameCommon.Data.Opportunities
{
    /// <summary>
    /// The stats a character has with an uncrafted item of each weapon and armor class; crafted
    /// items are shown as differences from these.
    /// </summary>
    [ProtoContract]
    public class EmptyCharacterStats
    {
        [ProtoContract]
        public class WeaponStats
        {
            [ProtoMember(1)]
            public WeaponType Weapon;

            [ProtoMember(2)]
            public CharacterStatsChanges Stats;
        }

        [ProtoContract]
        public class ArmorStats
        {
            [ProtoMember(1)]
            public ArmorType Armor;

            [ProtoMember(2)]
            public CharacterStatsChanges Stats;
        }

        [ProtoMember(1)]
        public List<WeaponStats> Weapons;

        [ProtoMember(2)]
        public List<ArmorStats> Armors;

        /// <summary>
        /// The stats for the weapon class, or null.
        /// </summary>
        public CharacterStatsChanges FindByWeapon(WeaponType weapon)
        {
            WeaponStats entry = Weapons != null ? Weapons.FirstOrDefault(it => it != null && it.Weapon == weapon) : null;
            return entry != null ? entry.Stats : null;
        }

        /// <summary>
        /// The stats for the armor class, or null.
        /// </summary>
        public CharacterStatsChanges FindByArmor(ArmorType armor)
        {
            ArmorStats entry = Armors != null ? Armors.FirstOrDefault(it => it != null && it.Armor == armor) : null;
            return entry != null ? entry.Stats : null;
        }
    }
}
