/*
 * Drives the login and signup phase of the server connection. On entry it sends a session login
 * with the id held by NewSession, so logging in needs no user input. Replies to login, signup and
 * session login all go through OnOperationReturn: a return code of 0 broadcasts a connected
 * message and hands the game to the character strategy, and any other code logs a translated
 * error. Replies with any other operation code go to the game's unexpected-operation handler. The
 * send methods only build parameter dictionaries keyed by parameter codes and attach tracking and
 * logging to the response.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using TalGame.Common;
using TalGameCommon.Utils;

namespace PrilaRia {
    public class AuthState : BaseState, IGameLogicStrategy {
        /// <summary>
        /// One shared instance; the class has no fields of its own, so a single object can serve
        /// every caller.
        /// </summary>
        public static readonly AuthState Instance = new AuthState();

        public GameState State {
            get { return GameState.LoginSignup; }
        }

        public override void Enter(Game game) {
            base.Enter(game);
            // The stored session id is sent at once, so a credential login happens only through a
            // direct call to the other SendLogin overload.
            SendLogin(game, NewSession.Instance.SessionId);
        }

        public override void OnOperationReturn(Game game, OperationResponse response) {
            OperationCode code = (OperationCode)response.OperationCode;
            switch (code) {
                case OperationCode.Login:
                case OperationCode.Signup:
                case OperationCode.SessionLogin:
                {
                    // All three operations count 0 as success; on a non-zero code the strategy is
                    // left as it is, so the game stays in this login state.
                    if (response.ReturnCode == 0) {
                        UKMessenger.Broadcast("gameserver.connected");
                        game.SetStateStrategy(CharacterState.Instance);
                    } else {
                        game.Listener.LogError(game, string.Format("{0} ({1})", Tr._("ERROR.WRONG_LOGIN_OR_SIGNUP"), response.DebugMessage));
                    }
                    break;
                }
                default:
                    game.OnUnexpectedOperationError(response);
                    break;
            }
        }

        public void SendLogin(Game game, string username, string password) {
            var parameters = new Dictionary<byte, object> {
                {(byte) ParameterCode.Username, username},
                {(byte) ParameterCode.Password, password}
            };
            // This callback only logs and tracks; the state change comes from OnOperationReturn.
            game.SendOperationWithResponse(OperationCode.Login, parameters).Done((response) => {
                Tracking.Track("/login", "login");
                game.Listener.LogInfo(game, "send login: " + response.ReturnCode);
            });
        }

        /// <summary>
        /// Resumes with an existing session id instead of credentials, using SessionLogin, which
        /// OnOperationReturn handles the same way as Login.
        /// </summary>
        public void SendLogin(Game game, string sessionId) {
            var parameters = new Dictionary<byte, object> {
                {(byte) ParameterCode.SessionId, sessionId},
            };
            game.SendOperationWithResponse(OperationCode.SessionLogin, parameters).Done((response) => {
                Tracking.Track("/login", "login");
                game.Listener.LogInfo(game, "send login: " + response.ReturnCode);
            });
        }

        /// <summary>
        /// The key travels under RegistrationKey next to the credentials and nickname; success is
        /// handled like a login.
        /// </summary>
        public void SendSignup(Game game, string username, string password, string nickname, string key) {
            var parameters = new Dictionary<byte, object> {
                {(byte) ParameterCode.Username, username},
                {(byte) ParameterCode.Password, password},
                {(byte) ParameterCode.Nickname, nickname},
                {(byte) ParameterCode.RegistrationKey, key}
            };
            game.SendOperationWithResponse(OperationCode.Signup, parameters).Done((response) =>
            {
                Tracking.Track("/signup", "signup");
                game.Listener.LogInfo(game, "send signup: " + response.ReturnCode);
            });
        }
    }
}
