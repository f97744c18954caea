namespace TalGameCommon.Data
{
    /// <summary>
    /// The rank a character has earned, shown on its name plate.
    /// </summary>
    public static class ACRank
    {
        /// <summary>
        /// Ranks from the lowest (C) to the highest (APlusPlus).
        /// </summary>
        public enum RankType
        {
            C,
            B,
            A,
            APlus,
            APlusPlus,
        }
    }
}
