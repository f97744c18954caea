/*
 * On entry it records a logout in tracking and broadcasts a disconnected message. After that,
 * every peer status, including further disconnect codes, is only logged as an error.
 */
using ExitGames.Client.Photon;

namespace PrilaRia {
    public class DisconnectedState : BaseState, IGameLogicStrategy {
        public static readonly DisconnectedState Instance = new DisconnectedState();

        public GameState State {
            get { return GameState.Disconnected; }
        }

        public override void OnPeerStatusCallback(Game game, StatusCode returnCode) {
            game.DebugReturn(DebugLevel.ERROR, returnCode.ToString());
        }

        public override void Enter(Game game) {
            Tracking.Track("/logout", "logout");
            UKMessenger.Broadcast("gameserver.disconnected");
        }
    }
}
