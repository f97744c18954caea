namespace TalGame.EventManagement
{
    /// <summary>
    /// Reads fields packed into the bits of an int, as the server packs several small values into
    /// one event parameter.
    /// </summary>
    public static class BitUtils
    {
        /// <summary>
        /// The bits-wide field of value starting at bit offset (0 is the lowest bit), read as a
        /// two's complement number, so the field can hold negative values. For example the field
        /// 16 bits wide at offset 16 of 0xFFFE0005 is -2, the one at offset 0 is 5.
        /// </summary>
        public static int ReadInt(int value, int bits, int offset)
        {
            if (bits <= 0)
            {
                return 0;
            }
            if (bits >= 32)
            {
                return value >> offset;
            }
            // Shifting the field to the top and back down again fills the high bits with its sign.
            int shiftLeft = 32 - bits - offset;
            if (shiftLeft < 0)
            {
                return value >> offset;
            }
            return (value << shiftLeft) >> (32 - bits);
        }
    }
}
