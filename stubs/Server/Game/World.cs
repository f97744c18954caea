// Part of the game-server stand-in (not the game's server): the in-memory world all connections
// share. It holds a small map built with the shared library, the server info, the static balancing
// data, the clock and the players' bodies, and moves a body as its client asks within the body's
// speed and the map's bounds.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Item;
using TalGameCommon.Data.Map;
using TalGameCommon.Utils;

namespace Server
{
    public class World
    {
        /// <summary>
        /// Length of a game tick in seconds.
        /// </summary>
        public const float TickSeconds = 0.05f;

        /// <summary>
        /// Units per second a player's body runs.
        /// </summary>
        public const float PlayerMaxSpeed = 6f;

        /// <summary>
        /// A movement may be this much longer than the speed allows (the client sums up its frames).
        /// </summary>
        private const float MoveTolerance = 1.1f;

        private const float PlayerRadius = 0.5f;

        private readonly object sync = new object();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Dictionary<int, Body> bodies = new Dictionary<int, Body>();
        private int nextEntityId = 1;
        private long nextUniqueId = 1000;

        public readonly Map Map;
        /// <summary>
        /// The map as GetMap sends it; MapInfo.BinaryHash is its hash.
        /// </summary>
        public readonly byte[] MapBytes;
        public readonly MapInfo MapInfo;
        public readonly ServerInfo ServerInfo;
        public readonly StaticBalancingContainer StaticBalancingContainer;
        /// <summary>
        /// The item containers and the statics the players use.
        /// </summary>
        public readonly ItemContainers Items = new ItemContainers();

        /// <summary>
        /// A world on the map given (a map file's, --map), or else on a map of one grass zone.
        /// </summary>
        public World(Map map = null)
        {
            Map = map ?? CreateMap();
            MapBytes = Data.Serialize(Map);
            MapInfo = new MapInfo { Id = 1, BinaryHash = HashCalculator.Instance.Hash(MapBytes), IsDownloadable = false };
            ServerInfo = new ServerInfo { UsesOpenTime = false };
            StaticBalancingContainer = CreateStaticBalancingContainer();
        }

        /// <summary>
        /// Milliseconds since the world started: the server time the clients' pings read.
        /// </summary>
        public int ServerTimeMs
        {
            get { return (int)clock.ElapsedMilliseconds; }
        }

        /// <summary>
        /// Game time in seconds; it runs with the server time.
        /// </summary>
        public double GameTime
        {
            get { return clock.Elapsed.TotalSeconds; }
        }

        public int RelativeTicks
        {
            get { return (int)(clock.Elapsed.TotalSeconds / TickSeconds); }
        }

        /// <summary>
        /// A new player body named name, placed in the map's middle a little apart from the bodies
        /// before it.
        /// </summary>
        public Body SpawnPlayer(string name, out long uniqueId)
        {
            lock (sync)
            {
                int id = nextEntityId++;
                uniqueId = nextUniqueId++;
                var center = Map.Bounds.Center;
                var body = new Body
                {
                    Id = id,
                    Name = name,
                    Position = new Vec2(center.X + (id % 8) * 2f, center.Y + (id / 8 % 8) * 2f),
                    Radius = PlayerRadius,
                    Health = new CappedValueInt(0, 100, 100),
                    Energy = new CappedValueInt(0, 100, 100),
                    HealthReg = 1f,
                    EnergyReg = 5f,
                    CurrentMaxSpeed = PlayerMaxSpeed,
                    BaseMaxSpeed = PlayerMaxSpeed,
                    WeightMax = 100f,
                    SkillBelt = SkillCasts.NewSkillBelt(),
                    // level 1 with four skill points to spend at a trainer
                    Progress = new CharacterProgress { Level = 1, XpNextLevel = SkillCasts.ExperiencePerLevel, SkillPoints = 4 },
                    Armor = new Armor { Name = "armor_cloth", Type = ArmorType.cloth, Parts = new List<string>() },
                    Weapon = new Weapon { Name = "weapon_staff", Type = WeaponType.staff },
                };
                body.LookAt = body.Position + new Vec2(1f, 0f);
                bodies[id] = body;
                return body;
            }
        }

        public void Remove(int entityId)
        {
            lock (sync)
            {
                bodies.Remove(entityId);
            }
        }

        public List<Body> Bodies()
        {
            lock (sync)
            {
                return bodies.Values.ToList();
            }
        }

        /// <summary>
        /// Moves the body by the movement's change, shortened to what its speed allows in the
        /// movement's time and kept inside the map; its position change counter rises. Null for an
        /// unknown body.
        /// </summary>
        public CoreUpdate Move(int entityId, BodyMovement movement)
        {
            lock (sync)
            {
                Body body;
                if (!bodies.TryGetValue(entityId, out body))
                {
                    return null;
                }
                if (!body.IsUnableToMove && !body.IsDead)
                {
                    float maxDistance = body.CurrentMaxSpeed * Math.Max(0f, movement.DeltaTime) * MoveTolerance;
                    Vec2 change = movement.PositionChange.ClampToLength(maxDistance);
                    Rect2 bounds = Map.Bounds;
                    var position = body.Position + change;
                    position = new Vec2(
                        Math.Max(bounds.Min.X, Math.Min(bounds.Max.X, position.X)),
                        Math.Max(bounds.Min.Y, Math.Min(bounds.Max.Y, position.Y)));
                    body.Velocity = movement.DeltaTime > 0f ? (position - body.Position) / movement.DeltaTime : Vec2.Zero;
                    body.Position = position;
                }
                // each movement is a new sample of the body's position: the clients take one only
                // with a newer counter
                body.PositionChangeCounter++;
                body.LookAt = movement.LookAt;
                return CoreOf(body, movement.LastMovementDirection);
            }
        }

        public CoreUpdate CoreOf(Body body, Vec2 lastMovementDirection)
        {
            Vec2 look = body.LookAt - body.Position;
            return new CoreUpdate
            {
                Id = body.Id,
                HealthCurrent = (int)body.Health.Value,
                EnergyCurrent = (int)body.Energy.Value,
                HealthReg = body.HealthReg,
                EnergyReg = body.EnergyReg,
                DeterminationCurrent = body.DeterminationCurrent.Value,
                Position = body.Position,
                LookAtDegree = look.SqLength > 0f ? (float)(Math.Atan2(look.Y, look.X) * 180.0 / Math.PI) : 0f,
                CurrentMaxSpeed = body.CurrentMaxSpeed,
                LastMovementDirection = lastMovementDirection,
                IsUnableToMove = body.IsUnableToMove,
                IsDead = body.IsDead,
                IsHidden = body.IsHidden,
                IsCCImmunityActive = body.IsCCImmunityActive,
                PositionChangeCounter = body.PositionChangeCounter,
                LastRelativeTeleportTickMod = body.LastRelativeTeleportTickMod,
                SecondsUntilDeterminationImmunityEnds = body.SecondsUntilDeterminationImmunityEnds,
            };
        }

        /// <summary>
        /// A 256 x 256 map of one grass zone, whose entry solves the opportunity opt_enter_zone.
        /// </summary>
        private static Map CreateMap()
        {
            var bounds = new Rect2(0f, 0f, 256f, 256f);
            var grass = new ZoneGround.Type { GroundId = 1, MovementSpeedModifier = 1f, HasGrass = true };
            var zone = new Zone
            {
                AABB = bounds,
                Biome = Zone.BiomeType.BioEmerald,
                Ground = new ZoneGround(16, 16, grass),
                TerrainAsset = "terrain_default",
                OpportunitySolved = "opt_enter_zone",
                AssetInstances = new List<AssetInstance>(),
                PolygonAssets = new List<PolygonAsset>(),
                InitialEntityPositions = new List<InitialEntityPosition>(),
                Triggers = new List<Trigger>(),
                CollisionInformations = new List<CollisionInformation>(),
            };
            return new Map
            {
                Version = 1,
                ExportInfo = "server stand-in",
                Bounds = bounds,
                MinimapSprite = "minimap_stand_in",
                Zones = new List<Zone> { zone },
                Paths = new List<MapPath>(),
                Areas = new List<MapArea>(),
                Graphs = new List<MapGraph>(),
                Roads = new List<MapRoads>(),
            };
        }

        /// <summary>
        /// The balancing, the two skills of SkillCasts and the items of ItemContainers.
        /// </summary>
        private static StaticBalancingContainer CreateStaticBalancingContainer()
        {
            return new StaticBalancingContainer
            {
                Balancing = new Balancing
                {
                    MaxSkillPointsPerSkill = 5,
                    MaxNumberOfSkillsToSpentPointsOn = 10,
                    AbilitySpeedFactor = 1f,
                    CooldownSpeedFactor = 1f,
                    RunSpeedFactor = 1f,
                    FarseerStaticCollisionCellsPerWorldUnit = 1f,
                    FarseerStaticCollisionGridSmooth = true,
                    FarseerStaticCollisionBoxFactor = 1f,
                    FarseerStaticCollisionMaxResolveSteps = 8,
                },
                SkillDefinitions = new SkillDefinitions { Definitions = SkillCasts.Definitions() },
                ItemDefinitions = new ItemDefinitions { Definitions = ItemContainers.Definitions().Concat(Social.Definitions()).ToArray() },
                ItemRecipes = new ItemRecipes { Recipes = ItemContainers.Recipes() },
                EmptyCharacterStats = ItemContainers.EmptyStats(),
            };
        }
    }
}
