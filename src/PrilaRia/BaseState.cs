/*
 * Gives every game-state strategy its default behaviour. Enter, Leave and OnUpdate do nothing, and
 * unexpected events and operation replies are passed back to the game. The five disconnect-type
 * status codes put the game into its disconnected handling, and any other status is only logged as
 * an error. Subclasses override just what their phase needs.
 */
using ExitGames.Client.Photon;

namespace PrilaRia {
    public abstract class BaseState {
        public virtual void Enter(Game game) {
        }

        public virtual void Leave(Game game) {
        }

        public virtual void OnEventReceive(Game gameLogic, EventData @event) {
            gameLogic.OnUnexpectedEventReceive(@event);
        }

        public virtual void OnOperationReturn(Game gameLogic, OperationResponse operationResponse) {
            gameLogic.OnUnexpectedPhotonReturn(operationResponse);
        }

        public virtual void OnPeerStatusCallback(Game game, StatusCode returnCode) {
            switch (returnCode) {
                case StatusCode.Disconnect:
                case StatusCode.TimeoutDisconnect:
                case StatusCode.DisconnectByServer:
                case StatusCode.DisconnectByServerUserLimit:
                case StatusCode.DisconnectByServerLogic:
                    game.SetDisconnected(returnCode);
                    break;
                default:
                    game.DebugReturn(DebugLevel.ERROR, returnCode.ToString());
                    break;
            }
        }

        public virtual void OnUpdate(Game game) {
        }
    }
}
