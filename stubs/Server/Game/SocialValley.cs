// Part of the game-server stand-in (not the game's server), with Social.cs: the clans' valley. The
// world holds one entity known by a global name, "dialog_judgement_rounds" (the judgement key looks
// it up and uses it); using it opens the player's clan's valley container, a container of its own
// per clan shown as the clan donation window with the rounds of the judgement and the access rights
// as tabs. The container holds feature items: the donate button, the points multiplier, a weight per
// donation group (its name, base value and what the clan has donated of it), and the access control
// with the access entries (who may enter the valley). Goods the members put into it are donated with
// the donate command: they go, the groups count them, and the clan receives the respect points
// (which the judgement rounds rank the clans by). The access commands add entries by the name of a
// player or clan, or everyone; only members with the Invite role change them. The data store's
// "clan" values are read from the player's clan.
using System;
using System.Collections.Generic;
using System.Linq;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Clan;
using TalGameCommon.Data.Item;
using TalGameCommon.Data.Scripting;

namespace Server
{
    public partial class Social
    {
        public const int DonateId = 101;
        public const int DonateMultiplierId = 102;
        public const int DonateWeightId = 103;
        public const int AccessControlId = 104;
        public const int AllowEveryoneId = 105;
        public const int AllowClanId = 106;
        public const int AllowCharacterId = 107;
        public const int DenyClanId = 108;
        public const int DenyCharacterId = 109;

        /// <summary>
        /// The entities known by a global name, with their ids.
        /// </summary>
        public static readonly Dictionary<string, int> GlobalEntities = new Dictionary<string, int> { { "dialog_judgement_rounds", 900001 } };

        /// <summary>
        /// The donation groups with their base value (the points of the first items of a group).
        /// </summary>
        private static readonly Dictionary<string, float> DonationGroups = new Dictionary<string, float> { { "resources", 2f }, { "weapons", 10f } };

        /// <summary>
        /// Respect points are the donation's worth times this.
        /// </summary>
        public const int DonationMultiplier = 1;

        private readonly Dictionary<int, ItemContainers.Container> valleys = new Dictionary<int, ItemContainers.Container>();

        /// <summary>
        /// The definitions of the valley's feature items and access entries.
        /// </summary>
        public static ItemDefinition[] Definitions()
        {
            return new[]
            {
                Feature(DonateId, "feature-respect-donate", "Donate", "donate"),
                Feature(DonateMultiplierId, "feature-respect-donate-multiplier", "Multiplier"),
                Feature(DonateWeightId, "feature-respect-donate-weight", "Donation group"),
                Feature(AccessControlId, "feature-access-control", "Access", "allow-everyone"),
                Access(AllowEveryoneId, "access-allow-everyone"),
                Access(AllowClanId, "access-allow-clan"),
                Access(AllowCharacterId, "access-allow-character"),
                Access(DenyClanId, "access-deny-clan"),
                Access(DenyCharacterId, "access-deny-character"),
            };
        }

        private static ItemDefinition Feature(int id, string iniFileId, string name, params string[] commands)
        {
            return new ItemDefinition
            {
                Id = id, IniFileId = iniFileId, Name = name, Type = "feature", Provides = id == AccessControlId ? "access-control" : null,
                ContextMenuCommands = commands.ToList(),
            };
        }

        /// <summary>
        /// An access entry: of type access-allow or access-deny, removed by its command.
        /// </summary>
        private static ItemDefinition Access(int id, string provides)
        {
            return new ItemDefinition
            {
                Id = id, IniFileId = provides, Name = provides, Asset = provides, Provides = provides,
                Type = provides.StartsWith("access-allow") ? "access-allow" : "access-deny", ContextMenuCommands = new List<string> { "remove" },
            };
        }

        /// <summary>
        /// Using the valley's entity opens the player's clan's valley container; a player without a
        /// clan has none. Returns false for entities that are not the valley's.
        /// </summary>
        public bool Use(GameServer server, GamePeer peer, int entityId)
        {
            if (entityId != GlobalEntities["dialog_judgement_rounds"])
            {
                return false;
            }
            ItemContainers.Container valley;
            lock (sync)
            {
                var clan = ClanOf(peer.Character.Name);
                if (clan == null)
                {
                    log.InfoFormat("{0} has no clan and no valley", peer.Character.Name);
                    return true;
                }
                valley = ValleyOf(server, clan);
            }
            server.World.Items.SendOpen(peer, valley);
            return true;
        }

        private ItemContainers.Container ValleyOf(GameServer server, ClanState clan)
        {
            ItemContainers.Container valley;
            if (!valleys.TryGetValue(clan.Id, out valley))
            {
                var items = server.World.Items;
                lock (items.sync)
                {
                    var features = new List<Item> { items.NewItem(DonateId, 1), items.NewItem(AccessControlId, 1) };
                    var multiplier = items.NewItem(DonateMultiplierId, 1);
                    multiplier.Param = DonationMultiplier;
                    features.Add(multiplier);
                    foreach (var group in DonationGroups)
                    {
                        var weight = items.NewItem(DonateWeightId, 1);
                        weight.ParamString = group.Key;
                        weight.ParamFloat = group.Value;
                        features.Add(weight);
                    }
                    valley = items.NewContainer(0, GlobalEntities["dialog_judgement_rounds"], ItemContainerType.Default, clan.Name, 0f, features.ToArray());
                    valley.Snapshot.TemplateOverride = "RespectClanDonation";
                    valley.Snapshot.AdditionalTabs = new List<ItemContainer.AdditionalTab>
                    {
                        new ItemContainer.AdditionalTab { Name = "INGAME_UI.CLAN_DEFENSE_HISTORY", Template = "ClanDefenseHistory" },
                        new ItemContainer.AdditionalTab { Name = "INGAME_UI.ACCESS_RIGHTS", Template = "AccessRights" },
                    };
                }
                valleys[clan.Id] = valley;
            }
            return valley;
        }

        /// <summary>
        /// The data store's "clan" values for the player's clan: its name, the game time of its
        /// next judgement round and whether its valley is safe (it received respect in this
        /// round); null for other values and players without a clan.
        /// </summary>
        public Value DataStoreGet(GameServer server, GamePeer peer, Dictionary<byte, object> request)
        {
            if (Get<string>(request, ParameterKey.DataStoreRequest, "") != "clan")
            {
                return null;
            }
            lock (sync)
            {
                var clan = ClanOf(peer.Character.Name);
                if (clan == null)
                {
                    return null;
                }
                int now = Now();
                int next = JudgementHistory(clan)[0].UnixTimestamp;
                switch (Get<string>(request, ParameterKey.Name, ""))
                {
                    case "name":
                        return new Value { Type = Value.ValueType.String, StringValue = clan.Name };
                    case "judgement.next_judgement_game_timestamp":
                        return new Value { Type = Value.ValueType.Float, FloatValue = server.World.GameTime + (next - now) };
                    case "judgement.valley_is_safe":
                        return Value.Boolean(RespectBetween(clan, next - JudgementIntervalSeconds, now + 1) > 0);
                }
                return null;
            }
        }

        /// <summary>
        /// Serves an item command on a valley container (donate, the access commands); returns
        /// false for other containers.
        /// </summary>
        public bool ItemCommand(GameServer server, GamePeer peer, Dictionary<byte, object> request)
        {
            lock (sync)
            {
                int containerId = Get(request, ParameterKey.ItemContainerId, 0);
                var entry = valleys.FirstOrDefault(it => it.Value.Snapshot.Id == containerId);
                if (entry.Value == null)
                {
                    return false;
                }
                string self = peer.Character.Name;
                string command = Get<string>(request, ParameterKey.ItemCommand, "");
                string refusal;
                ClanState clan;
                if (!clans.TryGetValue(entry.Key, out clan) || ClanOf(self) != clan)
                {
                    refusal = "not a member of the valley's clan";
                }
                else if (command == "donate")
                {
                    refusal = Donate(server, self, clan, entry.Value);
                }
                else
                {
                    refusal = ChangeAccess(server, self, clan, entry.Value, Get(request, ParameterKey.ItemId, 0), command, Get<string>(request, ParameterKey.ItemParameter, null));
                }
                if (refusal != null)
                {
                    log.InfoFormat("{0} on the valley of {1} by {2} refused: {3}", command, clan != null ? clan.Name : "?", self, refusal);
                    SendSystemMessage(server, self, refusal);
                }
                return true;
            }
        }

        /// <summary>
        /// The goods in the valley (all but its features and access entries) go; their worth by
        /// the donation groups, times the multiplier, goes to the clan as respect from the donor,
        /// and the groups count what they received.
        /// </summary>
        private string Donate(GameServer server, string donor, ClanState clan, ItemContainers.Container valley)
        {
            var items = server.World.Items;
            var all = Definitions().Concat(ItemContainers.Definitions()).ToList();
            List<Item> goods, weights;
            UKTuple<float, Dictionary<string, float>> worth;
            lock (items.sync)
            {
                var withDefinitions = valley.List.Select(it => new UKTuple<Item, ItemDefinition>(it, all.FirstOrDefault(definition => definition.Id == it.DefinitionId))).ToList();
                goods = withDefinitions.Where(it => it.b != null && it.b.Type != "feature" && !it.b.Type.StartsWith("access-")).Select(it => it.a).ToList();
                weights = valley.List.Where(it => it.DefinitionId == DonateWeightId).ToList();
                worth = ACRespectClanDonation.CalcualteDonationPointsForManyItems(
                    withDefinitions.Where(it => goods.Contains(it.a)).ToList(), weights.Select(it => it.ParamString).ToList(),
                    weights.ToDictionary(it => it.ParamString, it => it.ParamFloat2), weights.ToDictionary(it => it.ParamString, it => it.ParamFloat),
                    server.World.StaticBalancingContainer.Balancing.ClanRespectDonationStackChunkToRecalculateMultiplier);
                int points = (int)worth.a * DonationMultiplier;
                if (points <= 0)
                {
                    return "nothing worth donating";
                }
                valley.List.RemoveAll(goods.Contains);
                foreach (var weight in weights)
                {
                    weight.ParamFloat2 = worth.b[weight.ParamString];
                }
                clan.RespectReceived.Insert(0, new RespectHistoryEntry { Name = donor, IsPlayer = true, Points = points, UnixTimestamp = Now() });
            }
            goods.ForEach(it => items.SendRemoved(valley, it.Id));
            weights.ForEach(it => items.SendUpdated(valley, it));
            return null;
        }

        /// <summary>
        /// "allow-everyone", "allow-character-add", "deny-character-add", "allow-clan-add" and
        /// "deny-clan-add" (with the name of a player or clan) on the access control add an entry
        /// (none twice); "remove" on an entry removes it. Only members with the Invite role do.
        /// </summary>
        private string ChangeAccess(GameServer server, string self, ClanState clan, ItemContainers.Container valley, int itemId, string command, string name)
        {
            if (!HasRight(clan, self, Clan.ClanRight.Invite))
            {
                return "no right to change the access";
            }
            var items = server.World.Items;
            Item added = null;
            lock (items.sync)
            {
                var item = valley.List.FirstOrDefault(it => it.Id == itemId);
                if (item == null)
                {
                    return "the item is not there";
                }
                if (command == "remove" && item.DefinitionId >= AllowEveryoneId && item.DefinitionId <= DenyCharacterId)
                {
                    valley.List.Remove(item);
                }
                else if (item.DefinitionId != AccessControlId)
                {
                    return "no access command " + command;
                }
                else
                {
                    int kind;
                    switch (command)
                    {
                        case "allow-everyone": kind = AllowEveryoneId; name = "Everyone"; break;
                        case "allow-character-add": kind = AllowCharacterId; break;
                        case "deny-character-add": kind = DenyCharacterId; break;
                        case "allow-clan-add": kind = AllowClanId; break;
                        case "deny-clan-add": kind = DenyClanId; break;
                        default: return "no access command " + command;
                    }
                    bool isClan = kind == AllowClanId || kind == DenyClanId;
                    if (kind != AllowEveryoneId && !(isClan ? clans.Values.Any(it => it.Name == name) : IsPlayer(server, name)))
                    {
                        return string.Format("no {0} {1}", isClan ? "clan" : "player", name);
                    }
                    if (valley.List.Any(it => it.DefinitionId == kind && it.NameCreator == name))
                    {
                        return name + " is on the list";
                    }
                    added = items.NewItem(kind, 1);
                    added.NameCreator = name;
                    valley.List.Add(added);
                }
            }
            if (added != null)
            {
                items.SendAdded(valley, added);
            }
            else
            {
                items.SendRemoved(valley, itemId);
            }
            return null;
        }
    }
}
