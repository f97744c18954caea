using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// One asset (prefab) placed many times in a zone.
    /// </summary>
    [ProtoContract]
    public class AssetInstance
    {
        /// <summary>
        /// Where and how one copy is placed.
        /// </summary>
        [ProtoContract]
        public class Transformation
        {
            /// <summary>
            /// X and Y as fractions of the zone size (0 to 1), Z the height in game units.
            /// </summary>
            [ProtoMember(1)]
            public Vec3 RelativePositionWithHeight;

            /// <summary>
            /// Rotation in Euler degrees.
            /// </summary>
            [ProtoMember(2)]
            public Vec3 Rotation;

            [ProtoMember(3)]
            public Vec3 Scale;

            /// <summary>
            /// Whether this copy blocks movement with the asset's CollisionInformation.
            /// </summary>
            [ProtoMember(4)]
            public bool HasCollision;
        }

        /// <summary>
        /// Prefab name.
        /// </summary>
        [ProtoMember(1)]
        public string Asset;

        [ProtoMember(2)]
        public List<Transformation> Transformations;

        /// <summary>
        /// The obstacle each copy with HasCollision forms, or null.
        /// </summary>
        [ProtoMember(3)]
        public CollisionInformation CollisionInformation;
    }
}
