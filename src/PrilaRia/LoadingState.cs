/*
 * Client state during loading. The DeferredSend methods issue parameterless data requests and
 * return promises for the replies. OnOperationReturn deserializes each successful payload into a
 * field of the shared Instance and logs failures through the game listener. Skill, item and
 * balancing data live inside StaticBalancingContainer, so replacing that container replaces all
 * three at once. A successful LoadingFinished reply moves the game to InGameState, and that switch
 * does not depend on any stored field.
 */
using ExitGames.Client.Photon;
using Promises;
using TalGame.Common;
using TalGameCommon.Data;
using TalGameCommon.Data.Item;
using TalGameCommon.Data.Map;
using UnityEngine;

namespace PrilaRia
{
    public class LoadingState : BaseState, IGameLogicStrategy
    {
        /// <summary>
        /// Initialized non-null so the three forwarding setters can write into it before any server
        /// container arrives. A later GetStaticBalancingContainer reply replaces the whole object,
        /// discarding values set earlier.
        /// </summary>
        public StaticBalancingContainer StaticBalancingContainer = new StaticBalancingContainer();

        /// <summary>
        /// Shared singleton. Enter and Leave reset nothing, so loaded fields stay on it after the
        /// game leaves this state.
        /// </summary>
        public static readonly LoadingState Instance = new LoadingState();
        public Map Map;
        public MapInfo MapInfo;
        public ServerInfo ServerInfo;

        public GameState State
        {
            get { return GameState.Loading; }
        }

        /// <summary>
        /// These forwarding properties read and write through whichever container object was
        /// assigned last.
        /// </summary>
        public SkillDefinitions SkillDefinitions
        {
            get { return StaticBalancingContainer.SkillDefinitions; }
            set { StaticBalancingContainer.SkillDefinitions = value; }
        }

        public ItemDefinitions ItemDefinitions
        {
            get { return StaticBalancingContainer.ItemDefinitions; }
            set { StaticBalancingContainer.ItemDefinitions = value; }
        }

        public Balancing Balancing
        {
            get { return StaticBalancingContainer.Balancing; }
            set { StaticBalancingContainer.Balancing = value; }
        }

        public override void OnOperationReturn(Game game, OperationResponse operationResponse)
        {
            // The raw byte code is cast to OperationCode. Any code without a case here, including
            // ones this state never requested, goes to OnUnexpectedOperationError.
            switch ((OperationCode) operationResponse.OperationCode)
            {
                case OperationCode.GetServerInfo:
                    if (operationResponse.ReturnCode == 0)
                    {
                        // If the value under key 127 is not a byte array, the as-cast hands null
                        // to Deserialize.
                        ServerInfo = Data.Deserialize<ServerInfo>(operationResponse.Parameters[127] as byte[]);
                    }
                    else
                    {
                        // Failures only log and keep the previous field value, so data from an
                        // earlier successful reply stays in place.
                        game.Listener.LogError(game,
                            string.Format("error receiving Serverinfo ({0})", operationResponse.DebugMessage));
                    }
                    break;

                case OperationCode.GetMapInfo:
                    if (operationResponse.ReturnCode == 0)
                    {
                        // ServerInfo, MapInfo, items and balancing all use key 127, so the
                        // operation code, not the key, tells the payloads apart.
                        MapInfo = Data.Deserialize<MapInfo>(operationResponse.Parameters[127] as byte[]);
                    }
                    else
                    {
                        game.Listener.LogError(game,
                            string.Format("error receiving mapinfo ({0})", operationResponse.DebugMessage));
                    }
                    break;

                case OperationCode.GetMap:
                    if (operationResponse.ReturnCode == 0)
                    {
                        // Map data is read from key 129 instead of 127.
                        Map = Data.Deserialize<Map>(operationResponse.Parameters[129] as byte[]);
                    }
                    else
                    {
                        game.Listener.LogError(game,
                            string.Format("error receiving map ({0})", operationResponse.DebugMessage));
                    }
                    break;

                case OperationCode.GetSkillDefinitions:
                    if (operationResponse.ReturnCode == 0)
                    {
                        // The SkillDefinitions setter writes into the current
                        // StaticBalancingContainer rather than into a separate field.
                        SkillDefinitions = Data.Deserialize<SkillDefinitions>(operationResponse.Parameters[141] as byte[]);
                    }
                    else
                    {
                        game.Listener.LogError(game,
                            string.Format("error receiving skills ({0})", operationResponse.DebugMessage));
                    }
                    break;

                case OperationCode.GetStaticBalancingContainer:
                    if (operationResponse.ReturnCode == 0)
                    {
                        // Replaces the container object itself, payload under key 166. Skill, item
                        // or balancing values that arrived earlier through the properties are
                        // overwritten by the server's copy, so reply order matters.
                        StaticBalancingContainer = Data.Deserialize<StaticBalancingContainer>(operationResponse.Parameters[166] as byte[]);
                    }
                    else
                    {
                        game.Listener.LogError(game,
                            string.Format("error receiving static balancing data ({0})", operationResponse.DebugMessage));
                    }
                    break;

                case OperationCode.GetItemDefinitions:
                    if (operationResponse.ReturnCode == 0)
                    {
                        ItemDefinitions = Data.Deserialize<ItemDefinitions>(operationResponse.Parameters[127] as byte[]);
                    }
                    else
                    {
                        game.Listener.LogError(game,
                            string.Format("error receiving item definitions ({0})", operationResponse.DebugMessage));
                    }
                    break;

                case OperationCode.GetBalancing:
                    if (operationResponse.ReturnCode == 0)
                    {
                        Balancing = Data.Deserialize<Balancing>(operationResponse.Parameters[127] as byte[]);
                    }
                    else
                    {
                        game.Listener.LogError(game,
                            string.Format("error receiving balancing ({0})", operationResponse.DebugMessage));
                    }
                    break;

                case OperationCode.LoadingFinished:
                    if (operationResponse.ReturnCode == 0)
                    {
                        // On success the strategy switches to InGameState; on failure the error is
                        // only logged and loading continues.
                        game.SetStateStrategy(InGameState.Instance);
                    }
                    else
                    {
                        game.Listener.LogError(game, "error loading");
                    }
                    break;

                default:
                    game.OnUnexpectedOperationError(operationResponse);
                    break;
            }
        }

        /// <summary>
        /// Sends without parameters and without a promise; its reply is expected in the
        /// LoadingFinished case above.
        /// </summary>
        public void SendLoadingFinished(Game game)
        {
            game.SendOperation(OperationCode.LoadingFinished, null, true);
        }

        /// <summary>
        /// Each of these request methods returns a promise that yields the raw OperationResponse.
        /// Decoding into fields happens only in OnOperationReturn.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendGetMapInfo(Game game)
        {
            return game.SendOperationWithResponse(OperationCode.GetMapInfo, null);
        }

        public Deferred<OperationResponse> DeferredSendGetServerInfo(Game game)
        {
            return game.SendOperationWithResponse(OperationCode.GetServerInfo, null);
        }

        public Deferred<OperationResponse> DeferredSendGetMap(Game game)
        {
            return game.SendOperationWithResponse(OperationCode.GetMap, null);
        }

        public Deferred<OperationResponse> DeferredSendGetSkillDefinitions(Game game)
        {
            return game.SendOperationWithResponse(OperationCode.GetSkillDefinitions, null);
        }

        public Deferred<OperationResponse> DeferredSendGetItemDefinitions(Game game)
        {
            return game.SendOperationWithResponse(OperationCode.GetItemDefinitions, null);
        }

        public Deferred<OperationResponse> DeferredSendGetBalancing(Game game)
        {
            return game.SendOperationWithResponse(OperationCode.GetBalancing, null);
        }

        public Deferred<OperationResponse> DeferredGetStaticBalancingContainer(Game game)
        {
            return game.SendOperationWithResponse(OperationCode.GetStaticBalancingContainer, null);
        }

        public override void Enter(Game game)
        {
        }

        public override void Leave(Game game)
        {
        }
    }
}
