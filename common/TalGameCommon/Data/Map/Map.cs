using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// A whole game map as exported by the map generator: its zones with their ground and
    /// placed assets, and the map-wide paths, areas, graphs and roads. The server sends it while
    /// loading (or the client downloads it) and the client caches it in its storage.
    /// </summary>
    [ProtoContract]
    public class Map
    {
        /// <summary>
        /// Version of the map format.
        /// </summary>
        [ProtoMember(1)]
        public int Version;

        /// <summary>
        /// Free text about the export (tool, date, settings).
        /// </summary>
        [ProtoMember(2)]
        public string ExportInfo;

        /// <summary>
        /// The area the map covers, in game units.
        /// </summary>
        [ProtoMember(3)]
        public Rect2 Bounds;

        /// <summary>
        /// Sprite name of the minimap.
        /// </summary>
        [ProtoMember(4)]
        public string MinimapSprite;

        /// <summary>
        /// Prefab holding the map's audio triggers.
        /// </summary>
        [ProtoMember(5)]
        public string AssetAudioTriggerMap;

        [ProtoMember(6)]
        public List<Zone> Zones;

        [ProtoMember(7)]
        public List<MapPath> Paths;

        [ProtoMember(8)]
        public List<MapArea> Areas;

        [ProtoMember(9)]
        public List<MapGraph> Graphs;

        [ProtoMember(10)]
        public List<MapRoads> Roads;

        private Dictionary<long, Zone> zoneIndex;
        private float zoneIndexCellWidth;
        private float zoneIndexCellHeight;

        /// <summary>
        /// The zone containing the position, or null. Zones of a map share one size and lie on
        /// a grid, so the zone is looked up by grid cell (the index is built on first use); a
        /// position the index misses is searched in all zones.
        /// </summary>
        public Zone GetZoneQuick(Vec2 position)
        {
            if (Zones == null || Zones.Count == 0)
            {
                return null;
            }
            if (zoneIndex == null)
            {
                BuildZoneIndex();
            }
            Zone zone;
            if (zoneIndex.TryGetValue(CellKey(position), out zone) && zone.AABB.Contains(position))
            {
                return zone;
            }
            foreach (Zone it in Zones)
            {
                if (it != null && it.AABB.Contains(position))
                {
                    return it;
                }
            }
            return null;
        }

        private void BuildZoneIndex()
        {
            zoneIndex = new Dictionary<long, Zone>();
            Zone first = Zones.FirstOrDefault(it => it != null && it.Width > 0f && it.Height > 0f);
            zoneIndexCellWidth = first != null ? first.Width : 1f;
            zoneIndexCellHeight = first != null ? first.Height : 1f;
            foreach (Zone zone in Zones)
            {
                if (zone == null)
                {
                    continue;
                }
                long key = CellKey(zone.AABB.Center);
                if (!zoneIndex.ContainsKey(key))
                {
                    zoneIndex[key] = zone;
                }
            }
        }

        private long CellKey(Vec2 position)
        {
            long x = (long)Math.Floor((position.X - Bounds.Left) / zoneIndexCellWidth);
            long y = (long)Math.Floor((position.Y - Bounds.Top) / zoneIndexCellHeight);
            return (x << 32) ^ (y & 0xffffffffL);
        }
    }
}
