// Part of the game-server stand-in (not the game's server): the item containers of the world and
// the things a player uses. Each player who enters gets an inventory and an equipment container and,
// beside the place the body entered, statics of their own: a workbench (its container is a crafting
// window holding a blueprint and a little material), a construction site and a siege tent, and 6
// to the west the ability trainer (its skill loadout holds a trainer and a skill's pattern), the
// skill library (a pattern) and the skill trainer. It answers use entity, interaction info, entity
// command, open and close container, move item, item command (drop, learn) and craft with recipe
// from their values and these containers, and tells the players that look into a container what
// changed in it (the client's container events). A move takes time by the item's weight; a
// player's moves run one after another, those asked for meanwhile wait (the container is busy),
// and the mover is told each move's start, progress and end (game events). The equipment takes
// weapons and armor, one of each kind (the one there is sent back to the inventory with a move
// command), and the body wields and wears what it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Item;
using TalGameCommon.Data.Scripting;
using TalGameCommon.Data.Opportunities;
using TalGameCommon.Game.Helpers;

namespace Server
{
    public class ItemContainers
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ItemContainers));

        public const int WoodId = 1;
        public const int StoneId = 2;
        public const int SwordId = 3;
        public const int SwordBlueprintId = 4;
        public const int RamId = 5;
        public const int SelectTimeId = 6;
        public const int SiegeTentFeatureId = 7;
        public const int WallBlueprintId = 8;
        public const int StaffId = 9;
        public const int MendPatternId = 10;
        public const int AbilityTrainerId = 11;
        public const int SwordRecipeId = 1;

        /// <summary>
        /// Weight the inventory holds.
        /// </summary>
        public const float InventoryWeight = 18f;

        /// <summary>
        /// How far (in world units) a body reaches the statics it uses.
        /// </summary>
        public const float Reach = 3f;

        /// <summary>
        /// Seconds a move takes per weight unit of the moved item.
        /// </summary>
        public const double MoveSecondsPerWeight = 0.1;

        /// <summary>
        /// One container: its window as the snapshot tells it, its items and the players looking
        /// into it.
        /// </summary>
        public class Container
        {
            public ItemContainerSnapshot Snapshot;
            /// <summary>
            /// The body whose inventory or equipment it is, 0 for a static's container.
            /// </summary>
            public int OwnerId;
            public readonly HashSet<GamePeer> Viewers = new HashSet<GamePeer>();

            public List<Item> List
            {
                get { return Snapshot.Items; }
            }
        }

        /// <summary>
        /// A static the players use, with what using it does and its container.
        /// </summary>
        public class Usable
        {
            public Static Static;
            /// <summary>
            /// The body whose entering placed it.
            /// </summary>
            public int PlacedFor;
            public InteractionType Interaction;
            public Container Container;
            /// <summary>
            /// When it was placed (Unix time).
            /// </summary>
            public int PlacedAt;
        }

        /// <summary>
        /// The siege a tent announces starts this long after the tent was placed.
        /// </summary>
        public const int SiegeCountdownSeconds = 600;

        /// <summary>
        /// A move a player asked for.
        /// </summary>
        public class PendingMove
        {
            public int ItemId;
            public int SourceId;
            public int DestinationId;
            public int DestinationItemId;
        }

        internal readonly object sync = new object();
        private readonly Dictionary<int, Container> containers = new Dictionary<int, Container>();
        private readonly Dictionary<int, Usable> usables = new Dictionary<int, Usable>();
        private readonly Dictionary<int, Vec2> entered = new Dictionary<int, Vec2>();
        private readonly Dictionary<int, Weapon> bareWeapon = new Dictionary<int, Weapon>();
        private readonly Dictionary<int, Armor> bareArmor = new Dictionary<int, Armor>();
        /// <summary>
        /// Each player's moves: the running one first, then those waiting.
        /// </summary>
        private readonly Dictionary<GamePeer, Queue<PendingMove>> moves = new Dictionary<GamePeer, Queue<PendingMove>>();
        private int nextContainerId = 1;
        private int nextItemId = 1;
        private int nextStaticId = 100000;

        /// <summary>
        /// The item definitions of the balancing.
        /// </summary>
        public static ItemDefinition[] Definitions()
        {
            return new[]
            {
                new ItemDefinition { Id = WoodId, IniFileId = "item_wood", Name = "Wood", Asset = "item_wood", Type = "resource", Weight = 1f, IsStackable = true },
                new ItemDefinition { Id = StoneId, IniFileId = "item_stone", Name = "Stone", Asset = "item_stone", Type = "resource", Weight = 2f, IsStackable = true },
                new ItemDefinition
                {
                    Id = SwordId, IniFileId = "item_sword", Name = "Sword", Asset = "item_sword", Type = "weapon", Weight = 3f,
                    IsEquipmentWeapon = true, EquipmentWeapon = WeaponType.staff, ContextMenuCommands = new List<string> { "drop" },
                    ContextCommandPopups = new List<ItemDefinition.ContextCommandPopup> { new ItemDefinition.ContextCommandPopup { Command = "drop", Type = ItemDefinition.ContextCommandPopupType.YesNo, Title = "Drop", Description = "Drop the sword?" } },
                },
                new ItemDefinition
                {
                    Id = SwordBlueprintId, IniFileId = "blueprint_sword", Name = "Sword blueprint", Asset = "blueprint", Type = "blueprint", Weight = 0f,
                    Provides = "item_sword", LinkedRecipeId = SwordRecipeId, Costs = new Dictionary<string, int> { { "item_wood", 2 } },
                },
                new ItemDefinition { Id = RamId, IniFileId = "siege_ram", Name = "Ram", Type = "siege", Weight = 5f },
                new ItemDefinition { Id = SelectTimeId, IniFileId = "feature-select-time", Name = "Select time", Type = "feature" },
                new ItemDefinition { Id = SiegeTentFeatureId, IniFileId = "feature-siege-tent", Name = "Siege tent", Type = "feature" },
                new ItemDefinition { Id = WallBlueprintId, IniFileId = "blueprint_wall", Name = "Wall blueprint", Type = "blueprint", Provides = "wall", Costs = new Dictionary<string, int> { { "item_stone", 4 } } },
                new ItemDefinition { Id = StaffId, IniFileId = "weapon_staff", Name = "Staff", Asset = "weapon_staff", Type = "weapon", Weight = 3f, IsEquipmentWeapon = true, EquipmentWeapon = WeaponType.staff },
                new ItemDefinition { Id = MendPatternId, IniFileId = "pattern_mend", Name = "Mend pattern", Asset = "pattern", Type = "pattern", Provides = "skill_mend" },
                new ItemDefinition { Id = AbilityTrainerId, IniFileId = "trainer_abilities", Name = "Ability trainer", Type = SkillPointsHelper.TrainerItemType, Tier = 3 },
            };
        }

        /// <summary>
        /// The sword's recipe: its health costs stone, its run speed costs wood.
        /// </summary>
        public static ItemRecipe[] Recipes()
        {
            return new[]
            {
                new ItemRecipe
                {
                    Id = SwordRecipeId,
                    Parts = new List<ItemRecipe.VariablePart>
                    {
                        new ItemRecipe.VariablePart { Name = "health_max", BaseValue = 10f, ValueRange = 5f, CostsItemDefinitionId = StoneId, BaseCosts = 2f, CostsRange = 2f },
                        new ItemRecipe.VariablePart { Name = "run_speed", BaseValue = 0f, ValueRange = 0.1f, CostsItemDefinitionId = WoodId, BaseCosts = 1f, CostsRange = 1f },
                    },
                },
            };
        }

        /// <summary>
        /// The stats of a staff without crafted changes (the sword is a staff-class weapon).
        /// </summary>
        public static EmptyCharacterStats EmptyStats()
        {
            return new EmptyCharacterStats
            {
                Weapons = new List<EmptyCharacterStats.WeaponStats> { new EmptyCharacterStats.WeaponStats { Weapon = WeaponType.staff, Stats = new CharacterStatsChanges { HealthMax = 10f } } },
                Armors = new List<EmptyCharacterStats.ArmorStats>(),
            };
        }

        private static ItemDefinition Definition(int id)
        {
            return Definitions().FirstOrDefault(it => it.Id == id);
        }

        private static float Weight(Item item)
        {
            var definition = Definition(item.DefinitionId);
            return definition == null ? 0f : definition.IsStackable ? item.Stacks * definition.Weight : definition.Weight;
        }

        /// <summary>
        /// Gives the entering body its inventory and equipment (the staff it wields) and puts its
        /// statics beside it.
        /// </summary>
        public void Join(Body body)
        {
            lock (sync)
            {
                entered[body.Id] = body.Position;
                bareWeapon[body.Id] = body.Weapon;
                bareArmor[body.Id] = body.Armor;
                body.InventoryContainerId = NewContainer(body.Id, 0, ItemContainerType.Default, "Inventory", InventoryWeight,
                    NewItem(WoodId, 5), NewItem(StoneId, 4), NewItem(SwordId, 1)).Snapshot.Id;
                body.EquipmentContainerId = NewContainer(body.Id, 0, ItemContainerType.Equipment, "Equipment", 0f, NewItem(StaffId, 1)).Snapshot.Id;
                AddUsable(body, new Vec2(0f, 1.5f), "workbench", InteractionType.Craft, ItemContainerType.Default, "Workbench", "Crafting",
                    NewItem(SwordBlueprintId, 1), NewItem(WoodId, 3), NewItem(StoneId, 1));
                AddUsable(body, new Vec2(0f, -6f), "construction_site", InteractionType.Use, ItemContainerType.Construction, "Construction site", null,
                    NewItem(WallBlueprintId, 1), NewItem(StoneId, 2));
                AddUsable(body, new Vec2(0f, -10f), "siege_tent", InteractionType.Open, ItemContainerType.Siege, "Siege tent", null,
                    NewItem(RamId, 1), NewItem(SelectTimeId, 1), NewItem(SiegeTentFeatureId, 1), NewItem(WoodId, 1));
                AddUsable(body, new Vec2(-6f, 0f), "ability_trainer", InteractionType.Use, ItemContainerType.SkillLoadout, "Abilities", null,
                    NewItem(AbilityTrainerId, 1), NewItem(MendPatternId, 1));
                AddUsable(body, new Vec2(-6f, 4f), "skill_library", InteractionType.Use, ItemContainerType.Default, "Library", "SkillLibrary",
                    NewItem(MendPatternId, 1));
                AddUsable(body, new Vec2(-6f, -4f), "skill_trainer", InteractionType.Use, ItemContainerType.Default, "Trainer", "SkillTrainer",
                    NewItem(AbilityTrainerId, 1));
            }
        }

        /// <summary>
        /// Tells the entered peer of the statics in the world, and the others of those placed for
        /// it.
        /// </summary>
        public void SendStatics(GameServer server, GamePeer peer)
        {
            List<Usable> placed;
            lock (sync)
            {
                placed = usables.Values.ToList();
            }
            foreach (var usable in placed)
            {
                var parameters = new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(usable.Static) } };
                foreach (var to in usable.PlacedFor == peer.Body.Id ? server.PeersInGame() : new List<GamePeer> { peer })
                {
                    to.SendEvent(EventCode.InstanceStatic, parameters);
                    if (usable.Static.Asset == "siege_tent")
                    {
                        SendGameEvent(to, SiegeInfo(usable));
                    }
                }
            }
        }

        /// <summary>
        /// The info text of a siege tent: the countdown (phase 3) to the siege its placing
        /// announced.
        /// </summary>
        private static GameEvent SiegeInfo(Usable tent)
        {
            var values = new Dictionary<string, Value>
            {
                { "phase", new Value { Type = Value.ValueType.Integer, IntegerValue = 3 } },
                { "title", new Value { Type = Value.ValueType.String, StringValue = tent.Container.Snapshot.Title } },
                { "closeTime", new Value { Type = Value.ValueType.Integer, IntegerValue = tent.PlacedAt + SiegeCountdownSeconds } },
                { "durationLimit", new Value { Type = Value.ValueType.Float, FloatValue = SiegeCountdownSeconds } },
            };
            return new GameEvent { Type = GameEvent.GameEventType.InfoText, EntityId = tent.Static.Id, Text = tent.Container.Snapshot.Title, Template = "SiegeTent", Payload = Data.Serialize(values) };
        }

        public Container Find(int containerId)
        {
            lock (sync)
            {
                Container container;
                containers.TryGetValue(containerId, out container);
                return container;
            }
        }

        /// <summary>
        /// The statics placed in the world.
        /// </summary>
        public List<Static> Statics()
        {
            lock (sync)
            {
                return usables.Values.Select(it => it.Static).ToList();
            }
        }

        public Usable FindUsable(int entityId)
        {
            lock (sync)
            {
                Usable usable;
                usables.TryGetValue(entityId, out usable);
                return usable;
            }
        }

        internal Container NewContainer(int ownerId, int entityId, ItemContainerType type, string title, float maxWeight, params Item[] items)
        {
            var container = new Container
            {
                OwnerId = ownerId,
                Snapshot = new ItemContainerSnapshot { Id = nextContainerId++, EntityId = entityId, Type = type, Title = title, MaxCapacityWeight = maxWeight, Items = items.ToList() },
            };
            containers[container.Snapshot.Id] = container;
            return container;
        }

        private void AddUsable(Body body, Vec2 offset, string asset, InteractionType interaction, ItemContainerType type, string title, string template, params Item[] items)
        {
            int id = nextStaticId++;
            var container = NewContainer(0, id, type, title, 0f, items);
            container.Snapshot.TemplateOverride = template;
            usables[id] = new Usable { Static = new Static { Id = id, Asset = asset, Position = body.Position + offset, Radius = 0.5f }, PlacedFor = body.Id, Interaction = interaction, Container = container, PlacedAt = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
        }

        internal Item NewItem(int definitionId, int stacks)
        {
            return new Item { Id = nextItemId++, DefinitionId = definitionId, Stacks = stacks };
        }

        /// <summary>
        /// Answers the operations that expect an answer: open and close container, move item and
        /// craft with recipe. Returns why it refused, or null with the answer's parameters.
        /// </summary>
        public static string OnRequest(GameServer server, GamePeer peer, OperationCode op, Dictionary<byte, object> request, out Dictionary<byte, object> answer)
        {
            var items = server.World.Items;
            answer = null;
            switch (op)
            {
                case OperationCode.OpenItemContainer:
                    return items.Open(peer, Int(request, ParameterKey.ItemContainerId));
                case OperationCode.CloseItemContainer:
                    var closed = items.Find(Int(request, ParameterKey.ItemContainerId));
                    if (closed != null)
                    {
                        lock (items.sync)
                        {
                            closed.Viewers.Remove(peer);
                        }
                    }
                    return null;
                case OperationCode.MoveItem:
                    bool waits;
                    string refusal = items.Move(server, peer, new PendingMove
                    {
                        ItemId = Int(request, ParameterKey.ItemId), SourceId = Int(request, ParameterKey.ItemContainerId),
                        DestinationId = Int(request, ParameterKey.ItemContainerIdDestination), DestinationItemId = Int(request, ParameterKey.ItemIdDestination),
                    }, out waits);
                    if (refusal == null)
                    {
                        var result = waits ? MoveItemResult.ResultType.ERROR_CONTAINER_IS_BUSY : MoveItemResult.ResultType.OK;
                        answer = new Dictionary<byte, object> { { 127, Data.Serialize(new MoveItemResult { Result = result }) } };
                    }
                    return refusal;
                case OperationCode.CraftWithRecipe:
                    object buffer, name;
                    request.TryGetValue((byte)ParameterKey.Buffer, out buffer);
                    request.TryGetValue((byte)ParameterKey.Name, out name);
                    var sliders = buffer is byte[] ? Data.Deserialize<Dictionary<string, float>>((byte[])buffer) : null;
                    return items.Craft(peer, Int(request, ParameterKey.ItemContainerId), Int(request, ParameterKey.ItemDefinitionId), sliders, name as string);
            }
            return "operation " + op + " is not served";
        }

        /// <summary>
        /// Serves the operations sent without an answer: use entity, interaction info, entity
        /// command and item command (the clans' valley entity and container are Social's).
        /// </summary>
        public static void OnCommand(GameServer server, GamePeer peer, OperationCode op, Dictionary<byte, object> request)
        {
            var items = server.World.Items;
            int target = Int(request, ParameterKey.TargetId);
            object command;
            request.TryGetValue((byte)ParameterKey.ItemCommand, out command);
            switch (op)
            {
                case OperationCode.RequestInteractionInfo:
                    peer.SendEvent(EventCode.Interaction, new Dictionary<byte, object>
                    {
                        { (byte)ParameterKey.TargetId, target },
                        { (byte)ParameterKey.InteractionType, (int)items.InteractionOf(server, peer, target) },
                    });
                    break;
                case OperationCode.UseEntity:
                    if (!server.Social.Use(server, peer, target)) items.Use(peer, target);
                    break;
                case OperationCode.EntityCommand:
                    items.EntityCommand(server, peer, target, command as string);
                    break;
                case OperationCode.ItemCommand:
                    if (!server.Social.ItemCommand(server, peer, request)) items.ItemCommand(server, peer, Int(request, ParameterKey.ItemContainerId), Int(request, ParameterKey.ItemId), command as string);
                    break;
            }
        }

        internal static int Int(Dictionary<byte, object> request, ParameterKey key)
        {
            object value;
            return request.TryGetValue((byte)key, out value) && value is int ? (int)value : 0;
        }

        /// <summary>
        /// A static tells what using it does; the own body cannot be interacted with, other bodies
        /// can be selected, unknown entities not at all.
        /// </summary>
        private InteractionType InteractionOf(GameServer server, GamePeer peer, int entityId)
        {
            var usable = FindUsable(entityId);
            if (usable != null)
            {
                return usable.Interaction;
            }
            if (entityId != peer.Body.Id && server.World.Bodies().Any(it => it.Id == entityId))
            {
                return InteractionType.Selection;
            }
            return InteractionType.NOTHING;
        }

        /// <summary>
        /// Using a static in reach opens its container for the player.
        /// </summary>
        private void Use(GamePeer peer, int entityId)
        {
            var usable = FindUsable(entityId);
            if (usable == null)
            {
                log.InfoFormat("use of {0} by {1}: nothing to use", entityId, peer.Body.Id);
                return;
            }
            if ((usable.Static.Position - peer.Body.Position).Length > Reach)
            {
                log.InfoFormat("use of {0} by {1}: out of reach", entityId, peer.Body.Id);
                return;
            }
            SendOpen(peer, usable.Container);
        }

        /// <summary>
        /// The player looks into the container: its own ones, or a static's it has used.
        /// </summary>
        private string Open(GamePeer peer, int containerId)
        {
            var container = Find(containerId);
            if (container == null || !IsAccessible(peer, container))
            {
                return "no such container";
            }
            SendOpen(peer, container);
            return null;
        }

        private bool IsAccessible(GamePeer peer, Container container)
        {
            lock (sync)
            {
                return container.OwnerId == peer.Body.Id || container.Viewers.Contains(peer);
            }
        }

        internal void SendOpen(GamePeer peer, Container container)
        {
            byte[] snapshot;
            lock (sync)
            {
                container.Viewers.Add(peer);
                snapshot = Data.Serialize(container.Snapshot);
            }
            peer.SendEvent(EventCode.OpenItemContainer, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, snapshot } });
        }

        /// <summary>
        /// Takes the player's move: refused at once for containers the player cannot reach and
        /// items not there; started when the player moves nothing else (refused if it cannot be
        /// done now), else it waits (waits is set) until the moves before it are done.
        /// </summary>
        private string Move(GameServer server, GamePeer peer, PendingMove move, out bool waits)
        {
            waits = false;
            lock (sync)
            {
                Item item;
                string refusal = Check(peer, move, false, out item);
                if (refusal != null || move.SourceId == move.DestinationId)
                {
                    return refusal;
                }
                Queue<PendingMove> queue;
                if (!moves.TryGetValue(peer, out queue))
                {
                    moves[peer] = queue = new Queue<PendingMove>();
                }
                queue.Enqueue(move);
                waits = queue.Count > 1;
                if (!waits)
                {
                    refusal = Start(server, peer, move);
                    if (refusal != null)
                    {
                        queue.Clear();
                    }
                }
                return refusal;
            }
        }

        /// <summary>
        /// Why the move cannot be done: a container the player cannot reach, the item not there,
        /// and with the item's destination: not equipment for the equipment, or a destination whose
        /// weight limit the item would pass.
        /// </summary>
        private string Check(GamePeer peer, PendingMove move, bool withDestination, out Item item)
        {
            item = null;
            var source = Find(move.SourceId);
            var destination = Find(move.DestinationId);
            if (source == null || destination == null || !IsAccessible(peer, source) || !IsAccessible(peer, destination))
            {
                return "no such container";
            }
            lock (sync)
            {
                item = source.List.FirstOrDefault(it => it.Id == move.ItemId);
                if (item == null)
                {
                    return "the item is not there";
                }
                if (!withDestination)
                {
                    return null;
                }
                var definition = Definition(item.DefinitionId);
                if (destination.Snapshot.Type == ItemContainerType.Equipment && (definition == null || !(definition.IsEquipmentWeapon || definition.IsEquipmentArmor)))
                {
                    return string.Format("{0} cannot be equipped", definition == null ? "the item" : definition.Name);
                }
                float max = destination.Snapshot.MaxCapacityWeight;
                if (max > 0f && destination.List.Sum(Weight) + Weight(item) > max)
                {
                    return string.Format("{0} is full", destination.Snapshot.Title);
                }
                return null;
            }
        }

        /// <summary>
        /// Starts the player's move if it can be done now: tells the mover that the item leaves
        /// and until when it travels, sends the weapon or armor of the item's kind already in the
        /// equipment back to the inventory (a move command the client asks for), and finishes the
        /// move when its time is up.
        /// </summary>
        private string Start(GameServer server, GamePeer peer, PendingMove move)
        {
            lock (sync)
            {
                Item item;
                string refusal = Check(peer, move, true, out item);
                if (refusal != null)
                {
                    return refusal;
                }
                double seconds = Weight(item) * MoveSecondsPerWeight;
                SendGameEvent(peer, new GameEvent { Type = GameEvent.GameEventType.CONTAINER_MOVE_ITEM_SRC, EntityId = peer.Body.Id, ItemId = item.Id });
                SendGameEvent(peer, new GameEvent { Type = GameEvent.GameEventType.MoveItem, EntityId = peer.Body.Id, UntilTime = server.World.GameTime + seconds, ItemDefinitionId = item.DefinitionId, Count = item.Stacks });
                var destination = Find(move.DestinationId);
                if (destination.Snapshot.Type == ItemContainerType.Equipment)
                {
                    bool isWeapon = Definition(item.DefinitionId).IsEquipmentWeapon;
                    var worn = destination.List.FirstOrDefault(it => Definition(it.DefinitionId).IsEquipmentWeapon == isWeapon);
                    if (worn != null)
                    {
                        var command = new ItemMoveCommand { SrcContainerId = destination.Snapshot.Id, SrcItemId = worn.Id, DstContainerId = peer.Body.InventoryContainerId };
                        peer.SendEvent(EventCode.ItemMoveCommand, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(command) } });
                    }
                }
                System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(t =>
                {
                    try
                    {
                        Finish(server, peer, move);
                    }
                    catch (Exception e)
                    {
                        log.Error("finishing a move failed", e);
                    }
                });
                return null;
            }
        }

        /// <summary>
        /// Ends the player's running move: the item goes over if it still can (else the move fails
        /// and the player's waiting moves are dropped), the mover is told, and the next waiting move
        /// starts.
        /// </summary>
        private void Finish(GameServer server, GamePeer peer, PendingMove move)
        {
            lock (sync)
            {
                var queue = moves[peer];
                queue.Dequeue();
                Item item;
                string refusal = Check(peer, move, true, out item);
                if (refusal == null)
                {
                    Apply(server, peer, move, item);
                }
                else
                {
                    log.InfoFormat("move of {0} by {1} failed: {2}", move.ItemId, peer.Body.Id, refusal);
                    queue.Clear();
                }
                Completed(peer, refusal == null ? item.Stacks : 0);
                while (queue.Count > 0)
                {
                    refusal = Start(server, peer, queue.Peek());
                    if (refusal == null)
                    {
                        break;
                    }
                    log.InfoFormat("move of {0} by {1} failed: {2}", queue.Peek().ItemId, peer.Body.Id, refusal);
                    queue.Clear();
                    Completed(peer, 0);
                }
            }
        }

        /// <summary>
        /// Tells the mover the running move ended: with the stacks that arrived, or 0 when it
        /// failed (the client then drops all its waiting moves).
        /// </summary>
        private void Completed(GamePeer peer, int arrived)
        {
            SendGameEvent(peer, new GameEvent { Type = GameEvent.GameEventType.MoveItemCompleted, EntityId = peer.Body.Id, Bool = arrived > 0 });
            SendGameEvent(peer, new GameEvent { Type = GameEvent.GameEventType.CONTAINER_MOVE_ITEM_DST, EntityId = peer.Body.Id, Count = arrived });
        }

        /// <summary>
        /// Moves the item from its container to the other, onto a stack of the same kind there if
        /// there is one, and dresses the body when its equipment changed.
        /// </summary>
        private void Apply(GameServer server, GamePeer peer, PendingMove move, Item item)
        {
            var source = Find(move.SourceId);
            var destination = Find(move.DestinationId);
            var definition = Definition(item.DefinitionId);
            // the stack it was dropped onto, else any of its kind
            var stack = definition != null && definition.IsStackable
                ? destination.List.Where(it => it.DefinitionId == item.DefinitionId).OrderBy(it => it.Id == move.DestinationItemId ? 0 : 1).FirstOrDefault()
                : null;
            source.List.Remove(item);
            SendRemoved(source, item.Id);
            if (stack != null)
            {
                stack.Stacks += item.Stacks;
                SendUpdated(destination, stack);
            }
            else
            {
                destination.List.Add(item);
                SendAdded(destination, item);
            }
            var equipment = new[] { source, destination }.FirstOrDefault(it => it.Snapshot.Type == ItemContainerType.Equipment);
            if (equipment != null)
            {
                Dress(server, peer.Body, equipment);
            }
        }

        /// <summary>
        /// The body wields the last weapon and wears the last armor its equipment holds, without
        /// one what it entered with; the players see the changed body.
        /// </summary>
        private void Dress(GameServer server, Body body, Container equipment)
        {
            var worn = equipment.List.Select(it => Definition(it.DefinitionId)).ToList();
            var weapon = worn.LastOrDefault(it => it.IsEquipmentWeapon);
            var armor = worn.LastOrDefault(it => it.IsEquipmentArmor);
            var wields = weapon != null ? new Weapon { Name = weapon.Asset, Type = weapon.EquipmentWeapon } : bareWeapon[body.Id];
            var wears = armor != null ? new Armor { Name = armor.Asset, Type = armor.EquipmentArmor, Parts = new List<string>() } : bareArmor[body.Id];
            if (wields.Equals(body.Weapon) && wears.Equals(body.Armor))
            {
                return;
            }
            body.Weapon = wields;
            body.Armor = wears;
            byte[] encoded = Data.Serialize(body);
            foreach (var other in server.PeersInGame())
            {
                other.SendEvent(EventCode.UpdateBody, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, encoded } });
            }
        }

        /// <summary>
        /// "drop" throws the item away (the body is dressed again when it was worn), "learn" learns
        /// the skill of a pattern; other commands are not known.
        /// </summary>
        private void ItemCommand(GameServer server, GamePeer peer, int containerId, int itemId, string command)
        {
            if (command == "learn")
            {
                string refusal = Learn(peer, containerId, it => it.Id == itemId);
                if (refusal == null)
                {
                    SkillCasts.SendBody(peer);
                }
                else
                {
                    log.InfoFormat("learning from {0} in {1} refused: {2}", itemId, containerId, refusal);
                }
                return;
            }
            var container = Find(containerId);
            if (command != "drop" || container == null || !IsAccessible(peer, container))
            {
                log.InfoFormat("item command {0} on {1} in {2} refused", command, itemId, containerId);
                return;
            }
            bool removed;
            lock (sync)
            {
                removed = container.List.RemoveAll(it => it.Id == itemId) > 0;
            }
            if (removed)
            {
                SendRemoved(container, itemId);
                if (container.Snapshot.Type == ItemContainerType.Equipment)
                {
                    Dress(server, peer.Body, container);
                }
            }
        }

        /// <summary>
        /// The body learns the skill of a pattern in the container (the first item that fits),
        /// which is used up. Null when learned, else why not.
        /// </summary>
        public string Learn(GamePeer peer, int containerId, Func<Item, bool> fits)
        {
            var container = Find(containerId);
            if (container == null || !IsAccessible(peer, container))
            {
                return "no such container";
            }
            Item pattern;
            lock (sync)
            {
                pattern = container.List.FirstOrDefault(fits);
                string refusal = pattern == null ? "the pattern is not there" : SkillCasts.Learn(peer.Body, Definition(pattern.DefinitionId));
                if (refusal != null)
                {
                    return refusal;
                }
                container.List.Remove(pattern);
            }
            SendRemoved(container, pattern.Id);
            return null;
        }

        /// <summary>
        /// The level of the trainer whose container it is (0 for another or an unknown container).
        /// </summary>
        public int TrainerLevel(int containerId)
        {
            var container = Find(containerId);
            lock (sync)
            {
                return container == null ? 0 : SkillPointsHelper.GetTrainerLevelFromTrainer(container.List.Select(it => UKTuple.Create(it, Definition(it.DefinitionId))).ToList());
            }
        }

        /// On the own body, "unstuck" puts it back where it entered, and "skip_tutorial" marks the
        /// character's tutorial as played and tells its client that the tutorial stopped; other
        /// commands are not known.
        /// </summary>
        private void EntityCommand(GameServer server, GamePeer peer, int entityId, string command)
        {
            var body = peer.Body;
            if ((command != "unstuck" && command != "skip_tutorial") || entityId != body.Id)
            {
                log.InfoFormat("entity command {0} on {1} by {2} refused", command, entityId, body.Id);
                return;
            }
            if (command == "skip_tutorial")
            {
                peer.Character.HasPlayedTutorial = true;
                log.InfoFormat("{0} skipped the tutorial", body.Name);
                SendGameEvent(peer, new GameEvent { Type = GameEvent.GameEventType.ClientCustom, Text = "tutorial_stop" });
                return;
            }
            body.Position = entered[body.Id];
            body.PositionChangeCounter++;
            byte[] core = server.World.CoreOf(body, Vec2.Zero).Encode();
            foreach (var other in server.PeersInGame())
            {
                other.SendEvent(EventCode.UpdateCore, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, core } });
            }
        }

        /// <summary>
        /// Crafts what the blueprint in the container provides: the blueprint's fixed costs and
        /// the recipe's costs at the slider positions are taken from the container, and the new
        /// item with the stats of the sliders, its name and maker goes into it.
        /// </summary>
        private string Craft(GamePeer peer, int containerId, int blueprintId, Dictionary<string, float> sliders, string name)
        {
            var container = Find(containerId);
            if (container == null || !IsAccessible(peer, container))
            {
                return "no such container";
            }
            var blueprint = Definition(blueprintId);
            var recipe = blueprint != null ? Recipes().FirstOrDefault(it => it.Id == blueprint.LinkedRecipeId) : null;
            var product = blueprint != null ? Definitions().FirstOrDefault(it => it.IniFileId == blueprint.Provides) : null;
            if (recipe == null || product == null)
            {
                return "nothing to craft with that";
            }
            var costs = recipe.CalculateCosts(sliders);
            foreach (var fixedCost in blueprint.Costs ?? new Dictionary<string, int>())
            {
                var resource = Definitions().First(it => it.IniFileId == fixedCost.Key);
                int sum;
                costs.TryGetValue(resource.Id, out sum);
                costs[resource.Id] = sum + fixedCost.Value;
            }
            var changes = new List<Action>();
            lock (sync)
            {
                if (!container.List.Any(it => it.DefinitionId == blueprintId))
                {
                    return "the blueprint is not there";
                }
                foreach (var cost in costs.Where(it => it.Value > 0))
                {
                    int held = container.List.Where(it => it.DefinitionId == cost.Key).Sum(it => it.Stacks);
                    if (held < cost.Value)
                    {
                        return string.Format("not enough {0}: {1} needed, {2} there", Definition(cost.Key).Name, cost.Value, held);
                    }
                }
                foreach (var cost in costs.Where(it => it.Value > 0))
                {
                    int left = cost.Value;
                    foreach (var stack in container.List.Where(it => it.DefinitionId == cost.Key).ToList())
                    {
                        int taken = Math.Min(left, stack.Stacks);
                        stack.Stacks -= taken;
                        left -= taken;
                        if (stack.Stacks == 0)
                        {
                            container.List.Remove(stack);
                            changes.Add(() => SendRemoved(container, stack.Id));
                        }
                        else
                        {
                            changes.Add(() => SendUpdated(container, stack));
                        }
                    }
                }
                var values = recipe.CalculateValues(sliders);
                var crafted = NewItem(product.Id, 1);
                crafted.NameItem = name;
                crafted.NameCreator = peer.Body.Name;
                crafted.CraftedWithRecipeId = recipe.Id;
                crafted.StatsHpChange = values.Get("health_max");
                crafted.StatsSpeedChange = values.Get("run_speed");
                container.List.Add(crafted);
                changes.Add(() => SendAdded(container, crafted));
            }
            changes.ForEach(it => it());
            return null;
        }

        internal void SendAdded(Container container, Item item)
        {
            Send(container, EventCode.AddItemToItemContainer, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(item) }, { (byte)ParameterKey.ItemContainerId, container.Snapshot.Id } });
        }

        internal void SendUpdated(Container container, Item item)
        {
            Send(container, EventCode.UpdateItem, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(item) }, { (byte)ParameterKey.ItemContainerId, container.Snapshot.Id } });
        }

        internal void SendRemoved(Container container, int itemId)
        {
            Send(container, EventCode.RemoveItemFromItemContainer, new Dictionary<byte, object> { { (byte)ParameterKey.ItemId, itemId }, { (byte)ParameterKey.ItemContainerId, container.Snapshot.Id } });
        }

        private static void SendGameEvent(GamePeer peer, GameEvent gameEvent)
        {
            peer.SendEvent(EventCode.GameEvent, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(gameEvent) } });
        }

        private void Send(Container container, EventCode code, Dictionary<byte, object> parameters)
        {
            List<GamePeer> viewers;
            lock (sync)
            {
                viewers = container.Viewers.ToList();
            }
            foreach (var viewer in viewers)
            {
                viewer.SendEvent(code, parameters);
            }
        }
    }
}
