// Part of the start (stubs/Player): the scene objects of using entities and of the item windows,
// which the scenes are not written to hold. The world gets the entity picking around the local
// player (use key, interaction cursor and selector) and the look of the statics the server places;
// the in-game interface gets the local player's windows and the context menu; the templates are
// the window (with its close and help buttons), the help and the item windows the window managers
// build (inventory, equipment, containers, crafting, construction, siege and the siege tent's info
// panel), blank art.
using System.Collections.Generic;
using TalGameCommon.Data;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static class ItemScenes
    {
        /// <summary>
        /// The statics the server places, for InGamePrefabDb: each with the "mesh" child the
        /// selection marker copies.
        /// </summary>
        public static List<GameObject> StaticPrefabs()
        {
            var prefabs = new List<GameObject>();
            foreach (var name in new[] { "workbench", "construction_site", "siege_tent", "ability_trainer", "skill_library", "skill_trainer" })
            {
                var go = Obj(name);
                var mesh = Obj("mesh", go.transform);
                mesh.AddComponent<MeshFilter>().sharedMesh = new Mesh();
                mesh.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
                prefabs.Add(GameObject.MakePrefab(go));
            }
            return prefabs;
        }

        /// <summary>
        /// The entity picking (the world's camera rig then moves it onto the world cursor): the
        /// nearest entity in reach, used with USE, marked and shown by the cursor of its interaction.
        /// </summary>
        public static void World(Transform localPlayer)
        {
            var prefabDb = Object.FindObjectOfType(typeof(InGamePrefabDb)) as InGamePrefabDb;
            if (prefabDb != null)
            {
                prefabDb.Prefabs.AddRange(StaticPrefabs());
            }
            var go = Obj("RaycastToEntity");
            if (localPlayer != null)
            {
                go.transform.SetParent(localPlayer, false);
            }
            // the scripts' Awake reads the fields the scene gives them
            go.SetActive(false);
            Script(go, "RaycastToEntity");
            Set(Script(go, "InputButtonOnRaycastedEntity"), "Button", "USE");
            var db = Script(Obj("InteractionDb"), "InteractionDb");
            var entries = new List<InteractionDb.InteractionDbEntry>();
            foreach (var interaction in new[] { InteractionType.NOTHING, InteractionType.Use, InteractionType.Selection, InteractionType.Open, InteractionType.Craft })
            {
                entries.Add(new InteractionDb.InteractionDbEntry { Interaction = interaction, Cursor = interaction == InteractionType.NOTHING ? null : "cursor_" + interaction.ToString().ToLowerInvariant(), Tooltip = "INGAME_UI." + interaction.ToString().ToUpperInvariant() });
            }
            Set(db, "Entries", entries.ToArray());
            var selector = Obj("Selector");
            selector.AddComponent<MeshFilter>();
            var renderer = selector.AddComponent<MeshRenderer>();
            // the selector's Awake needs its renderer and material: its fields are set before the
            // script comes
            selector.SetActive(false);
            var selection = Script(selector, "ObjectSelection");
            Set(selection, "SelectionRenderer", renderer);
            Set(selection, "SelectionMaterial", new Material(Shader.Find("Standard")));
            selector.SetActive(true);
            var cursor = Script(go, "InteractionToCursor");
            Set(cursor, "InteractionDb", db);
            Set(cursor, "Selector", GameObject.MakePrefab(selector));
            go.SetActive(true);
        }

        /// <summary>
        /// The window manager's canvas, the local player's windows (inventory, equipment), the
        /// body's Unstuck button, the pointer's context menu, drag icon and tooltip, the progress of item moves and the
        /// text popup the crafting window's rename asks with.
        /// </summary>
        public static void IngameUI(Transform canvas)
        {
            // the windows are placed on the canvas, in its units
            var manager = canvas.GetComponentInChildren<UnityUIWindowManager>();
            if (manager != null && manager.Scaler == null)
            {
                manager.WindowContainer = canvas;
                manager.Scaler = canvas.gameObject.AddComponent<CanvasScaler>();
            }
            var windows = Script(Obj("UnityUILocalPlayersWindows", canvas), "UnityUILocalPlayersWindows");
            Set(windows, "LangYourInventory", "INGAME_UI.INVENTORY");
            Set(windows, "LangYourEquipment", "INGAME_UI.EQUIPMENT");
            Set(windows, "LangHelpInventory", "HELP.INVENTORY");
            Set(windows, "LangHelpEquipment", "HELP.EQUIPMENT");
            Set(canvas.GetComponentInChildren<UnityUIItemContainerWindowManager>(), "LangHelpDefault", "HELP.ITEM_CONTAINER");
            OnClick(Btn("Equipment", canvas), windows, "ToggleEquipment");
            // the body's command that puts it back where it entered, asked first
            var unstuck = Btn("Unstuck", canvas);
            var command = Script(unstuck.gameObject, "UnityUIEntityContextCommand");
            Set(command, "Command", "unstuck");
            Set(command, "HasAdditionalConfirmPopup", true);
            Set(command, "AdditionalConfirmPopupTitle", "INGAME_UI.UNSTUCK");
            Set(command, "AdditionalConfirmPopupText", "INGAME_UI.UNSTUCK_TEXT");
            Set(command, "AdditionalConfirmPopupYes", "INGAME_UI.YES");
            Set(command, "AdditionalConfirmPopupNo", "INGAME_UI.NO");
            OnClick(unstuck, command, "Execute");
            // what follows the pointer (UnityUIGameInterface.PointerArea): the context menu, the
            // icon a dragged item shows and the tooltip
            var pointer = Obj("PointerArea", canvas);
            pointer.AddComponent<CanvasGroup>();
            var menuManager = Script(pointer, "UnityUIContextMenuManager");
            Set(Script(pointer, "UnityUIDragArea"), "DragIcon", Obj("DragIcon", pointer.transform).AddComponent<Image>());
            Set(Script(pointer, "UnityUITooltipArea"), "Tooltip", Tooltip(pointer.transform));
            var blocker = Obj("RayBlocker", canvas).AddComponent<CanvasGroup>();
            var menuGo = Obj("ContextMenu", canvas);
            var menu = Script(menuGo, "UnityUIContextMenu");
            Set(menu, "ContextArea", blocker);
            var entry = Obj("ContextMenuItem");
            entry.AddComponent<RectTransform>();
            var entryScript = Script(entry, "UnityUIContextMenuItem");
            Set(entryScript, "MenuLabel", Label("Label", entry.transform));
            Set(entryScript, "MenuButton", entry.AddComponent<Button>());
            Set(menu, "ContextMenuItem", GameObject.MakePrefab(entry).GetComponent("UnityUIContextMenuItem"));
            Set(menuManager, "rayBlocker", blocker);
            Set(menuManager, "menu", menu);
            menuGo.SetActive(false);
            var progress = Script(Obj("ItemMoveProgress", canvas), "UnityUIItemMoveProgress");
            var progressPanel = Obj("Panel", progress.transform);
            Set(progress, "Panel", progressPanel);
            Set(progress, "Slider", Obj("Slider", progressPanel.transform).AddComponent<Slider>());
            Set(progress, "ImageItem", Obj("Item", progressPanel.transform).AddComponent<Image>());
            Set(progress, "TextStacks", Obj("Stacks", progressPanel.transform).AddComponent<Text>());
            Set(progress, "TextPercent", Obj("Percent", progressPanel.transform).AddComponent<Text>());
        }

        /// <summary>
        /// The tooltip: its three titles, the description (or a copy of the default content) and
        /// the fade-in.
        /// </summary>
        private static Component Tooltip(Transform parent)
        {
            var go = Obj("Tooltip", parent);
            var tooltip = Script(go, "UnityUITooltip");
            var titles = Obj("TitleContainer", go.transform);
            Set(tooltip, "TitleContainer", titles);
            foreach (var title in new[] { "Title", "TitleCenter", "TitleRight" })
            {
                Set(tooltip, title, Label(title, titles.transform));
            }
            var description = Obj("DescriptionContainer", go.transform);
            Set(tooltip, "DescriptionContainer", description);
            Set(tooltip, "Description", Label("Description", description.transform));
            var content = Obj("Content");
            content.AddComponent<RectTransform>();
            Label("Text", content.transform);
            Set(tooltip, "DefaultContent", GameObject.MakePrefab(content));
            Set(tooltip, "GroupContainer", go.AddComponent<CanvasGroup>());
            Set(tooltip, "FadeCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.2f, 1f)));
            return tooltip;
        }

        /// <summary>
        /// The window and the item windows' contents, by the template names the window managers ask
        /// for.
        /// </summary>
        public static void AddTemplates(Component templates)
        {
            if (templates != null)
            {
                ((UnityUITemplates)templates).Templates.AddRange(Templates());
            }
        }

        private static List<GameObject> Templates()
        {
            var item = Item("Item", false);
            var blueprint = Item("Blueprint", true);
            // the help a window's help button opens, in a window of its own
            var help = Content("Help");
            Label("TextHelp", help.transform);
            var templates = new List<GameObject> { Window(), GameObject.MakePrefab(help) };

            foreach (var name in new[] { "Inventory", "Equipment", "ItemContainer", "DevContainer" })
            {
                var content = Content(name);
                var list = List("List", content.transform, item);
                var capacity = Script(list.gameObject, "UnityUIItemCapacity");
                Set(capacity, "itemList", list);
                Set(capacity, "TextCapacity", Label("Capacity", list.transform));
                if (name == "ItemContainer")
                {
                    MoveAll(list);
                }
                templates.Add(GameObject.MakePrefab(content));
            }

            templates.Add(Crafting(item, blueprint));

            var construction = Content("Construction");
            var building = Script(construction, "UnityUIConstruction");
            Set(building, "Contributions", List("Contributions", construction.transform, item));
            Set(building, "Blueprints", List("Blueprints", construction.transform, item));
            Set(building, "WhereAnyOfType", new List<string> { "blueprint" });
            templates.Add(GameObject.MakePrefab(construction));

            var siege = Content("Siege");
            var siegeScript = Script(siege, "UnityUISiege");
            foreach (var list in new[] { "Contributions", "FeaturesTime", "FeaturesPlace" })
            {
                Set(siegeScript, list, List(list, siege.transform, item));
            }
            templates.Add(GameObject.MakePrefab(siege));

            templates.Add(SiegeTent());
            return templates;
        }

        /// <summary>
        /// The window the item windows' contents sit in, with a tab each, its close button and its
        /// help button (shown when the window is given help; it opens the help in a window).
        /// </summary>
        private static GameObject Window()
        {
            var window = Obj("WindowDefault");
            window.AddComponent<RectTransform>();
            var win = Script(window, "UnityUIWindow");
            Set(win, "Properties", Script(window, "UnityUIProperties"));
            Script(window, "Resizeable");
            Set(win, "Title", Label("Title", window.transform));
            Set(win, "WindowRect", window.GetComponent<RectTransform>());
            var content = Obj("Content", window.transform).GetComponent<RectTransform>();
            Set(win, "Content", content);
            OnClick(Btn("Close", window.transform), win, "Close");
            var helpRect = Obj("HelpRect", window.transform);
            OnClick(Btn("Help", helpRect.transform), win, "ShowHelp");
            Set(win, "HelpRect", helpRect.GetComponent<RectTransform>());
            Set(win, "LangHelpTitle", "INGAME_UI.HELP");
            Set(win, "HelpTemplate", "Help");
            Set(win, "HelpWindowId", "help");
            // the tabs: a toggle each in the bar, their contents in the window's content
            var tabs = Script(window, "UnityUITabContainer");
            var bar = Obj("TabBar", window.transform);
            Set(tabs, "TabBar", bar.transform);
            Set(tabs, "TabContainer", content);
            Set(tabs, "Group", bar.AddComponent<ToggleGroup>());
            var tab = Obj("Tab");
            tab.AddComponent<RectTransform>();
            var tabScript = Script(tab, "UnityUITab");
            Set(tabScript, "Label", Label("Label", tab.transform));
            Set(tabScript, "CheckButton", tab.AddComponent<Toggle>());
            OnValueChanged(tab.GetComponent<Toggle>(), tabScript, "ValueChange");
            Set(tabs, "TabTemplate", GameObject.MakePrefab(tab));
            Set(win, "Tabs", tabs);
            return GameObject.MakePrefab(window);
        }

        private static GameObject Content(string name)
        {
            var content = Obj(name);
            content.AddComponent<RectTransform>();
            return content;
        }

        /// <summary>
        /// An item of a list: its name and stack, draggable, a drop target, equipped on a double
        /// click, with its commands on a right click; a blueprint's selects its recipe.
        /// </summary>
        internal static GameObject Item(string name, bool isBlueprint)
        {
            var go = Obj(name);
            go.AddComponent<RectTransform>();
            go.AddComponent<CanvasGroup>();
            var ui = Script(go, "UnityUIItem");
            Set(ui, "LabelName", Label("Name", go.transform));
            Set(ui, "LabelStack", Obj("Stack", go.transform).AddComponent<Text>());
            Set(ui, "Queued", Obj("Queued", go.transform));
            Script(go, "UnityUIDragable");
            Script(go, "UnityUIDropArea");
            Script(go, "UnityUIItemMoveOnClick");
            Script(go, "UnityUIContextable");
            if (isBlueprint)
            {
                var link = Script(go, "UnityUICraftingButtonLink");
                Set(link, "ButtonSelect", Btn("Select", go.transform));
                Set(link, "ToggleSelect", Obj("Selected", go.transform).AddComponent<Toggle>());
            }
            return GameObject.MakePrefab(go);
        }

        /// <summary>
        /// The buttons that take all items of the list to the inventory or put all of it there.
        /// </summary>
        private static void MoveAll(Component list)
        {
            var moveAll = Script(list.transform.Find("Items").gameObject, "UnityUIItemMoveAll");
            OnClick(Btn("TakeAll", list.transform), moveAll, "MoveAll");
            OnClick(Btn("PutAll", list.transform), moveAll, "PutAll");
        }

        internal static Component List(string name, Transform parent, GameObject itemTemplate)
        {
            var go = Obj(name, parent);
            var list = Script(go, "UnityUIItemList");
            Set(list, "ItemTemplate", itemTemplate);
            Set(list, "PanelContent", Obj("Items", go.transform));
            Script(go, "UnityUIDropArea");
            return list;
        }

        /// <summary>
        /// The crafting window: the contributed material, the blueprints to choose from, and the
        /// chosen recipe with a slider per stat, its costs, the Craft button and Rename (the
        /// crafted item's name).
        /// </summary>
        private static GameObject Crafting(GameObject item, GameObject blueprint)
        {
            var content = Content("Crafting");
            var crafting = Script(content, "UnityUICrafting");
            var contributions = List("Contributions", content.transform, item);
            Set(crafting, "Contributions", contributions);
            MoveAll(contributions);
            var blueprints = List("Blueprints", content.transform, blueprint);
            Set(Script(blueprints.gameObject, "UnityUIItemListWhereType"), "WhereAnyOfType", new List<string> { "blueprint" });
            blueprints.gameObject.AddComponent<ToggleGroup>();
            var groups = Obj("BlueprintGroups", content.transform);
            var groupList = Script(groups, "UnityUICraftTopMenuList");
            Set(groupList, "ContentRect", groups.GetComponent<RectTransform>());
            Set(crafting, "BlueprintGroups", groupList);
            foreach (var text in new[] { "TextCraftingDescription", "TextCraftedBy", "TextCraftedTitle", "TextTotal" })
            {
                Set(crafting, text, Label(text, content.transform));
            }
            Set(crafting, "RecipeIcon", Obj("RecipeIcon", content.transform).AddComponent<Image>());
            var panel = Obj("PanelCrafting", content.transform);
            Set(crafting, "PanelCrafting", panel);
            foreach (var stat in new[] { "health_max", "run_speed" })
            {
                var go = Obj(stat, panel.transform);
                var link = Script(go, "UnityUICraftingSliderLink");
                Set(link, "Name", stat);
                Set(link, "SliderAttribute", Obj(stat + "_slider", go.transform).AddComponent<Slider>());
                Set(link, "IconResource", Obj("Icon", go.transform).AddComponent<Image>());
                foreach (var text in new[] { "TextValue", "TextBalance", "TextCosts" })
                {
                    Set(link, text, Label(text, go.transform));
                }
            }
            var costs = Script(content, "UnityUICraftingCost");
            var row = Obj("Cost");
            row.AddComponent<RectTransform>();
            var cost = Script(row, "UnityUIResourceCost");
            Set(cost, "TextResource", Label("Resource", row.transform));
            Set(cost, "TextName", Label("Name", row.transform));
            Set(cost, "ImageResource", Obj("Icon", row.transform).AddComponent<Image>());
            Set(cost, "Tooltip", Script(row, "UnityUITooltipStatic"));
            Set(costs, "ContentRect", Obj("Costs", content.transform).GetComponent<RectTransform>());
            Set(costs, "ContentTemplate", GameObject.MakePrefab(row));
            OnClick(Btn("Craft", panel.transform), crafting, "Craft");
            OnClick(Btn("Rename", panel.transform), crafting, "Rename");
            return GameObject.MakePrefab(content);
        }

        /// <summary>
        /// The siege tent's info panel, shown by the info text of the tent.
        /// </summary>
        private static GameObject SiegeTent()
        {
            var go = Content("SiegeTent");
            var hud = Script(go, "UnityUISiegeTentHUD");
            Set(hud, "Title", Obj("Title", go.transform).AddComponent<Text>());
            foreach (var panel in new[] { "TimePanel", "AttackerPanel", "OwnerPanel", "NextEventPanel" })
            {
                Set(hud, panel, Obj(panel, go.transform));
            }
            Set(hud, "TimeImage", go.transform.Find("TimePanel").gameObject.AddComponent<Image>());
            Set(hud, "TimeRect", go.transform.Find("TimePanel").GetComponent<RectTransform>());
            Set(hud, "TimeText", Obj("TimeText", go.transform.Find("TimePanel")).AddComponent<Text>());
            Set(hud, "AttackerText", Obj("AttackerText", go.transform.Find("AttackerPanel")).AddComponent<Text>());
            Set(hud, "OwnerText", Obj("OwnerText", go.transform.Find("OwnerPanel")).AddComponent<Text>());
            Set(hud, "NextEvent", Obj("NextEvent", go.transform.Find("NextEventPanel")).AddComponent<Text>());
            return GameObject.MakePrefab(go);
        }
    }
}
