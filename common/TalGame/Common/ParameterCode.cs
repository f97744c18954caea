namespace TalGame.Common
{
    /// <summary>
    /// Keys of the parameters of the connect, login and character operations and of the chat and
    /// command events. They stay clear of the keys with fixed numbers: the serialized payloads of
    /// the loading answers (127, 129, 141, 166), DataValue (159) and the in-game
    /// TalGame.EventManagement.ParameterKey values (170 and up), since RequestId is added to those
    /// dictionaries too.
    /// </summary>
    public enum ParameterCode : byte
    {
        /// <summary>int the client adds to an operation; the server copies it into the response.</summary>
        RequestId = 1,
        /// <summary>int, the client's BuildInfo.VERSION.</summary>
        ProtocolVersion = 2,
        SessionId = 3,
        Username = 4,
        Password = 5,
        Nickname = 6,
        RegistrationKey = 7,
        /// <summary>the serialized List&lt;Character&gt; of ListCharacters.</summary>
        CharacterArray = 8,
        /// <summary>the serialized CharacterCreationInfo of CreateCharacter.</summary>
        CharacterClass = 9,
        CharacterId = 10,
        /// <summary>the serialized ClanInfo of ClanGet.</summary>
        ClanInfo = 11,
        /// <summary>the serialized ClientCommand of the AdminMessage event.</summary>
        ClientCommand = 12,
        /// <summary>string, a line of the CommandOutput event.</summary>
        CommandOutput = 13,

        // the Chat event
        Message = 20,
        ChatType = 21,
        ChatReceiver = 22,
        EntityId = 23,
        ServerId = 24,
        ServerName = 25,
        UserMessage = 26,
    }
}
