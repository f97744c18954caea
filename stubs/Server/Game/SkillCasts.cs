// Part of the game-server stand-in (not the game's server): the skills of the players' bodies. It
// answers the cast operations (start, cancel, toggle) and the skill bar setup from their values and
// the body's skill bar,
// and tells every player in the world what follows as the client's events: the start and end of a
// cast, a projectile flying to the cast's target, the damage where it lands and an effect there, and
// the heal of a channelled skill while it is switched on. The stand-in knows two skills: Bolt (a cast
// that shoots a projectile) and Mend (a channel that heals its caster once a second).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Skill;

namespace Server
{
    public static class SkillCasts
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SkillCasts));

        public const int BoltId = 1;
        public const int MendId = 2;

        /// <summary>
        /// Units per second a bolt flies.
        /// </summary>
        public const float BoltSpeed = 16f;

        /// <summary>
        /// Damage a bolt deals to each body it lands on (within its radius and a body's radius).
        /// </summary>
        public const float BoltDamage = 12f;

        /// <summary>
        /// Health Mend gives back each second while it is switched on, and the energy it takes.
        /// </summary>
        public const float MendHeal = 5f;
        public const float MendEnergyPerSecond = 2f;

        private static readonly object sync = new object();
        private static int nextProjectileId = 1000000;

        /// <summary>
        /// The two skills, with the values the casts are answered from.
        /// </summary>
        public static SkillDefinition[] Definitions()
        {
            return new[]
            {
                new SkillDefinition
                {
                    Id = BoltId, IniFileId = "skill_bolt", Name = "Bolt", Description = "Shoots a bolt at the target.",
                    Animation = "cast_#weapon#", CastAsset = "vfx_cast_bolt",
                    InputModeDefault = SkillDefinition.InputModeDefaultType.KeyPress,
                    EnergyCost = Value(10f), CastTime = Value(0.5f), Cooldown = Value(1.5f),
                    ProjectileRange = Value(10f), ProjectileRadius = Value(0.5f),
                },
                new SkillDefinition
                {
                    Id = MendId, IniFileId = "skill_mend", Name = "Mend", Description = "Heals while switched on.",
                    InputModeDefault = SkillDefinition.InputModeDefaultType.KeyPress, CanRunDuringCast = true,
                    EnergyCost = Value(MendEnergyPerSecond), CastTime = Value(0f), Cooldown = Value(0f),
                },
            };
        }

        private static SkillPointsValue Value(float value)
        {
            return new SkillPointsValue { ByPoints = new List<float> { value } };
        }

        /// <summary>
        /// A new body's skill bar: Bolt in slot 0, Mend in slot 1.
        /// </summary>
        public static SkillBelt NewSkillBelt()
        {
            return new SkillBelt
            {
                Skills = new List<SkillCastStatus> { new SkillCastStatus { Id = BoltId }, new SkillCastStatus { Id = MendId } },
                KnownSkillDefIdLevelMap = new Dictionary<int, int> { { BoltId, 1 }, { MendId, 1 } },
                MaxActiveSkillSlots = 2,
            };
        }

        /// <summary>
        /// Bit i is set when the body could start the skill in slot i now.
        /// </summary>
        public static uint CanCastBits(World world, Body body)
        {
            lock (sync)
            {
                uint bits = 0;
                var skills = body.SkillBelt != null ? body.SkillBelt.Skills : null;
                for (int i = 0; skills != null && i < skills.Count && i < 32; i++)
                {
                    if (Refusal(world, body, skills[i]) == null)
                    {
                        bits |= 1u << i;
                    }
                }
                return bits;
            }
        }

        /// <summary>
        /// Bit i is set when the channel in slot i is switched on.
        /// </summary>
        public static uint IsToggledBits(Body body)
        {
            lock (sync)
            {
                uint bits = 0;
                var skills = body.SkillBelt != null ? body.SkillBelt.Skills : null;
                for (int i = 0; skills != null && i < skills.Count && i < 32; i++)
                {
                    if (skills[i].IsToggled)
                    {
                        bits |= 1u << i;
                    }
                }
                return bits;
            }
        }

        /// <summary>
        /// Why the body cannot start the skill of this slot now, or null when it can: a dead body
        /// casts nothing, one cast at a time, none on cooldown, none without the energy.
        /// </summary>
        private static string Refusal(World world, Body body, SkillCastStatus slot)
        {
            double now = world.GameTime;
            if (body.IsDead)
            {
                return "dead";
            }
            if (body.SkillBelt.Skills.Any(it => it.CastStartGameTime <= now && now < it.CastUntilGameTime))
            {
                return "another cast runs";
            }
            if (now < slot.CooldownUntilGameTime)
            {
                return "on cooldown";
            }
            var definition = Definitions().FirstOrDefault(it => it.Id == slot.Id);
            if (definition == null)
            {
                return "unknown skill";
            }
            if (body.Energy.ValueAbsolute < definition.EnergyCost.Get(slot.SkillPointsSpent))
            {
                return "not enough energy";
            }
            return null;
        }

        /// <summary>
        /// Starts the skill (SkillDefinitionId) of the body's skill bar aimed at the target info
        /// (Buffer). A refused cast is dropped, as the client learns from the next InputAck.
        /// </summary>
        public static void OnCastStart(GameServer server, Body body, Dictionary<byte, object> request)
        {
            object id, buffer;
            if (!request.TryGetValue((byte)ParameterKey.SkillDefinitionId, out id) || !(id is int))
            {
                return;
            }
            var target = request.TryGetValue((byte)ParameterKey.Buffer, out buffer) && buffer is byte[]
                ? Data.Deserialize<SkillTargetInfo>((byte[])buffer)
                : new SkillTargetInfo { IsSelf = true };
            var world = server.World;
            SkillCastStatus slot;
            double castUntil;
            lock (sync)
            {
                slot = body.SkillBelt.Skills.FirstOrDefault(it => it.Id == (int)id);
                string refusal = slot == null ? "not on the skill bar" : Refusal(world, body, slot);
                if (refusal != null)
                {
                    log.InfoFormat("cast of skill {0} by {1} refused: {2}", id, body.Id, refusal);
                    return;
                }
                var definition = Definitions().First(it => it.Id == slot.Id);
                if (slot.Id == MendId)
                {
                    slot.IsToggled = true;
                    ScheduleMend(server, body, slot);
                    return;
                }
                double now = world.GameTime;
                body.Energy.Value = body.Energy.ValueAbsolute - definition.EnergyCost.Get(slot.SkillPointsSpent);
                slot.CastStartGameTime = now;
                slot.CastUntilGameTime = now + definition.CastTime.Get(slot.SkillPointsSpent);
                castUntil = slot.CastUntilGameTime;
            }
            SendGameEvent(server, new GameEvent { Type = GameEvent.GameEventType.StartCasting, EntityId = body.Id, SkillId = slot.Id, UntilTime = castUntil });
            After(castUntil - world.GameTime, () => FinishCast(server, body, slot, castUntil, target));
        }

        /// <summary>
        /// Cancels the body's running cast; without one nothing happens.
        /// </summary>
        public static void OnCastCancel(GameServer server, Body body, Dictionary<byte, object> request)
        {
            double now = server.World.GameTime;
            SkillCastStatus running;
            lock (sync)
            {
                running = body.SkillBelt.Skills.FirstOrDefault(it => it.CastStartGameTime <= now && now < it.CastUntilGameTime);
                if (running == null)
                {
                    return;
                }
                running.CastStartGameTime = 0;
                running.CastUntilGameTime = 0;
            }
            SendGameEvent(server, new GameEvent { Type = GameEvent.GameEventType.CastCancel, EntityId = body.Id, SkillId = running.Id });
        }

        /// <summary>
        /// Switches the channel (SkillDefinitionId) of the body's skill bar off, or on again.
        /// </summary>
        public static void OnCastToggle(GameServer server, Body body, Dictionary<byte, object> request)
        {
            object id;
            if (!request.TryGetValue((byte)ParameterKey.SkillDefinitionId, out id) || !(id is int))
            {
                return;
            }
            lock (sync)
            {
                var slot = body.SkillBelt.Skills.FirstOrDefault(it => it.Id == (int)id);
                if (slot == null || slot.Id != MendId)
                {
                    return;
                }
                slot.IsToggled = !slot.IsToggled;
                if (slot.IsToggled)
                {
                    ScheduleMend(server, body, slot);
                }
            }
        }

        /// <summary>
        /// Puts the skills of the setup (Buffer, a SkillBarSetup) on the body's skill bar in its
        /// order, with their spent points. Null when done, else why it is refused: every skill must
        /// be known to the body, and no cast or channel may run.
        /// </summary>
        public static string SetBar(World world, Body body, Dictionary<byte, object> request)
        {
            object buffer;
            if (!request.TryGetValue((byte)ParameterKey.Buffer, out buffer) || !(buffer is byte[]))
            {
                return "no skill bar setup";
            }
            var setup = Data.Deserialize<SkillBarSetup>((byte[])buffer);
            lock (sync)
            {
                var belt = body.SkillBelt;
                double now = world.GameTime;
                if (belt.Skills.Any(it => it.IsToggled || (it.CastStartGameTime <= now && now < it.CastUntilGameTime)))
                {
                    return "a skill is in use";
                }
                var ids = setup.SkillDefinitionIdSlots ?? new List<int>();
                if (ids.Count > belt.MaxActiveSkillSlots || ids.Any(id => id != 0 && !belt.KnownSkillDefIdLevelMap.ContainsKey(id)))
                {
                    return "the setup holds skills the body does not know";
                }
                var old = belt.Skills;
                belt.Skills = ids.Select((id, i) =>
                {
                    var kept = old.FirstOrDefault(it => it.Id == id && id != 0);
                    var slot = kept ?? new SkillCastStatus { Id = id };
                    slot.SkillPointsSpent = setup.SkillPointsSlots != null && i < setup.SkillPointsSlots.Count ? setup.SkillPointsSlots[i] : 0;
                    return slot;
                }).ToList();
                return null;
            }
        }

        /// <summary>
        /// The end of a cast that was not cancelled: the cooldown starts and the bolt flies from the
        /// caster toward the target, at most its range.
        /// </summary>
        private static void FinishCast(GameServer server, Body body, SkillCastStatus slot, double castUntil, SkillTargetInfo target)
        {
            var world = server.World;
            Projectile projectile;
            lock (sync)
            {
                if (slot.CastUntilGameTime != castUntil || body.IsDead || !world.Bodies().Contains(body))
                {
                    return;
                }
                var definition = Definitions().First(it => it.Id == slot.Id);
                double now = world.GameTime;
                slot.CooldownStartGameTime = now;
                slot.CooldownUntilGameTime = now + definition.Cooldown.Get(slot.SkillPointsSpent);

                Vec2 end = target.IsSelf ? body.Position : target.Position;
                Vec2 direction = end - body.Position;
                float range = definition.ProjectileRange.Get(slot.SkillPointsSpent);
                if (direction.Length > range)
                {
                    end = body.Position + direction.ClampToLength(range);
                }
                projectile = new Projectile
                {
                    Id = Interlocked.Increment(ref nextProjectileId),
                    SourceEntityId = body.Id,
                    Asset = "projectile_bolt",
                    PositionStart = body.Position,
                    PositionEnd = end,
                    TimeStart = now,
                    TimeEnd = now + (end - body.Position).Length / BoltSpeed,
                    Radius = definition.ProjectileRadius.Get(slot.SkillPointsSpent),
                    DestroyOnCollision = false,
                };
            }
            SendGameEvent(server, new GameEvent { Type = GameEvent.GameEventType.CastingFinished, EntityId = body.Id, SkillId = slot.Id, UntilTime = slot.CooldownUntilGameTime });
            byte[] encoded = Data.Serialize(projectile);
            foreach (var peer in server.PeersInGame())
            {
                peer.SendEvent(EventCode.InsanceProjectile, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, encoded } });
            }
            After(projectile.TimeEnd - world.GameTime, () => Land(server, projectile));
        }

        /// <summary>
        /// The bolt arrives: it is gone, every other body it reaches takes the damage, and the
        /// impact shows where it landed.
        /// </summary>
        private static void Land(GameServer server, Projectile projectile)
        {
            var world = server.World;
            var hits = new List<Body>();
            lock (sync)
            {
                foreach (var other in world.Bodies())
                {
                    if (other.Id != projectile.SourceEntityId && !other.IsDead && other.Position.DistTo(projectile.PositionEnd) <= projectile.Radius + other.Radius)
                    {
                        other.Health.Value = other.Health.ValueAbsolute - BoltDamage;
                        other.IsDead = other.Health.ValueAbsolute <= 0;
                        hits.Add(other);
                    }
                }
            }
            foreach (var peer in server.PeersInGame())
            {
                peer.SendEvent(EventCode.DespawnEntity, new Dictionary<byte, object> { { (byte)ParameterKey.TargetId, projectile.Id } });
            }
            SendGameEvent(server, new GameEvent { Type = GameEvent.GameEventType.Effect, EntityId = projectile.SourceEntityId, Asset = "vfx_bolt_impact", Position = projectile.PositionEnd, Size0 = projectile.Radius, Duration = 1f });
            foreach (var hit in hits)
            {
                SendGameEvent(server, new GameEvent { Type = GameEvent.GameEventType.Damage, EntityId = hit.Id, OtherEntityId = projectile.SourceEntityId, Damage = BoltDamage, Position = hit.Position });
                SendCore(server, hit);
            }
        }

        /// <summary>
        /// While Mend is switched on, it heals its caster once a second and takes energy for it; it
        /// switches itself off when the energy runs out.
        /// </summary>
        private static void ScheduleMend(GameServer server, Body body, SkillCastStatus slot)
        {
            After(1.0, () =>
            {
                lock (sync)
                {
                    if (!slot.IsToggled || body.IsDead || !server.World.Bodies().Contains(body))
                    {
                        return;
                    }
                    if (body.Energy.ValueAbsolute < MendEnergyPerSecond)
                    {
                        slot.IsToggled = false;
                        return;
                    }
                    body.Energy.Value = body.Energy.ValueAbsolute - MendEnergyPerSecond;
                    body.Health.Value = body.Health.ValueAbsolute + MendHeal;
                    ScheduleMend(server, body, slot);
                }
                SendGameEvent(server, new GameEvent { Type = GameEvent.GameEventType.Heal, EntityId = body.Id, Heal = MendHeal, Position = body.Position });
                SendCore(server, body);
            });
        }

        private static void SendCore(GameServer server, Body body)
        {
            byte[] encoded = server.World.CoreOf(body, Vec2.Zero).Encode();
            foreach (var peer in server.PeersInGame())
            {
                peer.SendEvent(EventCode.UpdateCore, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, encoded } });
            }
        }

        private static void SendGameEvent(GameServer server, GameEvent gameEvent)
        {
            byte[] encoded = Data.Serialize(gameEvent);
            foreach (var peer in server.PeersInGame())
            {
                peer.SendEvent(EventCode.GameEvent, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, encoded } });
            }
        }

        /// <summary>
        /// Runs action on a pool thread after the given seconds.
        /// </summary>
        private static void After(double seconds, Action action)
        {
            System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(Math.Max(0.0, seconds))).ContinueWith(t =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    log.Error("scheduled skill step failed", e);
                }
            });
        }
    }
}
