namespace TalGameCommon.Data
{
    /// <summary>
    /// The armor classes a character can wear; armor skills belong to one of them.
    /// </summary>
    public enum ArmorType
    {
        cloth,
        leather,
        robe,
        splint,
    }
}
