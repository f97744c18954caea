// Part of the start (stubs/Player): the out-of-game menu's screens beside the character list, built
// as the menu scene holds them: the character creation with its reserved names, the challenges, the
// customization with the products and the marketplace link, the free-period banner, the buttons that
// open the store, and the challenges' HUD in the game. Blank art.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// A buy button: it sends "open.buy", which opens the store (BroadcastMessage).
        /// </summary>
        private static Button BuyButton(Button button)
        {
            var message = Set(Script(button.gameObject, "BroadcastMessage"), "Message", "open.buy");
            OnClick(button, message, "Do");
            return button;
        }

        /// <summary>
        /// A toggle that calls method of target with its new value.
        /// </summary>
        private static Toggle Toggle(string name, Transform parent, Component target, string method)
        {
            var toggle = Obj(name, parent).AddComponent<Toggle>();
            OnValueChanged(toggle, target, method);
            return toggle;
        }

        /// <summary>
        /// The character's name, whether it is friendly and looking for a clan (each toggle in a
        /// group of its own that may be switched off), and the reserved names.
        /// </summary>
        private static void CharacterCreation(Transform screen)
        {
            var create = Script(screen.gameObject, "UnityUICreateCharacter");
            var name = Field("CharacterName", screen);
            Bind(name, create, "CreateCharacterName");
            var toggles = new[] { Toggle("Friendly", screen, create, "SetFriendly"), Toggle("LookingForClan", screen, create, "SetLookingForClan") };
            foreach (var toggle in toggles)
            {
                toggle.group = toggle.gameObject.AddComponent<ToggleGroup>();
                toggle.group.allowSwitchOff = true;
            }
            Set(create, "InputFields", new[] { name });
            Set(create, "Toggles", toggles);
            OnClick(Btn("Create", screen), create, "CreateCharacter");
            OnClick(Btn("ReservedNames", screen), ReservedNames(screen.parent), "OpenDefault");
            TriggerBtn("Cancel", screen, "CANCEL");
        }

        /// <summary>
        /// The popup of the account's reserved character and clan names: a field a name, locked
        /// beyond the account's allowance (with a buy overlay for players without the game).
        /// </summary>
        private static Component ReservedNames(Transform ui)
        {
            var go = Obj("PopupReservedNames", ui);
            Window(go);
            var popup = Script(go, "UnityUIPopupReservedNames");
            foreach (var kind in new[] { "Char", "Clan" })
            {
                var inputs = new List<InputField>();
                for (int i = 1; i <= 3; ++i)
                {
                    var input = Field(kind + "Name" + i, go.transform);
                    BuyButton(Btn("BuyOverlay", input.transform));
                    inputs.Add(input);
                }
                Set(popup, "Inputs" + kind, inputs);
            }
            Set(popup, "ButtonSubmit", Btn("Submit", go.transform));
            Set(popup, "ButtonCancel", Btn("CancelNames", go.transform));
            if (popup != null)
            {
                Popups.Add(go);
            }
            return popup;
        }

        /// <summary>
        /// The challenges: the list (a card each, with its redraw), the rewards of the level with
        /// their marks on the fame bar, the bar, and the buy hint for players without the game.
        /// </summary>
        private static void Challenges(Transform screen)
        {
            var draft = Script(screen.gameObject, "UnityUIChallengesDraft");
            if (draft == null)
            {
                return;
            }
            var card = Row("Challenge", "UnityUIChallengeListItem");
            BuyButton(Btn("Buy", Part<GameObject>(card, "BuyNow").transform));
            Set(draft, "ChallengeList", Table(screen, "UnityUIChallengeList", card));
            Set(draft, "RewardList", Table(screen, "UnityUIRewardList", Row("Reward", "UnityUIRewardListItem")));
            var mark = Row("RewardMark", "UnityUIRewardIconListItem");
            Set(draft, "IconList", Table(screen, "UnityUIRewardIconList", mark));
            var barGo = Obj("Statusbar", screen);
            var bar = Parts(Script(barGo, "UnityUIStatusbarDescription"), barGo.transform);
            Set(bar, "LangCurrentRank", "MENU.CURRENT_RANK");
            Set(bar, "LangNextRank", "MENU.NEXT_RANK");
            Set(bar, "LangFame", "MENU.FAME");
            Set(draft, "Statusbar", bar);
            var buyInfo = Obj("BuyInfo", screen);
            BuyButton(Btn("Buy", buyInfo.transform));
            Set(draft, "BuyInfo", buyInfo);
        }

        /// <summary>
        /// The customization: a titled list of tiles for each group (the rewards' groups of the
        /// challenges, the products' groups), and the products with the marketplace link.
        /// </summary>
        private static Component Customize(Transform screen)
        {
            var customize = Script(screen.gameObject, "UnityUICustomizeCharacter");
            if (customize == null)
            {
                return null;
            }
            // a tile is its button, named by the entry it shows
            var tileGo = GameObject.MakePrefab(Obj("Tile"));
            tileGo.AddComponent<RectTransform>();
            var tile = Set(Script(tileGo, "UnityUICustomizeCharacterSelectionListItem"), "EntityButton", tileGo.AddComponent<Button>());
            Parts(tile, tileGo.transform);
            var containers = new List<UnityUICustomizeCharacter.CustomizeContainer>();
            foreach (var group in new[] { "avatar", "frame", "background", "name_color", "title", "Pets", "Skins" })
            {
                var title = Label("Title_" + group, screen, group);
                var list = Table(screen, "UnityUICustomizeCharacterSelectionList", tile);
                list.gameObject.name = group;
                containers.Add(new UnityUICustomizeCharacter.CustomizeContainer {
                    Group = group, SelectionList = (UnityUICustomizeCharacterSelectionList)list, Title = title.gameObject, HasMailSignupButton = group == "avatar" });
            }
            Set(customize, "CustomizeContainers", containers.ToArray());
            Products(screen);
            return customize;
        }

        /// <summary>
        /// The account's products (a row each, with its switch and trade buttons, or a line when
        /// there are none), the marketplace button and its caption.
        /// </summary>
        private static void Products(Transform screen)
        {
            var go = Obj("Products", screen);
            var productScreen = Script(go, "UnityUIProductScreen");
            var listGo = Obj("ProductList", go.transform);
            var list = Script(listGo, "UnityUIProductListContainer");
            Set(list, "StyleButtonDisable", Btn("StyleDisable", go.transform));
            Set(list, "StyleButtonEnable", Btn("StyleEnable", go.transform));
            // the row's switch shows its action as its caption
            var rowGo = GameObject.MakePrefab(Obj("Product"));
            rowGo.AddComponent<RectTransform>();
            var action = Btn("Action", rowGo.transform);
            var row = Set(Set(Script(rowGo, "UnityUIProductListItem"), "Action", action), "ActionText", action.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>());
            Parts(row, rowGo.transform);
            Set(list, "ListItem", rowGo);
            Set(Script(listGo, "UnityUIProductListShowIfEmpty"), "ShowThis", Label("NoProducts", go.transform, "-").gameObject);
            Set(productScreen, "ProductList", list);
            var swapster = Btn("Swapster", go.transform);
            var opener = Script(swapster.gameObject, "SwapsterUrlOpener");
            Set(opener, "UrlConnected", "http://swapster.com/trade/{0}");
            Set(opener, "UrlDisconnected", "http://swapster.com/signup/{0}");
            Set(opener, "UrlFallback", "http://swapster.com");
            OnClick(swapster, opener, "OpenUrl");
            var caption = Obj("Caption", swapster.transform);
            caption.AddComponent<Text>();
            Set(Script(caption, "SwapsterButtonTextChanger"), "ScreenCanvas", screen.GetComponent<CanvasGroup>());
        }

        /// <summary>
        /// The banner of the account's free period.
        /// </summary>
        private static void FreeUntilTimestamp(Transform ui)
        {
            var go = Obj("FreeUntil", ui);
            var banner = Script(go, "UnityUIFreeUntilTimestamp");
            var panel = Obj("FreePeriod", go.transform);
            Set(banner, "ShowPanel", panel);
            Set(banner, "Text", Label("Text", panel.transform));
        }

        /// <summary>
        /// The game's list of the active challenges.
        /// </summary>
        private static void ChallengeHud(Transform ui)
        {
            Table(ui, "UnityUIChallengeHUD", Row("ChallengeHud", "UnityUIChallengeItemHUD"));
        }
    }
}
