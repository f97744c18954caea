// Completes the partial copy of the Unity port of System.IO.Compression in src/Unity/IO/Compression
// (namespace Unity.IO.Compression): the buffer a deflate encoder writes its blocks into
// (CopyEncoder.GetBlock), bits least significant first as deflate stores them.
using System;

namespace Unity.IO.Compression
{
    public class OutputBuffer
    {
        private byte[] byteBuffer;
        private int pos;
        private uint bitBuf;
        private int bitCount;

        /// <summary>
        /// Writes from now on into output, from its start.
        /// </summary>
        public void UpdateBuffer(byte[] output)
        {
            byteBuffer = output;
            pos = 0;
        }

        public int BytesWritten
        {
            get { return pos; }
        }

        public int FreeBytes
        {
            get { return byteBuffer != null ? byteBuffer.Length - pos : 0; }
        }

        /// <summary>
        /// The bytes the pending bits will take once flushed (one more than the whole bytes, as
        /// the encoder reserves it).
        /// </summary>
        public int BitsInBuffer
        {
            get { return (bitCount / 8) + 1; }
        }

        public void WriteUInt16(ushort value)
        {
            byteBuffer[pos++] = (byte)value;
            byteBuffer[pos++] = (byte)(value >> 8);
        }

        /// <summary>
        /// Appends the n low bits of bits; whole 16 bit words go out to the buffer.
        /// </summary>
        public void WriteBits(int n, uint bits)
        {
            bitBuf |= bits << bitCount;
            bitCount += n;
            if (bitCount >= 16)
            {
                byteBuffer[pos++] = (byte)bitBuf;
                byteBuffer[pos++] = (byte)(bitBuf >> 8);
                bitCount -= 16;
                bitBuf >>= 16;
            }
        }

        /// <summary>
        /// Writes the pending bits, the last byte padded with zeros, so the output is byte aligned.
        /// </summary>
        public void FlushBits()
        {
            while (bitCount >= 8)
            {
                byteBuffer[pos++] = (byte)bitBuf;
                bitCount -= 8;
                bitBuf >>= 8;
            }
            if (bitCount > 0)
            {
                byteBuffer[pos++] = (byte)bitBuf;
                bitBuf = 0;
                bitCount = 0;
            }
        }

        public void WriteBytes(byte[] byteArray, int offset, int count)
        {
            if (bitCount == 0)
            {
                Array.Copy(byteArray, offset, byteBuffer, pos, count);
                pos += count;
                return;
            }
            for (int i = 0; i < count; i++)
            {
                WriteBits(8, byteArray[offset + i]);
            }
        }
    }
}
