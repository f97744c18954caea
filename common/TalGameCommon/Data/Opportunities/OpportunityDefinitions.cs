using ProtoBuf;

namespace TalGameCommon.Data.Opportunities
{
    /// <summary>
    /// The opportunities (tutorial and other small tasks) of the game, sent with the balancing.
    /// No member is read by the client yet.
    /// </summary>
    [ProtoContract]
    public class OpportunityDefinitions
    {
    }
}
