using System;
using System.Linq;
using Server;
using TalGame.Common.Api;
using UnityEngine;
using Xunit;
using static Client.Tests.GameServerTests;

namespace Client.Tests
{
    /// <summary>
    /// The out-of-game menu's screens: stubs/Player's scenes
    /// started as a user does against the REST stand-in, driven through the player's console
    /// lines. The account signs up with a registration key of the test's own and does not own the
    /// game unless the test says so.
    /// </summary>
    [Collection("engine")]
    public class MenuTests : StartFixture
    {
        /// <summary>
        /// Filled in by LogIn and null before it. Tests read it after clicks to see the change on
        /// the server side.
        /// </summary>
        private RestState.Account account;

        private static void Say(params string[] said)
        {
            foreach (var line in said)
            {
                Player.Terminal.Lines.Enqueue(line);
            }
            // Waits up to 30 for the queue to drain. On failure the message lists the lines still
            // queued, which shows which click got stuck.
            Assert.True(RunUntil(() => Player.Terminal.Lines.IsEmpty, 30), "not done: " + string.Join(", ", Player.Terminal.Lines));
        }

        /// <summary>
        /// Signs up "alice" with the characters (and a free period or the characters' current server,
        /// if given), boots the start and logs in as a user does, up to the character menu.
        /// </summary>
        private string LogIn(string character = null, int freeUntilTs = 0, string currentServerId = "")
        {
            rest.State.AddRegistrationKey("menu-test");
            var session = rest.State.Signup("alice", "secret1", "menu-test");
            if (character != null)
            {
                // Created on the "local" cluster before boot, so the menu already lists it at
                // login.
                rest.State.CreateCharacter(session, "local", new ApiClusterSync.CharacterCreation { Name = character });
            }
            account = rest.State.FindAccount("alice");
            // Applied to every character after creation so a test can pick "" or null. With no
            // character the loop does nothing.
            foreach (var it in Sessions.CharactersOf(account.Id))
            {
                it.CurrentServerId = currentServerId;
            }
            // 0 unless the test gives a free period. It is set after the characters so the signup
            // cannot overwrite it.
            account.FreeUntilTs = freeUntilTs;
            Player.Program.PointAt(rest.Prefix);
            Player.Program.Boot();
            // Waits until the splash is gone, ClientConfig exists and more than 1.5 of game time
            // has passed before the first key is sent.
            Assert.True(RunUntil(() => GameObject.Find("BootstrapSplash") == null && ClientConfig.Instance != null && Time.time > 1.5f));
            // Space leaves the splash; the two fields are typed and Login is clicked.
            Say("key Space", "type Username alice", "type Password secret1", "click Login");
            Assert.True(RunUntil(() => Player.Terminal.MenuState == "MAIN_CHAR", 15));
            return session;
        }

        private static string Shown(string name)
        {
            // Joins every TextMeshPro text under the object with " | ". If no object has that
            // name, Find gives null and this throws.
            return string.Join(" | ", GameObject.Find(name).GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(it => it.text));
        }

        [Fact]
        public void ANewPlayerCountsNoCharacterCreatesAFriendlyOneAndReservesANameWithinTheAllowance()
        {
            LogIn();
            // The message argument shows the current text if the wait runs out.
            Assert.True(RunUntil(() => Shown("AccountMenu").Contains("Characters: 0")), Shown("AccountMenu"));

            // the reserved names: one character name for a player without the game, the other
            // fields locked behind the buy overlay
            Say("click Create", "click ReservedNames");
            var popup = UnityUIPopupReservedNames.Instance;
            // For an account without the game, only the first character-name slot can be edited
            // and the second stays locked.
            Assert.True(RunUntil(() => popup.InputsChar[0].interactable && !popup.InputsChar[1].interactable));
            Assert.True(popup.InputsChar[1].transform.Find("BuyOverlay").gameObject.activeSelf);
            Say("type CharName1 Heroine", "click Submit");
            Assert.True(RunUntil(() => account.CharNames.Length == 1));
            Assert.Equal("Heroine", account.CharNames[0]);

            // Friendly and LookingForClan are toggled on before Create. A successful create moves
            // the menu to SERVERLIST.
            Say("type CharacterName Hero", "click Friendly", "click LookingForClan", "click Create");
            Assert.True(RunUntil(() => Player.Terminal.MenuState == "SERVERLIST"));
            var hero = Sessions.CharactersOf(account.Id).Single();
            Assert.Equal("Hero", hero.Name);
            Assert.True(hero.IsFriendly && hero.IsLookingForClan);
        }

        [Fact]
        public void EachSeasonShowsItsRowAndTheSecondTakesANewCharacter()
        {
            // The second cluster is added before login so the menu builds two season rows.
            rest.State.AddCluster("season2");
            LogIn();
            UnityUIClusterCharactersTable[] rows = null;
            // rows is reassigned on every poll, so after the wait it holds the last set found: two
            // tables, each with content.
            Assert.True(RunUntil(() => (rows = UnityEngine.Object.FindObjectsOfType<UnityUIClusterCharactersTable>()).Length == 2 && rows.All(it => it.ContentRect.childCount > 0)));
            // Sorted by text because the rows' order in the scene is not asserted.
            Assert.Equal(new[] { "Season: local", "Season: season2" }, rows.Select(it => it.TitelBar.text).OrderBy(it => it));

            // the second season's first free slot
            var second = rows.Single(it => it.ClusterId == "season2").transform.GetSiblingIndex();
            // Counts the Create buttons in the rows placed before season2's row by sibling index.
            // The console names the nth Create as "Create#n", counted from 1 as the +1 assumes.
            // Example: if the local row comes first with one Create, before is 1 and the click is
            // Create#2, season2's first slot.
            int before = rows.Where(it => it.transform.GetSiblingIndex() < second).Sum(it => it.GetComponentsInChildren<UnityEngine.UI.Button>().Count(button => button.name == "Create"));
            Say("click Create#" + (before + 1));
            Say("type CharacterName Second", "click Create");
            Assert.True(RunUntil(() => Player.Terminal.MenuState == "SERVERLIST"));
            // Single also proves no other character was made.
            Assert.Equal("season2", Sessions.CharactersOf(account.Id).Single().ClusterId);

            // played there, the character's row names the second season's server
            Say("click Join");
            // server is the fixture's game server; one peer in game means the join succeeded.
            Assert.True(RunUntil(() => server.PeersInGame().Count == 1));
            Say("click Logout");
            // After logging out, the character's row names season2 as its current server.
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityUIClusterCharacter>().Any(it => it.TextName.text == "Second" && it.TextServer.text == "season2")));
        }

        [Fact]
        public void ACharacterOnNoServerShowsInItsSeasonsRow()
        {
            // null rather than the default "" for the current server; the character must still be
            // listed.
            LogIn("Hero", currentServerId: null);
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityUIClusterCharacter>().Any(it => it.TextName.text == "Hero")));
        }

        [Fact]
        public void TheSlotsNotificationToggleAsksForTheServersOpening()
        {
            LogIn("Hero");
            Say("click Notification");
            Assert.True(RunUntil(() => Sessions.CharactersOf(account.Id).Single().IsNotificationOnOpen));
            Say("click Notification");
            Assert.True(RunUntil(() => !Sessions.CharactersOf(account.Id).Single().IsNotificationOnOpen));
        }

        [Fact]
        public void ChallengesShowWithTheBuyCardARedrawReplacesOneAndAnUnlockedAvatarIsChosen()
        {
            // Three daily, redrawable challenges, each needing a score of 3 and worth 50.
            foreach (var id in new[] { "kill", "walk", "craft" })
            {
                rest.State.AddChallengeDefinition(new ApiChallenges.Challenge { Id = id, Name = id, Text = id + " text", Type = "daily", ScoreGoal = 3, Xp = 50, CanRedraw = true });
            }
            // Level 1 starts at 0 and level 2 at 100. The wolf avatar unlocks at 0, so it can be
            // chosen at once.
            rest.State.AddLevel(1, 0);
            rest.State.AddLevel(2, 100);
            rest.State.AddReward(new ApiChallenges.Reward { Id = "wolf", Name = "Wolf", Type = "avatar", UnlockXp = 0, Image = "avatar_wolf" });
            LogIn("Hero");

            Say("click Challenges");
            var list = UnityEngine.Object.FindObjectOfType<UnityUIChallengeList>();
            // Two entries: the buy card and the single challenge slot a player without the game
            // gets.
            Assert.True(RunUntil(() => list.List.Count == 2));
            // a player without the game sees the buy card and one challenge
            Assert.True(list.List.get[0].IsBuy);
            Assert.Equal("kill", list.List.get[1].Id);
            // Rank 1 because the account has no xp and level 1 starts at 0.
            Assert.True(RunUntil(() => Shown("Statusbar").Contains("Rank: <color=#2CC0A3>1")), Shown("Statusbar"));
            // A redraw replaces the drawn challenge; the second entry changes from kill to walk.
            Say("click RefreshButton");
            Assert.True(RunUntil(() => list.List.Count == 2 && list.List.get[1].Id == "walk"));

            Say("click Customize", "click Wolf");
            Assert.True(RunUntil(() => account.ActiveEntryIds.Contains("wolf")));
        }

        [Fact]
        public void TheGamesHudListsTheChallengesDrawnInTheMenu()
        {
            rest.State.AddChallengeDefinition(new ApiChallenges.Challenge { Id = "kill", Name = "kill", Text = "Kill 3", Type = "daily", ScoreGoal = 3, Xp = 50 });
            LogIn("Hero");
            // the challenges screen draws one; the game's HUD lists what the login found
            Say("click Challenges");
            Assert.True(RunUntil(() => account.Challenges.Count == 1));
            // Quits back to the login and signs in again, so this login finds the challenge drawn
            // before.
            Say("click Quit", "type Username alice", "type Password secret1", "click Login");
            Assert.True(RunUntil(() => Player.Terminal.MenuState == "MAIN_CHAR", 15));
            Say("click Play", "click Join");
            Assert.True(RunUntil(() => GameObject.Find("UnityUIChallengeHUD") != null, 20));
            // The HUD line is built from the challenge's text, its Xp of 50 and its progress 0 of
            // ScoreGoal 3.
            Assert.Equal("Kill 3 (Reward: 50F) | 0 / 3", Shown("UnityUIChallengeHUD"));
        }

        [Fact]
        public void AProductIsSwitchedOnTheBuySlotOpensTheStoreAndComingBackAsksForOwnershipAgain()
        {
            // Logs in with a free-until value that the banner still treats as a running trial.
            LogIn("Hero", 2000000000);
            // the free period's banner shows after the login
            Assert.True(RunUntil(() => Shown("FreeUntil").StartsWith("Free trial ends")), Shown("FreeUntil"));
            // Granted after login, so the Customize screen has to fetch it when opened.
            rest.State.GrantProduct("alice", new ApiProducts.Product { Id = "cat", Name = "Cat", IsPossibleToActive = true, CustomizeGroup = "Pets" }, "pet");
            Say("click Customize");
            Assert.True(RunUntil(() => Shown("Products").Contains("Cat"), 15), Shown("Products"));
            Say("click Enable");
            Assert.True(RunUntil(() => account.Products.Single().Product.IsActive));

            // a slot to buy: the store opens; the user buys there and comes back
            Say("click Characters", "click Buy");
            // Buy opens the store URL from ClientConfig; ownership is still false at this point.
            Assert.Equal(ClientConfig.Instance.StoreUrl, Application.OpenedUrls.Last());
            Assert.False(NewSession.Instance.OwnsGame);
            rest.State.Change("alice", it => it.OwnsGame = true);
            Say("focus");
            Assert.True(RunUntil(() => NewSession.Instance.OwnsGame));
        }
    }
}
