// Completes the partial copy of the Unity port of System.IO.Compression in src/Unity/IO/Compression
// (namespace Unity.IO.Compression): the window of input bytes a deflate encoder takes its data from
// (CopyEncoder.GetBlock).

namespace Unity.IO.Compression
{
    /// <summary>
    /// Count bytes of Buffer from StartIndex on still wait to be encoded.
    /// </summary>
    public class DeflateInput
    {
        public byte[] Buffer { get; set; }

        public int Count { get; set; }

        public int StartIndex { get; set; }

        /// <summary>
        /// Marks n bytes at the start of the window as encoded.
        /// </summary>
        public void ConsumeBytes(int n)
        {
            StartIndex += n;
            Count -= n;
        }
    }
}
