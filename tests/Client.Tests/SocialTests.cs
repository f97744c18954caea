using System;
using System.Collections.Generic;
using System.Linq;
using PrilaRia;
using Server;
using TalGame.Common.Api;
using TalGameCommon.Data;
using TalGameCommon.Data.Clan;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Client.Tests.GameServerTests;

namespace Client.Tests
{
    /// <summary>
    /// In game, social: stubs/Player's scenes started as a user does (login, Play,
    /// Join) against the game-server stand-in. The world holds one more player's body ("Dummy")
    /// before Alice joins; the tests act for it through the server's Social.
    /// </summary>
    [Collection("engine")]
    public class SocialTests : StartFixture
    {
        private UnityUIChat chat { get { return UnityUIChat.Instance; } }
        private readonly List<string> errors = new List<string>();

        public SocialTests()
        {
            long uniqueId;
            server.World.SpawnPlayer("Dummy", out uniqueId);
            StartTests.BootAndJoin(rest, "alice", "Alice");
            Application.logMessageReceived += OnLog;
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        private void OnLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception)
            {
                errors.Add(message + "\n" + stackTrace);
            }
        }

        /// <summary>
        /// Lets the bodies spawned with the own body's assignment start and take their places.
        /// </summary>
        private void Enter()
        {
            RunUntil(() => false, 0.2);
        }

        private void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            PlayerLoop.Step(0.02f);
            Input.SetKey(key, false);
            PlayerLoop.Step(0.02f);
        }

        /// <summary>
        /// Opens the chat with Enter, types the line and sends it with Enter, at the start's console.
        /// </summary>
        private void Say(string line)
        {
            Do("key Return", "enter Input " + line);
        }

        /// <summary>
        /// Lines at the start's console, carried out.
        /// </summary>
        private static void Do(params string[] lines)
        {
            foreach (var line in lines)
            {
                Player.Terminal.Lines.Enqueue(line);
            }
            Assert.True(RunUntil(() => Player.Terminal.Lines.IsEmpty));
            RunUntil(() => false, 0.1);
        }

        private static void Click(Component parent, string button)
        {
            parent.transform.Find(button).GetComponent<Button>().onClick.Invoke();
        }

        private static T Open<T>() where T : Component
        {
            T found = null;
            Assert.True(RunUntil(() => (found = UnityEngine.Object.FindObjectOfType<T>()) != null), typeof(T) + " is not open");
            return found;
        }

        private static void Yes()
        {
            UnityUIPopupYesNo.Instance.ButtonYes.onClick.Invoke();
        }

        /// <summary>
        /// Shows the tab of the open window's tab bar with that id.
        /// </summary>
        private static void ShowTab(string id)
        {
            UnityEngine.Object.FindObjectsOfType<UnityUITab>().Single(it => it.Id == id).CheckButton.isOn = true;
        }

        private string Tab(ChatMessageType channel)
        {
            chat.chatTabs.Single(it => it.ChannelRead == channel).ChatToggle.isOn = true;
            return chat.ConsoleTextUI.text;
        }

        [Fact]
        public void ChatAndAQuickShoutGoToTheirChannelsAndAWhisperWithoutTextIsNotSent()
        {
            Enter();
            // TAB goes to the next channel's tab
            Press(KeyCode.Tab);
            Assert.Equal(ChatMessageType.Global, chat.CurrentChannelRead);
            Tab(ChatMessageType.Local);
            Say("hello world");
            Assert.True(RunUntil(() => chat.ConsoleTextUI.text.Contains("Alice:</color> hello world")), chat.ConsoleTextUI.text);
            int own = LocalControlledManager.Instance.GetMainControlledEntityId();
            var bubble = UnityUIGameInterface.Instance.WorldHUD.transform.Find("bubble_" + own).GetComponentInChildren<UnityUIChatBubble>();
            Assert.Equal("hello world", bubble.BubbleText.text);
            // V and 1: the first quick shout, heard on the local channel
            Press(KeyCode.V);
            Press(KeyCode.Alpha1);
            Assert.True(RunUntil(() => chat.ConsoleTextUI.text.Contains("Alice:</color> Hello!")), chat.ConsoleTextUI.text);

            server.Social.Chat(server, "Dummy", ChatMessageType.Local, "/w Alice psst");
            Assert.True(RunUntil(() => Tab(ChatMessageType.WHISPER).Contains("from Dummy:</color> psst")), chat.ConsoleTextUI.text);
            // the mistake (a whisper line without text) is not sent; the next line is, to a player
            // without a connection, and the server says so
            Say("/w \"Dummy\"");
            Say("/w Dummy are you there?");
            Assert.True(RunUntil(() => Tab(ChatMessageType.ANNOUNCEMENT).Contains("Dummy is not online")), chat.ConsoleTextUI.text);
            Assert.Single(Tab(ChatMessageType.ANNOUNCEMENT).Split('\n'), it => it.Contains("not online"));
            Assert.True(errors.Count == 0, string.Join("\n---\n", errors));
        }

        [Fact]
        public void AnInvitedPlayerAcceptsTheWindowListsThePartyAndTheOwnRowHasNoKick()
        {
            Enter();
            Assert.Null(server.Social.PartyInvite(server, "Dummy", "Alice"));
            var invite = UnityUIGameInterface.Instance.PartyInvite;
            Assert.True(RunUntil(() => invite.gameObject.activeSelf));
            Click(invite, "Accept");
            Press(KeyCode.B);
            var party = Open<UnityUIParty>();
            Assert.True(RunUntil(() => party.MemberList.ListReadOnly.get.Count == 2));

            Assert.Equal(new[] { "Dummy", "Alice" }, party.MemberList.ListReadOnly.get.Select(it => it.Name));
            var rows = party.MemberList.ContentRect.GetComponentsInChildren<UnityUIPartyMemberListItem>();
            Assert.Equal(new[] { true, false }, rows.Select(it => it.ButtonKick.interactable));
            // the party's channel: the own body is in a party now
            Tab(ChatMessageType.PARTY);
            Say("hi party");
            Assert.True(RunUntil(() => chat.ConsoleTextUI.text.Contains("Alice:</color> hi party")), chat.ConsoleTextUI.text);
            Assert.True(party.ButtonLeave.interactable);
            party.ButtonLeave.onClick.Invoke();
            Assert.True(RunUntil(() => party.MemberList.ListReadOnly.get.Count == 0));
            Assert.False(party.ButtonLeave.interactable);
        }

        [Fact]
        public void AnInvitationIsDeclinedAClanFoundedWithAValidNameAndLeft()
        {
            Enter();
            Assert.Null(server.Social.ClanCreate(server, "Dummy", "Ravens"));
            Assert.Null(server.Social.ClanInvite(server, "Dummy", "Alice"));
            var invite = UnityUIGameInterface.Instance.ClanInvite;
            Assert.True(RunUntil(() => invite.gameObject.activeSelf));
            Click(invite, "Decline");
            Press(KeyCode.N);
            var clan = Open<UnityUIClan>();
            Assert.True(RunUntil(() => clan.PanelCreate.activeSelf));

            // the mistake: a name of two letters is refused and the create panel stays
            clan.InputClan.text = "Wo";
            Click(clan.PanelCreate.transform, "Create");
            RunUntil(() => false, 0.3);
            Assert.True(clan.PanelCreate.activeSelf);
            clan.InputClan.text = "Wolves";
            Click(clan.PanelCreate.transform, "Create");
            Assert.True(RunUntil(() => clan.Headline.text.Contains("Wolves")), clan.Headline.text);
            Assert.EndsWith("Alice", clan.TextClanLeaderName.text);
            // the clan's name is known without a window asking for it: the clan channel is open
            Assert.True(RunUntil(() => UnityUIGameInterface.Instance.LocalPlayer.ClanName == "Wolves"));
            Tab(ChatMessageType.CLAN);
            Say("hi clan");
            Assert.True(RunUntil(() => chat.ConsoleTextUI.text.Contains("Alice:</color> hi clan")), chat.ConsoleTextUI.text);
            Assert.Equal("not invited", server.Social.ClanAccept(server, "Alice", 1));
            Click(clan.PanelLeave.transform, "SetMotd");
            UnityUIPopupText.Instance.InputValue.text = "Meet at the gate";
            UnityUIPopupText.Instance.ButtonSubmit.onClick.Invoke();
            Assert.True(RunUntil(() => clan.TextMotd.text == "Meet at the gate"), clan.TextMotd.text);

            Click(clan.PanelLeave.transform, "Leave");
            Yes();
            Assert.True(RunUntil(() => LocalControlled.Instance.GetBody().ClanId == 0));
            Assert.True(clan.PanelCreate.activeSelf);
        }

        [Fact]
        public void TheLeaderMakesAMemberRecruiterAndAddsAFriendClanButNotAnUnknownOne()
        {
            Enter();
            long uniqueId;
            server.World.SpawnPlayer("Carl", out uniqueId);
            Assert.Null(server.Social.ClanCreate(server, "Carl", "Ravens"));
            Assert.Null(server.Social.ClanCreate(server, "Alice", "Wolves"));
            Assert.Null(server.Social.ClanInvite(server, "Alice", "Dummy"));
            Assert.Null(server.Social.ClanAccept(server, "Dummy", 2));
            Press(KeyCode.N);
            var clan = Open<UnityUIClan>();
            Assert.True(RunUntil(() => clan.ClanMemberList.ListReadOnly.get.Count == 2));
            var dummy = clan.ClanMemberList.ContentRect.GetComponentsInChildren<UnityUIClanMemberListItem>().Single(it => it.Member.Name == "Dummy");
            dummy.ButtonToggleInvite.GetComponent<Button>().onClick.Invoke();
            Assert.True(RunUntil(() => clan.ClanMemberList.ListReadOnly.get.Any(it => it.Name == "Dummy" && it.IsRecruiter)));

            ShowTab("tab_clan_alliance");
            var alliance = Open<UnityUIClanAlliance>();
            // the mistake: a clan that does not exist is not added
            alliance.InputClanName.text = "Nobody";
            Click(alliance, "AddAsFriend");
            RunUntil(() => false, 0.3);
            alliance.InputClanName.text = "Ravens";
            Click(alliance, "AddAsFriend");
            Assert.True(RunUntil(() => alliance.ListFriends.ListReadOnly.get.Count == 1));
            Assert.Equal("Ravens", alliance.ListFriends.ListReadOnly.get[0].Name);
            Assert.True(RunUntil(() => DataServiceClans.Instance.GetClan(2) != null && (DataServiceClans.Instance.GetClan(2).AllianceFriendClanIds ?? new List<int>()).SequenceEqual(new[] { 1 })));
            // Dummy goes over to the friend clan, and stays a friend when Alice's clan changes again
            Assert.Null(server.Social.ClanLeave(server, "Dummy"));
            Assert.Null(server.Social.ClanInvite(server, "Carl", "Dummy"));
            Assert.Null(server.Social.ClanAccept(server, "Dummy", 1));
            var dummyState = BodyManager.Instance.FindByEntityId(server.World.Bodies().Single(it => it.Name == "Dummy").Id).BodyState;
            Assert.True(RunUntil(() => dummyState.IsClanFriend));
            int invalidated = 0;
            UKMessenger.AddListener("clan.invalidate", new GameObject("Listener"), () => invalidated++);
            Click(alliance, "AddAsFriend");
            Assert.True(RunUntil(() => invalidated > 0));
            Assert.True(dummyState.IsClanFriend);
        }

        [Fact]
        public void TheFinderListsTheClansAndTheLeaderDescribesTheOwnAfterAMissingPrimeTime()
        {
            Enter();
            long uniqueId;
            server.World.SpawnPlayer("Carl", out uniqueId);
            Assert.Null(server.Social.ClanCreate(server, "Carl", "Ravens"));
            Assert.Null(server.Social.FinderSet("Carl", new ApiFinderSync.ClanEntry { IsListed = true, IsRecruiting = true, JoinMode = 2, Languages = "en" }));
            // the session's start asks a player without a clan to look for one, not one with a clan
            int prompts = 0;
            UKMessenger.AddListener("clan_auto_join_popup", new GameObject("Prompt"), () => prompts++);
            UKMessenger.Broadcast("sessionstats.start", false);
            Assert.Null(server.Social.ClanCreate(server, "Alice", "Wolves"));
            Assert.True(RunUntil(() => LocalControlled.Instance.GetBody().ClanId != 0));
            UKMessenger.Broadcast("sessionstats.start", false);
            Assert.Equal(1, prompts);
            Click(UnityUIGameInterface.Instance, "Clan_CLAN_FINDER");
            var finder = Open<UnityUIClanRecruiting>();
            // a spacer, the own clan (not listed yet), a spacer, the listed clans
            Assert.True(RunUntil(() => finder.ClanRecruitingList.ListReadOnly.get.Count == 4));
            var rows = finder.ClanRecruitingList.ListReadOnly.get;
            Assert.False(rows[1].IsDataAvailable);
            Assert.True(rows[1].IsAllowedToSet);
            Assert.Equal("Ravens", rows[3].Data.Name);

            finder.ClanRecruitingList.ContentRect.GetComponentsInChildren<UnityUIClanRecruitingEntry>().Single(it => it.IsCurrentClan).ButtonAction.onClick.Invoke();
            var edit = Open<UnityUIClanDetailsEdit>();
            Do("click Save");
            Assert.Equal("Please select a prime time start.", edit.Warning.text);
            // the window's own dropdowns and toggle, as a user sets them
            Do("choose PrimeTimeFrom 18:00", "choose PrimeTimeTo 22:00", "click de", "choose Recruiting Apply", "click Save");
            Assert.True(RunUntil(() => finder.ClanRecruitingList.ListReadOnly.get.Count == 5 && finder.ClanRecruitingList.ListReadOnly.get[1].IsDataAvailable));
            var own = finder.ClanRecruitingList.ListReadOnly.get[1].Data;
            Assert.Equal("Wolves", own.Name);
            Assert.Equal("de", own.Languages.Trim(','));
            Assert.Equal(1, own.JoinMode);
        }

        [Fact]
        public void RespectGoesToAnotherPlayerOnceAndNotToOneself()
        {
            Enter();
            GiveRespectInfo info;
            Assert.Null(server.Social.RespectGive(server, "Dummy", "Alice", true, true, out info));
            var popups = new List<string>();
            UKMessenger.AddListener<string>("popup.show", new GameObject("Popups"), it => popups.Add(it));
            server.World.Bodies().Single(it => it.Name == "Alice").Progress.XpCurrent = 130;
            Press(KeyCode.P);
            var donation = Open<UnityUIRespectDonation>();
            Assert.True(RunUntil(() => donation.ButtonRespect.interactable));
            // the round's tokens, the experience toward the next one and the round's end in whole hours
            Assert.True(RunUntil(() => donation.TextDonationTokens.text == "Respect tokens: <color=#00FF00>3</color> (next in 70 XP)"), donation.TextDonationTokens.text);
            Assert.Matches("^You can give respect for 2[34] ", donation.TextDonationTime.text);

            // the mistake: respect for oneself
            donation.InputRespect.text = "Alice";
            donation.ButtonRespect.onClick.Invoke();
            Assert.True(RunUntil(() => popups.Count == 1));
            Assert.Equal("INGAME_UI.CANT_GIVE_RESPECT_YOURSELF", popups[0]);
            donation.InputRespect.text = "Dummy";
            donation.ButtonRespect.onClick.Invoke();
            Assert.True(RunUntil(() => UnityUIPopupYesNo.Instance.gameObject.activeSelf));
            Assert.Equal("Give 10 respect to Dummy?", UnityUIPopupYesNo.Instance.Textbox.text);
            Yes();
            Assert.True(RunUntil(() => donation.ContainerRespect.ListReadOnly.get.Count == 1 && !donation.ButtonRespect.interactable));
            Assert.Equal("Dummy", donation.ContainerRespect.ListReadOnly.get[0].Name);

            ShowTab("tab_respect_earned");
            var earned = Open<UnityUIRespectEarned>();
            Assert.True(RunUntil(() => earned.ContainerRespect.ListReadOnly.get.Count == 1));
            Assert.Equal("Dummy", earned.ContainerRespect.ListReadOnly.get[0].Name);
            Assert.Equal(Social.RespectPointsPerToken, earned.ContainerRespect.ListReadOnly.get[0].Points);

            // the reminders before the round ends: all of them lie ahead
            UnityEngine.Object.FindObjectOfType<RespectNotifications>().SendMessage("Request");
            Assert.True(RunUntil(() => CallScheduler.Instance.transform.Find("respect_notification") != null));
            Assert.Equal(7, CallScheduler.Instance.transform.Find("respect_notification").GetComponent<CallSchedulerHelper>().QueuedCalls);
        }

        [Fact]
        public void TheDefenceHistoryShowsTheJudgedRoundsAndTheReminderComesBeforeTheNext()
        {
            Enter();
            var history = UnityEngine.Object.Instantiate(UnityUITemplates.Instance.GetByName("ClanDefenseHistory"), UnityUIWindowManager.Instance.transform).GetComponent<UnityUIClanDefenseHistory>();
            RunUntil(() => false, 0.3);
            Assert.Empty(history.ContainerRespect.ListReadOnly.get);

            // a clan founded two weeks less ten minutes ago was judged once, a week ago
            Assert.Null(server.Social.ClanCreate(server, "Alice", "Wolves"));
            server.Social.Backdate(1, 2 * Social.JudgementIntervalSeconds - 602);
            history.RefreshAll();
            Assert.True(RunUntil(() => history.ContainerRespect.ListReadOnly.get.Count == 1));
            var row = history.ContainerRespect.ContentRect.GetComponentInChildren<UnityUIClanDefenseListItem>();
            Assert.Equal("INGAME_UI.ATTACK #1", row.Phase.text);
            Assert.Equal("1.", row.Rank.text);

            // the reminder ten minutes before the next round, with nothing donated this round
            UnityEngine.Object.FindObjectOfType<JudgementNotifications>().SendMessage("Request");
            Assert.True(RunUntil(() => Tab(ChatMessageType.ANNOUNCEMENT).Contains("10 minutes until the Jailors attack. Appropriate defenses have not yet been donated!"), 6), chat.ConsoleTextUI.text);
        }

        [Fact]
        public void WhisperToAQuotedNickWithASpaceIsSentToThatNick()
        {
            Enter();
            Say("/w \"Big Bob\" see you");
            Assert.True(RunUntil(() => Tab(ChatMessageType.ANNOUNCEMENT).Contains("Big Bob is not online")), chat.ConsoleTextUI.text);
        }

        [Fact]
        public void ClanRightsDecideWhichButtonsShow()
        {
            Enter();
            Assert.Null(server.Social.ClanCreate(server, "Dummy", "Ravens"));
            Assert.Null(server.Social.ClanInvite(server, "Dummy", "Alice"));
            Assert.Null(server.Social.ClanAccept(server, "Alice", 1));
            Press(KeyCode.N);
            var clan = Open<UnityUIClan>();
            Assert.True(RunUntil(() => clan.ClanMemberList.ListReadOnly.get.Count == 2));
            Assert.False(clan.PanelInvite.activeSelf);
            Assert.False(clan.ButtonDisband.gameObject.activeSelf);
            Assert.All(clan.ClanMemberList.ListReadOnly.get, it => Assert.False(it.HasKick));

            // the leader makes Alice a recruiter: she may invite and take members out, not disband
            Assert.Null(server.Social.ClanToggleRight(server, "Dummy", server.Social.UniqueIdOf("Alice"), Clan.ClanRight.Invite));
            Assert.True(RunUntil(() => clan.PanelInvite.activeSelf));
            Assert.False(clan.ButtonDisband.gameObject.activeSelf);
            Assert.Equal(new[] { true, false }, clan.ClanMemberList.ListReadOnly.get.OrderBy(it => it.Name != "Dummy").Select(it => it.HasKick));
        }
    }

    /// <summary>
    /// The clan's valley: stubs/Player's scenes started as a user does,
    /// driven through the player's console lines. Smith founds a clan; the judgement key (G) opens
    /// its valley: the clan donation, with the rounds and the access rights as tabs.
    /// </summary>
    [Collection("engine")]
    public class ValleyTests : StartFixture
    {
        private UnityUIRespectClanDonation valley;

        public ValleyTests()
        {
            StartTests.BootAndJoin(rest, "smith", "Smith");
            Assert.Null(server.Social.ClanCreate(server, "Smith", "Wolves"));
            Assert.True(RunUntil(() => LocalControlled.Instance.GetBody().ClanId != 0));
            Say("key G");
            Assert.True(RunUntil(() => (valley = UnityEngine.Object.FindObjectOfType<UnityUIRespectClanDonation>()) != null && valley.ButtonDonate.interactable));
        }

        private static void Say(params string[] said)
        {
            foreach (var line in said)
            {
                Player.Terminal.Lines.Enqueue(line);
            }
        }

        [Fact]
        public void TheJudgementKeyOpensTheClansValleyWithItsRounds()
        {
            Assert.True(UnityUIGameInterface.Instance.IsJudgementOpen());
            Assert.Equal("Wolves", valley.GetComponentInParent<UnityUIWindow>().Title.text);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<UnityUITab>(), it => it.Label.text == "INGAME_UI.CLAN_DEFENSE_HISTORY");
        }

        [Fact]
        public void GoodsPutIntoTheValleyAreDonatedForTheirWorthToTheClan()
        {
            int inventory = LocalControlled.Instance.GetBody().InventoryContainerId;
            var wood = server.World.Items.Find(inventory).List.Single(it => it.DefinitionId == ItemContainers.WoodId);
            // the valley opens with the inventory beside it
            Assert.True(RunUntil(() => UnityUILocalPlayersWindows.Instance.IsInventoryOpen));
            Say("wait 0.6", "drag Wood Goods");
            // five wood, of the resources (base value 2): worth 10
            Assert.True(RunUntil(() => valley.TextInfo.text == "Worth 10 respect (100%)"), valley.TextInfo.text);
            Say("click Donate");
            Assert.True(RunUntil(() => valley.TextInfo.text == "Worth 0 respect (100%)"), valley.TextInfo.text);
            Assert.DoesNotContain(valley.Items, it => it.Id == wood.Id);
            var rows = UnityEngine.Object.FindObjectOfType<UnityUIRespectClanDonationList>().List.get;
            Assert.Equal(5f, rows.Single(it => it.Name == "resources").AlreadyDonated);
        }

        [Fact]
        public void TheLeaderLetsAPlayerInButNotAnUnknownName()
        {
            long uniqueId;
            server.World.SpawnPlayer("Dummy", out uniqueId);
            UnityEngine.Object.FindObjectsOfType<UnityUITab>().Single(it => it.Label.text == "INGAME_UI.ACCESS_RIGHTS").SetChecked(true);
            UnityUIAccessRights access = null;
            Assert.True(RunUntil(() => (access = UnityEngine.Object.FindObjectOfType<UnityUIAccessRights>()) != null && access.CommandPanel.activeSelf));
            var popups = new List<string>();
            UKMessenger.AddListener<string>("popup.show", new GameObject("Popups"), it => popups.Add(it));
            // the commands start with the panel shown
            RunUntil(() => false, 0.2);
            // the mistake: a name of nobody (the commands in order: allow, deny, allow all)
            Say("type Input#2 Nobody", "click Execute#2");
            Assert.True(RunUntil(() => popups.Count == 1));
            Say("type Input#1 Dummy", "click Execute#1");
            Assert.True(RunUntil(() => access.AllowList.Items.Count() == 1));
            Assert.Equal("Dummy", access.AllowList.Items.Single().NameCreator);
            Assert.Empty(access.DenyList.Items);
            // the entry's Remove takes it out again
            Say("click ButtonRemove");
            Assert.True(RunUntil(() => !access.AllowList.Items.Any()));
        }
    }
}
