// Part of the start (stubs/Player): the in-game scene's social parts, built as the scene holds
// them: the HUD (UnityUIGameInterface) with the chat, the system messages, the quick shouts and the
// invitations, and the window templates of party, clan and respect.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// The in-game interface's HUD (UnityUIGameInterface with its writing half): the chat with
        /// a tab per channel, the system messages, the quick shouts, the clan and party invitations,
        /// the world HUD a body's status bar and chat bubbles go to, and the minimap and world map
        /// (both folded away).
        /// </summary>
        public static Component Hud(Transform ui)
        {
            var go = Obj("GameInterface", ui);
            var hud = Script(go, "UnityUIGameInterface");
            if (hud == null)
            {
                return null;
            }
            // the main camera the HUD places a body's bars and bubbles by, which blurs the world
            // behind open windows
            var cameraGo = Obj("Main Camera");
            cameraGo.tag = "MainCamera";
            var blur = Script(cameraGo, "BlurCamera");
            Set(blur, "CameraObject", cameraGo.AddComponent<Camera>());
            Set(blur, "FadeIn", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f)));
            // Alt+2 shows and hides the HUD
            Set(Script(go, "UnityUIShowHideLabel"), "Label", "ingame-hud");
            var write = go.GetComponent("UnityUIGameInterfaceWrite");
            var global = Script(go, "UnityUIDataGlobal");
            var player = Script(Obj("LocalPlayer", go.transform), "UnityUIDataCharacter");
            Set(hud, "Global", global);
            Set(hud, "LocalPlayer", player);
            Set(hud, "LocalEffects", Script(player.gameObject, "UnityUIDataEffects"));
            Set(hud, "GameWriteInterface", write);
            Set(hud, "Recycler", Script(Obj("Recycler", go.transform), "UKObjectRecycler"));
            foreach (var part in new[] { "StaticHUD", "WorldHUD", "LockScreen", "Menu", "ObjectHUD", "StatusHUD", "PartyPanel", "OverWeight", "RespawnMessage", "OutOfLivesMessage", "LoginQueueMessage" })
            {
                Set(hud, part, Obj(part, go.transform));
            }
            // items dropped on the world outside the windows are thrown away
            var dropArea = Obj("DropArea", go.transform);
            Set(hud, "DropArea", dropArea.AddComponent<CanvasGroup>());
            Set(Script(dropArea, "UnityUIDropArea"), "DropTarget", "WORLD");
            foreach (var root in new[] { "CharactersRoot", "PartyRoot", "InfoTextRoot" })
            {
                Set(hud, root, Obj(root, go.transform).transform);
            }
            var character = GameObject.MakePrefab(Obj("Character"));
            foreach (var data in new[] { "UnityUIDataCharacter", "UnityUIDataEffects", "UnityUIDataSkill" })
            {
                Script(character, data);
            }
            Set(hud, "CharacterPrefab", character);
            Set(hud, "StatusHUD", StatusBar());
            // a party member's entry in the party panel: name and bars
            var partyHud = GameObject.MakePrefab(Obj("PartyHUD"));
            var partyStatus = Script(partyHud, "UnityUIPartyStatus");
            Set(partyStatus, "componentName", "UnityUIDataCharacter");
            foreach (var source in new[] { "name", "health", "healthMax", "healthReg", "energy", "energyMax", "energyReg", "det", "detMax", "detReg" })
            {
                Set(partyStatus, source + "Source", char.ToUpperInvariant(source[0]) + source.Substring(1));
            }
            Set(partyStatus, "nameUI", Obj("Name", partyHud.transform).AddComponent<Text>());
            foreach (var bar in new[] { "healthUI", "energyUI", "detUI" })
            {
                Set(partyStatus, bar, Script(Obj(bar, partyHud.transform), "UnityUIStatusBar"));
            }
            Set(hud, "PartyHUD", partyHud);
            var bubbleHud = GameObject.MakePrefab(Obj("BubbleHUD"));
            Set(Script(bubbleHud, "UnityUIBubbleHUD"), "bubbleContainer", Obj("ChatBubbleContainer", bubbleHud.transform).transform);
            Set(hud, "BubbleHUD", bubbleHud);
            var bubble = GameObject.MakePrefab(Obj("ChatBubble"));
            var bubbleScript = Script(bubble, "UnityUIChatBubble");
            Set(bubbleScript, "BubbleArrow", Obj("Arrow", bubble.transform).GetComponent<RectTransform>());
            Set(bubbleScript, "BubbleText", Label("Text", bubble.transform));
            Set(bubbleScript, "BubbleCanvas", bubble.AddComponent<CanvasGroup>());
            Set(hud, "ChatBubble", bubble);

            // the minimap (with the markers of the bodies) and the world map, folded away
            var minimap = Obj("Map", go.transform);
            minimap.SetActive(false);
            var mapScript = Script(minimap, "UnityUIMap");
            var marker = GameObject.MakePrefab(Obj("MarkerDynamic"));
            Script(marker, "UnityUIMapMarker");
            Set(mapScript, "MarkerDynamic", marker);
            Set(mapScript, "MarkerArea", Obj("Markers", minimap.transform).transform);
            Set(hud, "Map", mapScript);
            var worldMap = Obj("WorldMap", go.transform);
            worldMap.SetActive(false);
            Set(hud, "WorldMap", Script(worldMap, "UnityUIWorldMap"));

            var systemChat = Obj("SystemChat", go.transform);
            var system = Script(systemChat, "UnityUISystemChat");
            Set(system, "CanvasMessage", systemChat.AddComponent<CanvasGroup>());
            Set(system, "TextMessage", Label("Text", systemChat.transform));
            var fade = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f));
            Set(system, "FadeIn", fade);
            Set(system, "FadeOut", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0f)));
            Set(hud, "SystemChat", systemChat);
            Set(hud, "Chat", Chat(go.transform, hud, write, global, system));

            // the tracked opportunities
            var opportunities = Obj("OpportunitiesHUD", go.transform);
            var opportunitiesHud = Script(opportunities, "UnityUIOpportunitiesHUD");
            Set(opportunitiesHud, "OpportunityList", Table(opportunities.transform, "UnityUIOpportunityList", Row("Opportunity", "UnityUIOpportunityEntryHUD")));
            Set(hud, "OpportunitiesHUD", opportunitiesHud);

            var emotes = Obj("EmoteInfo", go.transform);
            var emote = Script(emotes, "UnityUIEmoteInfo");
            Set(emote, "GameInterface", write);
            Set(emote, "EmoteText", Label("Hint", emotes.transform));
            Set(emote, "EmotePanel", Obj("Panel", emotes.transform));
            Set(emote, "Shortcut", Label("Shortcut", emotes.transform));
            Set(emote, "TextList", Label("List", emotes.transform));
            Set(emote, "TextLines", new[] { "Hello!", "Follow me!", "Help!", "Thanks!", "Retreat!" });

            // the clan buttons: the clan window, the clan finder, a new clan by name
            foreach (var mode in new[] { "CLAN_WINDOW", "CLAN_FINDER", "CREATE_POPUP" })
            {
                var button = Btn("Clan_" + mode, go.transform);
                var clanButton = Set(Script(button.gameObject, "UnityUICreateClan"), "Mode", mode);
                OnClick(button, clanButton, "Create");
            }

            foreach (var invite in new[] { "Clan", "Party" })
            {
                var inviteGo = Obj(invite + "Invite", go.transform);
                var script = Script(inviteGo, "UnityUI" + invite + "Invite");
                Set(script, "GameInterfaceRead", hud);
                Set(script, "GameInterfaceWrite", write);
                Set(script, "Description", Label("Description", inviteGo.transform));
                Set(script, "Buttons", Obj("Buttons", inviteGo.transform));
                Set(script, "Lang" + invite + "Invite", "INGAME_UI." + invite.ToUpperInvariant() + "_INVITE");
                OnClick(Btn("Accept", inviteGo.transform), script, "Accept");
                OnClick(Btn("Decline", inviteGo.transform), script, "Decline");
                Set(hud, invite + "Invite", script);
            }
            return hud;
        }

        /// <summary>
        /// The status bar over a body: name, clan, the health, energy and determination bars, the
        /// cast charge and the effects.
        /// </summary>
        private static GameObject StatusBar()
        {
            var bar = GameObject.MakePrefab(Obj("StatusHUD"));
            var status = Script(bar, "UnityUIStatusHUD");
            Set(status, "componentName", "UnityUIDataCharacter");
            Set(status, "clanSource", "ClanName");
            foreach (var source in new[] { "name", "health", "healthMax", "healthReg", "energy", "energyMax", "energyReg", "det", "detMax", "detReg" })
            {
                Set(status, source + "Source", char.ToUpperInvariant(source[0]) + source.Substring(1));
            }
            var title = Obj("StatusTitle", bar.transform).transform;
            var values = Obj("StatusBar", bar.transform).transform;
            Set(status, "StatusTitle", title);
            Set(status, "StatusBar", values);
            foreach (var label in new[] { "nameUI", "clanUI", "friendlyUI", "searchClanUI" })
            {
                Set(status, label, Label(label, title));
            }
            foreach (var part in new[] { "StatusSkill", "clanEnemy", "clanFriend", "HealthArrowsLeft", "HealthArrowsRight", "CalledIcon", "HeartsUI", "HealthBar", "EnergyBar", "DeterminationBar", "RankAPPText", "RankAPText", "RankAText", "RankBText", "RankCText" })
            {
                Set(status, part, Obj(part, values));
            }
            foreach (var image in new[] { "healthBar", "HealthImage", "HealthBackground", "HeartPlusUI" })
            {
                Set(status, image, Obj(image, values).AddComponent<Image>());
            }
            Set(status, "CalledIconImage", Obj("CalledIconImage", values).GetComponent<RectTransform>());
            Set(status, "HeartArrayUI", new[] { Obj("Heart0", values).AddComponent<Image>(), Obj("Heart1", values).AddComponent<Image>(), Obj("Heart2", values).AddComponent<Image>() });
            foreach (var statusBar in new[] { "healthUI", "energyUI", "detUI", "detImmunityUI" })
            {
                Set(status, statusBar, Script(Obj(statusBar, values), "UnityUIStatusBar"));
            }
            var charge = Obj("SkillCharge", values);
            charge.AddComponent<CanvasGroup>();
            Set(status, "SkillChargeUI", Script(charge, "UnityUISkillButton"));
            var effects = Obj("Effects", values);
            var effectBar = Script(effects, "UnityUIEffectBar");
            Set(effectBar, "PositiveEffectBar", Obj("Positive", effects.transform));
            Set(effectBar, "NegativeEffectBar", Obj("Negative", effects.transform));
            Set(status, "EffectBar", effectBar);
            Set(status, "FadeOut", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)));
            return bar;
        }

        /// <summary>
        /// The chat: the text of the current tab, the input line and a tab per channel, with TAB
        /// order Local, Global, Clan, Party, Whisper, Help, System.
        /// </summary>
        private static GameObject Chat(Transform ui, Component hud, Component write, Component global, Component systemChat)
        {
            var go = Obj("Chat", ui);
            var chat = Script(go, "UnityUIChat");
            Set(chat, "GameInterface", hud);
            Set(chat, "GameInterfaceWrite", write);
            Set(chat, "DataGlobal", global);
            Set(chat, "SystemChat", systemChat);
            var scroll = Obj("Scroll", go.transform);
            Set(chat, "scrollRect", scroll.AddComponent<ScrollRect>());
            Set(chat, "scrollUI", Obj("Scrollbar", go.transform).AddComponent<Scrollbar>());
            var area = Obj("Content", scroll.transform);
            Set(chat, "scrollArea", area.GetComponent<RectTransform>());
            Set(chat, "ConsoleTextUI", Label("Text", area.transform));
            var input = Obj("Input", go.transform);
            Set(chat, "inputUI", input.AddComponent<TMPro.TMP_InputField>());
            Set(chat, "TextUI", Label("InputText", input.transform));
            Set(chat, "placeholderUI", Obj("Placeholder", input.transform));
            Set(chat, "ChannelName", Label("Channel", go.transform));
            Set(chat, "ActiveBorder", Obj("ActiveBorder", go.transform));
            Set(chat, "SoundWhisper", "sfx_ui_whisper");
            var channels = new[] { "Local", "Global", "CLAN", "PARTY", "WHISPER", "TYPE_HELP", "ANNOUNCEMENT" };
            var tabs = new UnityUIChat.Tabs[channels.Length];
            var group = Obj("Tabs", go.transform).AddComponent<ToggleGroup>();
            for (int i = 0; i < channels.Length; i++)
            {
                var channel = (TalGameCommon.Data.ChatMessageType)Enum.Parse(typeof(TalGameCommon.Data.ChatMessageType), channels[i]);
                var tab = Obj("Tab" + channel, group.transform);
                var toggle = tab.AddComponent<Toggle>();
                toggle.group = group;
                string name = "HUD.CHAT_" + channel.ToString().ToUpperInvariant();
                tabs[i] = new UnityUIChat.Tabs
                {
                    TabName = name, InputName = name, ChannelRead = channel,
                    // the system tab is read only: writing there goes to the local channel
                    ChannelWrite = channel == TalGameCommon.Data.ChatMessageType.ANNOUNCEMENT ? TalGameCommon.Data.ChatMessageType.Local : channel,
                    ChatColor = Color.white, InputColor = Color.white,
                    ChatTransform = tab.transform, ChatToggle = toggle, ChatImage = Obj("Active", tab.transform).AddComponent<Image>(),
                    ChatText = Label("Text", tab.transform), Tooltip = (UnityUITooltipStatic)Script(tab, "UnityUITooltipStatic"), TabIndex = i,
                };
            }
            Set(chat, "chatTabs", tabs);
            return go;
        }

        /// <summary>
        /// The managers of the clan and respect windows, the scheduler of the reminders and the
        /// respect and judgement reminders.
        /// </summary>
        public static void SocialWindows(Transform ui)
        {
            var clan = Script(Obj("ClanWindowManager", ui), "ClanWindowManager");
            foreach (var lang in new[] { "Clan", "General", "ClanList", "CharacterList", "RespectEarned", "Help", "Alliance" })
            {
                Set(clan, "Lang" + lang, "INGAME_UI.CLAN_" + lang.ToUpperInvariant());
            }
            var respect = Script(Obj("RespectWindowManager", ui), "RespectWindowManager");
            foreach (var lang in new[] { "Respect", "RespectDonation", "RespectEarned", "Help" })
            {
                Set(respect, "Lang" + lang, "INGAME_UI." + lang.ToUpperInvariant());
            }
            Popup(ui, "UnityUIPopupText");
            Script(Obj("TriggerAutoJoinClan", ui), "TriggerAutoJoinClan");
            Script(Obj("CallScheduler", ui), "CallScheduler");
            // the respect reminders are checked every five minutes, the judgement ones keep their
            // ten
            Set(Script(Obj("RespectNotifications", ui), "RespectNotifications"), "CheckTimeout", 300f);
            Script(Obj("JudgementNotifications", ui), "JudgementNotifications");
        }

        /// <summary>
        /// A popup window (UnityUIPopupYesNo, UnityUIPopupText) with its parts.
        /// </summary>
        public static Component Popup(Transform ui, string script)
        {
            var go = Obj(script, ui);
            var window = Script(go, "UnityUIWindow");
            Set(window, "WindowRect", go.GetComponent<RectTransform>());
            Set(window, "Properties", Script(go, "UnityUIProperties"));
            Parts(window, go.transform);
            return Parts(Script(go, script), go.transform);
        }

        /// <summary>
        /// Gives a window template its tabs (UnityUIWindow.Tabs): a bar of toggles over the window's
        /// content, one shown at a time.
        /// </summary>
        public static void WindowTabs(GameObject window)
        {
            var tabs = Obj("Tabs", window.transform);
            var container = Script(tabs, "UnityUITabContainer");
            var bar = Obj("TabBar", tabs.transform);
            Set(container, "TabBar", bar.transform);
            Set(container, "TabContainer", Obj("TabContent", tabs.transform).transform);
            Set(container, "Group", bar.AddComponent<ToggleGroup>());
            var tab = GameObject.MakePrefab(Obj("Tab"));
            tab.AddComponent<RectTransform>();
            var script = Script(tab, "UnityUITab");
            Set(script, "Label", Label("Label", tab.transform));
            var toggle = tab.AddComponent<Toggle>();
            Set(script, "CheckButton", toggle);
            OnValueChanged(toggle, script, "ValueChange");
            Set(container, "TabTemplate", tab);
            Set(window.GetComponent("UnityUIWindow"), "Tabs", container);
        }

        /// <summary>
        /// Adds the social windows' templates to UnityUITemplates (when it is in the build).
        /// </summary>
        public static void AddSocialTemplates(Component templates)
        {
            if (templates != null)
            {
                ((UnityUITemplates)templates).Templates.AddRange(SocialTemplates());
            }
        }

        /// <summary>
        /// The window contents of party, clan, respect and the clan's valley and the HUD's default
        /// info text, as templates of UnityUITemplates.
        /// </summary>
        public static List<GameObject> SocialTemplates()
        {
            var templates = new List<GameObject>();

            var party = Template("Party", "UnityUIParty", templates);
            OnClick(Btn("Invite", party.transform), party, "Invite");
            OnClick(Part<Button>(party, "ButtonLeave"), party, "Leave");
            var member = Row("PartyMember", "UnityUIPartyMemberListItem");
            OnClick(Part<Button>(member, "ButtonKick"), member, "Kick");
            Set(party, "MemberList", Table(party.transform, "UnityUIPartyMemberList", member));

            var clan = Template("Clan", "UnityUIClan", templates);
            Bind(Part<InputField>(clan, "InputClan"), clan, "ClanName");
            Bind(Part<InputField>(clan, "InputCharacter"), clan, "CharacterName");
            OnClick(Btn("Create", Part<GameObject>(clan, "PanelCreate").transform), clan, "Create");
            OnClick(Btn("Invite", Part<GameObject>(clan, "PanelInvite").transform), clan, "Invite");
            OnClick(Btn("Leave", Part<GameObject>(clan, "PanelLeave").transform), clan, "Leave");
            OnClick(Btn("SetMotd", Part<GameObject>(clan, "PanelLeave").transform), clan, "SetMotd");
            OnClick(Part<Button>(clan, "ButtonDisband"), clan, "Disband");
            var clanMember = Row("ClanMember", "UnityUIClanMemberListItem");
            OnClick(Part<Button>(clanMember, "ButtonVote"), clanMember, "VoteForLeader");
            OnClick(Part<Button>(clanMember, "ButtonKick"), clanMember, "Kick");
            OnClick(Part<Image>(clanMember, "ButtonToggleInvite").gameObject.AddComponent<Button>(), clanMember, "ToggleInvite");
            OnClick(Part<Image>(clanMember, "ButtonToggleManagement").gameObject.AddComponent<Button>(), clanMember, "ToggleManageAccess");
            OnClick(Part<GameObject>(clanMember, "ButtonTransferLeadership").AddComponent<Button>(), clanMember, "TransferLeadershipToMember");
            Set(clan, "ClanMemberList", Table(clan.transform, "UnityUIClanMemberList", clanMember));

            var recruiting = Template("ClanRecruiting", "UnityUIClanRecruiting", templates);
            var entry = Row("ClanEntry", "UnityUIClanRecruitingEntry");
            Set(entry, "LangHelp", "HELP.CLAN_DETAILS");
            OnClick(Part<Button>(entry, "ButtonAction"), entry, "DoMore");
            OnClick(Part<Button>(entry, "ButtonJoin"), entry, "DoJoin");
            OnClick(Part<Button>(entry, "ButtonApply"), entry, "DoApply");
            Set(recruiting, "ClanRecruitingList", Table(recruiting.transform, "UnityUIClanRecruitingList", entry));
            Set(recruiting, "PageList", Table(recruiting.transform, "UnityUIPageList", Row("Page", "UnityUIPageEntry")));

            var details = Template("ClanRecruitingDetails", "UnityUIClanDetails", templates);
            OnClick(Btn("Whisper", details.transform), details, "WhisperLeader");
            var edit = Template("ClanRecruitingDetailsEdit", "UnityUIClanDetailsEdit", templates);
            var languages = Array.ConvertAll(new[] { "en", "de", "es", "fr" }, lang => new UnityUIClanDetailsEdit.LangToggle { Name = lang, Check = Obj(lang, edit.transform).AddComponent<Toggle>() });
            Set(edit, "Language", languages);
            Part<Dropdown>(edit, "Recruiting").AddOptions(new List<string> { "Closed", "Apply", "Open" });

            foreach (var history in new[] { "ClanRespectEarned", "RespectEarned", "ClanDefenseHistory" })
            {
                var script = Template(history, "UnityUI" + history, templates);
                string list = history == "ClanDefenseHistory" ? "UnityUIClanDefenseList" : "UnityUIRespectDonationList";
                string item = history == "ClanDefenseHistory" ? "UnityUIClanDefenseListItem" : "UnityUIRespectListItem";
                Set(script, "ContainerRespect", Table(script.transform, list, Row(history + "Entry", item)));
            }

            var alliance = Template("ClanAlliance", "UnityUIClanAlliance", templates);
            OnClick(Btn("AddAsFriend", alliance.transform), alliance, "AddAsFriend");
            OnClick(Btn("AddAsEnemy", alliance.transform), alliance, "AddAsEnemy");
            foreach (var list in new[] { "ListFriends", "ListEnemy" })
            {
                var ally = Row("Alliance", "UnityUIClanAllianceListItem");
                OnClick(Btn("Remove", ally.transform), ally, "Remove");
                Set(alliance, list, Table(alliance.transform, "UnityUIClanAllianceList", ally));
            }

            // the HUD's info text over a static
            var infoText = GameObject.MakePrefab(Obj("InfoTextDefault"));
            infoText.AddComponent<RectTransform>();
            Script(infoText, "UnityUIInfoTextHUD");
            templates.Add(infoText);

            var donation = Template("RespectDonation", "UnityUIRespectDonation", templates);
            Bind(Part<InputField>(donation, "InputRespect"), donation, "DonationName");
            OnClick(Part<Button>(donation, "ButtonRespect"), donation, "Give");
            Set(donation, "TextToken", "INGAME_UI.RESPECT_TOKENS");
            Set(donation, "TextSpend", "INGAME_UI.RESPECT_SPEND");
            Set(donation, "TextWait", "INGAME_UI.RESPECT_WAIT");
            var given = Row("RespectGivenEntry", "UnityUIRespectListItem");
            Set(donation, "ContainerRespect", Table(donation.transform, "UnityUIRespectDonationList", given));

            // the clan's valley: the donation with its groups, and who may enter
            var clanDonation = Template("RespectClanDonation", "UnityUIRespectClanDonation", templates);
            OnClick(Part<Button>(clanDonation, "ButtonDonate"), clanDonation, "Donate");
            Set(clanDonation, "LangDonationWorth", "Worth {0} respect ({1}%)");
            Set(clanDonation, "LangDonationGain", "{0} respect in {1} s ({2}%)");
            Table(clanDonation.transform, "UnityUIRespectClanDonationList", Row("DonationGroup", "UnityUIRespectClanDonationEntry"));
            // the goods put into the valley (all but its control items), taking a dropped item
            var goods = ItemScenes.List("Goods", clanDonation.transform, ItemScenes.Item("Item", false));
            Set(Set(Script(goods.gameObject, "UnityUIItemListWhereType"), "WhereAnyOfType", new List<string> { "feature" }), "Not", true);
            var access = Template("AccessRights", "UnityUIAccessRights", templates);
            var accessEntry = Row("AccessEntry", "UnityUIItem");
            Script(accessEntry.gameObject, "UnityUIContextable");
            var accessItem = Parts(Script(accessEntry.gameObject, "UnityUIAccessRightsItem"), accessEntry.transform);
            // an entry's Remove sends the row's item command "remove"
            OnClick(Part<Button>(accessItem, "ButtonRemove"), Set(Script(accessEntry.gameObject, "UnityUIItemCommandButton"), "Command", "remove"), "OnExecute");
            foreach (var kind in new[] { "Allow", "Deny" })
            {
                var listGo = Obj(kind + "List", access.transform);
                var list = Set(Script(listGo, "UnityUIItemList"), "ItemTemplate", accessEntry.gameObject);
                Set(list, "PanelContent", Obj("Items", listGo.transform));
                Set(Script(listGo, "UnityUIItemListWhereType"), "WhereAnyOfType", new List<string> { "access-" + kind.ToLowerInvariant() });
                Set(access, kind + "List", list);
            }
            var commands = Part<GameObject>(access, "CommandPanel").transform;
            foreach (var command in new[] { "AllowName", "DenyName", "AllowAll" })
            {
                var commandGo = Obj(command, commands);
                var script = Set(Script(commandGo, "UnityUIAccessRightsCommand"), "Input", Obj("Input", commandGo.transform).AddComponent<InputField>());
                Set(script, "AccessAllow", command != "DenyName");
                Set(script, "AccessAll", command == "AllowAll");
                OnClick(Btn("Execute", commandGo.transform), script, "OnExecute");
            }
            return templates;
        }

        /// <summary>
        /// A window content named name (with its UnityUIProperties) holding the script, whose UI
        /// references get their parts.
        /// </summary>
        private static Component Template(string name, string script, List<GameObject> templates)
        {
            var go = GameObject.MakePrefab(Obj(name));
            go.AddComponent<RectTransform>();
            Script(go, "UnityUIProperties");
            templates.Add(go);
            return Parts(Script(go, script), go.transform);
        }

        /// <summary>
        /// A table's row: a prefab with the script, whose UI references get their parts.
        /// </summary>
        private static Component Row(string name, string script)
        {
            var go = GameObject.MakePrefab(Obj(name));
            go.AddComponent<RectTransform>();
            return Parts(Script(go, script), go.transform);
        }

        /// <summary>
        /// A table (a UnityUITable script) under parent whose rows are copies of row.
        /// </summary>
        private static Component Table(Transform parent, string script, Component row)
        {
            var go = Obj(script, parent);
            var table = Script(go, script);
            Set(table, "ContentRect", Obj("Content", go.transform).GetComponent<RectTransform>());
            Set(table, "ContentTemplate", row.gameObject);
            return table;
        }

        /// <summary>
        /// Gives each UI reference of script the scene leaves empty a child named as the field: a
        /// text, button, image, input field, toggle, dropdown, slider, panel or transform (an image array
        /// gets one image).
        /// </summary>
        private static Component Parts(Component script, Transform parent)
        {
            foreach (var f in script.GetType().GetFields())
            {
                object part = null;
                var t = f.FieldType;
                if (f.GetValue(script) != null && !(f.GetValue(script) is Array && ((Array)f.GetValue(script)).Length == 0))
                {
                    continue;
                }
                if (t == typeof(TMPro.TextMeshProUGUI)) part = Label(f.Name, parent);
                else if (t == typeof(GameObject)) part = Obj(f.Name, parent);
                else if (t == typeof(Transform) || t == typeof(RectTransform)) part = Obj(f.Name, parent).GetComponent<RectTransform>();
                else if (t == typeof(Button)) part = Btn(f.Name, parent);
                else if (t == typeof(Image) || t == typeof(InputField) || t == typeof(Toggle) || t == typeof(Dropdown) || t == typeof(Slider)) part = Obj(f.Name, parent).AddComponent(t);
                else if (t == typeof(Image[])) part = new[] { Obj(f.Name, parent).AddComponent<Image>() };
                if (part != null)
                {
                    f.SetValue(script, part);
                }
            }
            return script;
        }

        /// <summary>
        /// Writes what is typed into the input field to a string field of a script, as the scene's
        /// binding does (kept by a copy made with Instantiate).
        /// </summary>
        private static void Bind(InputField input, Component target, string field)
        {
            var binding = input.gameObject.AddComponent<PersistentText>();
            binding.Target = target;
            binding.Field = field;
        }

        private static T Part<T>(Component script, string field) where T : class
        {
            return script.GetType().GetField(field).GetValue(script) as T;
        }
    }

    /// <summary>
    /// A binding a scene stores with an input field: writes the typed text into Field of Target.
    /// </summary>
    public class PersistentText : MonoBehaviour
    {
        public Component Target;
        public string Field;

        private void Awake()
        {
            var field = Target.GetType().GetField(Field);
            GetComponent<InputField>().onValueChanged.AddListener(text => field.SetValue(Target, text));
        }
    }
}
