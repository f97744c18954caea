using ProtoBuf;

namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// One item (or stack of items) in a container: its definition, the stack size and the
    /// values that make this item differ from others of the same definition.
    /// </summary>
    [ProtoContract]
    public class Item
    {
        [ProtoMember(1)]
        public int Id;

        /// <summary>
        /// Id of its <see cref="ItemDefinition"/>.
        /// </summary>
        [ProtoMember(2)]
        public int DefinitionId;

        /// <summary>
        /// Number of items in the stack.
        /// </summary>
        [ProtoMember(3)]
        public int Stacks;

        [ProtoMember(4)]
        public int Level;

        /// <summary>
        /// Name of the character who made the item.
        /// </summary>
        [ProtoMember(5)]
        public string NameCreator;

        /// <summary>
        /// Name given to the item.
        /// </summary>
        [ProtoMember(6)]
        public string NameItem;

        /// <summary>
        /// A number whose meaning depends on the item, e.g. a unix time or a multiplier.
        /// </summary>
        [ProtoMember(7)]
        public int Param;

        [ProtoMember(8)]
        public float ParamFloat;

        [ProtoMember(9)]
        public float ParamFloat2;

        [ProtoMember(10)]
        public string ParamString;

        /// <summary>
        /// Set on items shown in a container although they lie in the player's inventory.
        /// </summary>
        [ProtoMember(11)]
        public bool IsMergedFromInventory;

        /// <summary>
        /// The recipe the item was crafted with, 0 for none.
        /// </summary>
        [ProtoMember(12)]
        public int CraftedWithRecipeId;

        [ProtoMember(13)]
        public float StatsHpChange;

        [ProtoMember(14)]
        public float StatsEnergyChange;

        [ProtoMember(15)]
        public float StatsDeterminationChange;

        [ProtoMember(16)]
        public float StatsSpeedChange;

        [ProtoMember(17)]
        public float StatsChangeCastSpeed;

        [ProtoMember(18)]
        public float StatsChangeRefreshSpeed;

        [ProtoMember(19)]
        public float StatsChangePhysicalResistance;

        [ProtoMember(20)]
        public float StatsChangeMentalResistance;

        /// <summary>
        /// Whether other has the same content as this item: every member but the Id is equal.
        /// </summary>
        public bool ContentEquals(Item other)
        {
            if (other == null)
            {
                return false;
            }
            return DefinitionId == other.DefinitionId
                && Stacks == other.Stacks
                && Level == other.Level
                && NameCreator == other.NameCreator
                && NameItem == other.NameItem
                && Param == other.Param
                && ParamFloat == other.ParamFloat
                && ParamFloat2 == other.ParamFloat2
                && ParamString == other.ParamString
                && IsMergedFromInventory == other.IsMergedFromInventory
                && CraftedWithRecipeId == other.CraftedWithRecipeId
                && StatsHpChange == other.StatsHpChange
                && StatsEnergyChange == other.StatsEnergyChange
                && StatsDeterminationChange == other.StatsDeterminationChange
                && StatsSpeedChange == other.StatsSpeedChange
                && StatsChangeCastSpeed == other.StatsChangeCastSpeed
                && StatsChangeRefreshSpeed == other.StatsChangeRefreshSpeed
                && StatsChangePhysicalResistance == other.StatsChangePhysicalResistance
                && StatsChangeMentalResistance == other.StatsChangeMentalResistance;
        }
    }
}
