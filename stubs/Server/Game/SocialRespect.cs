// Part of the game-server stand-in (not the game's server), with Social.cs: respect (tokens given
// to players and clans once a round, their histories) and the clans' weekly judgement rounds.
using System;
using System.Collections.Generic;
using System.Linq;
using TalGame.EventManagement;
using TalGameCommon.Data;

namespace Server
{
    public partial class Social
    {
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

        /// <summary>
        /// The round's tokens and its end, and the experience the character still has to earn
        /// toward its next token (a token each RespectXpPerToken).
        /// </summary>
        private GeneralRespectInfo GeneralRespect(GameServer server, string name)
        {
            var respecter = RespecterOf(name);
            var body = BodyOf(server, name);
            long experience = body != null && body.Progress != null ? body.Progress.XpCurrent : 0;
            return new GeneralRespectInfo
            {
                UnixTimestampEndOfRespectPhase = respecter.RoundEnd,
                DonationTokensLeft = respecter.TokensLeft,
                IsDonationPossible = respecter.TokensLeft > 0 && !respecter.HasDonated,
                HasDonatedThisRound = respecter.HasDonated,
                ActiveXpTillNextToken = RespectXpPerToken - (int)(experience % RespectXpPerToken),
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
    }
}
