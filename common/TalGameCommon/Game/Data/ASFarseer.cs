using log4net;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using TalGameCommon.Game.Spatial;

namespace TalGameCommon.Game.Data
{
    /// <summary>
    /// Turns the static obstacles of a map into its collision grid, the same obstacles the zone
    /// spawner builds colliders from: every CollisionInformation of a zone (placed from the zone's
    /// minimum corner) and of every asset copy marked HasCollision (placed at the copy's position).
    /// Polygons fill the cells whose centre they contain, obstacles without a hull the cells within
    /// their radius; hulls are used as they are, without the copy's rotation or scale.
    ///
    /// High obstacles get the value 2, low ones (IsLow) the value 1, so movement (threshold
    /// GridTags.Terrain, 1) is blocked by both, while rays with threshold 2 (sight, target
    /// previews) pass over low ones.
    /// </summary>
    public static class ASFarseer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ASFarseer));

        public const byte ValueLow = 1;
        public const byte ValueHigh = 2;

        /// <summary>
        /// Adds the obstacles of map to grid. blockersAdded counts the obstacles that filled at least
        /// one cell; blockerRejectedDueToSize counts those too small for the grid's cells (they
        /// contain no cell centre) or without a usable shape, which leave the grid unchanged.
        /// </summary>
        public static void LoadStaticMapIntoGrid(GridCollision grid, Map map, out int blockersAdded, out int blockerRejectedDueToSize)
        {
            blockersAdded = 0;
            blockerRejectedDueToSize = 0;
            if (grid == null || map == null || map.Zones == null)
            {
                return;
            }

            foreach (var zone in map.Zones)
            {
                if (zone == null)
                {
                    continue;
                }

                if (zone.CollisionInformations != null)
                {
                    foreach (var info in zone.CollisionInformations)
                    {
                        Add(grid, info, zone.AABB.Min, ref blockersAdded, ref blockerRejectedDueToSize);
                    }
                }

                if (zone.AssetInstances != null)
                {
                    foreach (var asset in zone.AssetInstances)
                    {
                        if (asset == null || asset.CollisionInformation == null || asset.Transformations == null)
                        {
                            continue;
                        }
                        foreach (var transformation in asset.Transformations)
                        {
                            if (transformation == null || !transformation.HasCollision)
                            {
                                continue;
                            }
                            var relative = transformation.RelativePositionWithHeight;
                            var position = zone.GetPositionFromRelative(new Vec2(relative.X, relative.Y));
                            Add(grid, asset.CollisionInformation, position, ref blockersAdded, ref blockerRejectedDueToSize);
                        }
                    }
                }
            }

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("{0} blockers added to the collision grid, {1} rejected due to size", blockersAdded, blockerRejectedDueToSize);
            }
        }

        private static void Add(GridCollision grid, CollisionInformation info, Vec2 position, ref int added, ref int rejected)
        {
            if (info == null)
            {
                return;
            }
            var value = info.IsLow ? ValueLow : ValueHigh;
            int filled;
            if (info.CollisionHull != null && info.CollisionHull.Length > 0)
            {
                filled = grid.AddGridPolygon(position, 0f, Vec2.One, info.CollisionHull, false, value);
            }
            else
            {
                filled = grid.AddGridCircle(position, info.CollisionRadius, value);
            }

            if (filled > 0)
            {
                added++;
            }
            else
            {
                rejected++;
            }
        }
    }
}
