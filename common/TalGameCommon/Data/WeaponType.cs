namespace TalGameCommon.Data
{
    /// <summary>
    /// The weapon classes a character can wield; weapon skills belong to one of them.
    /// </summary>
    public enum WeaponType
    {
        bow,
        scythe,
        staff,
        totem,
    }
}
