namespace PrilaRia
{
    /// <summary>
    /// Where the connection to the game server stands; each state strategy reports one
    /// (IGameLogicStrategy.State), and Game reports Disconnected before the first strategy is set.
    /// The states follow each other in this order while connecting.
    /// </summary>
    public enum GameState
    {
        Disconnected,
        WaitForConnect,
        ProtocolVersion,
        LoginSignup,
        ChooseCharacter,
        Loading,
        InGame,
    }
}
