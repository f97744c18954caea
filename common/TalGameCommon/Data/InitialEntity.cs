using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// An entity placed in the world when the map starts, with script values of its own.
    /// </summary>
    [ProtoContract]
    public class InitialEntity
    {
        /// <summary>
        /// The type of one of its script values.
        /// </summary>
        public enum ValueType
        {
            BOOL,
            FLOAT,
            STRING,
            TABLE,
        }
    }
}
