using System;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A character's level, experience and the experience pools it earns from.
    /// </summary>
    [ProtoContract]
    public class CharacterProgress
    {
        [ProtoMember(1)]
        public int Level;

        /// <summary>
        /// Total experience earned so far.
        /// </summary>
        [ProtoMember(2)]
        public long XpCurrent;

        /// <summary>
        /// Total experience at which the current level was reached.
        /// </summary>
        [ProtoMember(3)]
        public long XpCurrentLevelStart;

        /// <summary>
        /// Total experience at which the next level is reached.
        /// </summary>
        [ProtoMember(4)]
        public long XpNextLevel;

        /// <summary>
        /// Total experience the character can earn at most for now.
        /// </summary>
        [ProtoMember(5)]
        public long XpCap;

        /// <summary>
        /// Experience earned from activities and the most that can be earned that way.
        /// </summary>
        [ProtoMember(6)]
        public CappedValueFloat XpActivities;

        [ProtoMember(7)]
        public float XpActivitiesMultiplier;

        [ProtoMember(8)]
        public float XpAcitivitiesRemainingRested;

        /// <summary>
        /// Experience earned from consumables and the most that can be earned that way.
        /// </summary>
        [ProtoMember(9)]
        public CappedValueFloat XpConsumable;

        [ProtoMember(10)]
        public float XpConsumableMultiplier;

        [ProtoMember(11)]
        public float XpConsumableRemainingRested;

        /// <summary>
        /// Skill points the character has to spend.
        /// </summary>
        [ProtoMember(12)]
        public int SkillPoints;

        /// <summary>
        /// How far the character is from the current level (0) to the next (1).
        /// </summary>
        public float XpProgress
        {
            get
            {
                long levelXp = XpNextLevel - XpCurrentLevelStart;
                if (levelXp <= 0)
                {
                    return 0f;
                }
                return Math.Max(0f, Math.Min(1f, (float)(XpCurrent - XpCurrentLevelStart) / levelXp));
            }
        }
    }
}
