using System;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// One slot of a body's skill bar: which skill sits in it, its spent points and the game
    /// times of its current cast and cooldown.
    /// </summary>
    [ProtoContract]
    public class SkillCastStatus
    {
        /// <summary>
        /// Skill definition id; 0 for an empty slot.
        /// </summary>
        [ProtoMember(1)]
        public int Id;

        [ProtoMember(2)]
        public int SkillPointsSpent;

        [ProtoMember(3)]
        public double CastStartGameTime;

        [ProtoMember(4)]
        public double CastUntilGameTime;

        [ProtoMember(5)]
        public double CooldownStartGameTime;

        [ProtoMember(6)]
        public double CooldownUntilGameTime;

        /// <summary>
        /// Whether the skill, a toggle skill, is switched on.
        /// </summary>
        [ProtoMember(7)]
        public bool IsToggled;

        /// <summary>
        /// Whether the cooldown stands still (e.g. while a toggle skill is on).
        /// </summary>
        [ProtoMember(8)]
        public bool IsCooldownFreezed;

        /// <summary>
        /// Whether no skill sits in the slot.
        /// </summary>
        public bool IsEmpty
        {
            get { return Id <= 0; }
        }

        /// <summary>
        /// Seconds of cooldown left at gameTime, 0 when the skill is ready.
        /// </summary>
        public float CalculateRemainingCooldown(double gameTime)
        {
            return (float)Math.Max(0.0, CooldownUntilGameTime - gameTime);
        }
    }
}
