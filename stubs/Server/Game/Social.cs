// Part of the game-server stand-in (not the game's server): the social side of the world. It
// answers the chat, party, clan (members, rights, alliances, clan finder), name query, respect and
// clan judgement operations from their values and this in-memory state, and tells the players
// concerned through the chat event and game events. Players are known by their character's name; a
// body in the world without a connection (one a test spawns) is a player too, it only gets no
// events, and a test acts for it by calling the methods below with its name.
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
    public class Social
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Social));

        /// <summary>
        /// How far said and shouted text is heard, in units.
        /// </summary>
        public const float SayRange = 20f;
        public const float ShoutRange = 60f;

        /// <summary>
        /// Respect: tokens a character may give per round, the points one gift gives and the length
        /// of a round.
        /// </summary>
        public const int RespectTokensPerRound = 3;
        public const int RespectPointsPerToken = 10;
        public const int RespectRoundSeconds = 24 * 3600;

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
                        answer = Payload(GeneralRespect(self));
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
                { (byte)ParameterCode.Message, text },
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

        // ---- clans

        /// <summary>
        /// The rights a member has: the leader all, a manager those of a recruiter and to appoint
        /// recruiters, a recruiter to invite and to take members in (and out).
        /// </summary>
        private static List<Clan.ClanRight> RightsOf(ClanState clan, long uniqueId)
        {
            var rights = new List<Clan.ClanRight>();
            bool isLeader = clan.LeaderUniqueId == uniqueId;
            bool isManager = isLeader || clan.Managers.Contains(uniqueId);
            if (isManager || clan.Recruiters.Contains(uniqueId))
            {
                rights.Add(Clan.ClanRight.Can_Invite_Members);
                rights.Add(Clan.ClanRight.Accept_Member_Requests);
            }
            if (isManager)
            {
                rights.Add(Clan.ClanRight.Can_Appoint_Or_Remove_Recruiters);
            }
            if (isLeader)
            {
                rights.Add(Clan.ClanRight.Can_Appoint_Or_Remove_Right_Manager);
                rights.Add(Clan.ClanRight.Can_Promote_A_Member_To_Leadership);
                rights.Add(Clan.ClanRight.Can_Dissolve_Clan);
            }
            return rights;
        }

        private ClanInfo Info(GameServer server, ClanState clan, string self)
        {
            var me = clan.Members.FirstOrDefault(it => it.Name == self);
            return new ClanInfo
            {
                Id = clan.Id,
                Name = clan.Name,
                MessageOfTheDay = clan.Motd,
                MemberCount = clan.Members.Count,
                Members = clan.Members.Select(it =>
                {
                    var body = PeerOf(server, it.Name) != null ? BodyOf(server, it.Name) : null;
                    return new ClanInfo.MemberInfo
                    {
                        Id = it.UniqueId,
                        Name = it.Name,
                        Votes = clan.Members.Count(voter => voter.VotedFor == it.UniqueId),
                        IsOnline = body != null,
                        EntityId = body != null ? body.Id : 0,
                        ServerId = body != null ? PeerOf(server, it.Name).Character.CurrentServerId : null,
                    };
                }).ToList(),
                LeaderUniqueId = clan.LeaderUniqueId,
                RecruiterUids = clan.Recruiters.ToList(),
                ManagerUids = clan.Managers.ToList(),
                SelfUniqueId = me != null ? me.UniqueId : 0,
                VotedForMemberUniqueId = me != null ? me.VotedFor : 0,
                Rights = me != null ? RightsOf(clan, me.UniqueId) : new List<Clan.ClanRight>(),
                AllianceFriendClanIds = clan.Friends.ToList(),
                AllianceEnemyClanIds = clan.Enemies.ToList(),
            };
        }

        public string ClanCreate(GameServer server, string founder, string name)
        {
            lock (sync)
            {
                name = (name ?? "").Trim();
                if (ClanOf(founder) != null)
                {
                    return "already in a clan";
                }
                if (name.Length < 3 || name.Length > 24)
                {
                    return "a clan's name has 3 to 24 characters";
                }
                if (clans.Values.Any(it => string.Equals(it.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    return "the clan " + name + " exists";
                }
                var clan = new ClanState { Id = nextClanId++, Name = name, FoundedAt = Now() };
                clans[clan.Id] = clan;
                Join(server, clan, founder);
                clan.LeaderUniqueId = clan.Members[0].UniqueId;
                return null;
            }
        }

        /// <summary>
        /// Needs the right to invite; the invited player gets the invitation.
        /// </summary>
        public string ClanInvite(GameServer server, string from, string to)
        {
            lock (sync)
            {
                var clan = ClanOf(from);
                if (clan == null || !HasRight(clan, from, Clan.ClanRight.Can_Invite_Members))
                {
                    return "no right to invite";
                }
                if (!IsPlayer(server, to))
                {
                    return "no player " + to;
                }
                if (ClanOf(to) != null)
                {
                    return to + " is in a clan";
                }
                clan.Invited.Add(to);
                SendGameEvent(server, to, new GameEvent { Type = GameEvent.GameEventType.ClanInvitation, ClanId = clan.Id, Name = clan.Name });
                return null;
            }
        }

        /// <summary>
        /// Joins a clan that invited the player, or one the clan finder lists as open to join.
        /// </summary>
        public string ClanAccept(GameServer server, string name, int clanId)
        {
            lock (sync)
            {
                ClanState clan;
                if (!clans.TryGetValue(clanId, out clan))
                {
                    return "no such clan";
                }
                // join mode 2: anybody may join
                bool isOpen = clan.Finder != null && clan.Finder.Value.IsListed && clan.Finder.Value.JoinMode == 2;
                if (!clan.Invited.Remove(name) && !isOpen)
                {
                    return "not invited";
                }
                if (ClanOf(name) != null)
                {
                    return "already in a clan";
                }
                Join(server, clan, name);
                return null;
            }
        }

        /// <summary>
        /// A leader who leaves hands the clan to the member with the most votes; the last one to
        /// leave ends it.
        /// </summary>
        public string ClanLeave(GameServer server, string name)
        {
            lock (sync)
            {
                var clan = ClanOf(name);
                if (clan == null)
                {
                    return "not in a clan";
                }
                Remove(server, clan, clan.Members.First(it => it.Name == name));
                return null;
            }
        }

        private string ClanDisband(GameServer server, string name)
        {
            var clan = ClanOf(name);
            if (clan == null || !HasRight(clan, name, Clan.ClanRight.Can_Dissolve_Clan))
            {
                return "no right to disband";
            }
            while (clan.Members.Count > 0)
            {
                Remove(server, clan, clan.Members[0]);
            }
            return null;
        }

        private string ClanKick(GameServer server, string name, long uniqueId)
        {
            var clan = ClanOf(name);
            var member = clan != null ? clan.Members.FirstOrDefault(it => it.UniqueId == uniqueId) : null;
            if (member == null || member.Name == name || uniqueId == clan.LeaderUniqueId)
            {
                return "can't kick that one";
            }
            if (!HasRight(clan, name, Clan.ClanRight.Accept_Member_Requests))
            {
                return "no right to kick";
            }
            Remove(server, clan, member);
            return null;
        }

        /// <summary>
        /// Invite makes a member recruiter or takes it back, Managment the same for manager; each
        /// needs the right to appoint it.
        /// </summary>
        public string ClanToggleRight(GameServer server, string name, long uniqueId, Clan.ClanRight right)
        {
            lock (sync)
            {
                return ToggleRight(server, name, uniqueId, right);
            }
        }

        private string ToggleRight(GameServer server, string name, long uniqueId, Clan.ClanRight right)
        {
            var clan = ClanOf(name);
            if (clan == null || !clan.Members.Any(it => it.UniqueId == uniqueId))
            {
                return "no such member";
            }
            HashSet<long> holders;
            Clan.ClanRight needed;
            if (right == Clan.ClanRight.Invite)
            {
                holders = clan.Recruiters;
                needed = Clan.ClanRight.Can_Appoint_Or_Remove_Recruiters;
            }
            else if (right == Clan.ClanRight.Managment)
            {
                holders = clan.Managers;
                needed = Clan.ClanRight.Can_Appoint_Or_Remove_Right_Manager;
            }
            else
            {
                return "the right " + right + " is not given to members";
            }
            if (!HasRight(clan, name, needed))
            {
                return "no right to change " + right;
            }
            if (!holders.Remove(uniqueId))
            {
                holders.Add(uniqueId);
            }
            Invalidate(server, clan);
            return null;
        }

        private string ClanTransferLeadership(GameServer server, string name, long uniqueId)
        {
            var clan = ClanOf(name);
            if (clan == null || !HasRight(clan, name, Clan.ClanRight.Can_Promote_A_Member_To_Leadership))
            {
                return "no right to hand over the lead";
            }
            if (!clan.Members.Any(it => it.UniqueId == uniqueId))
            {
                return "no such member";
            }
            clan.LeaderUniqueId = uniqueId;
            Invalidate(server, clan);
            return null;
        }

        private string ClanVote(GameServer server, string name, long uniqueId)
        {
            var clan = ClanOf(name);
            if (clan == null || !clan.Members.Any(it => it.UniqueId == uniqueId))
            {
                return "no such member";
            }
            clan.Members.First(it => it.Name == name).VotedFor = uniqueId;
            Invalidate(server, clan);
            return null;
        }

        private string ClanSetMotd(GameServer server, string name, string motd)
        {
            var clan = ClanOf(name);
            if (clan == null || !HasRight(clan, name, Clan.ClanRight.Can_Appoint_Or_Remove_Recruiters))
            {
                return "only leader and managers set the message of the day";
            }
            clan.Motd = motd ?? "";
            Invalidate(server, clan);
            return null;
        }

        /// <summary>
        /// Friends and enemies are other existing clans; a clan is not both.
        /// </summary>
        private string ClanSetAlliances(GameServer server, string name, ClanAlliance alliances)
        {
            var clan = ClanOf(name);
            if (clan == null || !HasRight(clan, name, Clan.ClanRight.Can_Appoint_Or_Remove_Recruiters))
            {
                return "only leader and managers set alliances";
            }
            var friends = (alliances.AllianceFriendClanIds ?? new List<int>()).Distinct().ToList();
            var enemies = (alliances.AllianceEnemyClanIds ?? new List<int>()).Distinct().ToList();
            if (friends.Concat(enemies).Any(it => it == clan.Id || !clans.ContainsKey(it)) || friends.Intersect(enemies).Any())
            {
                return "alliances name unknown clans, the own one or one clan twice";
            }
            clan.Friends = friends;
            clan.Enemies = enemies;
            Invalidate(server, clan);
            return null;
        }

        private void Join(GameServer server, ClanState clan, string name)
        {
            clan.Members.Add(new Member { UniqueId = UniqueIdOf(name), Name = name });
            SetClanId(server, name, clan.Id);
            Invalidate(server, clan);
        }

        private void Remove(GameServer server, ClanState clan, Member member)
        {
            clan.Members.Remove(member);
            clan.Recruiters.Remove(member.UniqueId);
            clan.Managers.Remove(member.UniqueId);
            foreach (var voter in clan.Members.Where(it => it.VotedFor == member.UniqueId))
            {
                voter.VotedFor = 0;
            }
            SetClanId(server, member.Name, 0);
            SendGameEvent(server, member.Name, new GameEvent { Type = GameEvent.GameEventType.ClanInvalidate, ClanId = clan.Id });
            if (clan.Members.Count == 0)
            {
                clans.Remove(clan.Id);
                return;
            }
            if (clan.LeaderUniqueId == member.UniqueId)
            {
                clan.LeaderUniqueId = clan.Members.OrderByDescending(it => clan.Members.Count(voter => voter.VotedFor == it.UniqueId)).First().UniqueId;
            }
            Invalidate(server, clan);
        }

        /// <summary>
        /// The body carries its clan; every player sees the changed body.
        /// </summary>
        private void SetClanId(GameServer server, string name, int clanId)
        {
            var body = BodyOf(server, name);
            if (body == null)
            {
                return;
            }
            body.ClanId = clanId;
            SendBody(server, body);
        }

        /// <summary>
        /// Every player sees the body anew, marked as in its party or not.
        /// </summary>
        private void SendBody(GameServer server, Body body)
        {
            var party = PartyOf(body.Name);
            byte[] encoded = Data.Serialize(body);
            foreach (var peer in server.PeersInGame())
            {
                var seen = Data.Deserialize<Body>(encoded);
                seen.IsInSameParty = party != null && party.Members.Contains(peer.Character.Name);
                peer.SendEvent(EventCode.UpdateBody, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(seen) } });
            }
        }

        /// <summary>
        /// The players see the bodies of these members anew (their party changed).
        /// </summary>
        private void SendBodies(GameServer server, IEnumerable<string> members)
        {
            foreach (var member in members.ToList())
            {
                var body = BodyOf(server, member);
                if (body != null)
                {
                    SendBody(server, body);
                }
            }
        }

        /// <summary>
        /// Tells the clan's members that its data changed.
        /// </summary>
        private void Invalidate(GameServer server, ClanState clan)
        {
            var ev = new GameEvent { Type = GameEvent.GameEventType.ClanInvalidate, ClanId = clan.Id };
            foreach (var member in clan.Members)
            {
                SendGameEvent(server, member.Name, ev);
            }
        }

        private bool HasRight(ClanState clan, string name, Clan.ClanRight right)
        {
            var member = clan.Members.FirstOrDefault(it => it.Name == name);
            return member != null && RightsOf(clan, member.UniqueId).Contains(right);
        }

        private ClanState ClanOf(string name)
        {
            return clans.Values.FirstOrDefault(it => it.Members.Any(member => member.Name == name));
        }

        /// <summary>
        /// The unique id a player has as a clan member.
        /// </summary>
        public long UniqueIdOf(string name)
        {
            lock (sync)
            {
                long id;
                if (!uniqueIds.TryGetValue(name, out id))
                {
                    id = nextUniqueId++;
                    uniqueIds[name] = id;
                }
                return id;
            }
        }

        // ---- clan finder

        /// <summary>
        /// The listed clans by id, without the closed ones (join mode 0) unless showClosed; Total
        /// counts them all.
        /// </summary>
        private ApiFinderSync.ClanListResult FinderList(int start, int limit, bool showClosed)
        {
            var listed = clans.Values.Where(it => it.Finder != null && it.Finder.Value.IsListed && (showClosed || it.Finder.Value.JoinMode != 0)).OrderBy(it => it.Id).ToList();
            return new ApiFinderSync.ClanListResult
            {
                List = listed.Skip(Math.Max(0, start)).Take(Math.Max(0, limit)).Select(it => it.Finder.Value).ToList(),
                Total = listed.Count,
            };
        }

        private ClanFinderInfo FinderGet(GameServer server, string name)
        {
            var clan = ClanOf(name);
            if (clan == null)
            {
                return new ClanFinderInfo();
            }
            var entry = clan.Finder ?? new ApiFinderSync.ClanEntry { ClanId = clan.Id, Name = clan.Name };
            entry.NumberOfActiveChars = clan.Members.Count(it => PeerOf(server, it.Name) != null);
            return new ClanFinderInfo
            {
                IsDataAvailable = clan.Finder != null,
                IsAllowedToSet = HasRight(clan, name, Clan.ClanRight.Can_Appoint_Or_Remove_Recruiters),
                ClanEntry = entry,
            };
        }

        /// <summary>
        /// Leader and managers describe their own clan; id and name stay the clan's.
        /// </summary>
        public string FinderSet(string name, ApiFinderSync.ClanEntry entry)
        {
            lock (sync)
            {
                return SetFinder(name, entry);
            }
        }

        private string SetFinder(string name, ApiFinderSync.ClanEntry entry)
        {
            var clan = ClanOf(name);
            if (clan == null || !HasRight(clan, name, Clan.ClanRight.Can_Appoint_Or_Remove_Recruiters))
            {
                return "only leader and managers describe the clan";
            }
            entry.ClanId = clan.Id;
            entry.Name = clan.Name;
            clan.Finder = entry;
            return null;
        }

        /// <summary>
        /// Whispers text to the online leader and recruiters of the clan.
        /// </summary>
        private string FinderWhisper(GameServer server, string from, int clanId, string text)
        {
            ClanState clan;
            if (!clans.TryGetValue(clanId, out clan) || string.IsNullOrEmpty(text))
            {
                return "no such clan or no text";
            }
            var whisper = ChatEvent(from, BodyOf(server, from), ChatMessageType.WHISPER, text, clan.Name);
            foreach (var member in clan.Members.Where(it => it.UniqueId == clan.LeaderUniqueId || clan.Recruiters.Contains(it.UniqueId)))
            {
                var peer = PeerOf(server, member.Name);
                if (peer != null)
                {
                    peer.SendEvent(EventCode.Chat, whisper);
                }
            }
            return null;
        }

        // ---- respect

        private Respecter RespecterOf(string name)
        {
            Respecter respecter;
            if (!respecters.TryGetValue(name, out respecter))
            {
                respecter = new Respecter();
                respecters[name] = respecter;
            }
            // a new round gives the tokens back
            if (respecter.RoundEnd <= Now())
            {
                respecter.RoundEnd = Now() + RespectRoundSeconds;
                respecter.TokensLeft = RespectTokensPerRound;
                respecter.HasDonated = false;
            }
            return respecter;
        }

        private GeneralRespectInfo GeneralRespect(string name)
        {
            var respecter = RespecterOf(name);
            return new GeneralRespectInfo
            {
                UnixTimestampEndOfRespectPhase = respecter.RoundEnd,
                DonationTokensLeft = respecter.TokensLeft,
                IsDonationPossible = respecter.TokensLeft > 0 && !respecter.HasDonated,
                HasDonatedThisRound = respecter.HasDonated,
                ActiveXpTillNextToken = 100,
            };
        }

        /// <summary>
        /// Who respect given to name would reach (a player of that name, unless isPlayer is false,
        /// and a clan of that name) and the points; when give is set, the donor's token goes to the
        /// player, or to the clan when there is no such player. Refused for oneself, the own clan
        /// and without a token left this round.
        /// </summary>
        public string RespectGive(GameServer server, string from, string name, bool isPlayer, bool give, out GiveRespectInfo info)
        {
            lock (sync)
            {
                info = null;
                var donor = RespecterOf(from);
                var clan = clans.Values.FirstOrDefault(it => it.Name == name);
                bool toPlayer = isPlayer && IsPlayer(server, name);
                if (name == from || (!toPlayer && clan != null && clan == ClanOf(from)))
                {
                    return "no respect to oneself";
                }
                if (donor.TokensLeft <= 0 || donor.HasDonated)
                {
                    return "no donation possible this round";
                }
                info = new GiveRespectInfo
                {
                    PlayerName = name, IsPlayer = toPlayer, PlayerPoints = toPlayer ? RespectPointsPerToken : 0,
                    ClanName = name, IsClan = clan != null, ClanPoints = clan != null ? RespectPointsPerToken : 0,
                };
                if (!give || (!info.IsPlayer && !info.IsClan))
                {
                    return null;
                }
                donor.TokensLeft--;
                donor.HasDonated = true;
                int now = Now();
                donor.Given.Insert(0, new RespectHistoryEntry { Name = name, IsPlayer = toPlayer, IsClan = !toPlayer, Points = RespectPointsPerToken, UnixTimestamp = now });
                var received = new RespectHistoryEntry { Name = from, IsPlayer = true, Points = RespectPointsPerToken, UnixTimestamp = now };
                if (toPlayer)
                {
                    RespecterOf(name).Received.Insert(0, received);
                    var receiverClan = ClanOf(name);
                    if (receiverClan != null)
                    {
                        receiverClan.RespectReceived.Insert(0, received);
                    }
                }
                else
                {
                    clan.RespectReceived.Insert(0, received);
                }
                return null;
            }
        }

        private static List<RespectHistoryEntry> Page(List<RespectHistoryEntry> entries, Dictionary<byte, object> request)
        {
            return entries.Skip(Math.Max(0, Get(request, ParameterKey.Start, 0))).Take(Math.Max(0, Get(request, ParameterKey.Limit, 20))).ToList();
        }

        // ---- judgement

        /// <summary>
        /// The clan's rounds since it was founded, newest first: each past round judged with the
        /// respect the clan received in its week (and the clan's rank by those points among the
        /// clans judged then), and the next round to come.
        /// </summary>
        private List<ClanJudgementHistoryEntry> JudgementHistory(ClanState clan)
        {
            var history = new List<ClanJudgementHistoryEntry>();
            int now = Now();
            for (int round = 1; ; round++)
            {
                int at = clan.FoundedAt + round * JudgementIntervalSeconds;
                // rounds count from 0
                if (at > now)
                {
                    history.Insert(0, new ClanJudgementHistoryEntry { Round = round - 1, UnixTimestamp = at, IsInFuture = true });
                    return history;
                }
                int points = RespectBetween(clan, at - JudgementIntervalSeconds, at);
                int rank = 1 + clans.Values.Count(it => it.FoundedAt + JudgementIntervalSeconds <= at && RespectBetween(it, at - JudgementIntervalSeconds, at) > points);
                history.Insert(0, new ClanJudgementHistoryEntry { Round = round - 1, UnixTimestamp = at, WasJudged = true, Points = points, Rank = rank });
            }
        }

        /// <summary>
        /// Moves the founding of the clan seconds back, as if it were that much older.
        /// </summary>
        public void Backdate(int clanId, int seconds)
        {
            lock (sync)
            {
                clans[clanId].FoundedAt -= seconds;
            }
        }

        private static int RespectBetween(ClanState clan, int from, int to)
        {
            return clan.RespectReceived.Where(it => it.UnixTimestamp >= from && it.UnixTimestamp < to).Sum(it => it.Points);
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
