// Part of the game-server stand-in (not the game's server), with Social.cs: the clans. A clan's
// members, their rights (the leader all, managers and recruiters some), invitations, alliances and
// the clan finder's entries.
using System;
using System.Collections.Generic;
using System.Linq;
using TalGame.Common;
using TalGame.Common.Api;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Clan;

namespace Server
{
    public partial class Social
    {
        // ---- clans

        /// <summary>
        /// The rights a member has: the leader all, a manager those of a recruiter and to appoint
        /// recruiters, a recruiter (the Invite role) to invite, to take members in (and out) and
        /// to change who may enter the clan's valley.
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
                rights.Add(Clan.ClanRight.Invite);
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
    }
}
