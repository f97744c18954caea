using System;
using System.Collections.Generic;

namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// Item rules of the game that the client shows in advance.
    /// </summary>
    public static class ASItems
    {
        /// <summary>
        /// Chance (0 to 1) that an equipped item of the tier is lost at the koCount-th knockout
        /// of the day: the balancing's chance for that knockout times its factor for the tier.
        /// </summary>
        public static float DeequipProbability(Balancing balancing, int tier, int koCount)
        {
            if (balancing == null || koCount <= 0)
            {
                return 0f;
            }
            float probability = Pick(balancing.DeequipProbabilityByKoCount, koCount - 1, 0f);
            float factor = Pick(balancing.DeequipProbabilityFactorByTier, tier, 1f);
            return Math.Max(0f, Math.Min(1f, probability * factor));
        }

        private static float Pick(List<float> list, int index, float empty)
        {
            if (list == null || list.Count == 0)
            {
                return empty;
            }
            return list[Math.Max(0, Math.Min(index, list.Count - 1))];
        }
    }
}
