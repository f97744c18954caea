namespace TalGameCommon.Data.Skill
{
    /// <summary>
    /// Rules about which skills fit which character classes.
    /// </summary>
    public static class SkillHelpers
    {
        /// <summary>
        /// Whether definition is a skill of family that fits the weapon and armor classes:
        /// weapon skills must be of the weapon's class, armor skills of the armor's class, and
        /// global skills always fit.
        /// </summary>
        public static bool IsMatchingFamily(SkillFamily family, WeaponType weapon, ArmorType armor, SkillDefinition definition)
        {
            if (definition == null || definition.Family != family)
            {
                return false;
            }
            switch (family)
            {
                case SkillFamily.WEAPON:
                    return definition.FamilyWeapon == weapon;
                case SkillFamily.ARMOR:
                    return definition.FamilyArmor == armor;
                default:
                    return true;
            }
        }
    }
}
