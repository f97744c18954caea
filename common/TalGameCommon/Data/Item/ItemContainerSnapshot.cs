using System.Collections.Generic;
using ProtoBuf;

namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// An item container as the server opens it for the player: its items and how its window
    /// looks.
    /// </summary>
    [ProtoContract]
    public class ItemContainerSnapshot
    {
        /// <summary>
        /// Item container id.
        /// </summary>
        [ProtoMember(1)]
        public int Id;

        /// <summary>
        /// The entity the container belongs to, 0 for none.
        /// </summary>
        [ProtoMember(2)]
        public int EntityId;

        [ProtoMember(3)]
        public ItemContainerType Type;

        [ProtoMember(4)]
        public List<Item> Items;

        /// <summary>
        /// The most weight the container holds.
        /// </summary>
        [ProtoMember(5)]
        public float MaxCapacityWeight;

        [ProtoMember(6)]
        public string Title;

        [ProtoMember(7)]
        public string Subtitle;

        /// <summary>
        /// Help text of the window; empty for the default help.
        /// </summary>
        [ProtoMember(8)]
        public string Help;

        /// <summary>
        /// UI template to use instead of the one for Type.
        /// </summary>
        [ProtoMember(9)]
        public string TemplateOverride;

        /// <summary>
        /// Name of the window to use instead of Title.
        /// </summary>
        [ProtoMember(10)]
        public string TemplateOverrideName;

        /// <summary>
        /// Whether opening the container leaves the inventory closed.
        /// </summary>
        [ProtoMember(11)]
        public bool DoesNotOpenInventory;

        [ProtoMember(12)]
        public List<ItemContainer.AdditionalTab> AdditionalTabs;
    }
}
