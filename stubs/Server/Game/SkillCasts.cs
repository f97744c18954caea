// Part of the game-server stand-in (not the game's server): the skills of the players' bodies. It
// answers the cast operations (start, cancel, toggle), the skill bar setup, learning (from a
// pattern item, ItemContainers.Learn), forgetting and spending skill points from their values and
// the body's skills, and tells every player in the world what follows as the client's events: the
// start and end of a cast, a projectile flying to the cast's target, the damage where it lands and
// an effect there, the burning it leaves on each body it hits until that runs out, the caster's
// experience for each hit (and its level up), the heal of a channelled skill while it is switched
// on, and the bodies' health and energy coming back by their regeneration. The stand-in knows two
// skills: Bolt (a staff skill, a cast that shoots a projectile) and Mend (a cloth skill, a channel
// that heals its caster once a second).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Item;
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
        /// The status effect a bolt leaves on each body it hits, and the seconds it lasts.
        /// </summary>
        public const EffectType BoltEffect = EffectType.MAG_DOT_ABS;
        public const float BoltEffectSeconds = 3f;

        /// <summary>
        /// The experience a level takes, times the level reached (level 2 at 100, level 3 at 300).
        /// </summary>
        public const long ExperiencePerLevel = 100;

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
                    Family = SkillFamily.WEAPON, FamilyWeapon = WeaponType.staff,
                    Animation = "cast_#weapon#", CastAsset = "vfx_cast_bolt",
                    InputModeDefault = SkillDefinition.InputModeDefaultType.KeyPress,
                    EnergyCost = Value(10f), CastTime = Value(0.5f), Cooldown = Value(1.5f),
                    ProjectileRange = Value(10f), ProjectileRadius = Value(0.5f),
                },
                new SkillDefinition
                {
                    Id = MendId, IniFileId = "skill_mend", Name = "Mend", Description = "Heals while switched on.",
                    Family = SkillFamily.ARMOR, FamilyArmor = ArmorType.cloth,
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
        /// A new body's skill bar: Bolt (a staff skill) in slot 0, Mend (a cloth skill) in slot 1,
        /// both known at level 1; one weapon and one armor skill on the bar, up to four known skills,
        /// three points a skill and four in all.
        /// </summary>
        public static SkillBelt NewSkillBelt()
        {
            return new SkillBelt
            {
                Skills = new List<SkillCastStatus> { new SkillCastStatus { Id = BoltId }, new SkillCastStatus { Id = MendId } },
                KnownSkillDefIdLevelMap = new Dictionary<int, int> { { BoltId, 1 }, { MendId, 1 } },
                MaxActiveSkillSlots = 2,
                MaxActiveWeaponSkillSlots = 1,
                MaxActiveArmorSkillSlots = 1,
                MaxNumberOfKnownSkills = 4,
                MaxPerSkillLevels = 3,
                MaxTotalSkillLevels = 4,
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
        /// order, with their points, as many slots as the bar has. Null when done, else why it is
        /// refused: the setup must be valid for the body's skills and the level of the trainer
        /// whose container it comes from (ItemContainerId; SkillBarSetup.IsValid), and no cast or
        /// channel may run.
        /// </summary>
        public static string SetBar(GameServer server, Body body, Dictionary<byte, object> request)
        {
            object buffer, containerId;
            if (!request.TryGetValue((byte)ParameterKey.Buffer, out buffer) || !(buffer is byte[]))
            {
                return "no skill bar setup";
            }
            var setup = Data.Deserialize<SkillBarSetup>((byte[])buffer);
            request.TryGetValue((byte)ParameterKey.ItemContainerId, out containerId);
            int trainerLevel = server.World.Items.TrainerLevel(containerId is int ? (int)containerId : 0);
            lock (sync)
            {
                var belt = body.SkillBelt;
                double now = server.World.GameTime;
                if (belt.Skills.Any(it => it.IsToggled || (it.CastStartGameTime <= now && now < it.CastUntilGameTime)))
                {
                    return "a skill is in use";
                }
                string error = null;
                if (!setup.IsValid(ref error, trainerLevel, belt, new SkillDefinitions { Definitions = Definitions() }))
                {
                    return error;
                }
                var ids = setup.SkillDefinitionIdSlots.Take(belt.MaxActiveSkillSlots).ToList();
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
        /// Learns the skill the pattern provides, at level 1. Null when learned, else why not: the
        /// item is no pattern of a skill, the skill is known, or the body knows as many skills as
        /// it can.
        /// </summary>
        public static string Learn(Body body, ItemDefinition pattern)
        {
            var definition = pattern != null && pattern.Type == "pattern" ? Definitions().FirstOrDefault(it => it.IniFileId == pattern.Provides) : null;
            if (definition == null)
            {
                return "nothing to learn from that";
            }
            lock (sync)
            {
                var belt = body.SkillBelt;
                if (belt.KnownSkillDefIdLevelMap.ContainsKey(definition.Id))
                {
                    return definition.Name + " is known already";
                }
                if (belt.NumberOfKnownSkills >= belt.MaxNumberOfKnownSkills)
                {
                    return "no more skills can be known";
                }
                belt.KnownSkillDefIdLevelMap[definition.Id] = 1;
                return null;
            }
        }

        /// <summary>
        /// Forgets the skill (SkillDefinitionId): its slot of the skill bar is emptied. Null when
        /// done, else why it is refused: the skill is not known or cannot be forgotten, or it is in
        /// use.
        /// </summary>
        public static string Forget(World world, Body body, Dictionary<byte, object> request)
        {
            object id;
            request.TryGetValue((byte)ParameterKey.SkillDefinitionId, out id);
            var definition = Definitions().FirstOrDefault(it => id is int && it.Id == (int)id);
            lock (sync)
            {
                var belt = body.SkillBelt;
                if (definition == null || !belt.KnownSkillDefIdLevelMap.ContainsKey(definition.Id))
                {
                    return "the skill is not known";
                }
                if (definition.IsImpossibleToForget)
                {
                    return definition.Name + " cannot be forgotten";
                }
                double now = world.GameTime;
                var slot = belt.Skills.FirstOrDefault(it => it.Id == definition.Id);
                if (slot != null && (slot.IsToggled || (slot.CastStartGameTime <= now && now < slot.CastUntilGameTime)))
                {
                    return definition.Name + " is in use";
                }
                belt.KnownSkillDefIdLevelMap.Remove(definition.Id);
                if (slot != null)
                {
                    belt.Skills[belt.Skills.IndexOf(slot)] = new SkillCastStatus();
                }
                return null;
            }
        }

        /// <summary>
        /// Spends the body's skill points at a trainer (Buffer: skill definition id to points,
        /// ItemContainerId: the trainer's container): each skill's known level becomes at least its
        /// points, and the skill bar uses them. Null when done, else why it is refused: a skill not
        /// known, more points on a skill than the trainer's level or the belt allows, more skills
        /// than the balancing allows, or more points than the body has.
        /// </summary>
        public static string Spend(GameServer server, Body body, Dictionary<byte, object> request)
        {
            object buffer, containerId;
            if (!request.TryGetValue((byte)ParameterKey.Buffer, out buffer) || !(buffer is byte[]))
            {
                return "no skill points";
            }
            var points = Data.Deserialize<Dictionary<int, int>>((byte[])buffer) ?? new Dictionary<int, int>();
            request.TryGetValue((byte)ParameterKey.ItemContainerId, out containerId);
            int trainerLevel = server.World.Items.TrainerLevel(containerId is int ? (int)containerId : 0);
            var balancing = server.World.StaticBalancingContainer.Balancing;
            lock (sync)
            {
                var belt = body.SkillBelt;
                if (points.Keys.Any(id => !belt.KnownSkillDefIdLevelMap.ContainsKey(id)))
                {
                    return "a skill is not known";
                }
                if (points.Values.Any(it => it < 0 || it > trainerLevel || it > belt.MaxPerSkillLevels))
                {
                    return "more points on a skill than the trainer teaches";
                }
                if (points.Count(it => it.Value > 0) > balancing.MaxNumberOfSkillsToSpentPointsOn)
                {
                    return "points on too many skills";
                }
                if (points.Values.Sum() > body.Progress.SkillPoints)
                {
                    return "not enough skill points";
                }
                foreach (var spent in points)
                {
                    belt.KnownSkillDefIdLevelMap[spent.Key] = Math.Max(belt.KnownSkillDefIdLevelMap[spent.Key], spent.Value);
                }
                foreach (var slot in belt.Skills)
                {
                    int spent;
                    slot.SkillPointsSpent = points.TryGetValue(slot.Id, out spent) ? spent : 0;
                }
                return null;
            }
        }

        /// <summary>
        /// Tells the player its body as it is now (its skills changed).
        /// </summary>
        public static void SendBody(GamePeer peer)
        {
            peer.SendEvent(EventCode.UpdateBody, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(peer.Body) } });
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
        /// The bolt arrives: it is gone, every other body it reaches takes the damage and burns for
        /// a while, the caster gains the damage dealt as experience, and the impact shows where it
        /// landed.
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
                        (other.Effects ?? (other.Effects = new List<EffectType>())).Add(BoltEffect);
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
                SendGameEvent(server, new GameEvent { Type = GameEvent.GameEventType.AddEffect, EntityId = hit.Id, Effect = BoltEffect, Count = 1 });
                var burning = hit;
                After(BoltEffectSeconds, () =>
                {
                    lock (sync)
                    {
                        burning.Effects.Remove(BoltEffect);
                    }
                    SendGameEvent(server, new GameEvent { Type = GameEvent.GameEventType.RemoveEffect, EntityId = burning.Id, Effect = BoltEffect, Count = 1 });
                });
            }
            var caster = world.Bodies().FirstOrDefault(it => it.Id == projectile.SourceEntityId);
            if (caster != null && hits.Count > 0)
            {
                GainExperience(server, caster, (long)BoltDamage * hits.Count);
            }
        }

        /// <summary>
        /// The body gains the experience; reaching the next level, it levels up: one more skill
        /// point and one more total skill level, and the next level takes the level's experience
        /// times the level reached. Every player is told the gain, the level up with what it brought
        /// (and the share of the world's bodies below that level), and the body as it is now.
        /// </summary>
        private static void GainExperience(GameServer server, Body body, long points)
        {
            LevelUpInfo levelUp = null;
            lock (sync)
            {
                var progress = body.Progress;
                progress.XpCurrent += points;
                if (progress.XpCurrent >= progress.XpNextLevel)
                {
                    progress.Level++;
                    progress.XpCurrentLevelStart = progress.XpNextLevel;
                    progress.XpNextLevel += ExperiencePerLevel * progress.Level;
                    progress.SkillPoints++;
                    body.SkillBelt.MaxTotalSkillLevels++;
                    var bodies = server.World.Bodies();
                    levelUp = new LevelUpInfo
                    {
                        Level = progress.Level,
                        PlayerPercentLowerThanMe = (float)bodies.Count(it => it.Progress != null && it.Progress.Level < progress.Level) / bodies.Count,
                        MaxTotalSkillLevelsChange = 1,
                    };
                }
            }
            SendGameEvent(server, new GameEvent { Type = GameEvent.GameEventType.Experience, EntityId = body.Id, Points = points });
            if (levelUp != null)
            {
                SendGameEvent(server, new GameEvent { Type = GameEvent.GameEventType.LevelUp, EntityId = body.Id, Points = levelUp.Level, Payload = Data.Serialize(levelUp) });
            }
            ConsoleCommands.SendBody(server, body);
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

        /// <summary>
        /// Each living body gets back its health and energy regeneration (per second) for the
        /// seconds passed, up to their maximum; every player is told what changed, as after a hit.
        /// </summary>
        public static void Regenerate(GameServer server, double seconds)
        {
            var changed = new List<Body>();
            lock (sync)
            {
                foreach (var body in server.World.Bodies().Where(it => !it.IsDead))
                {
                    float health = body.Health.ValueAbsolute, energy = body.Energy.ValueAbsolute;
                    body.Health.Value = health + (float)(body.HealthReg * seconds);
                    body.Energy.Value = energy + (float)(body.EnergyReg * seconds);
                    if (body.Health.ValueAbsolute != health || body.Energy.ValueAbsolute != energy)
                    {
                        changed.Add(body);
                    }
                }
            }
            foreach (var body in changed)
            {
                SendCore(server, body);
            }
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
