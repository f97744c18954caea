using System.IO;
using TalGameCommon.Utils;

namespace Assets.Code.Utils
{
    /// <summary>
    /// Builds a 32-bit hash from a stream of values: Clear, Add the values in a fixed order, then
    /// CalculateHash. The same values in the same order give the same hash (MurmurHash3 of their
    /// little-endian bytes, see HashCalculator). Instance is shared and not thread-safe, so callers
    /// on the main thread Clear it first.
    /// </summary>
    public class StreamHash
    {
        private static readonly StreamHash instance = new StreamHash();

        public static StreamHash Instance
        {
            get { return instance; }
        }

        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public StreamHash()
        {
            writer = new BinaryWriter(stream);
        }

        public StreamHash Clear()
        {
            writer.Flush();
            stream.SetLength(0);
            return this;
        }

        public StreamHash Add(float value)
        {
            writer.Write(value);
            return this;
        }

        public StreamHash Add(int value)
        {
            writer.Write(value);
            return this;
        }

        public StreamHash Add(short value)
        {
            writer.Write(value);
            return this;
        }

        public StreamHash Add(byte value)
        {
            writer.Write(value);
            return this;
        }

        public uint CalculateHash()
        {
            writer.Flush();
            return HashCalculator.Instance.Hash(stream.ToArray());
        }
    }
}
