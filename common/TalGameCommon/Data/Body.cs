using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// Everything the client knows about a character body (players and NPCs): position, stats,
    /// equipment, skills and flags. The server sends it whole when a body appears or changes
    /// much, and its often changing part as <see cref="CoreUpdate"/> in between.
    /// </summary>
    [ProtoContract]
    public class Body
    {
        /// <summary>
        /// A sphere that can be hit in addition to the body's own radius, placed relative to the
        /// body.
        /// </summary>
        [ProtoContract]
        public class HitSphere
        {
            /// <summary>
            /// Offset from the body's position, in game units.
            /// </summary>
            [ProtoMember(1)]
            public Vec2 Position;

            [ProtoMember(2)]
            public float Radius;
        }

        /// <summary>
        /// Data the server sends only to the player who owns the body.
        /// </summary>
        [ProtoContract]
        public class PrivateInfo
        {
            /// <summary>
            /// Where the player's private stashes are.
            /// </summary>
            [ProtoMember(1)]
            public List<Vec2> PrivateStashLocations;

            /// <summary>
            /// How often the character was knocked out today.
            /// </summary>
            [ProtoMember(2)]
            public int DailyKoConter;
        }

        /// <summary>
        /// Entity id.
        /// </summary>
        [ProtoMember(1)]
        public int Id;

        [ProtoMember(2)]
        public string Name;

        [ProtoMember(3)]
        public Vec2 Position;

        /// <summary>
        /// The point the body looks at.
        /// </summary>
        [ProtoMember(4)]
        public Vec2 LookAt;

        /// <summary>
        /// Movement per second.
        /// </summary>
        [ProtoMember(5)]
        public Vec2 Velocity;

        [ProtoMember(6)]
        public float Radius;

        /// <summary>
        /// Scale of the body's mesh, 1 for the normal size.
        /// </summary>
        [ProtoMember(7), DefaultValue(1f)]
        public float MeshScale = 1f;

        /// <summary>
        /// The clan the body belongs to, 0 for none.
        /// </summary>
        [ProtoMember(8)]
        public int ClanId;

        [ProtoMember(9)]
        public CappedValueInt Health;

        [ProtoMember(10)]
        public CappedValueInt Energy;

        /// <summary>
        /// Health regenerated per second.
        /// </summary>
        [ProtoMember(11)]
        public float HealthReg;

        /// <summary>
        /// Energy regenerated per second.
        /// </summary>
        [ProtoMember(12)]
        public float EnergyReg;

        [ProtoMember(13)]
        public CappedValueFloat DeterminationCurrent;

        /// <summary>
        /// The determination stat of the character.
        /// </summary>
        [ProtoMember(14)]
        public float Determination;

        /// <summary>
        /// Seconds an immunity lasts once determination ran out.
        /// </summary>
        [ProtoMember(15)]
        public float DeterminationImmunityDuration;

        [ProtoMember(16)]
        public int SecondsUntilDeterminationImmunityEnds;

        [ProtoMember(17)]
        public bool IsCCImmunityActive;

        /// <summary>
        /// Speed the body can run at now.
        /// </summary>
        [ProtoMember(18)]
        public float CurrentMaxSpeed;

        /// <summary>
        /// Speed the body runs at without effects.
        /// </summary>
        [ProtoMember(19)]
        public float BaseMaxSpeed;

        [ProtoMember(20)]
        public float CastSpeed;

        [ProtoMember(21)]
        public float RefreshSpeed;

        [ProtoMember(22)]
        public float PhysicalResistance;

        [ProtoMember(23)]
        public float MentalResistance;

        /// <summary>
        /// Weight the body carries.
        /// </summary>
        [ProtoMember(24)]
        public float WeightCurrent;

        [ProtoMember(25)]
        public float WeightMax;

        [ProtoMember(26)]
        public bool IsDead;

        [ProtoMember(27)]
        public bool IsHidden;

        [ProtoMember(28)]
        public bool IsUnableToMove;

        [ProtoMember(29)]
        public bool IsSpectator;

        [ProtoMember(30)]
        public bool IsNpc;

        /// <summary>
        /// Whether the body is in the party of the player the data was sent to.
        /// </summary>
        [ProtoMember(31)]
        public bool IsInSameParty;

        [ProtoMember(32)]
        public bool IsFriendly;

        [ProtoMember(33)]
        public bool IsLookingForClan;

        [ProtoMember(34)]
        public bool HasLimitedLives;

        [ProtoMember(35)]
        public int LivesLeft;

        [ProtoMember(36)]
        public int LivesMax;

        [ProtoMember(37)]
        public ACRank.RankType Rank;

        /// <summary>
        /// Rises whenever the server changed the position on its own.
        /// </summary>
        [ProtoMember(38)]
        public int PositionChangeCounter;

        /// <summary>
        /// Relative tick (wrapped to a short) of the last teleport.
        /// </summary>
        [ProtoMember(39)]
        public short LastRelativeTeleportTickMod;

        [ProtoMember(40)]
        public int InventoryContainerId;

        [ProtoMember(41)]
        public int EquipmentContainerId;

        [ProtoMember(42)]
        public Armor Armor;

        [ProtoMember(43)]
        public Weapon Weapon;

        /// <summary>
        /// Asset shown instead of the character mesh, if set.
        /// </summary>
        [ProtoMember(44)]
        public string OtherAssetOverride;

        /// <summary>
        /// Animation state that overrides the whole body while set.
        /// </summary>
        [ProtoMember(45)]
        public string FullBodyOverrideAnimationState;

        /// <summary>
        /// Asset name of the pet following the body, if any.
        /// </summary>
        [ProtoMember(46)]
        public string Pet;

        [ProtoMember(47)]
        public CharacterProgress Progress;

        [ProtoMember(48)]
        public SkillBelt SkillBelt;

        [ProtoMember(49)]
        public List<HitSphere> HitSpheres;

        /// <summary>
        /// Entities linked to this body (e.g. by a beam), and the effect asset of each link.
        /// </summary>
        [ProtoMember(50)]
        public List<int> IncomingEntityIdLinks;

        [ProtoMember(51)]
        public List<int> OutgoingEntityIdLinks;

        [ProtoMember(52)]
        public List<string> IncomingEntityIdLinkAssets;

        [ProtoMember(53)]
        public List<string> OutgoingEntityIdLinkAssets;

        /// <summary>
        /// Game time (seconds) at which thirst started and until which it lasts.
        /// </summary>
        [ProtoMember(54)]
        public int ThirstStartGameTime;

        [ProtoMember(55)]
        public int ThirstUntilGameTime;

        /// <summary>
        /// Where the body respawns.
        /// </summary>
        [ProtoMember(56)]
        public EntityPositionInfo RespawnPointInfo;

        /// <summary>
        /// Only set in the data sent to the body's owner.
        /// </summary>
        [ProtoMember(57)]
        public PrivateInfo Private;

        /// <summary>
        /// Effects active on the body when the data was sent.
        /// </summary>
        [ProtoMember(58)]
        public List<EffectType> Effects;
    }
}
