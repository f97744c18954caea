using ProtoBuf;

namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// Character stats an equipment item gives (or their base values for a class without
    /// crafted changes).
    /// </summary>
    [ProtoContract]
    public class CharacterStatsChanges
    {
        [ProtoMember(1)]
        public float HealthMax;

        [ProtoMember(2)]
        public float EnergyMax;

        [ProtoMember(3)]
        public float Determination;

        /// <summary>
        /// Run speed change, relative.
        /// </summary>
        [ProtoMember(4)]
        public float RunSpeedRel;

        [ProtoMember(5)]
        public float CastSpeed;

        [ProtoMember(6)]
        public float RefreshSpeed;

        [ProtoMember(7)]
        public float PhysicalResistance;

        [ProtoMember(8)]
        public float MentalResistance;
    }
}
