namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// What a container is for; the client picks the window layout by it.
    /// </summary>
    public enum ItemContainerType
    {
        /// <summary>A plain container (a chest, a corpse, the inventory).</summary>
        Default = 0,
        Equipment,
        SkillLoadout,
        Construction,
        Siege,
    }
}
