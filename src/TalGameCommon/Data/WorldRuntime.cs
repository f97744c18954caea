using Artemis;

namespace TalGameCommon.Data
{
    /// <summary>
    /// An entity world run step by step: the clock that counts the steps and the Artemis world of
    /// the characters. Its systems find it on the systems' blackboard (WorldBlackBoard.SetWorld).
    /// </summary>
    public class WorldRuntime
    {
        public WorldClock Clock;

        public EntityWorld EntityWorld;
    }
}
