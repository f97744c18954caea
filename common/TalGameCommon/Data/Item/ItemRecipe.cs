using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ProtoBuf;

namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// A crafting recipe with variable parts. Each part is a stat (e.g. "health_max") the player
    /// sets with a slider from -1 to 1: raising it raises the stat and the resources it costs,
    /// lowering it does the opposite, and every part shifts the balance. The calculations take
    /// the slider positions by part name; a missing name (or null for all) counts as 0.
    /// </summary>
    [ProtoContract]
    public class ItemRecipe
    {
        /// <summary>
        /// One stat of the recipe that the player can vary.
        /// </summary>
        [ProtoContract]
        public class VariablePart
        {
            /// <summary>
            /// Name of the stat and of its slider, e.g. "health_max".
            /// </summary>
            [ProtoMember(1)]
            public string Name;

            /// <summary>
            /// The stat with the slider at 0.
            /// </summary>
            [ProtoMember(2)]
            public float BaseValue;

            /// <summary>
            /// How much the stat changes with the slider at 1 (and at -1, negated).
            /// </summary>
            [ProtoMember(3)]
            public float ValueRange;

            /// <summary>
            /// Id of the resource item definition the part costs.
            /// </summary>
            [ProtoMember(4)]
            public int CostsItemDefinitionId;

            /// <summary>
            /// Resources needed with the slider at 0.
            /// </summary>
            [ProtoMember(5)]
            public float BaseCosts;

            /// <summary>
            /// How many resources more (at 1) or fewer (at -1) the slider makes.
            /// </summary>
            [ProtoMember(6)]
            public float CostsRange;

            /// <summary>
            /// Balance the part takes up with the slider at 1; raising one stat has to be paid
            /// by lowering others.
            /// </summary>
            [ProtoMember(7), DefaultValue(1f)]
            public float BalanceWeight = 1f;
        }

        [ProtoMember(1)]
        public int Id;

        [ProtoMember(2)]
        public List<VariablePart> Parts;

        /// <summary>
        /// The part called name, or null.
        /// </summary>
        public VariablePart GetPart(string name)
        {
            return Parts != null ? Parts.FirstOrDefault(it => it != null && it.Name == name) : null;
        }

        /// <summary>
        /// The stat values the parts give at the slider positions, by part name.
        /// </summary>
        public Dictionary<string, float> CalculateValues(Dictionary<string, float> sliderValues)
        {
            var result = new Dictionary<string, float>();
            foreach (VariablePart part in EnumParts())
            {
                result[part.Name] = part.BaseValue + part.ValueRange * Slider(sliderValues, part.Name);
            }
            return result;
        }

        /// <summary>
        /// The resources needed at the slider positions: resource item definition id to a whole
        /// number (halves round up), never below 0. Parts costing the same resource add up.
        /// </summary>
        public Dictionary<int, int> CalculateCosts(Dictionary<string, float> sliderValues)
        {
            var sums = new Dictionary<int, float>();
            foreach (VariablePart part in EnumParts())
            {
                float sum;
                sums.TryGetValue(part.CostsItemDefinitionId, out sum);
                sums[part.CostsItemDefinitionId] = sum + part.BaseCosts + part.CostsRange * Slider(sliderValues, part.Name);
            }
            return sums.ToDictionary(it => it.Key, it => Math.Max(0, (int)Math.Round(it.Value, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// The balance at the slider positions: a is the sum over all parts (0 or less is a
        /// valid recipe), b the share of each part by name.
        /// </summary>
        public UKTuple<float, Dictionary<string, float>> CalculateBalancing(Dictionary<string, float> sliderValues)
        {
            var perPart = new Dictionary<string, float>();
            float total = 0f;
            foreach (VariablePart part in EnumParts())
            {
                float balance = part.BalanceWeight * Slider(sliderValues, part.Name);
                perPart[part.Name] = balance;
                total += balance;
            }
            return new UKTuple<float, Dictionary<string, float>>(total, perPart);
        }

        private IEnumerable<VariablePart> EnumParts()
        {
            return Parts != null ? Parts.Where(it => it != null && it.Name != null) : Enumerable.Empty<VariablePart>();
        }

        private static float Slider(Dictionary<string, float> sliderValues, string name)
        {
            float value = sliderValues.Get(name, 0f);
            return Math.Max(-1f, Math.Min(1f, value));
        }
    }
}
