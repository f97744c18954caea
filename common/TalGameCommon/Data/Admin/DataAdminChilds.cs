using System.Collections.Generic;
using ProtoBuf;

namespace TalGameCommon.Data.Admin
{
    /// <summary>
    /// The children of a node in the server's data tree, as the data admin browses it.
    /// </summary>
    [ProtoContract]
    public class DataAdminChilds
    {
        /// <summary>
        /// One child: its name and its full path in the tree.
        /// </summary>
        [ProtoContract]
        public class Entry
        {
            [ProtoMember(1)]
            public string Name;

            [ProtoMember(2)]
            public string Path;
        }

        [ProtoMember(1)]
        public List<Entry> Entries;
    }
}
