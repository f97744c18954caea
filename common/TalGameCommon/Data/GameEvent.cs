using System;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// Something that happened in the game world and that the client shows: damage, casts,
    /// sounds, messages, effects and more. One class serves all kinds; <see cref="Type"/> says
    /// which members are set.
    /// </summary>
    [ProtoContract]
    public class GameEvent
    {
        public enum GameEventType
        {
            ClanInvalidate,
            Analytics,
            ClanInvitation,
            GroupInvitation,
            MessageBox,
            Effect,
            AddEffect,
            RemoveEffect,
            PartyChatMessage,
            SystemMessage,
            ChatMessage,
            WaitingQueueInfo,
            ClientCustom,
            Ping,
            PingReply,
            RemoveAllEffect,
            PartyTextNotification,
            AudioEvent,
            StopAudioEvent,
            Popup,
            StaticHealthUpdate,
            InfoText,
            EventSchedule,
            EventScheduleOneShotAdd,
            EventScheduleOneShotRemove,
            VisualGuideShow,
            VisualGuideMinimapUpdate,
            VisualGuideHide,
            StaticAsset,
            StaticPosition,
            AnimationState,
            OneShotAnimation,
            StartCasting,
            CastCancel,
            CastInterrupt,
            CastingFinished,
            KO,
            Revived,
            Gankbox,
            Respawned,
            Heal,
            LevelUp,
            Experience,
            Damage,
            Draw,
            DrawLine,
            DrawCube,
            MoveItem,
            MoveItemCompleted,
            ClientCallingEvent,
            OpportunitySolved,
            ZergNotification,
            Death,
            CONTAINER_MOVE_ITEM_SRC,
            CONTAINER_MOVE_ITEM_DST,
            DebugVisualFigure,
        }

        /// <summary>
        /// What happened; decides which of the other members are set.
        /// </summary>
        [ProtoMember(1)]
        public GameEventType Type;

        /// <summary>
        /// The entity the event is about (the caster, the damaged body, the static, ...).
        /// </summary>
        [ProtoMember(2)]
        public int EntityId;

        /// <summary>
        /// A second entity, e.g. the one that is called.
        /// </summary>
        [ProtoMember(3)]
        public int OtherEntityId;

        /// <summary>
        /// A name: of a sound, an animation state, a clan or party inviter, a chat sender.
        /// </summary>
        [ProtoMember(4)]
        public string Name;

        /// <summary>
        /// A text: message, command, opportunity or guide id.
        /// </summary>
        [ProtoMember(5)]
        public string Text;

        /// <summary>
        /// UI template of an info text.
        /// </summary>
        [ProtoMember(6)]
        public string Template;

        /// <summary>
        /// Asset name of a visual effect or a static.
        /// </summary>
        [ProtoMember(7)]
        public string Asset;

        /// <summary>
        /// Where the event happens, if it has a place.
        /// </summary>
        [ProtoMember(8)]
        public Vec2? Position;

        /// <summary>
        /// A second point or a size (e.g. the end of a line).
        /// </summary>
        [ProtoMember(9)]
        public Vec2? Position2;

        /// <summary>
        /// Colour of a debug figure.
        /// </summary>
        [ProtoMember(10)]
        public Col4? Color;

        [ProtoMember(11)]
        public float Radius;

        /// <summary>
        /// Size at Position.
        /// </summary>
        [ProtoMember(12)]
        public float Size0;

        /// <summary>
        /// Size at Position2.
        /// </summary>
        [ProtoMember(13)]
        public float Size1;

        /// <summary>
        /// Seconds the event's visual lasts.
        /// </summary>
        [ProtoMember(14)]
        public float Duration;

        /// <summary>
        /// Game time until which a cast or an item move lasts.
        /// </summary>
        [ProtoMember(15)]
        public double UntilTime;

        [ProtoMember(16)]
        public float Damage;

        [ProtoMember(17)]
        public float Heal;

        /// <summary>
        /// Experience points gained.
        /// </summary>
        [ProtoMember(18)]
        public float Points;

        [ProtoMember(19)]
        public int Count;

        /// <summary>
        /// Audio context id, to stop a sound started with the same context.
        /// </summary>
        [ProtoMember(20)]
        public int Context;

        /// <summary>
        /// A flag, e.g. whether an item move succeeded.
        /// </summary>
        [ProtoMember(21)]
        public bool Bool;

        [ProtoMember(22)]
        public int ClanId;

        [ProtoMember(23)]
        public int PartyId;

        /// <summary>
        /// Whether a position update is about a party member (else a clan member).
        /// </summary>
        [ProtoMember(24)]
        public bool IsInParty;

        [ProtoMember(25)]
        public int SkillId;

        [ProtoMember(26)]
        public int ItemId;

        [ProtoMember(27)]
        public int ItemDefinitionId;

        /// <summary>
        /// A current integer value, e.g. a static's health.
        /// </summary>
        [ProtoMember(28)]
        public int IntCurrent;

        /// <summary>
        /// The maximum to IntCurrent.
        /// </summary>
        [ProtoMember(29)]
        public int IntMax;

        [ProtoMember(30)]
        public EffectType Effect;

        /// <summary>
        /// A serialized object for the event types that need more (popup, level up, schedule, ...).
        /// </summary>
        [ProtoMember(31)]
        public byte[] Payload;

        /// <summary>
        /// Position, or the zero vector when the event has none.
        /// </summary>
        public Vec2 PositionOrZero
        {
            get { return Position ?? Vec2.Zero; }
        }

        /// <summary>
        /// Position2, or the zero vector when the event has none.
        /// </summary>
        public Vec2 Position2OrZero
        {
            get { return Position2 ?? Vec2.Zero; }
        }

        /// <summary>
        /// Color, or opaque black when the event has none.
        /// </summary>
        public Col4 ColorOrBlack
        {
            get { return Color ?? Col4.Black; }
        }
    }
}
