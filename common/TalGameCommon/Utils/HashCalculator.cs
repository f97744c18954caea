namespace TalGameCommon.Utils
{
    /// <summary>
    /// Content hash of binary data, e.g. of a serialized map: the server announces the hash of its
    /// map (MapInfo.BinaryHash) and the client compares it with the hash of its cached copy, so
    /// both sides must use this calculator. The hash is 32-bit MurmurHash3 (x86 variant) with seed
    /// 0; a null array hashes like an empty one.
    /// </summary>
    public class HashCalculator
    {
        private static readonly HashCalculator instance = new HashCalculator();

        public static HashCalculator Instance
        {
            get { return instance; }
        }

        private const uint C1 = 0xcc9e2d51;
        private const uint C2 = 0x1b873593;

        public uint Hash(byte[] data)
        {
            return Hash(data, 0);
        }

        public uint Hash(byte[] data, uint seed)
        {
            uint h = seed;
            int length = data != null ? data.Length : 0;
            int blocks = length / 4;

            for (int i = 0; i < blocks; i++)
            {
                int o = i * 4;
                uint k = (uint)(data[o] | data[o + 1] << 8 | data[o + 2] << 16 | data[o + 3] << 24);
                k *= C1;
                k = RotateLeft(k, 15);
                k *= C2;

                h ^= k;
                h = RotateLeft(h, 13);
                h = h * 5 + 0xe6546b64;
            }

            int tail = blocks * 4;
            uint k1 = 0;
            switch (length & 3)
            {
                case 3:
                    k1 ^= (uint)data[tail + 2] << 16;
                    goto case 2;
                case 2:
                    k1 ^= (uint)data[tail + 1] << 8;
                    goto case 1;
                case 1:
                    k1 ^= data[tail];
                    k1 *= C1;
                    k1 = RotateLeft(k1, 15);
                    k1 *= C2;
                    h ^= k1;
                    break;
            }

            h ^= (uint)length;
            h ^= h >> 16;
            h *= 0x85ebca6b;
            h ^= h >> 13;
            h *= 0xc2b2ae35;
            h ^= h >> 16;
            return h;
        }

        private static uint RotateLeft(uint x, int r)
        {
            return (x << r) | (x >> (32 - r));
        }
    }
}
