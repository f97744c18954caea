using System.Collections.Generic;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// Game-wide numbers the server sends while loading: skill point limits, stat factors,
    /// collision settings and timeouts.
    /// </summary>
    [ProtoContract]
    public class Balancing
    {
        /// <summary>
        /// The most skill points that can be spent on one skill.
        /// </summary>
        [ProtoMember(1)]
        public int MaxSkillPointsPerSkill;

        /// <summary>
        /// The most skills points can be spent on.
        /// </summary>
        [ProtoMember(2)]
        public int MaxNumberOfSkillsToSpentPointsOn;

        /// <summary>
        /// Base ability (cast) speed, to which a body's CastSpeed is added.
        /// </summary>
        [ProtoMember(3)]
        public float AbilitySpeedFactor;

        /// <summary>
        /// Base cooldown speed, to which a body's RefreshSpeed is added.
        /// </summary>
        [ProtoMember(4)]
        public float CooldownSpeedFactor;

        /// <summary>
        /// Factor that turns a run speed change into percent shown to the player.
        /// </summary>
        [ProtoMember(5)]
        public float RunSpeedFactor;

        /// <summary>
        /// Cells of the static collision grid per game unit.
        /// </summary>
        [ProtoMember(6)]
        public float FarseerStaticCollisionCellsPerWorldUnit;

        /// <summary>
        /// Whether the static collision grid is smoothed after it is built.
        /// </summary>
        [ProtoMember(7)]
        public bool FarseerStaticCollisionGridSmooth;

        /// <summary>
        /// Half size of a body's collision box relative to its radius.
        /// </summary>
        [ProtoMember(8)]
        public float FarseerStaticCollisionBoxFactor;

        /// <summary>
        /// The most sub-steps one movement is split into to resolve collisions.
        /// </summary>
        [ProtoMember(9)]
        public int FarseerStaticCollisionMaxResolveSteps;

        /// <summary>
        /// Radius added to bodies against static obstacles, so they don't stick to edges.
        /// </summary>
        [ProtoMember(10)]
        public float AntiStickyEdgesAdditionalRadiusStatic;

        /// <summary>
        /// Radius added to bodies against moving obstacles.
        /// </summary>
        [ProtoMember(11)]
        public float AntiStickyEdgesAdditionalRadiusDynamic;

        /// <summary>
        /// Seconds between position updates of clan and party members.
        /// </summary>
        [ProtoMember(12)]
        public float PositionTrackingUpdateTimeout;

        /// <summary>
        /// Seconds a detected group of enemies stays shown without a new notification.
        /// </summary>
        [ProtoMember(13)]
        public float ZergDetectionTimeout;

        /// <summary>
        /// Number of items of one group donated to the clan after which the respect per item is
        /// calculated anew.
        /// </summary>
        [ProtoMember(14)]
        public int ClanRespectDonationStackChunkToRecalculateMultiplier;

        /// <summary>
        /// Chance (0 to 1) that an equipped item is lost at the n-th knockout of the day, at index
        /// n - 1; knockouts beyond the list use its last entry.
        /// </summary>
        [ProtoMember(15)]
        public List<float> DeequipProbabilityByKoCount;

        /// <summary>
        /// Factor on that chance per item tier, at the tier's index; tiers beyond the list use its
        /// last entry, an empty list means 1.
        /// </summary>
        [ProtoMember(16)]
        public List<float> DeequipProbabilityFactorByTier;
    }
}
