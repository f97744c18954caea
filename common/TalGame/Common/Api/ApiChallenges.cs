using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Promises;

namespace TalGame.Common.Api
{
    /// <summary>
    /// Client of the challenges service: an account's active challenges (drawn, redrawn, claimed
    /// for fame XP), its fame level, the rewards unlocked on the way, and its status (the
    /// profile shown in the menu, made of the reward entries the player set active).
    ///
    /// With IsTesting set, nothing is sent: each call answers at once with made-up data (three
    /// daily challenges, ten levels of 1000 XP each, no rewards), for working on the menu
    /// without the service.
    /// </summary>
    public class ApiChallenges : ApiClient
    {
        public class Challenge
        {
            public string Id;
            public string Name;
            public string Text;

            /// <summary>
            /// "daily", "weekly", ..., or "locked" for a slot the account cannot use.
            /// </summary>
            public string Type;

            public string Group;
            public string Image;
            public int UnixTimestampStart;
            public int UnixTimestampEnd;
            public int ScoreCurrent;
            public int ScoreGoal;

            /// <summary>
            /// Fame XP the challenge gives when claimed.
            /// </summary>
            public int Xp;

            public bool CanRedraw;
        }

        public class LevelInfo
        {
            public int Level;

            /// <summary>
            /// Fame XP the level starts at.
            /// </summary>
            public int Xp;
        }

        /// <summary>
        /// A reward unlocked at a fame XP: a profile entry of type "avatar", "frame",
        /// "background", "title" or "name_color".
        /// </summary>
        public class Reward
        {
            public string Id;
            public string Name;
            public string Text;
            public string Type;
            public string Image;
            public ColorInfo Color;
            public int UnlockXp;
        }

        /// <summary>
        /// What a claim of the solved challenges changed.
        /// </summary>
        public class RewardChanges
        {
            /// <summary>
            /// The rewards the claim unlocked.
            /// </summary>
            public List<Reward> Rewards;

            public int LevelOld;
            public int LevelNew;
            public int XpOld;
            public int XpNew;
        }

        public class ColorInfo
        {
            public int R;
            public int G;
            public int B;
        }

        /// <summary>
        /// The account's profile as the menu shows it.
        /// </summary>
        public class Status
        {
            public string Name;
            public string Title;
            public string Image;
            public ColorInfo Color;
            public int Level;
            public int Xp;

            /// <summary>
            /// Ids of the unlocked entries the player chose to show.
            /// </summary>
            public List<string> ActiveEntryIds;
        }

        /// <summary>
        /// An unlocked entry the player can choose for the profile.
        /// </summary>
        public class CustomizeEntry
        {
            public string Id;
            public string Type;
            public string Name;
            public string Image;
            public ColorInfo Color;
        }

        /// <summary>
        /// The entries of one type.
        /// </summary>
        public class Layer
        {
            public string Type;
            public List<CustomizeEntry> Entries;
        }

        public class CustomizeInfo
        {
            public List<Layer> Layers;

            /// <summary>
            /// Type of the entry with the id, null when there is none.
            /// </summary>
            public string GetEntryTypeByImageId(string id)
            {
                if (Layers == null)
                {
                    return null;
                }
                var entry = Layers.Where(it => it.Entries != null).SelectMany(it => it.Entries).FirstOrDefault(it => it.Id == id);
                return entry != null ? entry.Type : null;
            }
        }

        /// <summary>
        /// Body of a status change.
        /// </summary>
        public class StatusChange
        {
            public List<string> ActiveEntryIds;
        }

        public bool IsTesting;

        public ApiChallenges(string url) : base(url, null)
        {
        }

        /// <summary>
        /// Replaces the active challenge with another; resolves with false when the service refuses
        /// (the challenge was already redrawn).
        /// </summary>
        public Deferred<bool> RequestRedraw(string sessionId, string challengeId)
        {
            if (IsTesting) return Local(true);
            return Request<bool>(HttpMethod.Post, "/challenges/" + Escape(challengeId) + "/redraw", sessionId, null);
        }

        /// <summary>
        /// Whether the service runs challenges at all.
        /// </summary>
        public Deferred<bool> IsActive(string sessionId)
        {
            if (IsTesting) return Local(true);
            return Request<bool>(HttpMethod.Get, "/active", sessionId, null);
        }

        /// <summary>
        /// Claims the fame XP of every solved challenge.
        /// </summary>
        public Deferred<RewardChanges> RequestRewards(string sessionId)
        {
            if (IsTesting) return Local(new RewardChanges { Rewards = new List<Reward>() });
            return Request<RewardChanges>(HttpMethod.Post, "/rewards/claim", sessionId, null);
        }

        /// <summary>
        /// Draws new challenges into the account's free slots.
        /// </summary>
        public Deferred RequestFillup(string sessionId)
        {
            if (IsTesting) return Local(0);
            return Request(HttpMethod.Post, "/challenges/fillup", sessionId, null);
        }

        public Deferred<List<LevelInfo>> GetLevels(string sessionId)
        {
            if (IsTesting) return Local(Enumerable.Range(0, 11).Select(it => new LevelInfo { Level = it, Xp = it * 1000 }).ToList());
            return Request<List<LevelInfo>>(HttpMethod.Get, "/levels", sessionId, null);
        }

        /// <summary>
        /// Sets the entries shown in the profile; resolves with the new status.
        /// </summary>
        public Deferred<object> SetStatus(string sessionId, List<string> activeEntryIds)
        {
            if (IsTesting) return Local<object>(TestStatus(activeEntryIds));
            return Request<object>(HttpMethod.Put, "/status", sessionId, new StatusChange { ActiveEntryIds = activeEntryIds });
        }

        public Deferred<Status> GetStatus(string sessionId)
        {
            if (IsTesting) return Local(TestStatus(new List<string>()));
            return Request<Status>(HttpMethod.Get, "/status", sessionId, null);
        }

        public Deferred<CustomizeInfo> GetCustomizeInfos(string sessionId)
        {
            if (IsTesting) return Local(new CustomizeInfo { Layers = new List<Layer>() });
            return Request<CustomizeInfo>(HttpMethod.Get, "/customize", sessionId, null);
        }

        public Deferred<List<Challenge>> ListActiveChallenges(string sessionId)
        {
            if (IsTesting)
            {
                return Local(Enumerable.Range(1, 3).Select(it => new Challenge
                {
                    Id = "test-" + it,
                    Name = "Test challenge " + it,
                    Text = "Score " + (it * 5) + " points",
                    Type = "daily",
                    ScoreCurrent = it * 2,
                    ScoreGoal = it * 5,
                    Xp = it * 100,
                    CanRedraw = true,
                }).ToList());
            }
            return Request<List<Challenge>>(HttpMethod.Get, "/challenges", sessionId, null);
        }

        /// <summary>
        /// The rewards unlocked from beginXp to endXp.
        /// </summary>
        public Deferred<List<Reward>> ListRewards(string sessionId, int beginXp, int endXp)
        {
            if (IsTesting) return Local(new List<Reward>());
            return Request<List<Reward>>(HttpMethod.Get, "/rewards" + Query("begin", beginXp, "end", endXp), sessionId, null);
        }

        private static Status TestStatus(List<string> activeEntryIds)
        {
            return new Status { Name = "test", Level = 0, ActiveEntryIds = activeEntryIds };
        }

        private static Deferred<T> Local<T>(T value)
        {
            var d = new Deferred<T>();
            d.Resolve(value);
            return d;
        }
    }
}
