using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// One character of the account, as listed for character selection.
    /// </summary>
    [ProtoContract]
    public class Character
    {
    }
}
