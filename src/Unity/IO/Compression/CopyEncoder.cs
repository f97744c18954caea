using System;

namespace Unity.IO.Compression {
    // Encoder for storing uncompressed data
    internal class CopyEncoder {
        /// <summary>
        /// PaddingSize reserves space for the block header and the LEN/NLEN fields.
        /// </summary>
        private const int PaddingSize = 5; // If less than 5 bytes are available, we need to flush the buffer

        // We need uncompressed bytes to be written in chunks
        private const int MaxUncompressedBlockSize = 65536; // 2^16, upper bound for a chunk of uncompressed bytes

        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal) {
            int count = 0;

            if (input != null) {
                // Limited by the space left in the output, so a block may hold fewer bytes than
                // are available. BitsInBuffer is subtracted as well, to cover pending bits.
                count = Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer);

                // Need to make room for the other characteristics in the same byte.  Can be optimized, but cost is minimal
                if (count > MaxUncompressedBlockSize - PaddingSize) {
                    // Keeps the count within ushort, because LEN is written as 16 bits.
                    count = MaxUncompressedBlockSize - PaddingSize;
                }
            }

            // IFinal indicates this is the end of the data
            if (isFinal) {
                output.WriteBits(3, 1); // '100' IFinal Enabled, Static Trees
            }
            else {
                output.WriteBits(3, 0); // '000' IFinal Disabled, Static Trees
            }

            // Flush bits and write LEN and NLEN
            output.FlushBits();
            // Stored blocks need LEN to start on a byte boundary, which is why the bits are
            // flushed just before.
            WriteLenNLen((ushort)count, output);

            // Uncompressed blocks consist of a pair of LEN and NLEN integers
            // These are used as a basic custom to ensure the data came across correctly
            // LEN is the length in bytes, NLEN is the ones complement of LEN
            // If input is null, just write LEN and NLEN which will be a value of 0
            if (input != null && count > 0) {
                output.WriteBytes(input.Buffer, input.StartIndex, count);
                input.ConsumeBytes(count);
            }
        }

        // Write len and nlen at byte boundaries
        private void WriteLenNLen(ushort len, OutputBuffer output) {
            // Write the size out
            output.WriteUInt16(len);

            // Ones complement of length is encoded
            ushort onesCompLen = (ushort)~len;
            output.WriteUInt16(onesCompLen);
        }
    }
}
