using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The skills of a body: the slots of its skill bar, the skills it knows with their levels,
    /// and the limits its level sets.
    /// </summary>
    [ProtoContract]
    public class SkillBelt
    {
        /// <summary>
        /// The skill bar, one entry per slot.
        /// </summary>
        [ProtoMember(1)]
        public List<SkillCastStatus> Skills;

        /// <summary>
        /// Known skills: skill definition id to the level (skill points) learned.
        /// </summary>
        [ProtoMember(2)]
        public Dictionary<int, int> KnownSkillDefIdLevelMap;

        /// <summary>
        /// How many slots of the bar can be used.
        /// </summary>
        [ProtoMember(3)]
        public int MaxActiveSkillSlots;

        [ProtoMember(4)]
        public int MaxActiveWeaponSkillSlots;

        [ProtoMember(5)]
        public int MaxActiveArmorSkillSlots;

        /// <summary>
        /// How many skills can be known at once.
        /// </summary>
        [ProtoMember(6)]
        public int MaxNumberOfKnownSkills;

        /// <summary>
        /// The highest level a single skill can have.
        /// </summary>
        [ProtoMember(7)]
        public int MaxPerSkillLevels;

        /// <summary>
        /// How many levels can be spent over all skills.
        /// </summary>
        [ProtoMember(8)]
        public int MaxTotalSkillLevels;

        public int NumberOfKnownSkills
        {
            get { return KnownSkillDefIdLevelMap != null ? KnownSkillDefIdLevelMap.Count : 0; }
        }

        /// <summary>
        /// The level learned of the skill, or null when it is not known.
        /// </summary>
        public int? GetKnownSkillLevel(int skillDefinitionId)
        {
            int level;
            if (KnownSkillDefIdLevelMap != null && KnownSkillDefIdLevelMap.TryGetValue(skillDefinitionId, out level))
            {
                return level;
            }
            return null;
        }

        /// <summary>
        /// How many of the known skills are visible weapon skills of the weapon class.
        /// </summary>
        public int CountKnownSkillsOfWeaponFamily(WeaponType weapon, IEnumerable<SkillDefinition> definitions)
        {
            return CountKnown(definitions, it => it.Family == SkillFamily.WEAPON && it.FamilyWeapon == weapon);
        }

        /// <summary>
        /// How many of the known skills are visible armor skills of the armor class.
        /// </summary>
        public int CountKnownSkillsOfArmorFamily(ArmorType armor, IEnumerable<SkillDefinition> definitions)
        {
            return CountKnown(definitions, it => it.Family == SkillFamily.ARMOR && it.FamilyArmor == armor);
        }

        private int CountKnown(IEnumerable<SkillDefinition> definitions, Func<SkillDefinition, bool> predicate)
        {
            if (definitions == null || KnownSkillDefIdLevelMap == null)
            {
                return 0;
            }
            return definitions.Count(it => it != null && !it.IsHidden && predicate(it) && KnownSkillDefIdLevelMap.ContainsKey(it.Id));
        }
    }
}
