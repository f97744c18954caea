/*
 * Handles the character-selection phase. On entry it sends a SelectCharacter request for the
 * cluster character id stored in NewSession, so the list, create and delete requests run only when
 * called directly. A list reply replaces the shared Characters list and notifies
 * EvCharactersChanged. A successful create or delete asks the server for a fresh list instead of
 * editing the list locally. A successful select moves the game to the loading strategy and starts
 * Loader, whose success callback reports that loading has finished and whose other two callbacks
 * disconnect.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using TalGame.Common;
using TalGameCommon.Data;

namespace PrilaRia {
    public class CharacterState : BaseState, IGameLogicStrategy {
        /// <summary>
        /// Unlike AuthState this instance holds state, the Characters list and the event
        /// subscribers, and that state is shared through Instance by every caller.
        /// </summary>
        public static readonly CharacterState Instance = new CharacterState();

        /// <summary>
        /// Replaced as a whole on each successful list reply, so a listener that keeps an older
        /// reference will not see later changes; the event passes the new list.
        /// </summary>
        public List<Character> Characters = new List<Character>();
        public event Action<List<Character>> EvCharactersChanged;

        public GameState State {
            get { return GameState.ChooseCharacter; }
        }

        public override void OnOperationReturn(Game game, OperationResponse operationResponse) {
            switch ((OperationCode)operationResponse.OperationCode) {
                case OperationCode.ListCharacters: {
                    if (operationResponse.ReturnCode == 0) {
                        // The characters arrive as one serialized byte blob under CharacterArray
                        // and are decoded with the same Data helper that SendCreateCharacter uses
                        // for encoding.
                        Characters = TalGameCommon.Data.Data.Deserialize<List<Character>>(((Dictionary<byte, object>)operationResponse.Parameters)[(byte)ParameterCode.CharacterArray] as byte[]);
                        // The null check skips the notification when nobody has subscribed.
                        if (EvCharactersChanged != null) {
                            EvCharactersChanged(Characters);
                        }
                    } else {
                        game.Listener.LogError(game, string.Format("error listing characters ({0})", operationResponse.DebugMessage));
                    }
                    break;
                }
                case OperationCode.CreateCharacter: {
                    if (operationResponse.ReturnCode == 0) {
                        Tracking.Track("/create", "create");
                        // Asks the server for the list again, so subscribers get the server's copy
                        // through EvCharactersChanged.
                        SendListCharacters(game);
                        UKMessenger.Broadcast("gameserver.char_created");
                    } else {
                        game.Listener.LogError(game, string.Format("error creating character ({0})", operationResponse.DebugMessage));
                    }
                    break;
                }
                case OperationCode.DeleteCharacter: {
                    if (operationResponse.ReturnCode == 0) {
                        SendListCharacters(game);
                    } else {
                        game.Listener.LogError(game, string.Format("error deleting character ({0})", operationResponse.DebugMessage));
                    }
                    break;
                }
                case OperationCode.SelectCharacter: {
                    if (operationResponse.ReturnCode == 0) {
                        UKMessenger.Broadcast("gameserver.char_selected");
                        // The strategy changes before loading starts, so replies that arrive while
                        // loading are handled by LoadingState.
                        game.SetStateStrategy(LoadingState.Instance);
                        // First callback: success, which tells the server that loading is done and
                        // broadcasts it. Second: logs the failure and disconnects. Third:
                        // disconnects without logging.
                        Loader.Instance.StartLoading(() => {
                            LoadingState.Instance.SendLoadingFinished(game);
                            UKMessenger.Broadcast("gameserver.loading_done");
                        }, () => {
                            game.Listener.LogError(game, "loading failed");
                            game.Disconnect();
                        }, () => {
                            game.Disconnect();
                        });
                    } else {
                        game.Listener.LogError(game, string.Format("error selecting character ({0})", operationResponse.DebugMessage));
                    }
                    break;
                }
                default: {
                    game.OnUnexpectedOperationError(operationResponse);
                    break;
                }
            }
        }

        public override void Enter(Game game) {
            // The stored id is sent at once, so if the server accepts it the game goes on to
            // loading with no user choice.
            SendSelectCharacter(Game.Instance, NewSession.Instance.ClusterCharacterId);
        }

        public void SendListCharacters(Game game) {
            // No parameters are sent; the reply carries the whole character list.
            game.SendOperationWithResponse(OperationCode.ListCharacters, null);
        }

        public void SendCreateCharacter(Game game, CharacterCreationInfo info) {
            var parameters = new Dictionary<byte, object>() {
                {(byte) ParameterCode.CharacterClass, TalGameCommon.Data.Data.Serialize(info)}
            };
            game.SendOperationWithResponse(OperationCode.CreateCharacter, parameters);
        }

        public void SendDeleteCharacter(Game game, string id) {
            var parameters = new Dictionary<byte, object>() {
                {(byte) ParameterCode.CharacterId, id},
            };
            game.SendOperationWithResponse(OperationCode.DeleteCharacter, parameters);
        }

        public void SendSelectCharacter(Game game, string id) {
            var parameters = new Dictionary<byte, object>() {
                {(byte) ParameterCode.CharacterId, id},
            };
            // Both sessions record the id before the request goes out, so it is stored even if the
            // server later rejects the selection.
            Session.Instance.LastSelectedCharacterId = id;
            NewSession.Instance.LastSelectedCharacterId = id;
            game.SendOperationWithResponse(OperationCode.SelectCharacter, parameters);
        }
    }
}
