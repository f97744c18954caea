using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// The textured ground of a zone: splat maps (PNG images whose channels weigh the ground
    /// textures) and the shader settings of each texture.
    /// </summary>
    [ProtoContract]
    public class ZoneSplat
    {
        /// <summary>
        /// PNG files of the splat maps.
        /// </summary>
        [ProtoMember(1)]
        public List<byte[]> SplatPngs;

        /// <summary>
        /// Number of splat maps the shader uses.
        /// </summary>
        [ProtoMember(2)]
        public int SplatCount;

        /// <summary>
        /// Names of the ground textures, one per splat channel.
        /// </summary>
        [ProtoMember(3)]
        public List<string> TexNames;

        [ProtoMember(4)]
        public List<float> TexDepths;

        [ProtoMember(5)]
        public List<float> TexHeights;

        /// <summary>
        /// Texture movement per texture.
        /// </summary>
        [ProtoMember(6)]
        public List<Vec4> Moves;

        [ProtoMember(7)]
        public Vec4 MoveDisplacement;

        [ProtoMember(8)]
        public double HeightDepth;

        [ProtoMember(9)]
        public double BlendDepth;

        [ProtoMember(10)]
        public double GlobalScale;

        [ProtoMember(11)]
        public double Border;

        /// <summary>
        /// Direction of "down" for the shader.
        /// </summary>
        [ProtoMember(12)]
        public Vec3 Down;
    }
}
