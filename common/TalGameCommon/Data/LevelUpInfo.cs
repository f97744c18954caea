using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// What a character gained with a new level.
    /// </summary>
    [ProtoContract]
    public class LevelUpInfo
    {
        /// <summary>
        /// The level reached.
        /// </summary>
        [ProtoMember(1)]
        public int Level;

        /// <summary>
        /// Share of the players (0 to 1) with a lower level.
        /// </summary>
        [ProtoMember(2)]
        public float PlayerPercentLowerThanMe;

        [ProtoMember(3)]
        public int MaxTotalSkillLevelsChange;

        [ProtoMember(4)]
        public int MaxPerSkillLevelsChange;

        [ProtoMember(5)]
        public int MaxActiveSkillSlotsChange;

        [ProtoMember(6)]
        public int MaxActiveWeaponSkillSlotsChange;

        [ProtoMember(7)]
        public int MaxActiveArmorSkillSlotsChange;

        [ProtoMember(8)]
        public int MaxNumberOfKnownSkillsChange;
    }
}
