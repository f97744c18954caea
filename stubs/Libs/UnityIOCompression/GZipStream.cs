// Completes the partial copy of the Unity port of System.IO.Compression in src/Unity/IO/Compression
// (namespace Unity.IO.Compression) with the members the client calls: GZipStream and
// CompressionMode (PostFeedback compresses the log file), handing on to System.IO.Compression.
using System.IO;

namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1,
    }

    /// <summary>
    /// A gzip stream over stream, compressing what is written to it or decompressing what is read.
    /// </summary>
    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
            : base(stream, (System.IO.Compression.CompressionMode)mode, leaveOpen)
        {
        }
    }
}
