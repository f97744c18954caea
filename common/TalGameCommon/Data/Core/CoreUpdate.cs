using System;
using System.IO;
using ProtoBuf;

namespace TalGameCommon.Data.Core
{
    /// <summary>
    /// The often changing part of a body (health, energy, position, movement, a few flags) that
    /// the server sends many times a second instead of the whole Body.
    ///
    /// A complete update arrives in the compact binary form (<see cref="Encode"/>,
    /// <see cref="Decode"/>). A delta arrives as a protobuf message that carries only the fields
    /// whose bit is set in <see cref="DeltaFields"/>, plus the Id; <see cref="DeltaInflate"/>
    /// applies it on top of the last complete update of the same body.
    /// </summary>
    [ProtoContract]
    public class CoreUpdate
    {
        /// <summary>
        /// The fields a delta carries, one bit each.
        /// </summary>
        [Flags]
        public enum Field : uint
        {
            None = 0,
            HealthCurrent = 1 << 0,
            EnergyCurrent = 1 << 1,
            HealthReg = 1 << 2,
            EnergyReg = 1 << 3,
            DeterminationCurrent = 1 << 4,
            Position = 1 << 5,
            LookAtDegree = 1 << 6,
            CurrentMaxSpeed = 1 << 7,
            LastMovementDirection = 1 << 8,
            IsUnableToMove = 1 << 9,
            IsDead = 1 << 10,
            IsHidden = 1 << 11,
            IsCCImmunityActive = 1 << 12,
            PositionChangeCounter = 1 << 13,
            LastRelativeTeleportTickMod = 1 << 14,
            SecondsUntilDeterminationImmunityEnds = 1 << 15,
        }

        /// <summary>
        /// Entity id of the body.
        /// </summary>
        [ProtoMember(1)]
        public int Id;

        [ProtoMember(2)]
        public int HealthCurrent;

        [ProtoMember(3)]
        public int EnergyCurrent;

        /// <summary>
        /// Health regenerated per second.
        /// </summary>
        [ProtoMember(4)]
        public double HealthReg;

        /// <summary>
        /// Energy regenerated per second.
        /// </summary>
        [ProtoMember(5)]
        public double EnergyReg;

        [ProtoMember(6)]
        public float DeterminationCurrent;

        [ProtoMember(7)]
        public Vec2 Position;

        /// <summary>
        /// Direction the body looks to, in degrees counter-clockwise from the +X axis.
        /// </summary>
        [ProtoMember(8)]
        public float LookAtDegree;

        [ProtoMember(9)]
        public float CurrentMaxSpeed;

        /// <summary>
        /// Direction of the last movement input, length 1 while moving.
        /// </summary>
        [ProtoMember(10)]
        public Vec2 LastMovementDirection;

        [ProtoMember(11)]
        public bool IsUnableToMove;

        [ProtoMember(12)]
        public bool IsDead;

        [ProtoMember(13)]
        public bool IsHidden;

        [ProtoMember(14)]
        public bool IsCCImmunityActive;

        /// <summary>
        /// Rises with each new sample of the position (a movement, a teleport); a client takes a
        /// sample only with a newer counter.
        /// </summary>
        [ProtoMember(15)]
        public int PositionChangeCounter;

        /// <summary>
        /// Relative tick (wrapped to a short) of the last teleport; a changed value tells the
        /// client to jump instead of interpolating.
        /// </summary>
        [ProtoMember(16)]
        public short LastRelativeTeleportTickMod;

        [ProtoMember(17)]
        public int SecondsUntilDeterminationImmunityEnds;

        /// <summary>
        /// In a delta: the fields it carries. Not part of the compact form.
        /// </summary>
        [ProtoMember(18)]
        public Field DeltaFields;

        /// <summary>
        /// The point length game units away from Position in the LookAtDegree direction.
        /// </summary>
        public Vec2 LookAtFromPositionAndDegreeWithLength(float length)
        {
            double rad = LookAtDegree * Math.PI / 180.0;
            return Position + new Vec2((float)Math.Cos(rad), (float)Math.Sin(rad)) * length;
        }

        /// <summary>
        /// A copy of complete with the fields that delta carries taken from delta. The Id is
        /// complete's; the result carries no DeltaFields.
        /// </summary>
        public static CoreUpdate DeltaInflate(CoreUpdate complete, CoreUpdate delta)
        {
            if (complete == null)
            {
                throw new ArgumentNullException("complete");
            }
            var result = (CoreUpdate)complete.MemberwiseClone();
            result.DeltaFields = Field.None;
            if (delta == null)
            {
                return result;
            }
            Field f = delta.DeltaFields;
            if ((f & Field.HealthCurrent) != 0) result.HealthCurrent = delta.HealthCurrent;
            if ((f & Field.EnergyCurrent) != 0) result.EnergyCurrent = delta.EnergyCurrent;
            if ((f & Field.HealthReg) != 0) result.HealthReg = delta.HealthReg;
            if ((f & Field.EnergyReg) != 0) result.EnergyReg = delta.EnergyReg;
            if ((f & Field.DeterminationCurrent) != 0) result.DeterminationCurrent = delta.DeterminationCurrent;
            if ((f & Field.Position) != 0) result.Position = delta.Position;
            if ((f & Field.LookAtDegree) != 0) result.LookAtDegree = delta.LookAtDegree;
            if ((f & Field.CurrentMaxSpeed) != 0) result.CurrentMaxSpeed = delta.CurrentMaxSpeed;
            if ((f & Field.LastMovementDirection) != 0) result.LastMovementDirection = delta.LastMovementDirection;
            if ((f & Field.IsUnableToMove) != 0) result.IsUnableToMove = delta.IsUnableToMove;
            if ((f & Field.IsDead) != 0) result.IsDead = delta.IsDead;
            if ((f & Field.IsHidden) != 0) result.IsHidden = delta.IsHidden;
            if ((f & Field.IsCCImmunityActive) != 0) result.IsCCImmunityActive = delta.IsCCImmunityActive;
            if ((f & Field.PositionChangeCounter) != 0) result.PositionChangeCounter = delta.PositionChangeCounter;
            if ((f & Field.LastRelativeTeleportTickMod) != 0) result.LastRelativeTeleportTickMod = delta.LastRelativeTeleportTickMod;
            if ((f & Field.SecondsUntilDeterminationImmunityEnds) != 0) result.SecondsUntilDeterminationImmunityEnds = delta.SecondsUntilDeterminationImmunityEnds;
            return result;
        }

        /// <summary>
        /// Writes the compact form of a complete update: the fields in declaration order, bools
        /// packed into one flag byte (bit 0 IsUnableToMove, 1 IsDead, 2 IsHidden,
        /// 3 IsCCImmunityActive), all little-endian. DeltaFields is not written.
        /// </summary>
        public byte[] Encode()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Id);
                writer.Write(HealthCurrent);
                writer.Write(EnergyCurrent);
                writer.Write(HealthReg);
                writer.Write(EnergyReg);
                writer.Write(DeterminationCurrent);
                writer.Write(Position.X);
                writer.Write(Position.Y);
                writer.Write(LookAtDegree);
                writer.Write(CurrentMaxSpeed);
                writer.Write(LastMovementDirection.X);
                writer.Write(LastMovementDirection.Y);
                byte flags = 0;
                if (IsUnableToMove) flags |= 1;
                if (IsDead) flags |= 2;
                if (IsHidden) flags |= 4;
                if (IsCCImmunityActive) flags |= 8;
                writer.Write(flags);
                writer.Write(PositionChangeCounter);
                writer.Write(LastRelativeTeleportTickMod);
                writer.Write(SecondsUntilDeterminationImmunityEnds);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the compact form written by <see cref="Encode"/>.
        /// </summary>
        public static CoreUpdate Decode(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                var cu = new CoreUpdate();
                cu.Id = reader.ReadInt32();
                cu.HealthCurrent = reader.ReadInt32();
                cu.EnergyCurrent = reader.ReadInt32();
                cu.HealthReg = reader.ReadDouble();
                cu.EnergyReg = reader.ReadDouble();
                cu.DeterminationCurrent = reader.ReadSingle();
                cu.Position = new Vec2(reader.ReadSingle(), reader.ReadSingle());
                cu.LookAtDegree = reader.ReadSingle();
                cu.CurrentMaxSpeed = reader.ReadSingle();
                cu.LastMovementDirection = new Vec2(reader.ReadSingle(), reader.ReadSingle());
                byte flags = reader.ReadByte();
                cu.IsUnableToMove = (flags & 1) != 0;
                cu.IsDead = (flags & 2) != 0;
                cu.IsHidden = (flags & 4) != 0;
                cu.IsCCImmunityActive = (flags & 8) != 0;
                cu.PositionChangeCounter = reader.ReadInt32();
                cu.LastRelativeTeleportTickMod = reader.ReadInt16();
                cu.SecondsUntilDeterminationImmunityEnds = reader.ReadInt32();
                return cu;
            }
        }
    }
}
