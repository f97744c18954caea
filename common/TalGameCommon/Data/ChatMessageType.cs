namespace TalGameCommon.Data
{
    /// <summary>
    /// The channel of a chat message. Several names stand for the same channel (the chat window
    /// tabs, the sending side and the server use different ones), so the values repeat. Every
    /// value stays below the number of names, because the chat window keeps one history per
    /// value in an array of that size.
    /// </summary>
    public enum ChatMessageType
    {
        /// <summary>Said to the characters nearby.</summary>
        Local = 0,
        Say = 0,
        COMMON = 0,
        TYPE_LOCAL = 0,

        /// <summary>Sent to one player.</summary>
        WHISPER = 1,
        TYPE_WHISPER = 1,

        /// <summary>Sent to the members of the own clan.</summary>
        CLAN = 2,
        TYPE_CLAN = 2,

        /// <summary>Sent to the members of the own party.</summary>
        PARTY = 3,
        Party = 3,

        /// <summary>Sent to everybody on the server.</summary>
        Global = 4,
        TYPE_GLOBAL = 4,

        /// <summary>Questions to the helpers.</summary>
        TYPE_HELP = 5,

        /// <summary>Messages of the server and the game itself.</summary>
        ANNOUNCEMENT = 6,
        System = 6,

        /// <summary>Emotes and shouts, heard farther than said text.</summary>
        Shout = 7,
    }
}
