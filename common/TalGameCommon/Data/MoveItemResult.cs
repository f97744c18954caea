using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The server's answer to an item move.
    /// </summary>
    [ProtoContract]
    public class MoveItemResult
    {
        public enum ResultType
        {
            /// <summary>The move was done (or refused for good).</summary>
            OK = 0,
            /// <summary>The container is busy; the move is queued and finishes later.</summary>
            ERROR_CONTAINER_IS_BUSY,
        }

        [ProtoMember(1)]
        public ResultType Result;
    }
}
