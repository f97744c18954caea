namespace TalGameCommon.Data
{
    /// <summary>
    /// Which characters can learn a skill: everybody (GLOBAL), or those with the skill's weapon
    /// class (WEAPON) or armor class (ARMOR). TypeWeapon and TypeArmor are other names of the
    /// same values.
    /// </summary>
    public enum SkillFamily
    {
        GLOBAL = 0,
        WEAPON = 1,
        ARMOR = 2,
        TypeWeapon = WEAPON,
        TypeArmor = ARMOR,
    }
}
