using System;
using System.Collections.Generic;
using System.Linq;

namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// Respect points a clan earns by donating items. Items count by donation group (e.g.
    /// "wood", "weapons"); each group has a base value per item, and the more a group has
    /// received already, the less each further item of it is worth.
    /// </summary>
    public static class ACRespectClanDonation
    {
        /// <summary>
        /// Points per item of a group: weight times the group's base value, divided by
        /// 1 + (already donated + donating now) / base value. So the first items are worth the
        /// base value, and once the group received as many items as its base value an item is
        /// worth half. A base value of 0 or less gives 0.
        /// </summary>
        public static float CalculateDonationPointsMultiplierFromGroup(float groupBaseValue, float alreadyDonated, float donatingNow, float weight)
        {
            if (groupBaseValue <= 0f)
            {
                return 0f;
            }
            float donated = Math.Max(0f, alreadyDonated + donatingNow);
            return weight * groupBaseValue / (1f + donated / groupBaseValue);
        }

        /// <summary>
        /// Points for donating items, and what each group has received afterwards (a and b).
        /// An item belongs to the first of groupNames that equals its definition's readable id,
        /// its type, or its type with an "s" (e.g. "weapon" to "weapons"); items of no group are
        /// worth nothing. A stack is counted in chunks of stackChunk items (all at once for 0 or
        /// less), and the group's worth per item is worked out anew before each chunk.
        /// </summary>
        public static UKTuple<float, Dictionary<string, float>> CalcualteDonationPointsForManyItems(
            List<UKTuple<Item, ItemDefinition>> items,
            List<string> groupNames,
            Dictionary<string, float> alreadyDonated,
            Dictionary<string, float> groupBaseValues,
            int stackChunk)
        {
            var donated = alreadyDonated != null ? new Dictionary<string, float>(alreadyDonated) : new Dictionary<string, float>();
            float points = 0f;
            if (items == null || groupNames == null)
            {
                return new UKTuple<float, Dictionary<string, float>>(points, donated);
            }

            foreach (UKTuple<Item, ItemDefinition> it in items)
            {
                string group = FindGroup(it.b, groupNames);
                if (group == null || it.a == null)
                {
                    continue;
                }
                float baseValue = groupBaseValues.Get(group, 0f);
                int left = Math.Max(1, it.a.Stacks);
                while (left > 0)
                {
                    int chunk = stackChunk > 0 ? Math.Min(stackChunk, left) : left;
                    float before = donated.Get(group, 0f);
                    points += chunk * CalculateDonationPointsMultiplierFromGroup(baseValue, before, 0f, 1f);
                    donated[group] = before + chunk;
                    left -= chunk;
                }
            }
            return new UKTuple<float, Dictionary<string, float>>(points, donated);
        }

        private static string FindGroup(ItemDefinition definition, List<string> groupNames)
        {
            if (definition == null)
            {
                return null;
            }
            return groupNames.FirstOrDefault(it => it != null && (it == definition.IniFileId || it == definition.Type || it == definition.Type + "s"));
        }
    }
}
