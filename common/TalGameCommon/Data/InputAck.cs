using System;
using System.IO;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The server's answer to a <see cref="BodyMovement"/>: the position it accepted for that
    /// sequence number and the state of the skill slots. It travels in a compact binary form, see
    /// <see cref="Encode"/> and <see cref="Decode"/>.
    /// </summary>
    [ProtoContract]
    public class InputAck
    {
        /// <summary>
        /// The SeqNr of the acknowledged BodyMovement.
        /// </summary>
        [ProtoMember(1)]
        public int SeqNr;

        /// <summary>
        /// The position the server accepted after that movement.
        /// </summary>
        [ProtoMember(2)]
        public Vec2 Position;

        [ProtoMember(3)]
        public bool IsUnableToMove;

        /// <summary>
        /// Bit i is set when skill slot i can be cast now.
        /// </summary>
        [ProtoMember(4)]
        public uint CanCastBits;

        /// <summary>
        /// Bit i is set when the toggle skill in slot i is switched on.
        /// </summary>
        [ProtoMember(5)]
        public uint IsToggledBits;

        /// <summary>
        /// Whether skill slot slotNr can be cast; slots outside 0..31 never can.
        /// </summary>
        public bool CanCast(int slotNr)
        {
            return IsBitSet(CanCastBits, slotNr);
        }

        /// <summary>
        /// Whether the toggle skill in slot slotNr is on; slots outside 0..31 never are.
        /// </summary>
        public bool IsToggled(int slotNr)
        {
            return IsBitSet(IsToggledBits, slotNr);
        }

        private static bool IsBitSet(uint bits, int nr)
        {
            return nr >= 0 && nr < 32 && (bits & (1u << nr)) != 0;
        }

        /// <summary>
        /// Writes the compact form: SeqNr (int), Position X and Y (float), a flag byte (bit 0
        /// IsUnableToMove), CanCastBits and IsToggledBits (uint), all little-endian.
        /// </summary>
        public byte[] Encode()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(SeqNr);
                writer.Write(Position.X);
                writer.Write(Position.Y);
                writer.Write((byte)(IsUnableToMove ? 1 : 0));
                writer.Write(CanCastBits);
                writer.Write(IsToggledBits);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the compact form written by <see cref="Encode"/>.
        /// </summary>
        public static InputAck Decode(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                var ack = new InputAck();
                ack.SeqNr = reader.ReadInt32();
                ack.Position = new Vec2(reader.ReadSingle(), reader.ReadSingle());
                ack.IsUnableToMove = (reader.ReadByte() & 1) != 0;
                ack.CanCastBits = reader.ReadUInt32();
                ack.IsToggledBits = reader.ReadUInt32();
                return ack;
            }
        }
    }
}
