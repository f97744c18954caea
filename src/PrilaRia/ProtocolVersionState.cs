/*
 * Handles the protocol version handshake. SendProtocolVersion sends the client's version. A reply
 * with operation code 110 either advances to authentication or, on a nonzero return code, logs,
 * disconnects and switches to the disconnected state.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using TalGame.Common;

namespace PrilaRia
{
    public class ProtocolVersionState : BaseState, IGameLogicStrategy
    {
        public static readonly ProtocolVersionState Instance = new ProtocolVersionState();

        public GameState State
        {
            get { return GameState.ProtocolVersion; }
        }

        public override void OnOperationReturn(Game game, OperationResponse response)
        {
            // Compared as a raw number rather than through the OperationCode enum; every other
            // response counts as unexpected here.
            if (response.OperationCode == 110)
            {
                if (response.ReturnCode == 0)
                {
                    game.SetStateStrategy(AuthState.Instance);
                }
                else
                {
                    game.Listener.LogError(game, string.Format("wrong version ({0})", response.DebugMessage));
                    game.Disconnect();
                    game.SetStateStrategy(DisconnectedState.Instance);
                }
            }
            else
            {
                game.OnUnexpectedOperationError(response);
            }
        }

        public void SendProtocolVersion(Game game, int protocolVersion)
        {
            // The only parameter is the version, keyed by ParameterCode.ProtocolVersion cast to
            // byte.
            var parameters = new Dictionary<byte, object>
            {
                {(byte) (ParameterCode.ProtocolVersion), protocolVersion},
            };
            game.SendOperation(OperationCode.ProtocolVersion, parameters, true);
        }
    }
}
