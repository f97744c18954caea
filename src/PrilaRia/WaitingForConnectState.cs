/*
 * Waits for the server connection. Enter sets a real-time deadline five seconds ahead. Once that
 * deadline passes, OnUpdate logs, disconnects and switches to the disconnected state. On connect
 * the peer status callback starts the protocol version handshake; on any disconnect status it
 * marks the game disconnected.
 */
using ExitGames.Client.Photon;
using PrilaRia;
using TalGame.Common;
using UnityEngine;

namespace PrilaRia
{
    public class WaitingForConnectState : BaseState, IGameLogicStrategy
    {
        public static readonly WaitingForConnectState Instance = new WaitingForConnectState();
        /// <summary>
        /// Based on realtimeSinceStartup, so the deadline ignores Time.timeScale.
        /// </summary>
        private float DisconnectAtRealTime;
        private const float DisconnectTimeout = 5.0f;

        public GameState State
        {
            get { return GameState.WaitForConnect; }
        }

        public override void OnPeerStatusCallback(Game game, StatusCode returnCode)
        {
            switch (returnCode)
            {
                case StatusCode.Connect:
                    // The strategy is switched before sending, so ProtocolVersionState is current
                    // when the version reply comes back.
                    game.SetStateStrategy(ProtocolVersionState.Instance);

                    ProtocolVersionState.Instance.SendProtocolVersion(game, BuildInfo.VERSION);

                    // Second five-second timer: if the game is still in the ProtocolVersion state
                    // when it fires, it disconnects. It reads the static Game.Instance, not the
                    // game argument.
                    InvokeManager.Instance.InvokeLater(() =>
                    {
                        if (Game.Instance.State == GameState.ProtocolVersion)
                        {
                            Game.Instance.Disconnect();
                        }
                    }, DisconnectTimeout);

                    return;
                case StatusCode.Disconnect:
                case StatusCode.TimeoutDisconnect:
                case StatusCode.DisconnectByServer:
                case StatusCode.DisconnectByServerUserLimit:
                case StatusCode.DisconnectByServerLogic:
                    game.SetDisconnected(returnCode);
                    return;
                default:
                    game.DebugReturn(DebugLevel.ERROR, returnCode.ToString());
                    break;
            }
        }

        public override void Enter(Game game)
        {
            DisconnectAtRealTime = Time.realtimeSinceStartup + DisconnectTimeout;
        }

        public override void OnUpdate(Game game)
        {
            if (Time.realtimeSinceStartup > DisconnectAtRealTime)
            {
                game.Listener.LogError(game, "Could not connect to server.");
                game.Disconnect();
                game.SetStateStrategy(DisconnectedState.Instance);
            }
        }
    }
}
