using System.Collections.Generic;
using TalGameCommon.Data;
using TalGameCommon.Data.Item;

namespace TalGameCommon.Game.Helpers
{
    /// <summary>
    /// Rules for spending skill points at a skill trainer.
    /// </summary>
    public static class SkillPointsHelper
    {
        /// <summary>
        /// Item type of the items that make a container a skill trainer; their tier is the trainer
        /// level.
        /// </summary>
        public const string TrainerItemType = "trainer";

        /// <summary>
        /// The level of the trainer whose container holds these items (with their definitions): the
        /// highest tier among its trainer items, 0 when it has none. A skill can be trained up to
        /// this many points there.
        /// </summary>
        public static int GetTrainerLevelFromTrainer(IEnumerable<UKTuple<Item, ItemDefinition>> itemsWithDefinitions)
        {
            int level = 0;
            if (itemsWithDefinitions == null)
            {
                return level;
            }
            foreach (var it in itemsWithDefinitions)
            {
                var definition = it.b;
                if (it.a != null && definition != null && definition.Type == TrainerItemType && definition.Tier > level)
                {
                    level = definition.Tier;
                }
            }
            return level;
        }

        /// <summary>
        /// Whether a character with this armor and weapon can use a skill: weapon skills need their
        /// weapon type, armor skills their armor type, other skills fit everyone.
        /// </summary>
        public static bool IsSkillFamilyValidForCharacter(ArmorType armor, WeaponType weapon, SkillDefinition skill)
        {
            if (skill == null)
            {
                return false;
            }
            switch (skill.Family)
            {
                case SkillFamily.WEAPON:
                    return skill.FamilyWeapon == weapon;
                case SkillFamily.ARMOR:
                    return skill.FamilyArmor == armor;
                default:
                    return true;
            }
        }
    }
}
