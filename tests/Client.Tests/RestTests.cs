using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Promises;
using Server;
using TalGame.Common.Api;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The account and menu jobs through the first commit's REST wrappers (and the
    /// Api clients the menus create in place), against the REST stand-in started in-process.
    /// </summary>
    [Collection("engine")]
    public partial class RestTests : IDisposable
    {
        /// <summary>
        /// The password of every account these tests sign up, used again by the form logins in the
        /// other part.
        /// </summary>
        const string Password = "secret1";

        readonly RestServer rest;
        readonly RestState state;

        public RestTests()
        {
            PlayerLoop.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            rest = RestServer.Start("http://127.0.0.1:" + port + "/");
            state = rest.State;
            // Set after the start, because only then is the prefix known.
            SetUrls(rest.Prefix);
        }

        public void Dispose()
        {
            // null unsets every variable, so later tests see no URL left over from this one.
            SetUrls(null);
            rest.Dispose();
        }

        /// <summary>The settings the client reads its service URLs from, pointed at the stand-in.</summary>
        static void SetUrls(string prefix)
        {
            var services = new Dictionary<string, string>
            {
                { "ACCOUNT_URL", "account" }, { "EMAIL_URL", "email" }, { "CLUSTER_URL", "cluster" },
                { "CHAR_CREATION_URL", "char_creation" }, { "SERVER_LIST_URL", "servers" }, { "LEADERBOARD_URL", "leaderboard" },
                { "CHALLENGES_URL", "challenges" }, { "PRODUCTS_URL", "products" },
            };
            foreach (var service in services)
            {
                Environment.SetEnvironmentVariable(service.Key, prefix != null ? prefix + service.Value : null);
            }
            Environment.SetEnvironmentVariable("CLUSTER_GROUP", prefix != null ? "local" : null);  // the stand-in's cluster
        }

        static T Make<T>() where T : Component
        {
            // The GameObject is named after the component's type.
            return new GameObject(typeof(T).Name).AddComponent<T>();
        }

        /// <summary>The REST singletons of the first scene, started.</summary>
        static void Scene()
        {
            // ClientConfig is made before the APIs, and one step starts them all.
            Make<ClientConfig>();
            Make<AccountRestApi>();
            Make<EmailRestApi>();
            Make<ChallengesRestApi>();
            Make<ProductsRestApi>();
            PlayerLoop.Step(0.02f);
        }

        static void StepUntil(Func<bool> condition)
        {
            // A 15-second wall-clock limit, not game time; the assert inside the loop fails with
            // "timed out".
            var until = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                PlayerLoop.Step(0.02f);
                // A short sleep between steps, so the wait does not spin at full speed.
                Thread.Sleep(2);
            }
        }

        static T Await<T>(Promise<T> p)
        {
            T value = default(T);
            var settled = false;
            // Done stores the value and Always marks the promise settled either way. On rejection
            // value stays default, and the assert below fails first.
            p.Done(v => value = v).Always(() => settled = true);
            StepUntil(() => settled);
            // The cast reads ErrorMessage for the failure text and assumes the promise is a
            // Deferred.
            Assert.True(p.IsResolved, "rejected: " + ((Deferred)p).ErrorMessage);
            return value;
        }

        static void Await(Promise p)
        {
            // IsFulfilled holds once the promise has settled either way (Rejected waits on it and
            // then expects IsRejected), so a rejection ends the wait and fails here.
            StepUntil(() => p.IsFulfilled);
            Assert.True(p.IsResolved, "rejected: " + ((Deferred)p).ErrorMessage);
        }

        /// <summary>
        /// Returns the same Deferred so callers can read its ErrorCode and ErrorMessage.
        /// </summary>
        static Deferred Rejected(Deferred p)
        {
            StepUntil(() => p.IsFulfilled);
            Assert.True(p.IsRejected);
            return p;
        }

        /// <summary>An account made with a registration key the test adds, and its session.</summary>
        string SignedUp(string name)
        {
            // The key "key-" + name is added just before the signup that uses it.
            state.AddRegistrationKey("key-" + name);
            return Await(AccountRestApi.Instance.Signup(name, Password, "key-" + name));
        }

        [Fact]
        public void LoginOpensASessionForAnAccountThatOwnsNothing()
        {
            Scene();
            SignedUp("alice");
            var session = Await(AccountRestApi.Instance.Login("alice", Password));

            // A fresh account has no VIP status, no confirmed mail, no game and zero playtime.
            Assert.False(Await(AccountRestApi.Instance.IsVip(session)));
            Assert.False(Await(EmailRestApi.Instance.HasEmail(session)));
            Assert.False(Await(AccountRestApi.Instance.OwnsGame(session)));
            Assert.Equal(0, Await(AccountRestApi.Instance.GetPlaytimeInSec(session)));
        }

        [Fact]
        public void RejectedLoginCarriesStatusAndMessage()
        {
            Scene();
            SignedUp("alice");

            var p = Rejected(AccountRestApi.Instance.Login("alice", "wrong password"));

            Assert.Equal(401, p.ErrorCode);
            Assert.Equal("wrong account name or password", p.ErrorMessage);
        }

        [Fact]
        public void SignupNeedsAKeyTheServiceKnowsAndUsesItUp()
        {
            Scene();
            // A key the service was never given is refused with 403.
            var refused = Rejected(AccountRestApi.Instance.Signup("bob", Password, "made-up"));
            Assert.Equal(403, refused.ErrorCode);

            state.AddRegistrationKey("k1");
            Assert.NotEmpty(Await(AccountRestApi.Instance.Signup("bob", Password, "k1")));
            // k1 worked for bob, so the same key is refused for carol: a key is used up by one
            // signup.
            Assert.Equal(403, Rejected(AccountRestApi.Instance.Signup("carol", Password, "k1")).ErrorCode);
        }

        [Fact]
        public void PasswordResetIsSentForKnownAccountsOnly()
        {
            Scene();
            SignedUp("alice");

            Await(AccountRestApi.Instance.ResetPassword("alice"));
            // The unknown account's reset is rejected and sends no mail, so the outbox holds only
            // alice's.
            Rejected(AccountRestApi.Instance.ResetPassword("nobody"));
            Assert.Single(state.Outbox);
        }

        [Fact]
        public async System.Threading.Tasks.Task MailCountsOnceItsLinkWasFollowed()
        {
            Scene();
            var session = SignedUp("alice");
            // An address without "@" is rejected.
            Rejected(EmailRestApi.Instance.SetEmail(session, "alice.example.org"));

            Await(EmailRestApi.Instance.SetNewsletter(session, 2));
            Await(EmailRestApi.Instance.SetEmail(session, "alice@example.org"));
            // Setting the address alone does not count as having mail.
            Assert.False(Await(EmailRestApi.Instance.HasEmail(session)));

            using (var http = new HttpClient())
            {
                // The mail's text is the link itself; a plain GET of it confirms the address.
                await http.GetStringAsync(state.Outbox.Single().Text);  // the player follows the mailed link
            }
            Assert.True(Await(EmailRestApi.Instance.HasEmail(session)));
        }

        [Fact]
        public void SeasonsServersAndCharacterLimitComeFromTheServices()
        {
            Scene();
            var session = SignedUp("alice");
            var config = ClientConfig.Instance;

            var cluster = Await(new ApiCluster(config.UrlApiCluster, null).GetClusters()).Single();
            var server = Await(new ApiServers(config.ServerListUrl, null).GetServers()).Single();
            Assert.Equal(cluster.Id, server.Cluster);
            Assert.Equal("127.0.0.1:5055", server.Address);
            Assert.Empty(Await(new ApiCluster(config.UrlApiCluster).GetCharacters(session, cluster.Id)));
            // One character for an account without the game, three once it owns it.
            Assert.Equal(1, Await(new ApiCharCreation(config.UrlApiCharCreation).Limit(session, "TalGameRpg")));

            state.Change("alice", a => a.OwnsGame = true);
            Assert.Equal(3, Await(new ApiCharCreation(config.UrlApiCharCreation).Limit(session, "TalGameRpg")));
        }

        [Fact]
        public void CharacterIsCreatedWithinTheLimitAndWithAValidName()
        {
            Scene();
            var session = SignedUp("alice");
            var api = new ApiCluster(ClientConfig.Instance.UrlApiCluster, null);
            Func<string, ApiClusterSync.CharacterCreation> named = name => new ApiClusterSync.CharacterCreation { Name = name, IsFriendly = true };

            // "x" is refused as a name (400). Hero takes the only slot, so Second is refused by
            // the limit of 1 (403).
            Assert.Equal(400, Rejected(api.CreateCharacter(session, "local", named("x"))).ErrorCode);
            var id = Await(api.CreateCharacter(session, "local", named("Hero")));
            Assert.Equal(403, Rejected(api.CreateCharacter(session, "local", named("Second"))).ErrorCode);

            var character = Await(api.GetCharacters(session, "local")).Single();
            Assert.Equal(id, character.Id);
            Assert.False(character.HasPlayedTutorial);
            // A new character has not played the tutorial and is on no server (empty, not null).
            Assert.Equal("", character.CurrentServerId);
        }

        [Fact]
        public void DeletedCharacterIsGone()
        {
            Scene();
            var session = SignedUp("alice");
            var api = new ApiCluster(ClientConfig.Instance.UrlApiCluster, null);
            var id = Await(api.CreateCharacter(session, "local", new ApiClusterSync.CharacterCreation { Name = "Hero" }));

            Await(api.DeleteCharacter(session, "local", id));

            Assert.Empty(Await(api.GetCharacters(session, "local")));
            // A second delete of the same id finds nothing (404).
            Assert.Equal(404, Rejected(api.DeleteCharacter(session, "local", id)).ErrorCode);
        }

        [Fact]
        public void NotificationOnServerOpenIsKeptPerCharacter()
        {
            Scene();
            var session = SignedUp("alice");
            var api = new ApiCluster(ClientConfig.Instance.UrlApiCluster, null);
            var id = Await(api.CreateCharacter(session, "local", new ApiClusterSync.CharacterCreation { Name = "Hero" }));

            Await(api.SetNotificationOnServerOpenForCharacter(session, "local", id, true));

            Assert.True(Await(api.GetCharacters(session, "local")).Single().IsNotificationOnOpen);
        }

        [Fact]
        public void ChallengesAreDrawnRedrawnOnceAndClaimedForFame()
        {
            Scene();
            var session = SignedUp("alice");
            foreach (var name in new[] { "kill", "craft", "walk" })
            {
                state.AddChallengeDefinition(new ApiChallenges.Challenge { Id = name, Name = name, Type = "daily", ScoreGoal = 5, Xp = 100, CanRedraw = true });
            }
            // Level 0 starts at 0 xp and level 1 at 100; the title t1 unlocks at 100.
            state.AddLevel(0, 0);
            state.AddLevel(1, 100);
            state.AddReward(new ApiChallenges.Reward { Id = "t1", Name = "Rookie", Type = "title", UnlockXp = 100 });
            var api = ChallengesRestApi.Instance;

            Assert.True(Await(api.IsActive(session)));
            Await(api.RequestFillup(session));
            var drawn = Await(api.ListActiveChallenges(session)).Single();  // one slot without the game
            // The redraw gives a different challenge; a second redraw is refused (false), so only
            // one redraw is allowed.
            Assert.True(Await(api.RequestRedraw(session, drawn.Id)));
            var redrawn = Await(api.ListActiveChallenges(session)).Single();
            Assert.NotEqual(drawn.Id, redrawn.Id);
            Assert.False(Await(api.RequestRedraw(session, redrawn.Id)));

            // A score of 5 meets ScoreGoal 5. Claiming raises xp from 0 to 100 (the challenge's
            // Xp), which reaches level 1 and unlocks t1.
            state.SetChallengeScore("alice", redrawn.Id, 5);
            var changes = Await(api.RequestRewards(session));

            // Compared in the order LevelOld, LevelNew, XpOld, XpNew.
            Assert.Equal(new[] { 0, 1, 0, 100 }, new[] { changes.LevelOld, changes.LevelNew, changes.XpOld, changes.XpNew });
            Assert.Equal("t1", changes.Rewards.Single().Id);
            // The claimed challenge leaves the active list.
            Assert.Empty(Await(api.ListActiveChallenges(session)));
            Assert.Equal(2, Await(api.GetLevels(session)).Count);
        }

        [Fact]
        public void ProfileShowsOnlyUnlockedEntries()
        {
            Scene();
            var session = SignedUp("alice");
            state.AddReward(new ApiChallenges.Reward { Id = "t1", Name = "Rookie", Type = "title", UnlockXp = 0 });
            state.AddReward(new ApiChallenges.Reward { Id = "t2", Name = "Veteran", Type = "title", UnlockXp = 1000 });
            var api = ChallengesRestApi.Instance;

            var info = Await(api.GetCustomizeInfos(session));
            // t1 unlocks at 0 and is listed; t2 needs 1000, which the account lacks, so it is not.
            Assert.Equal("title", info.GetEntryTypeByImageId("t1"));
            Assert.Null(info.GetEntryTypeByImageId("t2"));

            // Setting the locked t2 is rejected; the unlocked t1 is accepted and becomes the
            // title.
            Rejected(api.SetStatus(session, new List<string> { "t2" }));
            Await(api.SetStatus(session, new List<string> { "t1" }));
            Assert.Equal("Rookie", Await(api.GetStatus(session)).Title);
        }

        [Fact]
        public void ProductsToggleTheirFeaturesAndTheLinkTokenCanBeRevoked()
        {
            Scene();
            var session = SignedUp("alice");
            state.GrantProduct("alice", new ApiProducts.Product { Id = "pet1", Name = "Cat", IsPossibleToActive = true, CustomizeGroup = "Pets" }, "pet");
            state.GrantProduct("alice", new ApiProducts.Product { Id = "gold", Name = "Gold", Amount = 5 });
            var api = ProductsRestApi.Instance;

            // pet1 can be activated; gold cannot, so toggling it is rejected.
            Await(api.ToggleActive(session, "pet1"));
            Rejected(api.ToggleActive(session, "gold"));
            Assert.True(Await(api.GetProducts(session)).Single(it => it.Id == "pet1").IsActive);
            // The active pet1 brings the feature "pet" it was granted with.
            Assert.Equal(new List<string> { "pet" }, Await(api.GetFeatures(session)));

            var token = state.RequestMarketplaceLink("alice");
            Assert.Equal(token, Await(api.GetToken(session)));
            Await(api.UnToken(session));
            Assert.Equal("", Await(api.GetToken(session)));
            Assert.False(Await(api.IsAccountConnected(session)));
        }

        /// <summary>
        /// The stand-in started as its program starts it draws the challenges of its data file and
        /// gives each new account its own copy of the starter products; it still sells nothing.
        /// </summary>
        [Fact]
        public void TheServerProgramServesTheChallengesAndStarterProductsOfItsDataFile()
        {
            using (var shipped = Server.Program.StartRest("http://127.0.0.1:" + GameServerTests.FreePort() + "/", "127.0.0.1:5055"))
            {
                SetUrls(shipped.Prefix);
                Scene();
                shipped.State.AddRegistrationKey("key-bob");
                shipped.State.AddRegistrationKey("key-carol");
                var bob = Await(AccountRestApi.Instance.Signup("bob", Password, "key-bob"));
                var carol = Await(AccountRestApi.Instance.Signup("carol", Password, "key-carol"));

                Await(ChallengesRestApi.Instance.RequestFillup(bob));
                // An account without the game gets one slot, filled with hunt_monsters.
                Assert.Equal("hunt_monsters", Await(ChallengesRestApi.Instance.ListActiveChallenges(bob)).Single().Id);
                Assert.Equal(1, Await(ChallengesRestApi.Instance.GetStatus(bob)).Level);
                Await(ProductsRestApi.Instance.ToggleActive(bob, "pet_cat"));
                Assert.Equal(new[] { "pet" }, Await(ProductsRestApi.Instance.GetFeatures(bob)));
                // carol's products are all still inactive in both groups, so bob's toggle changed
                // only his own copy.
                Assert.Equal(new[] { "Pets", "Skins" }, Await(ProductsRestApi.Instance.GetProducts(carol)).Where(it => !it.IsActive).Select(it => it.CustomizeGroup));
                Assert.False(Await(AccountRestApi.Instance.OwnsGame(bob)) || Await(AccountRestApi.Instance.IsVip(bob)));
            }
        }

        [Fact]
        public void OwnershipAndFreePeriodAreWhatTheServiceWasTold()
        {
            Scene();
            var session = SignedUp("alice");
            // A new account reports 0 until the service is told otherwise.
            Assert.Equal(0, Await(AccountRestApi.Instance.GetFreeUntilTs(session)));

            state.Change("alice", a => { a.FreeUntilTs = 2000000000; a.OwnsGame = true; });

            Assert.Equal(2000000000, Await(AccountRestApi.Instance.GetFreeUntilTs(session)));
            Assert.True(Await(AccountRestApi.Instance.OwnsGame(session)));
        }

        [Fact]
        public void LeaderboardPagesAreRankedByNumber()
        {
            Scene();
            // Three entries under "local" and 4, numbered 11 to 13, with the values 30, 70 and 50.
            state.SetLeaderboardEntry("local", 4, 11, "alice", 30);
            state.SetLeaderboardEntry("local", 4, 12, "bob", 70);
            state.SetLeaderboardEntry("local", 4, 13, "carol", 50);
            var api = new ApiLeaderboard(ClientConfig.Instance.UrlApiLeaderboard);

            var page = Await(api.GetListDesc("local", 4, 1, 10));

            // The page lists carol's 50 before alice's 30, at positions 1 and 2. bob, asked for by
            // his number 12, reports position 0 and is not on the page.
            Assert.Equal(new[] { "carol", "alice" }, page.Select(it => it.Name));
            Assert.Equal(new[] { 1, 2 }, page.Select(it => it.Position));
            Assert.Equal(0, Await(api.GetOne("local", 4, 12)).Position);
            // An entry number that was never set is not found (404).
            Assert.Equal(404, Rejected(api.GetOne("local", 4, 99)).ErrorCode);
        }
    }
}
