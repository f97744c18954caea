namespace TalGameCommon.Data.Core
{
    /// <summary>
    /// What a cell of the static collision grid belongs to; collision queries name the tag they
    /// collide with.
    /// </summary>
    public enum GridTags
    {
        Terrain = 1,
    }
}
