using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace TalGameCommon.Data.Skill
{
    /// <summary>
    /// The skill bar layouts the player built, one per pair of weapon and armor class, kept in
    /// the player's general storage so switching classes restores the bar used with them.
    /// </summary>
    [ProtoContract]
    public class StoredSkillBarSetups
    {
        /// <summary>
        /// The layout of one weapon and armor pair.
        /// </summary>
        [ProtoContract]
        public class Entry
        {
            [ProtoMember(1)]
            public WeaponType Weapon;

            [ProtoMember(2)]
            public ArmorType Armor;

            /// <summary>
            /// Skill definition id per slot, 0 for an empty slot.
            /// </summary>
            [ProtoMember(3)]
            public List<int> SkillDefinitionIdSlots = new List<int>();
        }

        [ProtoMember(1)]
        public List<Entry> Entries = new List<Entry>();

        /// <summary>
        /// The stored slots for the pair, or null when none are stored.
        /// </summary>
        public List<int> GetSkillDefinitionIdSlots(WeaponType weapon, ArmorType armor)
        {
            Entry entry = Find(weapon, armor);
            return entry != null ? entry.SkillDefinitionIdSlots : null;
        }

        /// <summary>
        /// Stores a copy of slots for the pair, replacing what was stored for it.
        /// </summary>
        public void SetSkillDefinitionIdSlots(WeaponType weapon, ArmorType armor, List<int> slots)
        {
            Entry entry = Find(weapon, armor);
            if (entry == null)
            {
                entry = new Entry { Weapon = weapon, Armor = armor };
                Entries.Add(entry);
            }
            entry.SkillDefinitionIdSlots = slots != null ? new List<int>(slots) : new List<int>();
        }

        private Entry Find(WeaponType weapon, ArmorType armor)
        {
            if (Entries == null)
            {
                Entries = new List<Entry>();
            }
            return Entries.FirstOrDefault(it => it != null && it.Weapon == weapon && it.Armor == armor);
        }
    }
}
