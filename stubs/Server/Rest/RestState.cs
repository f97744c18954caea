// Part of the REST stand-in (see RestServer): the in-memory state the services answer from, and
// their rules. A fresh state knows one cluster and, in it, the game server stand-in; everything a
// real service would have in its database (registration keys, ownership, VIP, free periods,
// links of Steam users to accounts, challenge definitions, levels, rewards, products, leaderboard
// scores, translations) is empty until a test's own call adds it, or Load reads a data file: the
// stand-in started as a program (Program.StartRest) loads its RestData.json, which holds challenge
// definitions (daily and weekly, some that may be redrawn), levels 1 to 10 with the fame XP each
// starts at, rewards of each type the profile shows (avatar, frame, background, name_color,
// title) and the free products each new account starts with (a pet and a skin, of the "Pets" and
// "Skins" customisation groups). Every member is thread-safe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using TalGame.Common;
using TalGame.Common.Api;
using TalGame.Common.Validators;

namespace Server
{
    public partial class RestState
    {
        /// <summary>
        /// A refusal: the HTTP status and the message the client shows.
        /// </summary>
        public class RestError : Exception
        {
            public readonly int Status;

            public RestError(int status, string message) : base(message)
            {
                Status = status;
            }
        }

        public class Account
        {
            public string Id;
            public string Name;
            public string Password;
            public bool OwnsGame;
            public bool IsVip;
            public int FreeUntilTs;
            public int PlaytimeSec;
            public string VerifiedEmail;
            public string PendingEmail;
            public string EmailToken;
            public int Newsletter;
            public string[] CharNames = new string[0];
            public string[] ClanNames = new string[0];
            public int Xp;
            public List<ApiChallenges.Challenge> Challenges = new List<ApiChallenges.Challenge>();
            public List<string> ActiveEntryIds = new List<string>();
            public List<OwnedProduct> Products = new List<OwnedProduct>();
            public string MarketplaceToken = "";
            public bool IsMarketplaceConnected;
        }

        public class OwnedProduct
        {
            public ApiProducts.Product Product;
            public string[] Features;
        }

        /// <summary>
        /// What a data file holds (see Load).
        /// </summary>
        public class Data
        {
            public List<ApiChallenges.Challenge> Challenges = new List<ApiChallenges.Challenge>();
            public List<ApiChallenges.LevelInfo> Levels = new List<ApiChallenges.LevelInfo>();
            public List<ApiChallenges.Reward> Rewards = new List<ApiChallenges.Reward>();
            public List<OwnedProduct> StarterProducts = new List<OwnedProduct>();
        }

        /// <summary>
        /// A mail the services sent (verification link, password reset).
        /// </summary>
        public class Mail
        {
            public string To;
            public string Subject;
            public string Text;
        }

        /// <summary>
        /// A bug report or feedback post.
        /// </summary>
        public class Feedback
        {
            public string SessionId;
            public string ContentType;
            public int Length;
            public Dictionary<string, string> Fields;
            public Dictionary<string, byte[]> Files;
        }

        /// <summary>
        /// Challenge slots of an account that owns the game, and of one that does not.
        /// </summary>
        public int ChallengeSlotsOwner = 2;
        public int ChallengeSlotsOther = 1;

        /// <summary>
        /// Characters per cluster, and reserved character and clan names, of an account that owns
        /// the game and of one that does not.
        /// </summary>
        public int CharacterLimitOwner = 3;
        public int CharacterLimitOther = 1;
        public int ReservedCharNamesOwner = 3;
        public int ReservedCharNamesOther = 1;
        public int ReservedClanNamesOwner = 1;
        public int ReservedClanNamesOther = 0;

        public readonly List<Mail> Outbox = new List<Mail>();
        public readonly List<Feedback> Feedbacks = new List<Feedback>();

        private readonly object sync = new object();
        private readonly Dictionary<string, Account> accountsById = new Dictionary<string, Account>();
        private readonly HashSet<string> registrationKeys = new HashSet<string>();
        private readonly List<ApiClusterSync.Cluster> clusters = new List<ApiClusterSync.Cluster>();
        private readonly List<ApiServersSync.Server> servers = new List<ApiServersSync.Server>();
        private readonly List<ApiChallenges.Challenge> challengeDefinitions = new List<ApiChallenges.Challenge>();
        private readonly List<ApiChallenges.LevelInfo> levels = new List<ApiChallenges.LevelInfo>();
        private readonly List<ApiChallenges.Reward> rewards = new List<ApiChallenges.Reward>();
        private readonly Dictionary<string, List<ApiLeaderboard.Entry>> leaderboards = new Dictionary<string, List<ApiLeaderboard.Entry>>();
        private readonly Dictionary<string, string> translations = new Dictionary<string, string>();
        private readonly List<OwnedProduct> starterProducts = new List<OwnedProduct>();
        private readonly Dictionary<string, string> steamLinks = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private readonly string gameServerAddress;

        /// <summary>
        /// The state of a fresh service: cluster "local" of group "local", and in it the game
        /// server stand-in at gameServerAddress ("host:port") with app id "TalGameRpg".
        /// </summary>
        public RestState(string gameServerAddress)
        {
            this.gameServerAddress = gameServerAddress;
            AddCluster("local");
        }

        /// <summary>
        /// Adds a season: the cluster of that id and name in group "local", with the game server
        /// stand-in as its server "&lt;id&gt;-1", of its own app id ("TalGameRpg" for "local",
        /// else "TalGameRpg-&lt;id&gt;").
        /// </summary>
        public void AddCluster(string id)
        {
            lock (sync)
            {
                clusters.Add(new ApiClusterSync.Cluster { Id = id, Name = id, Group = "local", UnixTimestampStart = Now() });
                servers.Add(new ApiServersSync.Server
                {
                    Id = id + "-1",
                    Name = id,
                    Address = gameServerAddress,
                    AppId = id == "local" ? "TalGameRpg" : "TalGameRpg-" + id,
                    Cluster = id,
                    Group = "main",
                    Branch = BuildInfo.BRANCH_OR_MASTER,
                    Version = BuildInfo.VERSION,
                    BuildId = BuildInfo.ID.ToString(),
                    PrimeTime = "{\"start_gmt\": 18, \"end_gmt\": 22}",
                    CcuMax = 100,
                });
            }
        }

        public static int Now()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        // ------------------------------------------------------------------ what tests set

        /// <summary>
        /// Adds what the data file at path (the JSON form of Data) holds.
        /// </summary>
        public void Load(string path)
        {
            var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(path), ApiClient.Json);
            data.Challenges.ForEach(AddChallengeDefinition);
            data.Levels.ForEach(it => AddLevel(it.Level, it.Xp));
            data.Rewards.ForEach(AddReward);
            lock (sync) starterProducts.AddRange(data.StarterProducts);
        }

        /// <summary>
        /// Makes key a registration key that one sign-up may use.
        /// </summary>
        public void AddRegistrationKey(string key)
        {
            lock (sync) registrationKeys.Add(key);
        }

        /// <summary>
        /// The account with that name (case-insensitive), or null.
        /// </summary>
        public Account FindAccount(string name)
        {
            lock (sync) return accountsById.Values.FirstOrDefault(it => string.Equals(it.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Changes an account under the lock, e.g. state.Change("bob", a => a.OwnsGame = true).
        /// </summary>
        public void Change(string accountName, Action<Account> change)
        {
            lock (sync) change(AccountNamed(accountName));
        }

        public void AddChallengeDefinition(ApiChallenges.Challenge challenge)
        {
            lock (sync) challengeDefinitions.Add(challenge);
        }

        public void AddLevel(int level, int xp)
        {
            lock (sync) levels.Add(new ApiChallenges.LevelInfo { Level = level, Xp = xp });
        }

        public void AddReward(ApiChallenges.Reward reward)
        {
            lock (sync) rewards.Add(reward);
        }

        /// <summary>
        /// The game's report of a challenge score.
        /// </summary>
        public void SetChallengeScore(string accountName, string challengeId, int score)
        {
            lock (sync)
            {
                var challenge = AccountNamed(accountName).Challenges.FirstOrDefault(it => it.Id == challengeId);
                if (challenge != null) challenge.ScoreCurrent = score;
            }
        }

        /// <summary>
        /// Links the Steam user of that name (as STEAM_USER names it) to the account.
        /// </summary>
        public void LinkSteamUser(string steamUser, string accountName)
        {
            lock (sync) steamLinks[steamUser] = AccountNamed(accountName).Id;
        }

        public void GrantProduct(string accountName, ApiProducts.Product product, params string[] features)
        {
            lock (sync) AccountNamed(accountName).Products.Add(new OwnedProduct { Product = product, Features = features });
        }

        /// <summary>
        /// The marketplace asks to link the account: a new token the player must confirm.
        /// </summary>
        public string RequestMarketplaceLink(string accountName)
        {
            lock (sync) return AccountNamed(accountName).MarketplaceToken = Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public void SetLeaderboardEntry(string clusterId, int page, long uniq, string name, double number)
        {
            lock (sync)
            {
                List<ApiLeaderboard.Entry> list;
                if (!leaderboards.TryGetValue(clusterId + "/" + page, out list))
                {
                    leaderboards[clusterId + "/" + page] = list = new List<ApiLeaderboard.Entry>();
                }
                list.RemoveAll(it => it.Uniq == uniq);
                list.Add(new ApiLeaderboard.Entry { Uniq = uniq, Name = name, Number = number });
            }
        }

        /// <summary>
        /// The translation file at path below the translations URL, e.g. "master/lang_de.json".
        /// </summary>
        public void SetTranslation(string path, string json)
        {
            lock (sync) translations[path] = json;
        }

        // ------------------------------------------------------------------ account service

        public string Signup(string name, string password, string key)
        {
            try
            {
                DefaultValidators.AccountName.Validate(name);
                DefaultValidators.Password.Validate(password);
            }
            catch (ValidatorException e)
            {
                throw new RestError(400, e.Message);
            }
            lock (sync)
            {
                if (key == null || !registrationKeys.Contains(key))
                {
                    throw new RestError(403, "registration key not accepted");
                }
                if (FindAccount(name) != null)
                {
                    throw new RestError(409, "account name already taken");
                }
                registrationKeys.Remove(key);
                var account = new Account { Id = Guid.NewGuid().ToString("N"), Name = name, Password = password };
                accountsById[account.Id] = account;
                foreach (var starter in starterProducts)
                {
                    // each account's own copy, which it activates on its own
                    GrantProduct(name, JsonSerializer.Deserialize<ApiProducts.Product>(JsonSerializer.Serialize(starter.Product, ApiClient.Json), ApiClient.Json), starter.Features);
                }
                return Sessions.Open(account.Id, account.Name).Id;
            }
        }

        public string Login(string name, string password)
        {
            lock (sync)
            {
                var account = FindAccount(name);
                if (account == null || string.IsNullOrEmpty(password) || account.Password != password)
                {
                    throw new RestError(401, "wrong account name or password");
                }
                return SignIn(account);
            }
        }

        /// <summary>
        /// A hex-encoded ticket of the Steamworks stand-in (stubs/Libs/Steamworks: the Steam ID in 8
        /// bytes, then the user name in UTF-8) signs in the account its Steam user is linked to.
        /// </summary>
        public string LoginViaSteam(string ticket)
        {
            byte[] bytes;
            try
            {
                bytes = Convert.FromHexString(ticket ?? "");
            }
            catch (FormatException)
            {
                bytes = new byte[0];
            }
            if (bytes.Length <= 8)
            {
                throw new RestError(400, "steam ticket not readable");
            }
            lock (sync)
            {
                string accountId;
                if (!steamLinks.TryGetValue(System.Text.Encoding.UTF8.GetString(bytes, 8, bytes.Length - 8), out accountId))
                {
                    throw new RestError(406, "This Steam account is not linked to a game account.");
                }
                return SignIn(accountsById[accountId]);
            }
        }

        /// <summary>
        /// True and a reset mail when the account exists, else false.
        /// </summary>
        public bool ResetPassword(string name)
        {
            lock (sync)
            {
                var account = FindAccount(name);
                if (account == null)
                {
                    return false;
                }
                Outbox.Add(new Mail { To = account.VerifiedEmail ?? account.Name, Subject = "password reset", Text = "reset token " + Guid.NewGuid().ToString("N") });
                return true;
            }
        }

        public T Read<T>(string sessionId, Func<Account, T> read)
        {
            lock (sync) return read(Authorized(sessionId));
        }

        public ApiAccount.ReservedNames GetReservedNames(string sessionId)
        {
            lock (sync)
            {
                var account = Authorized(sessionId);
                return new ApiAccount.ReservedNames
                {
                    CharNames = account.CharNames,
                    ClanNames = account.ClanNames,
                    CharMax = account.OwnsGame ? ReservedCharNamesOwner : ReservedCharNamesOther,
                    ClanMax = account.OwnsGame ? ReservedClanNamesOwner : ReservedClanNamesOther,
                };
            }
        }

        public void SetReservedNames(string sessionId, string[] charNames, string[] clanNames)
        {
            lock (sync)
            {
                var account = Authorized(sessionId);
                charNames = charNames ?? new string[0];
                clanNames = clanNames ?? new string[0];
                if (charNames.Length > (account.OwnsGame ? ReservedCharNamesOwner : ReservedCharNamesOther)
                    || clanNames.Length > (account.OwnsGame ? ReservedClanNamesOwner : ReservedClanNamesOther))
                {
                    throw new RestError(403, "more names than the account may reserve");
                }
                if (charNames.Any(it => IsCharNameTaken(it, account)))
                {
                    throw new RestError(409, "name already taken");
                }
                account.CharNames = charNames;
                account.ClanNames = clanNames;
            }
        }

        // ------------------------------------------------------------------ e-mail service

        /// <summary>
        /// Stores the address as pending and mails the verification link (verifyUrl + token).
        /// </summary>
        public void SetEmail(string sessionId, string email, string verifyUrl)
        {
            var at = email != null ? email.IndexOf('@') : -1;
            if (at <= 0 || at != email.LastIndexOf('@') || at == email.Length - 1 || email.Any(char.IsWhiteSpace))
            {
                throw new RestError(400, "e-mail address not valid");
            }
            lock (sync)
            {
                var account = Authorized(sessionId);
                account.PendingEmail = email;
                account.EmailToken = Guid.NewGuid().ToString("N");
                Outbox.Add(new Mail { To = email, Subject = "verify your e-mail address", Text = verifyUrl + account.EmailToken });
            }
        }

        public void SetNewsletter(string sessionId, int setting)
        {
            if (setting < 0 || setting > 2)
            {
                throw new RestError(400, "unknown newsletter setting");
            }
            lock (sync) Authorized(sessionId).Newsletter = setting;
        }

        /// <summary>
        /// The link of a verification mail was followed.
        /// </summary>
        public void VerifyEmail(string token)
        {
            lock (sync)
            {
                var account = token != null ? accountsById.Values.FirstOrDefault(it => it.EmailToken == token) : null;
                if (account == null)
                {
                    throw new RestError(404, "unknown verification token");
                }
                account.VerifiedEmail = account.PendingEmail;
                account.EmailToken = null;
            }
        }

        // ------------------------------------------------------------------ clusters, characters, servers

        public List<ApiClusterSync.Cluster> GetClusters()
        {
            lock (sync) return clusters.ToList();
        }

        public List<ApiClusterSync.Character> GetCharacters(string sessionId, string clusterId)
        {
            lock (sync)
            {
                var account = Authorized(sessionId);
                KnownCluster(clusterId);
                return Sessions.CharactersOf(account.Id)
                    .Where(it => it.ClusterId == clusterId)
                    .Select(it => new ApiClusterSync.Character
                    {
                        Id = it.Id,
                        Name = it.Name,
                        CurrentServerId = it.CurrentServerId,
                        HasPlayedTutorial = it.HasPlayedTutorial,
                        IsNotificationOnOpen = it.IsNotificationOnOpen,
                    })
                    .ToList();
            }
        }

        public string CreateCharacter(string sessionId, string clusterId, ApiClusterSync.CharacterCreation creation)
        {
            lock (sync)
            {
                var account = Authorized(sessionId);
                KnownCluster(clusterId);
                try
                {
                    // character names follow the rules of account names
                    DefaultValidators.AccountName.Validate(creation != null ? creation.Name : null);
                }
                catch (ValidatorException e)
                {
                    throw new RestError(400, e.Message);
                }
                if (IsCharNameTaken(creation.Name, account))
                {
                    throw new RestError(409, "name already taken");
                }
                if (Sessions.CharactersOf(account.Id).Count(it => it.ClusterId == clusterId) >= CharacterLimit(account))
                {
                    throw new RestError(403, "character limit reached");
                }
                var character = Sessions.AddCharacter(account.Id, creation.Name);
                character.ClusterId = clusterId;
                character.IsFriendly = creation.IsFriendly;
                character.IsLookingForClan = creation.IsLookingForClan;
                return character.Id;
            }
        }

        public void DeleteCharacter(string sessionId, string clusterId, string characterId)
        {
            lock (sync)
            {
                Sessions.RemoveCharacter(OwnCharacter(sessionId, clusterId, characterId).Id);
            }
        }

        public void SetNotification(string sessionId, string clusterId, string characterId, bool isOn)
        {
            lock (sync)
            {
                OwnCharacter(sessionId, clusterId, characterId).IsNotificationOnOpen = isOn;
            }
        }

        public int GetCharacterLimit(string sessionId)
        {
            lock (sync) return CharacterLimit(Authorized(sessionId));
        }

        /// <summary>
        /// The servers, with the game server stand-in reporting in now.
        /// </summary>
        public List<ApiServersSync.Server> GetServers()
        {
            lock (sync)
            {
                foreach (var server in servers)
                {
                    server.LastHeartbeat = Now();
                    server.SinceLastHeartbeat = 0;
                }
                return servers.ToList();
            }
        }

        // ------------------------------------------------------------------ leaderboard

        public List<ApiLeaderboard.Entry> GetLeaderboard(string clusterId, int page, int offset, int count)
        {
            lock (sync) return Ranked(clusterId, page).Skip(Math.Max(0, offset)).Take(Math.Max(0, count)).ToList();
        }

        public ApiLeaderboard.Entry GetLeaderboardEntry(string clusterId, int page, long uniq)
        {
            lock (sync)
            {
                var entry = Ranked(clusterId, page).FirstOrDefault(it => it.Uniq == uniq);
                if (entry == null)
                {
                    throw new RestError(404, "not on this leaderboard");
                }
                return entry;
            }
        }

        // ------------------------------------------------------------------ challenges

        public bool IsChallengesActive()
        {
            lock (sync) return challengeDefinitions.Count > 0;
        }

        public List<ApiChallenges.Challenge> ListActiveChallenges(string sessionId)
        {
            lock (sync) return Authorized(sessionId).Challenges.Select(Copy).ToList();
        }

        /// <summary>
        /// Draws the first definitions the account does not have into its free slots; a drawn one may
        /// be redrawn when its definition allows it.
        /// </summary>
        public void Fillup(string sessionId)
        {
            lock (sync)
            {
                var account = Authorized(sessionId);
                var slots = account.OwnsGame ? ChallengeSlotsOwner : ChallengeSlotsOther;
                foreach (var definition in challengeDefinitions.Where(d => account.Challenges.All(it => it.Id != d.Id)).ToList())
                {
                    if (account.Challenges.Count >= slots)
                    {
                        break;
                    }
                    var drawn = Copy(definition);
                    drawn.ScoreCurrent = 0;
                    account.Challenges.Add(drawn);
                }
            }
        }

        /// <summary>
        /// Replaces an active challenge that may be redrawn by one the account does not have; the
        /// replacement may not be redrawn again. False when that is not possible.
        /// </summary>
        public bool Redraw(string sessionId, string challengeId)
        {
            lock (sync)
            {
                var account = Authorized(sessionId);
                var index = account.Challenges.FindIndex(it => it.Id == challengeId);
                if (index < 0)
                {
                    throw new RestError(404, "no such active challenge");
                }
                var replacement = challengeDefinitions.FirstOrDefault(d => account.Challenges.All(it => it.Id != d.Id));
                if (!account.Challenges[index].CanRedraw || replacement == null)
                {
                    return false;
                }
                var drawn = Copy(replacement);
                drawn.ScoreCurrent = 0;
                drawn.CanRedraw = false;
                account.Challenges[index] = drawn;
                return true;
            }
        }

        /// <summary>
        /// Gives the XP of the solved challenges and drops them.
        /// </summary>
        public ApiChallenges.RewardChanges ClaimRewards(string sessionId)
        {
            lock (sync)
            {
                var account = Authorized(sessionId);
                var solved = account.Challenges.Where(it => it.ScoreCurrent >= it.ScoreGoal).ToList();
                var changes = new ApiChallenges.RewardChanges { XpOld = account.Xp, LevelOld = LevelOf(account.Xp) };
                account.Xp += solved.Sum(it => it.Xp);
                account.Challenges.RemoveAll(solved.Contains);
                changes.XpNew = account.Xp;
                changes.LevelNew = LevelOf(account.Xp);
                changes.Rewards = rewards.Where(it => it.UnlockXp > changes.XpOld && it.UnlockXp <= changes.XpNew).ToList();
                return changes;
            }
        }

        public List<ApiChallenges.LevelInfo> GetLevels()
        {
            lock (sync) return levels.OrderBy(it => it.Level).ToList();
        }

        public List<ApiChallenges.Reward> ListRewards(int beginXp, int endXp)
        {
            lock (sync) return rewards.Where(it => it.UnlockXp >= beginXp && it.UnlockXp <= endXp).ToList();
        }

        public ApiChallenges.Status GetStatus(string sessionId)
        {
            lock (sync)
            {
                var account = Authorized(sessionId);
                var active = rewards.Where(it => account.ActiveEntryIds.Contains(it.Id)).ToList();
                var title = active.FirstOrDefault(it => it.Type == "title");
                var avatar = active.FirstOrDefault(it => it.Type == "avatar");
                var color = active.FirstOrDefault(it => it.Type == "name_color");
                return new ApiChallenges.Status
                {
                    Name = account.Name,
                    Title = title != null ? title.Name : "",
                    Image = avatar != null ? avatar.Image : "",
                    Color = color != null ? color.Color : null,
                    Level = LevelOf(account.Xp),
                    Xp = account.Xp,
                    ActiveEntryIds = account.ActiveEntryIds.ToList(),
                };
            }
        }

        /// <summary>
        /// Shows the given unlocked entries; any entry not unlocked refuses the change.
        /// </summary>
        public ApiChallenges.Status SetStatus(string sessionId, List<string> activeEntryIds)
        {
            lock (sync)
            {
                var account = Authorized(sessionId);
                var ids = activeEntryIds ?? new List<string>();
                if (ids.Any(id => !rewards.Any(it => it.Id == id && it.UnlockXp <= account.Xp)))
                {
                    throw new RestError(403, "entry not unlocked");
                }
                account.ActiveEntryIds = ids.Distinct().ToList();
                return GetStatus(sessionId);
            }
        }

        /// <summary>
        /// The unlocked entries, a layer per type.
        /// </summary>
        public ApiChallenges.CustomizeInfo GetCustomizeInfo(string sessionId)
        {
            lock (sync)
            {
                var account = Authorized(sessionId);
                return new ApiChallenges.CustomizeInfo
                {
                    Layers = rewards.Where(it => it.UnlockXp <= account.Xp)
                        .GroupBy(it => it.Type)
                        .Select(g => new ApiChallenges.Layer
                        {
                            Type = g.Key,
                            Entries = g.Select(it => new ApiChallenges.CustomizeEntry { Id = it.Id, Type = it.Type, Name = it.Name, Image = it.Image, Color = it.Color }).ToList(),
                        })
                        .ToList(),
                };
            }
        }

        // ------------------------------------------------------------------ products

        public List<ApiProducts.Product> GetProducts(string sessionId)
        {
            lock (sync) return Authorized(sessionId).Products.Select(it => it.Product).ToList();
        }

        public void ToggleProduct(string sessionId, string productId)
        {
            lock (sync)
            {
                var owned = Authorized(sessionId).Products.FirstOrDefault(it => it.Product.Id == productId);
                if (owned == null)
                {
                    throw new RestError(404, "product not owned");
                }
                if (!owned.Product.IsPossibleToActive || owned.Product.IsInTrade)
                {
                    throw new RestError(409, "product cannot be activated");
                }
                owned.Product.IsActive = !owned.Product.IsActive;
            }
        }

        public List<string> GetFeatures(string sessionId)
        {
            lock (sync)
            {
                return Authorized(sessionId).Products
                    .Where(it => it.Product.IsActive && it.Features != null)
                    .SelectMany(it => it.Features)
                    .Distinct()
                    .ToList();
            }
        }

        // ------------------------------------------------------------------ translations, feedback

        public string GetTranslation(string path)
        {
            lock (sync)
            {
                string json;
                if (!translations.TryGetValue(path, out json))
                {
                    throw new RestError(404, "no translation " + path);
                }
                return json;
            }
        }

        public void AddFeedback(Feedback feedback)
        {
            lock (sync) Feedbacks.Add(feedback);
        }

        // ------------------------------------------------------------------ helpers (under the lock)

        private Account AccountNamed(string name)
        {
            var account = FindAccount(name);
            if (account == null)
            {
                throw new ArgumentException("no account " + name);
            }
            return account;
        }

        /// <summary>
        /// The account of the session; an unknown session is refused.
        /// </summary>
        private Account Authorized(string sessionId)
        {
            var session = Sessions.Find(sessionId);
            Account account;
            if (session == null || !accountsById.TryGetValue(session.AccountId, out account))
            {
                throw new RestError(401, "session not valid");
            }
            return account;
        }

        /// <summary>
        /// A new session of the account; one whose free period ended without the game is refused.
        /// </summary>
        private string SignIn(Account account)
        {
            if (!account.OwnsGame && account.FreeUntilTs > 0 && account.FreeUntilTs <= Now())
            {
                throw new RestError(402, "test time exceeded");
            }
            return Sessions.Open(account.Id, account.Name).Id;
        }

        private void KnownCluster(string clusterId)
        {
            if (clusters.All(it => it.Id != clusterId))
            {
                throw new RestError(404, "no cluster " + clusterId);
            }
        }

        private Sessions.Character OwnCharacter(string sessionId, string clusterId, string characterId)
        {
            var character = Sessions.FindCharacter(Authorized(sessionId).Id, characterId);
            if (character == null || character.ClusterId != clusterId)
            {
                throw new RestError(404, "no such character");
            }
            return character;
        }

        private int CharacterLimit(Account account)
        {
            return account.OwnsGame ? CharacterLimitOwner : CharacterLimitOther;
        }

        /// <summary>
        /// Taken by a character or reserved by another account.
        /// </summary>
        private bool IsCharNameTaken(string name, Account account)
        {
            return accountsById.Values.Any(a => Sessions.CharactersOf(a.Id).Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))
                || (a != account && a.CharNames.Any(it => string.Equals(it, name, StringComparison.OrdinalIgnoreCase))));
        }

        private int LevelOf(int xp)
        {
            var reached = levels.Where(it => it.Xp <= xp).OrderBy(it => it.Level).LastOrDefault();
            return reached != null ? reached.Level : 0;
        }

        private IEnumerable<ApiLeaderboard.Entry> Ranked(string clusterId, int page)
        {
            List<ApiLeaderboard.Entry> list;
            if (!leaderboards.TryGetValue(clusterId + "/" + page, out list))
            {
                return Enumerable.Empty<ApiLeaderboard.Entry>();
            }
            return list.OrderByDescending(it => it.Number)
                .Select((it, i) => new ApiLeaderboard.Entry { Position = i, Uniq = it.Uniq, Name = it.Name, Number = it.Number })
                .ToList();
        }

        private static ApiChallenges.Challenge Copy(ApiChallenges.Challenge c)
        {
            return new ApiChallenges.Challenge
            {
                Id = c.Id, Name = c.Name, Text = c.Text, Type = c.Type, Group = c.Group, Image = c.Image,
                UnixTimestampStart = c.UnixTimestampStart, UnixTimestampEnd = c.UnixTimestampEnd,
                ScoreCurrent = c.ScoreCurrent, ScoreGoal = c.ScoreGoal, Xp = c.Xp, CanRedraw = c.CanRedraw,
            };
        }
    }
}
