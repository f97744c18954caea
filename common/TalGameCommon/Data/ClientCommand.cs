using System.Collections.Generic;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A command the server asks the client to run, with its arguments.
    /// </summary>
    [ProtoContract]
    public class ClientCommand
    {
        [ProtoMember(1)]
        public string Command;

        [ProtoMember(2)]
        public List<string> Arguments;
    }
}
