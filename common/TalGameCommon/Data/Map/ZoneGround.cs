using System;
using System.Collections.Generic;
using ProtoBuf;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// The ground of a zone as a grid of Width by Height cells, each with its ground type. Cell
    /// (0, 0) lies at the zone's minimum corner.
    /// </summary>
    [ProtoContract]
    public class ZoneGround
    {
        /// <summary>
        /// What one cell of ground is like. A value type: GetTypeAt returns a copy, which is
        /// changed and put back with SetTypeAt.
        /// </summary>
        [ProtoContract]
        public struct Type
        {
            /// <summary>
            /// Terrain kind (sounds, footsteps), 0 for no ground.
            /// </summary>
            [ProtoMember(1)]
            public int GroundId;

            /// <summary>
            /// Group of cells that see each other (e.g. inside a forest), 0 for none.
            /// </summary>
            [ProtoMember(2)]
            public int VisibilityGroup;

            /// <summary>
            /// Factor on the movement speed on this ground.
            /// </summary>
            [ProtoMember(3)]
            public float MovementSpeedModifier;

            [ProtoMember(4)]
            public bool HasGrass;

            [ProtoMember(5)]
            public bool HasRoad;
        }

        [ProtoMember(1)]
        public int Width;

        [ProtoMember(2)]
        public int Height;

        /// <summary>
        /// The cells row by row: cell (x, y) at index y * Width + x.
        /// </summary>
        [ProtoMember(3, OverwriteList = true)]
        public List<Type> Types = new List<Type>();

        public ZoneGround()
        {
        }

        /// <summary>
        /// A grid of width by height cells, all set to initial.
        /// </summary>
        public ZoneGround(int width, int height, Type initial)
        {
            Width = Math.Max(0, width);
            Height = Math.Max(0, height);
            Types = new List<Type>(Width * Height);
            for (int i = 0; i < Width * Height; i++)
            {
                Types.Add(initial);
            }
        }

        /// <summary>
        /// The type of cell (x, y); cells outside the grid read as the default type.
        /// </summary>
        public Type GetTypeAt(int x, int y)
        {
            int index = IndexOf(x, y);
            return index >= 0 ? Types[index] : default(Type);
        }

        /// <summary>
        /// Sets the type of cell (x, y); cells outside the grid are ignored.
        /// </summary>
        public void SetTypeAt(int x, int y, Type type)
        {
            int index = IndexOf(x, y);
            if (index >= 0)
            {
                Types[index] = type;
            }
        }

        private int IndexOf(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height || Types == null)
            {
                return -1;
            }
            int index = y * Width + x;
            return index < Types.Count ? index : -1;
        }
    }
}
