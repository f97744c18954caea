// Part of the game-server stand-in (not the game's server): the social side of the world. It
// answers the chat, party, clan (members, rights, alliances, clan finder), name query, respect and
// clan judgement operations from their values and this in-memory state, and tells the players
// concerned through the chat event and game events. Players are known by their character's name; a
// body in the world without a connection (one a test spawns) is a player too, it only gets no
// events, and a test acts for it by calling the methods below with its name. This file holds the
// operations' dispatch, chat and parties; SocialClans.cs and SocialRespect.cs the rest.
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using TalGame.Common;
using TalGame.Common.Api;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Clan;
using TalGameCommon.Game.Helpers;

namespace Server
{
    public partial class Social
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Social));

        /// <summary>
        /// How far said and shouted text is heard, in units.
        /// </summary>
        public const float SayRange = 20f;
        public const float ShoutRange = 60f;

        /// <summary>
        /// Respect: tokens a character may give per round, the points one gift gives, the length
        /// of a round and the experience a token is earned with.
        /// </summary>
        public const int RespectTokensPerRound = 3;
        public const int RespectPointsPerToken = 10;
        public const int RespectRoundSeconds = 24 * 3600;
        public const int RespectXpPerToken = 100;

        /// <summary>
        /// A clan is judged once a week, the first time a week after it was founded.
        /// </summary>
        public const int JudgementIntervalSeconds = 7 * 24 * 3600;

        private const byte KeyPayload = 127;

        private class Party
        {
            public int Id;
            public readonly List<string> Members = new List<string>();
            public readonly HashSet<string> Invited = new HashSet<string>();
        }

        private class Member
        {
            public long UniqueId;
            public string Name;
            public long VotedFor;
        }

        private class ClanState
        {
            public int Id;
            public string Name;
            public string Motd = "";
            public int FoundedAt;
            public long LeaderUniqueId;
            public readonly List<Member> Members = new List<Member>();
            public readonly HashSet<long> Recruiters = new HashSet<long>();
            public readonly HashSet<long> Managers = new HashSet<long>();
            public readonly HashSet<string> Invited = new HashSet<string>();
            public List<int> Friends = new List<int>();
            public List<int> Enemies = new List<int>();
            public ApiFinderSync.ClanEntry? Finder;
            public readonly List<RespectHistoryEntry> RespectReceived = new List<RespectHistoryEntry>();
        }

        private class Respecter
        {
            public int RoundEnd;
            public int TokensLeft = RespectTokensPerRound;
            public bool HasDonated;
            public readonly List<RespectHistoryEntry> Given = new List<RespectHistoryEntry>();
            public readonly List<RespectHistoryEntry> Received = new List<RespectHistoryEntry>();
        }

        private readonly object sync = new object();
        private readonly Dictionary<int, Party> parties = new Dictionary<int, Party>();
        private readonly Dictionary<int, ClanState> clans = new Dictionary<int, ClanState>();
        private readonly Dictionary<string, long> uniqueIds = new Dictionary<string, long>();
        private readonly Dictionary<string, Respecter> respecters = new Dictionary<string, Respecter>();
        private int nextPartyId = 1;
        private int nextClanId = 1;
        private long nextUniqueId = 5000;

        /// <summary>
        /// Answers one of the operations above for the player of peer. Returns null when done, else
        /// why it was refused; answer holds the response's parameters.
        /// </summary>
        public string OnOperation(GameServer server, GamePeer peer, OperationCode op, Dictionary<byte, object> request, out Dictionary<byte, object> answer)
        {
            answer = null;
            string self = peer.Character.Name;
            lock (sync)
            {
                switch (op)
                {
                    case OperationCode.SendChat:
                        return Chat(server, self, (ChatMessageType)Get(request, ParameterKey.ChatMessageType, 0), Get<string>(request, ParameterKey.Text, ""));
                    case OperationCode.PartyGet:
                        var party = PartyOf(self);
                        answer = Payload(new PartyInfo { MemberNames = party != null ? party.Members.ToList() : null });
                        return null;
                    case OperationCode.PartyInvite:
                        return PartyInvite(server, self, Get<string>(request, ParameterKey.Name, ""));
                    case OperationCode.PartyAcceptInvite:
                        return PartyAccept(server, self, Get(request, ParameterKey.PartyId, 0));
                    case OperationCode.PartyLeave:
                        return PartyLeave(server, self);
                    case OperationCode.PartyKick:
                        return PartyKick(server, self, Get<string>(request, ParameterKey.Name, ""));
                    case OperationCode.ClanGet:
                        ClanState clan;
                        if (!clans.TryGetValue(Get(request, ParameterKey.ClanId, 0), out clan))
                        {
                            return "no such clan";
                        }
                        answer = Payload(Info(server, clan, self));
                        return null;
                    case OperationCode.ClanCreate:
                        return ClanCreate(server, self, Get<string>(request, ParameterKey.Name, ""));
                    case OperationCode.ClanInvite:
                        return ClanInvite(server, self, Get<string>(request, ParameterKey.Name, ""));
                    case OperationCode.ClanAcceptInvite:
                        return ClanAccept(server, self, Get(request, ParameterKey.ClanId, 0));
                    case OperationCode.ClanRejectInvite:
                        return clans.TryGetValue(Get(request, ParameterKey.ClanId, 0), out clan) && clan.Invited.Remove(self) ? null : "not invited";
                    case OperationCode.ClanLeave:
                        return ClanLeave(server, self);
                    case OperationCode.ClanDisband:
                        return ClanDisband(server, self);
                    case OperationCode.ClanKick:
                        return ClanKick(server, self, Get(request, ParameterKey.UniqueId, 0L));
                    case OperationCode.ClanToggleRight:
                        return ToggleRight(server, self, Get(request, ParameterKey.UniqueId, 0L), (Clan.ClanRight)Get(request, ParameterKey.ClanRight, 0));
                    case OperationCode.ClanTransferLeadership:
                        return ClanTransferLeadership(server, self, Get(request, ParameterKey.UniqueId, 0L));
                    case OperationCode.ClanVoteForLeader:
                        return ClanVote(server, self, Get(request, ParameterKey.UniqueId, 0L));
                    case OperationCode.ClanSetMotd:
                        return ClanSetMotd(server, self, Get<string>(request, ParameterKey.StatusText, ""));
                    case OperationCode.ClanSetAlliances:
                        var alliances = Get<byte[]>(request, ParameterKey.Buffer, null);
                        return alliances == null ? "no alliances" : ClanSetAlliances(server, self, Data.Deserialize<ClanAlliance>(alliances));
                    case OperationCode.ClanJudgementHistory:
                        clan = ClanOf(self);
                        if (clan == null)
                        {
                            return "not in a clan";
                        }
                        answer = Payload(JudgementHistory(clan));
                        return null;
                    case OperationCode.FinderClanList:
                        answer = Payload(FinderList(Get(request, ParameterKey.Start, 0), Get(request, ParameterKey.Limit, 10), Get(request, ParameterKey.ClanShowClosed, false)));
                        return null;
                    case OperationCode.FinderClanGet:
                        answer = Payload(FinderGet(server, self));
                        return null;
                    case OperationCode.FinderClanSet:
                        var entry = Get<byte[]>(request, ParameterKey.Buffer, null);
                        return entry == null ? "no clan entry" : SetFinder(self, Data.Deserialize<ApiFinderSync.ClanEntry>(entry));
                    case OperationCode.FinderClanWhisper:
                        return FinderWhisper(server, self, Get(request, ParameterKey.ClanId, 0), Get<string>(request, ParameterKey.Text, ""));
                    case OperationCode.NameQuery:
                        string name = Get<string>(request, ParameterKey.Name, "");
                        var named = clans.Values.FirstOrDefault(it => it.Name == name);
                        answer = Payload(new NameQuery { Name = name, IsPlayer = IsPlayer(server, name), IsClan = named != null, ClanId = named != null ? named.Id : 0 });
                        return null;
                    case OperationCode.RespectQueryGeneralInfo:
                        answer = Payload(GeneralRespect(server, self));
                        return null;
                    case OperationCode.RespectQueryGive:
                    case OperationCode.RespectGive:
                        GiveRespectInfo info;
                        string refusal = RespectGive(server, self, Get<string>(request, ParameterKey.Name, ""), Get(request, ParameterKey.IsPlayer, true), op == OperationCode.RespectGive, out info);
                        answer = refusal == null ? Payload(info) : null;
                        return refusal;
                    case OperationCode.RespectQueryCharacterHistoryGiven:
                        answer = Payload(Page(RespecterOf(self).Given, request));
                        return null;
                    case OperationCode.RespectQueryCharacterHistoryReceived:
                        answer = Payload(Page(RespecterOf(self).Received, request));
                        return null;
                    case OperationCode.RespectQueryClanHistoryReceived:
                        clan = ClanOf(self);
                        answer = Payload(clan != null ? Page(clan.RespectReceived, request) : new List<RespectHistoryEntry>());
                        return null;
                    case OperationCode.GetEntityByGlobalName:
                        int entityId;
                        if (!GlobalEntities.TryGetValue(Get<string>(request, ParameterKey.Name, ""), out entityId))
                        {
                            return "no entity of that name";
                        }
                        answer = Payload(entityId);
                        return null;
                    default:
                        return "operation " + op + " is not social";
                }
            }
        }

        // ---- chat

        /// <summary>
        /// Sends text from the player from to the channel of type: a whisper ("/w nick text", the
        /// nick in quotes when it holds spaces) to the named player and back to its writer, clan and
        /// party text to their members, said and shouted text to the players in range, global and
        /// help text to everybody.
        /// </summary>
        public string Chat(GameServer server, string from, ChatMessageType type, string text)
        {
            lock (sync)
            {
                text = text.Trim();
                if (text.Length == 0)
                {
                    return "empty text";
                }
                // the writer reads why a line was not sent
                string refusal = SendChat(server, from, type, text);
                if (refusal != null)
                {
                    SendSystemMessage(server, from, refusal);
                }
                return refusal;
            }
        }

        private string SendChat(GameServer server, string from, ChatMessageType type, string text)
        {
            var sender = BodyOf(server, from);
            if (text.StartsWith("/w "))
            {
                string[] parts = StringUtil.CannonicalSplitQuoted(text, ' ', '"', '\\');
                string receiver = parts.Length > 1 ? parts[1] : "";
                // the text after the nick, written plain or in quotes
                string message = text.Substring(3).Trim();
                string quoted = "\"" + receiver + "\"";
                message = message.StartsWith(quoted) ? message.Substring(quoted.Length).Trim() : message.StartsWith(receiver) ? message.Substring(receiver.Length).Trim() : "";
                var to = PeerOf(server, receiver);
                if (message.Length == 0)
                {
                    return "a whisper needs a name and a text";
                }
                if (to == null)
                {
                    return receiver + " is not online";
                }
                var whisper = ChatEvent(from, sender, ChatMessageType.WHISPER, message, receiver);
                to.SendEvent(EventCode.Chat, whisper);
                var own = PeerOf(server, from);
                if (own != null && own != to)
                {
                    own.SendEvent(EventCode.Chat, whisper);
                }
                return null;
            }
            IEnumerable<GamePeer> listeners;
            switch (type)
            {
                case ChatMessageType.WHISPER:
                    return "a whisper starts with /w and the name";
                case ChatMessageType.CLAN:
                    var clan = ClanOf(from);
                    if (clan == null)
                    {
                        return "not in a clan";
                    }
                    listeners = clan.Members.Select(it => PeerOf(server, it.Name));
                    break;
                case ChatMessageType.PARTY:
                    var party = PartyOf(from);
                    if (party == null)
                    {
                        return "not in a party";
                    }
                    var ev = new GameEvent { Type = GameEvent.GameEventType.PartyChatMessage, Name = from, Text = text };
                    foreach (var member in party.Members)
                    {
                        SendGameEvent(server, member, ev);
                    }
                    return null;
                case ChatMessageType.Say:
                case ChatMessageType.Shout:
                    float range = type == ChatMessageType.Shout ? ShoutRange : SayRange;
                    listeners = server.PeersInGame().Where(it => sender != null && (it.Body.Position - sender.Position).Length <= range);
                    break;
                case ChatMessageType.Global:
                case ChatMessageType.TYPE_HELP:
                    listeners = server.PeersInGame();
                    break;
                default:
                    return "players don't write to " + type;
            }
            // a shout is said text heard farther
            var chat = ChatEvent(from, sender, type == ChatMessageType.Shout ? ChatMessageType.Say : type, text, null);
            foreach (var listener in listeners.Where(it => it != null))
            {
                listener.SendEvent(EventCode.Chat, chat);
            }
            return null;
        }

        private static Dictionary<byte, object> ChatEvent(string from, Body sender, ChatMessageType type, string text, string receiver)
        {
            var chat = new Dictionary<byte, object>
            {
                { (byte)ParameterCode.Username, from },
                // the chat window reads Message, the bot UserMessage
                { (byte)ParameterCode.Message, text },
                { (byte)ParameterCode.UserMessage, text },
                { (byte)ParameterCode.ChatType, (int)type },
                { (byte)ParameterCode.EntityId, sender != null ? sender.Id : 0 },
            };
            if (receiver != null)
            {
                chat[(byte)ParameterCode.ChatReceiver] = receiver;
            }
            return chat;
        }

        // ---- party

        public string PartyInvite(GameServer server, string from, string to)
        {
            lock (sync)
            {
                if (to == from)
                {
                    return "can't invite oneself";
                }
                if (!IsPlayer(server, to))
                {
                    return "no player " + to;
                }
                var party = PartyOf(from);
                if (party == null)
                {
                    party = new Party { Id = nextPartyId++ };
                    party.Members.Add(from);
                    parties[party.Id] = party;
                }
                if (party.Members.Contains(to))
                {
                    return to + " is in the party";
                }
                party.Invited.Add(to);
                SendGameEvent(server, to, new GameEvent { Type = GameEvent.GameEventType.GroupInvitation, PartyId = party.Id, Name = from });
                return null;
            }
        }

        public string PartyAccept(GameServer server, string name, int partyId)
        {
            lock (sync)
            {
                Party party;
                if (!parties.TryGetValue(partyId, out party) || !party.Invited.Remove(name))
                {
                    return "not invited";
                }
                PartyLeave(server, name);
                party.Members.Add(name);
                SendBodies(server, party.Members);
                return null;
            }
        }

        /// <summary>
        /// A party of less than two is over.
        /// </summary>
        public string PartyLeave(GameServer server, string name)
        {
            lock (sync)
            {
                var party = PartyOf(name);
                if (party == null)
                {
                    return "not in a party";
                }
                party.Members.Remove(name);
                if (party.Members.Count < 2)
                {
                    parties.Remove(party.Id);
                }
                SendBodies(server, party.Members.Concat(new[] { name }));
                return null;
            }
        }

        /// <summary>
        /// Only the party's leader (the one who invited first) kicks.
        /// </summary>
        public string PartyKick(GameServer server, string from, string who)
        {
            lock (sync)
            {
                var party = PartyOf(from);
                if (party == null || !party.Members.Contains(who))
                {
                    return who + " is not in the party";
                }
                if (party.Members[0] != from)
                {
                    return "only the party's leader kicks";
                }
                return PartyLeave(server, who);
            }
        }

        private Party PartyOf(string name)
        {
            return parties.Values.FirstOrDefault(it => it.Members.Contains(name));
        }

        // ---- helpers

        private static int Now()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static bool IsPlayer(GameServer server, string name)
        {
            return BodyOf(server, name) != null;
        }

        private static Body BodyOf(GameServer server, string name)
        {
            return server.World.Bodies().FirstOrDefault(it => it.Name == name);
        }

        private static GamePeer PeerOf(GameServer server, string name)
        {
            return server.PeersInGame().FirstOrDefault(it => it.Character.Name == name);
        }

        private static void SendGameEvent(GameServer server, string name, GameEvent ev)
        {
            var peer = PeerOf(server, name);
            if (peer != null)
            {
                peer.SendEvent(EventCode.GameEvent, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(ev) } });
            }
        }

        private static void SendSystemMessage(GameServer server, string name, string text)
        {
            SendGameEvent(server, name, new GameEvent { Type = GameEvent.GameEventType.SystemMessage, Text = text });
        }

        private static Dictionary<byte, object> Payload<T>(T value)
        {
            return new Dictionary<byte, object> { { KeyPayload, Data.Serialize(value) } };
        }

        private static T Get<T>(Dictionary<byte, object> request, ParameterKey key, T defaultValue)
        {
            object value;
            return request.TryGetValue((byte)key, out value) && value is T ? (T)value : defaultValue;
        }
    }
}
