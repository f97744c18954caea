using ProtoBuf;
using TalGameCommon.Data.Item;
using TalGameCommon.Data.Opportunities;
using TalGameCommon.Data.Skill;

namespace TalGameCommon.Data
{
    /// <summary>
    /// All balancing data of the game in one message: the numbers, the skill, item and recipe
    /// definitions and the tables derived from them.
    /// </summary>
    [ProtoContract]
    public class StaticBalancingContainer
    {
        [ProtoMember(1)]
        public Balancing Balancing;

        [ProtoMember(2)]
        public SkillDefinitions SkillDefinitions;

        [ProtoMember(3)]
        public ItemDefinitions ItemDefinitions;

        [ProtoMember(4)]
        public ItemRecipes ItemRecipes;

        [ProtoMember(5)]
        public EmptyCharacterStats EmptyCharacterStats;

        [ProtoMember(6)]
        public OpportunityDefinitions OpportunityDefinitions;

        [ProtoMember(7)]
        public WeaponArmorThings WeaponArmorThings;

        /// <summary>
        /// Texts that replace the client's translations, if any.
        /// </summary>
        [ProtoMember(8)]
        public Translations Translations;
    }
}
