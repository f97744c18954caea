using System.Collections.Generic;
using ProtoBuf;
using TalGame.EventManagement;

namespace TalGameCommon.Structures
{
    /// <summary>
    /// A popup the server asks the client to show (payload of the game event Popup): a title, a
    /// text and the option titles to choose from. The answer names Id and Source, and the chosen
    /// option counted from 1; 0 means the popup was dismissed.
    /// </summary>
    [ProtoContract]
    public class Popup
    {
        [ProtoMember(1)]
        public string Id;

        [ProtoMember(2)]
        public string Title;

        [ProtoMember(3)]
        public string Text;

        [ProtoMember(4)]
        public List<string> Options = new List<string>();

        [ProtoMember(5)]
        public PopupSource Source;
    }
}
