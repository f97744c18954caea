using ProtoBuf;

namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// Definitions belonging to item containers.
    /// </summary>
    public static class ItemContainer
    {
        /// <summary>
        /// A further tab the container's window shows, with its own UI template.
        /// </summary>
        [ProtoContract]
        public class AdditionalTab
        {
            [ProtoMember(1)]
            public string Name;

            /// <summary>
            /// UI template of the tab.
            /// </summary>
            [ProtoMember(2)]
            public string Template;
        }
    }
}
