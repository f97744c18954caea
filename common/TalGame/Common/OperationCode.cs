namespace TalGame.Common
{
    /// <summary>
    /// The operations the client sends to the game server (the operation code byte of a Photon
    /// operation). The server answers an operation with a response of the same code. ProtocolVersion
    /// is 110: the client waits for that raw code as the answer to its version.
    /// </summary>
    public enum OperationCode : byte
    {
        // account and character
        Login = 1,
        Signup = 2,
        SessionLogin = 3,
        ListCharacters = 4,
        CreateCharacter = 5,
        DeleteCharacter = 6,
        SelectCharacter = 7,

        // loading
        GetServerInfo = 10,
        GetMapInfo = 11,
        GetMap = 12,
        GetSkillDefinitions = 13,
        GetItemDefinitions = 14,
        GetBalancing = 15,
        GetStaticBalancingContainer = 16,
        LoadingFinished = 17,

        // in the world
        BodyMove = 20,
        UseEntity = 21,
        RequestInteractionInfo = 22,
        EntityCommand = 23,
        GetEntityByGlobalName = 24,
        ClientCalling = 25,
        PopupAnswer = 26,
        ConsoleCommand = 27,
        SendChat = 28,
        UsageStastics = 29,

        // skills
        SkillRequestCastStart = 40,
        SkillRequestCastCancel = 41,
        SkillRequestCastToggle = 42,
        SkillSetBelt = 43,
        SkillSetBar = 44,
        SkillSpent = 45,
        SkillForget = 46,
        LearnSkillItem = 47,

        // items
        OpenItemContainer = 50,
        CloseItemContainer = 51,
        MoveItem = 52,
        ItemCommand = 53,
        CraftWithRecipe = 54,

        // clans
        ClanGet = 60,
        ClanCreate = 61,
        ClanLeave = 62,
        ClanDisband = 63,
        ClanInvite = 64,
        ClanAcceptInvite = 65,
        ClanRejectInvite = 66,
        ClanKick = 67,
        ClanToggleRight = 68,
        ClanTransferLeadership = 69,
        ClanVoteForLeader = 70,
        ClanSetMotd = 71,
        ClanSetAlliances = 72,
        ClanJudgementHistory = 73,

        // clan finder
        FinderClanList = 80,
        FinderClanGet = 81,
        FinderClanSet = 82,
        FinderClanWhisper = 83,

        // party
        PartyGet = 85,
        PartyInvite = 86,
        PartyAcceptInvite = 87,
        PartyKick = 88,
        PartyLeave = 89,

        // respect
        RespectQueryGeneralInfo = 90,
        RespectQueryGive = 91,
        RespectGive = 92,
        RespectQueryCharacterHistoryGiven = 93,
        RespectQueryCharacterHistoryReceived = 94,
        RespectQueryClanHistoryReceived = 95,

        // stores and queries
        NameQuery = 100,
        DataStoreGet = 101,
        GeneralStorageGet = 102,
        GeneralStorageSet = 103,

        ProtocolVersion = 110,

        // data admin
        DataAdminGetValueRequest = 111,
        DataAdminSetValueRequest = 112,
        DataAdminGetChildNamesRequest = 113,
    }
}
