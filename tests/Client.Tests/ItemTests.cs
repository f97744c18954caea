/*
 * Drives item handling through the UI as a player would. The constructor boots and joins as
 * "Smith" through StartTests.BootAndJoin and takes the only body in the server world as the
 * player's own. Steps put text commands (keys, clicks, drags, slides, typing) on
 * Player.Terminal.Lines with Say. RunUntil then pumps frames until the item windows or the
 * server's item containers show the result. Window lookups only count components inside a
 * UnityUIWindow. Server state such as World.Items and body positions is read, and sometimes
 * written, directly to set up or check outcomes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Server;
using TalGame.Common.Api;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Scripting;
using UnityEngine;
using Xunit;
using static Client.Tests.GameServerTests;

namespace Client.Tests
{
    /// <summary>
    /// Using entities, items, crafting, construction and siege: stubs/Player's
    /// scenes started as a user does (login, Play, Join) against the game-server stand-in, then
    /// driven through the player's console lines, keys and the item windows. The server puts a
    /// workbench beside the entering body, a construction site 6 and a siege tent 10 to the south.
    /// </summary>
    [Collection("engine")]
    public class ItemTests : StartFixture
    {
        /// <summary>
        /// The player's queue of console lines; Say appends to it, and the cost-preview test waits
        /// until it is empty to know every line was consumed.
        /// </summary>
        private readonly ConcurrentQueue<string> lines = Player.Terminal.Lines;
        private readonly Body own;

        public ItemTests()
        {
            StartTests.BootAndJoin(rest, "smith", "Smith");
            // Single also asserts that the join left exactly one body in the world.
            own = server.World.Bodies().Single();
        }

        private void Say(params string[] said)
        {
            foreach (var line in said)
            {
                lines.Enqueue(line);
            }
        }

        /// <summary>
        /// Returns the first component of type T inside a UnityUIWindow, or null; callers call it
        /// again inside RunUntil because the window may not exist yet.
        /// </summary>
        private static T Window<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(it => it.GetComponentInParent<UnityUIWindow>() != null);
        }

        private static string[] Shown(UnityUIItemList list)
        {
            // Each entry is the label and stack count, such as "Stone 4", sorted so the order of
            // the panel's children doesn't matter.
            return list.PanelContent.GetComponentsInChildren<UnityUIItem>().Select(it => it.LabelName.text + " " + it.Item.Stacks).OrderBy(it => it).ToArray();
        }

        private UnityUIItemList Inventory()
        {
            // The inventory is the item list, inside a window, whose container is the body's
            // inventory container.
            return UnityEngine.Object.FindObjectsOfType<UnityUIItemList>().FirstOrDefault(it => it.ItemContainerId == own.InventoryContainerId && it.GetComponentInParent<UnityUIWindow>() != null);
        }

        private UnityUICrafting OpenWorkbench()
        {
            Say("key Space");
            // The workbench opens with two items of its own, the 1 stone and 3 wood that later
            // tests count from.
            Assert.True(RunUntil(() => Window<UnityUICrafting>() != null && Window<UnityUICrafting>().Contributions.Items.Count() == 2));
            return Window<UnityUICrafting>();
        }

        private ItemContainers.Usable Usable(string asset)
        {
            // Looks up every client EntityInfo on the server and takes the first usable whose
            // asset matches; First throws if none does.
            return EntityInfo.Instances.Select(it => server.World.Items.FindUsable(it.EntityId)).First(it => it != null && it.Static.Asset == asset);
        }

        [Fact]
        public void TheWorkbenchInReachShowsTheCraftCursorAndUseOpensItAndUnstuckIsConfirmed()
        {
            var workbench = Usable("workbench");
            // The craft cursor and the raycast target both have to settle on the workbench, so
            // RunUntil waits for them together.
            Assert.True(RunUntil(() => RaycastToEntity.Instance.CurrentEntityInfo != null && SetMouseCursorPrio.Instance.OverrideCursor == "cursor_craft"));
            Assert.Equal(workbench.Static.Id, RaycastToEntity.Instance.CurrentEntityInfo.EntityId);

            var crafting = OpenWorkbench();
            Assert.Equal(workbench.Container.Snapshot.Id, crafting.ItemContainerId);
            Assert.True(UnityUILocalPlayersWindows.Instance.IsInventoryOpen);

            // the body's command asks first; Yes sends it and the server puts the body back
            var entered = own.Position;
            // The body is moved 3 east directly on the server, so that Unstuck has something to
            // undo.
            own.Position = entered + new Vec2(3f, 0f);
            Say("click Unstuck");
            Assert.True(RunUntil(() => UnityUIPopupYesNo.Instance.gameObject.activeSelf));
            // Before Yes nothing moves: the command waits on the confirmation.
            Assert.Equal(entered + new Vec2(3f, 0f), own.Position);
            Say("click Yes");
            Assert.True(RunUntil(() => own.Position == entered));
        }

        [Fact]
        public void InventoryKeyShowsTheItemsADropMovesOneAndItsDropCommandThrowsItAway()
        {
            Say("key I");
            // The inventory starts with three items: stone, sword and wood.
            Assert.True(RunUntil(() => Inventory() != null && Inventory().PanelContent.transform.childCount == 3));
            Assert.Equal(new[] { "Stone 4", "Sword 1", "Wood 5" }, Shown(Inventory()));

            // the sword dragged onto the workbench's window, where its material takes it, as soon as
            // the window shows: the drag's press is no double click
            var crafting = OpenWorkbench();
            Say("drag Sword Crafting");
            // Contributions grow from 2 to 3 as the inventory shrinks from 3 to 2.
            Assert.True(RunUntil(() => crafting.Contributions.Items.Count() == 3 && Inventory().Items.Count() == 2));
            // The drag icon is hidden once the drop is done.
            Assert.False(UnityUIDragArea.Instance.DragIcon.gameObject.activeSelf);

            // its context menu's drop asks first
            Say("rightclick Sword", "click INGAME_UI.DROP", "click Yes");
            // Back to the workbench's own 2 items, and the server container no longer holds a
            // sword.
            Assert.True(RunUntil(() => crafting.Contributions.Items.Count() == 2));
            Assert.DoesNotContain(Usable("workbench").Container.List, it => it.DefinitionId == ItemContainers.SwordId);

            // the stone dragged out of the windows onto the world is thrown away
            Say("drag Stone DropArea");
            // The sword already left, so after the stone only the wood remains.
            Assert.True(RunUntil(() => Inventory().Items.Count() == 1));
            // the equipment window shows what the body wears
            Say("click Equipment");
            Assert.True(RunUntil(() => UnityUILocalPlayersWindows.Instance.IsEquipmentOpen));
        }

        [Fact]
        public void ACraftShortOfStoneEndsInTheErrorPopupAndWithTheInventorysStoneItCrafts()
        {
            var crafting = OpenWorkbench();
            Say("click Select", "click Craft");
            // Select then Craft, without putting any stone in: the recipe wants 2 and the
            // workbench has 1.
            Assert.True(RunUntil(() => UnityUIPopup.Instance.Textbox.text.Contains("not enough Stone: 2 needed, 1 there")));

            Say("click PutAll");
            // PutAll moves the inventory's 4 stones in beside the one there, giving 5.
            Assert.True(RunUntil(() => crafting.GetItemCountByDefinitionId("item_stone") == 5));
            // named in the rename popup
            Say("click Rename", "type InputValue Edge", "click ButtonSubmit");
            Assert.True(RunUntil(() => crafting.TextCraftingDescription.text == "\"Edge\""));
            Assert.Equal("Crafted by Smith", crafting.TextCraftedBy.text);
            Say("click Craft");
            // Two swords: the one PutAll moved in and the crafted one.
            Assert.True(RunUntil(() => crafting.GetItemCountByDefinitionId("item_sword") == 2));
            // The crafted item is picked on the server by its recipe id, to check that the name,
            // creator and stats reached it.
            var made = Usable("workbench").Container.List.Single(it => it.CraftedWithRecipeId == ItemContainers.SwordRecipeId);
            Assert.Equal("Edge", made.NameItem);
            Assert.Equal("Smith", made.NameCreator);
            Assert.Equal(10f, made.StatsHpChange);
            // Stone goes from 5 to 3, so the craft used 2; wood ends at 5.
            Assert.Equal(new[] { 3, 5 }, new[] { "item_stone", "item_wood" }.Select(crafting.GetItemCountByDefinitionId));
        }

        [Fact]
        public void ConstructionAndSiegeWindowsSplitTheirItemsAndTheTentShowsItsPhase()
        {
            // the tent's info text over it (on the world's HUD, hidden while a window is open): the
            // countdown to the siege its placing announced
            UnityUISiegeTentHUD tent = null;
            // The lambda assigns tent on every check, so tent holds the HUD once its time text is
            // filled.
            Assert.True(RunUntil(() => (tent = UnityEngine.Object.FindObjectOfType<UnityUISiegeTentHUD>()) != null && tent.TimeText.text != ""));
            Assert.True(tent.TimePanel.activeSelf);
            Assert.False(tent.NextEventPanel.activeSelf);
            // The countdown text starts with 10 or, once time has passed, 9.
            Assert.Matches("^(9|10):", tent.TimeText.text);
            // south to the construction site, then on to the siege tent
            Input.SetKey(KeyCode.S, true);
            Assert.True(RunUntil(() => RaycastToEntity.Instance.CurrentEntityInfo != null && RaycastToEntity.Instance.CurrentEntityInfo.EntityId == Usable("construction_site").Static.Id));
            Input.SetKey(KeyCode.S, false);
            Say("key Space");
            // Waits for the blueprint list to refresh, because the window can show before its
            // blueprints arrive.
            Assert.True(RunUntil(() => Window<UnityUIConstruction>() != null && Window<UnityUIConstruction>().Blueprints.IsRefreshed));
            var construction = Window<UnityUIConstruction>();
            Assert.Equal(new[] { "Stone 2" }, Shown(construction.Contributions));
            Assert.Equal(new[] { "Wall blueprint 1" }, Shown(construction.Blueprints));

            // Walking on south from the construction site reaches the tent, 10 to the south.
            Input.SetKey(KeyCode.S, true);
            Assert.True(RunUntil(() => RaycastToEntity.Instance.CurrentEntityInfo != null && RaycastToEntity.Instance.CurrentEntityInfo.EntityId == Usable("siege_tent").Static.Id));
            Input.SetKey(KeyCode.S, false);
            Say("key Space");
            Assert.True(RunUntil(() => Window<UnityUISiege>() != null && Window<UnityUISiege>().FeaturesPlace.PanelContent.transform.childCount == 1));
            var siege = Window<UnityUISiege>();
            Assert.Equal(new[] { "Ram 1" }, Shown(siege.Contributions));
            Assert.Equal(new[] { "Select time 1" }, Shown(siege.FeaturesTime));
            Assert.Equal(new[] { "Siege tent 1" }, Shown(siege.FeaturesPlace));

        }

        [Fact]
        public void ADoubleClickEquipsTheSwordWithProgressTheServerSendsTheStaffBackAndTheBodyWieldsTheSwordUntilItIsDropped()
        {
            Say("key I");
            Assert.True(RunUntil(() => Inventory() != null && Inventory().PanelContent.transform.childCount == 3));
            // The staff is the only item equipped when the body enters.
            int staff = server.World.Items.Find(own.EquipmentContainerId).List.Single().Id;
            RunUntil(() => false, 0.6);
            Say("doubleclick Sword");
            var progress = UnityEngine.Object.FindObjectOfType<UnityUIItemMoveProgress>();
            Assert.True(RunUntil(() => progress.Panel.activeSelf));
            // The progress panel shows one stack being moved.
            Assert.Equal("1", progress.TextStacks.text);

            // the staff's move, asked for on the server's command, waits for the sword's
            Assert.True(RunUntil(() => DataServiceMoveItem.Instance.IsItemQueued(staff)));
            // Done when the inventory holds 3 items again and the staff is no longer queued.
            Assert.True(RunUntil(() => Inventory().Items.Count() == 3 && !DataServiceMoveItem.Instance.IsItemQueued(staff)));
            Assert.Equal(new[] { "Staff 1", "Stone 4", "Wood 5" }, Shown(Inventory()));
            Assert.Equal(ItemContainers.SwordId, server.World.Items.Find(own.EquipmentContainerId).List.Single().DefinitionId);
            // The body state's weapon follows the equipment the server reports.
            Assert.Equal("item_sword", LocalControlled.Instance.GetBodyState().Weapon.Name);

            // the worn sword dropped from the equipment window: the body wields what it entered with
            Say("click Equipment", "rightclick Sword", "click INGAME_UI.DROP", "click Yes");
            Assert.True(RunUntil(() => LocalControlled.Instance.GetBodyState().Weapon.Name == "weapon_staff"));
            Assert.Empty(server.World.Items.Find(own.EquipmentContainerId).List);
        }

        [Fact]
        public void AWaitingMoveWhoseItemIsGoneFailsAndTheMovesWaitingBehindItAreDroppedOnBothSides()
        {
            Say("key I");
            var crafting = OpenWorkbench();
            Assert.True(RunUntil(() => Inventory() != null && Inventory().PanelContent.transform.childCount == 3));
            var stone = Inventory().PanelContent.GetComponentsInChildren<UnityUIItem>().Single(it => it.LabelName.text == "Stone");
            RunUntil(() => false, 0.6);
            // the inventory's wood is the first that shows
            Say("drag Wood Contributions", "drag Wood Contributions", "drag Stone Contributions");
            Assert.True(RunUntil(() => crafting.GetItemCountByDefinitionId("item_wood") == 8 && !DataServiceMoveItem.Instance.IsItemQueued(stone.Item.Id)));
            // Runs 1 s more, so no late move can still change the inventory before it is checked.
            RunUntil(() => false, 1);
            Assert.Equal(new[] { "Stone 4", "Sword 1" }, Shown(Inventory()));
        }

        [Fact]
        public void TheCostPreviewFollowsTheSlidersAndMarksWhatTheMaterialDoesNotCover()
        {
            var crafting = OpenWorkbench();
            Say("click Select");
            Assert.True(RunUntil(() => crafting.PanelCrafting.activeSelf));
            RunUntil(() => false, 0.1);
            var health = crafting.GetComponentsInChildren<UnityUICraftingSliderLink>().Single(it => it.Name == "health_max");
            var speed = crafting.GetComponentsInChildren<UnityUICraftingSliderLink>().Single(it => it.Name == "run_speed");
            // at the middle: 2 stone (1 there) and 1 wood (3 there)
            Assert.Equal("<color=#ff0000>2</color>", health.TextCosts.text);
            Assert.Equal("1", speed.TextCosts.text);

            // After the slides health costs 0 and speed costs 2, which the 3 wood cover, so
            // nothing is marked red.
            Say("slide health_max_slider -10", "slide run_speed_slider 10");
            Assert.True(RunUntil(() => lines.IsEmpty));
            Assert.Equal("0", health.TextCosts.text);
            Assert.Equal("2", speed.TextCosts.text);
            Assert.Equal("0", crafting.TextTotal.text);
        }

        [Fact]
        public void ADropOntoTheFullInventoryIsRefusedWithThePopupAndTheItemStays()
        {
            Say("key I");
            var crafting = OpenWorkbench();
            Assert.True(RunUntil(() => Inventory() != null));
            var wood = crafting.Contributions.PanelContent.GetComponentsInChildren<UnityUIItem>().Single(it => it.LabelName.text == "Wood");
            RunUntil(() => false, 0.6);
            // The drop targets the inventory window, which already holds three items.
            Say("drag Wood#2 Inventory");
            // The move is queued first and only afterwards refused.
            Assert.True(RunUntil(() => DataServiceMoveItem.Instance.IsItemQueued(wood.Item.Id)));

            Assert.True(RunUntil(() => UnityUIPopup.Instance.Textbox.text.Contains("Inventory is full")));
            Assert.False(DataServiceMoveItem.Instance.IsItemQueued(wood.Item.Id));
            // On refusal the wood stays in the workbench's contributions and leaves the move
            // queue, as checked just above.
            Assert.Equal(new[] { "Stone 1", "Wood 3" }, Shown(crafting.Contributions));
            Assert.Equal(3, Inventory().Items.Count());
        }
    }
}
