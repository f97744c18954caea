using System;
using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// One rectangular zone of a map: its area, biome, ground, the assets and entities placed in
    /// it, its triggers and obstacles. Positions inside a zone are given relative to it, as
    /// fractions of its size (see <see cref="GetPositionFromRelative"/>).
    /// </summary>
    [ProtoContract]
    public class Zone
    {
        /// <summary>
        /// The look and sound of a zone's landscape.
        /// </summary>
        public enum BiomeType
        {
            BioEmerald,
        }

        /// <summary>
        /// The area of the zone in game units.
        /// </summary>
        [ProtoMember(1)]
        public Rect2 AABB;

        [ProtoMember(2)]
        public BiomeType Biome;

        [ProtoMember(3)]
        public ZoneGround Ground;

        /// <summary>
        /// Terrain prefab of the zone, if it has one.
        /// </summary>
        [ProtoMember(4)]
        public string TerrainAsset;

        [ProtoMember(5)]
        public ZoneSplat ZoneSplat;

        /// <summary>
        /// Opportunity solved by entering the zone.
        /// </summary>
        [ProtoMember(6)]
        public string OpportunitySolved;

        [ProtoMember(7)]
        public List<AssetInstance> AssetInstances;

        [ProtoMember(8)]
        public List<PolygonAsset> PolygonAssets;

        [ProtoMember(9)]
        public List<InitialEntityPosition> InitialEntityPositions;

        [ProtoMember(10)]
        public List<Trigger> Triggers;

        [ProtoMember(11)]
        public List<CollisionInformation> CollisionInformations;

        public float Width
        {
            get { return AABB.Width; }
        }

        public float Height
        {
            get { return AABB.Height; }
        }

        /// <summary>
        /// The game position of a position relative to the zone: (0, 0) is the zone's minimum
        /// corner, (1, 1) its maximum corner.
        /// </summary>
        public Vec2 GetPositionFromRelative(Vec2 relative)
        {
            return AABB.Min + new Vec2(relative.X * Width, relative.Y * Height);
        }

        /// <summary>
        /// The ground type at the game position: the Ground cell the position falls into
        /// (positions outside the zone use the nearest edge cell). A zone without ground gives
        /// the default type.
        /// </summary>
        public ZoneGround.Type GetGroundTypeAt(Vec2 position)
        {
            if (Ground == null || Ground.Width <= 0 || Ground.Height <= 0 || Width <= 0f || Height <= 0f)
            {
                return default(ZoneGround.Type);
            }
            Vec2 offset = position - AABB.Min;
            int x = (int)Math.Floor(offset.X / Width * Ground.Width);
            int y = (int)Math.Floor(offset.Y / Height * Ground.Height);
            x = Math.Max(0, Math.Min(Ground.Width - 1, x));
            y = Math.Max(0, Math.Min(Ground.Height - 1, y));
            return Ground.GetTypeAt(x, y);
        }
    }
}
