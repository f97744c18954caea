// Part of the game-server stand-in (not the game's server): one client connection. It answers the
// client's operations from their values, the shared session registry (Sessions) and the World:
// protocol version, session login, list and select character, server info, map info and map,
// static balancing, loading finished (which puts the player's body into the world), body
// movement, the skills (SkillCasts) and the items (ItemContainers). Operations it does not
// serve are answered with an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using log4net;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;

namespace Server
{
    /// <summary>
    /// Serves one TCP client on a background thread begun by Start: Run reads frames until the
    /// stream ends or a Disconnect arrives, answers Init and Ping itself, and passes each operation
    /// to OnOperation, which refuses everything until a matching protocol version has been
    /// accepted. The expected order is protocol version, session login, character selection, then
    /// the data requests (these need a selected character), then LoadingFinished, which spawns the
    /// body and sets Body; only after that are the in-world operations acted on. Every write,
    /// including events that other peers' threads send to this peer, goes through Send under
    /// writeLock, and a failed write marks the peer closed so that later sends are dropped. However
    /// Run ends, it closes the socket, takes the body out of the world with a despawn sent to the
    /// other players, and removes the peer from the server.
    /// </summary>
    public class GamePeer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GamePeer));

        /// <summary>
        /// Return code of an operation the server does not serve (as Photon's OperationInvalid).
        /// </summary>
        public const short ReturnOperationInvalid = -2;

        /// <summary>
        /// Return code of a refused operation; the debug message says why.
        /// </summary>
        public const short ReturnRefused = 1;

        // the parameter keys the loading answers carry their serialized data under
        private const byte KeyPayload = 127;
        private const byte KeyMap = 129;
        private const byte KeyStaticBalancingContainer = 166;

        private readonly GameServer server;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly object writeLock = new object();
        private bool isClosed;

        private bool isVersionAccepted;
        private Sessions.Session session;
        private Sessions.Character character;
        private Body body;

        public GamePeer(GameServer server, TcpClient client)
        {
            this.server = server;
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        public string ApplicationName { get; private set; }

        public Sessions.Session Session
        {
            get { return session; }
        }

        public Sessions.Character Character
        {
            get { return character; }
        }

        /// <summary>
        /// The player's body in the world, null before LoadingFinished.
        /// </summary>
        public Body Body
        {
            get { return body; }
        }

        public bool IsInGame
        {
            get { return body != null; }
        }

        /// <summary>
        /// The server's debug views ("debug collision", ...) the player turned on.
        /// </summary>
        public readonly HashSet<string> DebugViews = new HashSet<string>();

        public void Start()
        {
            var thread = new Thread(Run) { IsBackground = true, Name = "GamePeer" };
            thread.Start();
        }

        /// <summary>
        /// Closes the connection without a goodbye.
        /// </summary>
        public void Close()
        {
            lock (writeLock)
            {
                isClosed = true;
                client.Close();
            }
        }

        public void SendEvent(EventCode code, Dictionary<byte, object> parameters)
        {
            Send(Protocol.Frame(MessageType.Event, w =>
            {
                w.Write((byte)code);
                Protocol.WriteParameters(w, parameters);
            }));
        }

        private void Send(byte[] frame)
        {
            lock (writeLock)
            {
                if (isClosed)
                {
                    return;
                }
                try
                {
                    stream.Write(frame, 0, frame.Length);
                }
                catch (Exception e)
                {
                    log.Info("send failed, closing", e);
                    isClosed = true;
                    client.Close();
                }
            }
        }

        private void Run()
        {
            try
            {
                MessageType type;
                BinaryReader reader;
                while (Protocol.ReadFrame(stream, out type, out reader))
                {
                    switch (type)
                    {
                        case MessageType.Init:
                            ApplicationName = Protocol.ReadString(reader);
                            Send(Protocol.Frame(MessageType.InitResponse, null));
                            break;
                        case MessageType.Ping:
                            int clientTime = reader.ReadInt32();
                            int serverTime = server.World.ServerTimeMs;
                            Send(Protocol.Frame(MessageType.Pong, w =>
                            {
                                w.Write(clientTime);
                                w.Write(serverTime);
                            }));
                            break;
                        case MessageType.Operation:
                            byte code = reader.ReadByte();
                            var parameters = Protocol.ReadParameters(reader) ?? new Dictionary<byte, object>();
                            OnOperation(code, parameters);
                            break;
                        case MessageType.Disconnect:
                            return;
                    }
                }
            }
            catch (Exception e)
            {
                if (!isClosed)
                {
                    log.Info("connection lost", e);
                }
            }
            finally
            {
                Close();
                LeaveWorld();
                server.Remove(this);
            }
        }

        private void OnOperation(byte code, Dictionary<byte, object> request)
        {
            var op = (OperationCode)code;
            if (op != OperationCode.ProtocolVersion && !isVersionAccepted)
            {
                Respond(code, request, ReturnRefused, "the protocol version comes first", null);
                return;
            }
            switch (op)
            {
                case OperationCode.ProtocolVersion:
                    OnProtocolVersion(code, request);
                    break;
                case OperationCode.SessionLogin:
                    OnSessionLogin(code, request);
                    break;
                case OperationCode.ListCharacters:
                    OnListCharacters(code, request);
                    break;
                case OperationCode.SelectCharacter:
                    OnSelectCharacter(code, request);
                    break;
                case OperationCode.GetServerInfo:
                    RespondWithData(code, request, KeyPayload, Data.Serialize(server.World.ServerInfo));
                    break;
                case OperationCode.GetMapInfo:
                    RespondWithData(code, request, KeyPayload, Data.Serialize(server.World.MapInfo));
                    break;
                case OperationCode.GetMap:
                    RespondWithData(code, request, KeyMap, server.World.MapBytes);
                    break;
                case OperationCode.GetStaticBalancingContainer:
                    RespondWithData(code, request, KeyStaticBalancingContainer, Data.Serialize(server.World.StaticBalancingContainer));
                    break;
                case OperationCode.LoadingFinished:
                    OnLoadingFinished(code, request);
                    break;
                case OperationCode.BodyMove:
                    OnBodyMove(request);
                    break;
                case OperationCode.SendChat:
                case OperationCode.PartyGet:
                case OperationCode.PartyInvite:
                case OperationCode.PartyAcceptInvite:
                case OperationCode.PartyLeave:
                case OperationCode.PartyKick:
                case OperationCode.ClanGet:
                case OperationCode.ClanCreate:
                case OperationCode.ClanInvite:
                case OperationCode.ClanAcceptInvite:
                case OperationCode.ClanRejectInvite:
                case OperationCode.ClanLeave:
                case OperationCode.ClanDisband:
                case OperationCode.ClanKick:
                case OperationCode.ClanToggleRight:
                case OperationCode.ClanTransferLeadership:
                case OperationCode.ClanVoteForLeader:
                case OperationCode.ClanSetMotd:
                case OperationCode.ClanSetAlliances:
                case OperationCode.ClanJudgementHistory:
                case OperationCode.FinderClanList:
                case OperationCode.FinderClanGet:
                case OperationCode.FinderClanSet:
                case OperationCode.FinderClanWhisper:
                case OperationCode.NameQuery:
                case OperationCode.RespectQueryGeneralInfo:
                case OperationCode.RespectQueryGive:
                case OperationCode.RespectGive:
                case OperationCode.RespectQueryCharacterHistoryGiven:
                case OperationCode.RespectQueryCharacterHistoryReceived:
                case OperationCode.RespectQueryClanHistoryReceived:
                case OperationCode.GetEntityByGlobalName:
                    {
                        Dictionary<byte, object> socialAnswer = null;
                        string socialRefusal = IsInGame ? server.Social.OnOperation(server, this, op, request, out socialAnswer) : "not in the world";
                        Respond(code, request, socialRefusal == null ? (short)0 : ReturnRefused, socialRefusal, socialAnswer);
                    }
                    break;
                case OperationCode.SkillRequestCastStart:
                    if (IsInGame) SkillCasts.OnCastStart(server, body, request);
                    break;
                case OperationCode.SkillRequestCastCancel:
                    if (IsInGame) SkillCasts.OnCastCancel(server, body, request);
                    break;
                case OperationCode.SkillRequestCastToggle:
                    if (IsInGame) SkillCasts.OnCastToggle(server, body, request);
                    break;
                case OperationCode.SkillSetBar:
                case OperationCode.SkillForget:
                case OperationCode.LearnSkillItem:
                    string refusal = !IsInGame ? "not in the world"
                        : op == OperationCode.SkillSetBar ? SkillCasts.SetBar(server, body, request)
                        : op == OperationCode.SkillForget ? SkillCasts.Forget(server.World, body, request)
                        : server.World.Items.Learn(this, ItemContainers.Int(request, ParameterKey.ItemContainerId), it => it.DefinitionId == ItemContainers.Int(request, ParameterKey.ItemDefinitionId));
                    if (refusal == null)
                    {
                        // the changed body comes before the answer, which the windows refresh on
                        SkillCasts.SendBody(this);
                    }
                    Respond(code, request, refusal == null ? (short)0 : ReturnRefused, refusal, null);
                    break;
                case OperationCode.SkillSpent:
                    string spendRefusal = IsInGame ? SkillCasts.Spend(server, body, request) : "not in the world";
                    if (spendRefusal == null) SkillCasts.SendBody(this);
                    else log.InfoFormat("skill points refused: {0}", spendRefusal);
                    break;
                case OperationCode.ClientCalling:
                    server.Events.OnClientCalling(body, request);
                    break;
                case OperationCode.DataStoreGet:
                    var storeValue = (IsInGame ? server.Social.DataStoreGet(server, this, request) : null) ?? server.Events.DataStoreGet(request);
                    Respond(code, request, storeValue != null ? (short)0 : ReturnRefused, storeValue != null ? null : "no such value", storeValue != null ? new Dictionary<byte, object> { { KeyPayload, Data.Serialize(storeValue) } } : null);
                    break;
                case OperationCode.PopupAnswer:
                    string popupRefusal = IsInGame ? server.Events.OnPopupAnswer(character.Name, request) : "not in the world";
                    if (popupRefusal != null) log.InfoFormat("popup answer refused: {0}", popupRefusal);
                    break;
                case OperationCode.ConsoleCommand:
                    string commandRefusal = ConsoleCommands.Run(server, this, request);
                    Respond(code, request, commandRefusal == null ? (short)0 : ReturnRefused, commandRefusal, null);
                    break;
                case OperationCode.DataAdminGetValueRequest:
                case OperationCode.DataAdminSetValueRequest:
                case OperationCode.DataAdminGetChildNamesRequest:
                    Dictionary<byte, object> adminAnswer;
                    string adminRefusal = DataAdmin.Answer(server, op, request, out adminAnswer);
                    Respond(code, request, adminRefusal == null ? (short)0 : ReturnRefused, adminRefusal, adminAnswer);
                    break;
                case OperationCode.OpenItemContainer:
                case OperationCode.CloseItemContainer:
                case OperationCode.MoveItem:
                case OperationCode.CraftWithRecipe:
                    Dictionary<byte, object> answer = null;
                    string itemRefusal = IsInGame ? ItemContainers.OnRequest(server, this, op, request, out answer) : "not in the world";
                    Respond(code, request, itemRefusal == null ? (short)0 : ReturnRefused, itemRefusal, answer);
                    break;
                case OperationCode.UseEntity:
                case OperationCode.RequestInteractionInfo:
                case OperationCode.EntityCommand:
                case OperationCode.ItemCommand:
                    if (IsInGame) ItemContainers.OnCommand(server, this, op, request);
                    break;
                default:
                    Respond(code, request, ReturnOperationInvalid, "operation " + op + " is not served", null);
                    break;
            }
        }

        private void OnProtocolVersion(byte code, Dictionary<byte, object> request)
        {
            object version;
            request.TryGetValue((byte)ParameterCode.ProtocolVersion, out version);
            if (version is int && (int)version == server.ProtocolVersion)
            {
                isVersionAccepted = true;
                Respond(code, request, 0, null, null);
            }
            else
            {
                Respond(code, request, ReturnRefused, string.Format("protocol version {0}, the server speaks {1}", version, server.ProtocolVersion), null);
            }
        }

        private void OnSessionLogin(byte code, Dictionary<byte, object> request)
        {
            object sessionId;
            request.TryGetValue((byte)ParameterCode.SessionId, out sessionId);
            var found = Sessions.Find(sessionId as string);
            if (found == null)
            {
                Respond(code, request, ReturnRefused, "unknown session", null);
                return;
            }
            if (session != null && session.Id != found.Id)
            {
                Respond(code, request, ReturnRefused, "already logged in with another session", null);
                return;
            }
            session = found;
            Respond(code, request, 0, null, null);
        }

        private void OnListCharacters(byte code, Dictionary<byte, object> request)
        {
            if (session == null)
            {
                Respond(code, request, ReturnRefused, "not logged in", null);
                return;
            }
            // the client's Character carries no fields; the list tells how many there are
            var list = Sessions.CharactersOf(session.AccountId).Select(it => new Character()).ToList();
            Respond(code, request, 0, null, new Dictionary<byte, object> { { (byte)ParameterCode.CharacterArray, Data.Serialize(list) } });
        }

        /// <summary>
        /// Selecting the selected character again is accepted; another one is refused once the
        /// player is in the world.
        /// </summary>
        private void OnSelectCharacter(byte code, Dictionary<byte, object> request)
        {
            if (session == null)
            {
                Respond(code, request, ReturnRefused, "not logged in", null);
                return;
            }
            object characterId;
            request.TryGetValue((byte)ParameterCode.CharacterId, out characterId);
            var found = Sessions.FindCharacter(session.AccountId, characterId as string);
            if (found == null)
            {
                Respond(code, request, ReturnRefused, "no such character", null);
                return;
            }
            if (IsInGame && character.Id != found.Id)
            {
                Respond(code, request, ReturnRefused, "already in the world with another character", null);
                return;
            }
            character = found;
            Respond(code, request, 0, null, null);
        }

        private void RespondWithData(byte code, Dictionary<byte, object> request, byte key, byte[] data)
        {
            if (character == null)
            {
                Respond(code, request, ReturnRefused, "no character selected", null);
                return;
            }
            Respond(code, request, 0, null, new Dictionary<byte, object> { { key, data } });
        }

        /// <summary>
        /// Puts the character's body into the world and binds the character to this server's
        /// application: the answer, then the time, the bodies already there, the assignment of the
        /// own body and its core. The others see the new body spawn.
        /// </summary>
        private void OnLoadingFinished(byte code, Dictionary<byte, object> request)
        {
            if (character == null)
            {
                Respond(code, request, ReturnRefused, "no character selected", null);
                return;
            }
            if (IsInGame)
            {
                Respond(code, request, 0, null, null);
                return;
            }
            var world = server.World;
            // the character is now bound to this server (the cluster lists it as its server)
            character.CurrentServerId = ApplicationName;
            long uniqueId;
            var own = world.SpawnPlayer(character.Name, out uniqueId);
            world.Items.Join(own);
            Respond(code, request, 0, null, null);

            // GameTime.SetTime reads these as: game time, game time to server time delta, tick,
            // tick length in seconds, unix timestamp
            SendEvent(EventCode.TimeUpdateEx, new Dictionary<byte, object>
            {
                { (byte)ParameterKey.RealTime, world.GameTime },
                { (byte)ParameterKey.GameTicks, world.ServerTimeMs / 1000.0 - world.GameTime },
                { (byte)ParameterKey.RelativeTicks, world.RelativeTicks },
                { (byte)ParameterKey.TicksPerSecond, World.TickSeconds },
                { (byte)ParameterKey.InGameTick, (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() },
            });
            foreach (var other in world.Bodies())
            {
                SendEvent(EventCode.SpawnBody, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(other) } });
            }
            SendEvent(EventCode.AssignBody, new Dictionary<byte, object>
            {
                { (byte)ParameterKey.TargetId, own.Id },
                { (byte)ParameterKey.ChangedAtTime, uniqueId },
            });
            SendEvent(EventCode.UpdateCore, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, world.CoreOf(own, Vec2.Zero).Encode() } });
            body = own;
            world.Items.SendStatics(server, this);

            byte[] spawn = Data.Serialize(own);
            foreach (var peer in server.PeersInGame().Where(it => it != this))
            {
                peer.SendEvent(EventCode.SpawnBody, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, spawn } });
            }
        }

        /// <summary>
        /// Moves the body and answers with an InputAck of the movement's SeqNr; every player in
        /// the world gets the body's new core.
        /// </summary>
        private void OnBodyMove(Dictionary<byte, object> request)
        {
            object buffer;
            if (!IsInGame || !request.TryGetValue((byte)ParameterKey.Buffer, out buffer) || !(buffer is byte[]))
            {
                return;
            }
            var movement = Data.Deserialize<BodyMovement>((byte[])buffer);
            var core = server.World.Move(body.Id, movement);
            if (core == null)
            {
                return;
            }
            var ack = new InputAck { SeqNr = movement.SeqNr, Position = core.Position, IsUnableToMove = core.IsUnableToMove, CanCastBits = SkillCasts.CanCastBits(server.World, body), IsToggledBits = SkillCasts.IsToggledBits(body) };
            SendEvent(EventCode.InputAck, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, ack.Encode() } });
            server.SendCore(core);
        }

        private void LeaveWorld()
        {
            var own = body;
            if (own == null)
            {
                return;
            }
            body = null;
            server.World.Remove(own.Id);
            foreach (var peer in server.PeersInGame())
            {
                peer.SendEvent(EventCode.DespawnEntity, new Dictionary<byte, object> { { (byte)ParameterKey.TargetId, own.Id } });
            }
        }

        /// <summary>
        /// Answers an operation; the request's RequestId goes back with the answer.
        /// </summary>
        private void Respond(byte code, Dictionary<byte, object> request, short returnCode, string debugMessage, Dictionary<byte, object> parameters)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<byte, object>();
            }
            object requestId;
            if (request.TryGetValue((byte)ParameterCode.RequestId, out requestId))
            {
                parameters[(byte)ParameterCode.RequestId] = requestId;
            }
            if (returnCode != 0)
            {
                log.InfoFormat("operation {0} refused: {1}", (OperationCode)code, debugMessage);
            }
            Send(Protocol.Frame(MessageType.OperationResponse, w =>
            {
                w.Write(code);
                w.Write(returnCode);
                Protocol.WriteString(w, debugMessage);
                Protocol.WriteParameters(w, parameters);
            }));
        }
    }
}
