namespace TalGame.EventManagement
{
    /// <summary>
    /// Keys of the parameters of the in-game operations and events (the byte keys of their
    /// parameter dictionaries). Buffer (127) carries a protobuf payload, as in the other
    /// operations' answers; DataValue (159) carries a data admin value. The other keys lie from 170
    /// on. The same dictionaries also get the request id (ParameterCode.RequestId) added, so the
    /// ParameterCode values must stay clear of these keys.
    /// </summary>
    public enum ParameterKey : byte
    {
        Buffer = 127,
        ChangedAtTime = 170,
        ChatMessageType = 171,
        ClanId = 172,
        ClanRight = 173,
        ClanShowClosed = 174,
        DataPath = 175,
        DataStoreRequest = 176,
        DataValue = 159,
        GameTicks = 177,
        Hash = 178,
        InGameTick = 179,
        Int32 = 180,
        IntAnd = 181,
        IntFlags = 182,
        InteractionType = 183,
        IsPlayer = 184,
        ItemCommand = 185,
        ItemContainerId = 186,
        ItemContainerIdDestination = 187,
        ItemDefinitionId = 188,
        ItemId = 189,
        ItemIdDestination = 190,
        ItemParameter = 191,
        JSON = 192,
        Limit = 193,
        Name = 194,
        PartyId = 195,
        PopupId = 196,
        PopupOption = 197,
        PopupSource = 198,
        RealTime = 199,
        RelativeTicks = 200,
        SkillDefinitionId = 201,
        SkillIds = 202,
        Start = 203,
        StatusText = 204,
        TargetId = 205,
        Text = 206,
        TicksPerSecond = 207,
        UByteFlags = 208,
        UniqueId = 209,
    }
}
