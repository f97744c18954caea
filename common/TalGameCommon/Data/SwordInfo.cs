using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// Party data about a sword; no member is read by the client yet.
    /// </summary>
    [ProtoContract]
    public class SwordInfo
    {
    }
}
