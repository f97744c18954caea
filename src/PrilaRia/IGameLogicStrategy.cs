using ExitGames.Client.Photon;

namespace PrilaRia
{
    /// <summary>
    /// A state of the connection to the game server. Game holds one at a time, hands it everything
    /// the peer delivers and calls Leave and Enter when it switches to another
    /// (Game.SetStateStrategy). BaseState supplies the default behaviour.
    /// </summary>
    public interface IGameLogicStrategy
    {
        GameState State { get; }

        void Enter(Game game);

        void Leave(Game game);

        void OnUpdate(Game game);

        void OnEventReceive(Game game, EventData @event);

        void OnOperationReturn(Game game, OperationResponse operationResponse);

        void OnPeerStatusCallback(Game game, StatusCode returnCode);
    }
}
