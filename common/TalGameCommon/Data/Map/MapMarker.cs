using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// A marker on the map and minimap, e.g. a settlement, a resource or a clan member. Text and
    /// image can change when the marker belongs to the player or the player's clan.
    /// </summary>
    [ProtoContract]
    public class MapMarker
    {
        [ProtoMember(1)]
        public int Id;

        [ProtoMember(2)]
        public Vec2 Position;

        /// <summary>
        /// Sprite name of the marker.
        /// </summary>
        [ProtoMember(3)]
        public string Image;

        [ProtoMember(4)]
        public string Text;

        [ProtoMember(5)]
        public bool IsBlinking;

        /// <summary>
        /// Whether the marker is shown however far away it is.
        /// </summary>
        [ProtoMember(6)]
        public bool IsForcedInRange;

        /// <summary>
        /// Whether the marker is hidden while the player is near it.
        /// </summary>
        [ProtoMember(7)]
        public bool IsHiddenWithinRange;

        /// <summary>
        /// Drawing layer; higher layers are drawn over lower ones.
        /// </summary>
        [ProtoMember(8)]
        public int Layer;

        /// <summary>
        /// Opportunity shown when the player comes near the marker.
        /// </summary>
        [ProtoMember(9)]
        public string OpportunityShowed;

        /// <summary>
        /// The entity the marker belongs to, 0 for none.
        /// </summary>
        [ProtoMember(10)]
        public int OwnerEntityId;

        /// <summary>
        /// Text and image suffix used when the owner entity is the player.
        /// </summary>
        [ProtoMember(11)]
        public string TextOwnerEntity;

        [ProtoMember(12)]
        public string ImageSuffixOwnerEntity;

        /// <summary>
        /// The clan the marker belongs to, 0 for none.
        /// </summary>
        [ProtoMember(13)]
        public int OwnerClanId;

        /// <summary>
        /// Text and image suffix used when the owner clan is the player's clan.
        /// </summary>
        [ProtoMember(14)]
        public string TextOwnerClan;

        [ProtoMember(15)]
        public string ImageSuffixOwnerClan;
    }
}
