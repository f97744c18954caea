/*
 * Runs the client side of an active game session: it turns server events into calls on the scene
 * managers and into UKMessenger broadcasts, and it wraps every in-game request as a byte-keyed
 * parameter dictionary sent through the Game object. OnEventReceive casts each event code to
 * EventCode and switches on it. Most payloads are read from the Buffer parameter and decoded with
 * Data.Deserialize. Core updates arrive either whole or as deltas. The last complete one per id is
 * kept in a shared map, so a full UpdateCore must reach an id before any UpdateCoreDelta for it.
 * Sending methods either return nothing or return the Deferred from SendOperationWithResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using log4net;
using Promises;
using TalGame.Common;
using TalGame.Common.Api;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Clan;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Item;
using TalGameCommon.Data.Map;
using TalGameCommon.Data.Skill;
using UnityEngine;

namespace PrilaRia
{
    /// <summary>
    /// Serves both as a BaseState, which gets the Enter, Leave, update and network callbacks, and
    /// as an IGameLogicStrategy, which exposes State.
    /// </summary>
    public class InGameState : BaseState, IGameLogicStrategy
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(InGameState));

        /// <summary>
        /// This is the only instance created here, built once at type initialisation. Every caller
        /// that uses Instance therefore shares one lastCompleteCoreUpdateMap.
        /// </summary>
        public static readonly InGameState Instance = new InGameState();

        /// <summary>
        /// Keyed by CoreUpdate.Id, it holds the latest fully built core update for each id. Both
        /// core-update cases write to it, and only the delta case reads it. Each delta is applied
        /// to the stored value, not to the previous delta, so a lost write would make later deltas
        /// inflate against a stale base.
        /// </summary>
        private readonly Dictionary<int, CoreUpdate> lastCompleteCoreUpdateMap = new Dictionary<int, CoreUpdate>();

        public GameState State
        {
            // Always reports InGame, whatever the connection or manager state is.
            get { return GameState.InGame; }
        }

        public override void OnEventReceive(Game gameLogic, EventData @event)
        {
            EventCode eventCode = (EventCode)@event.Code;

            switch (eventCode)
            {
                case EventCode.SpawnBody:
                    // This pattern repeats in most cases below. When the target manager's Instance
                    // is null, the event is dropped and an error is logged. The log gives the
                    // event code and the value stored under parameter key 255, or "Unknown" when
                    // that key is absent.
                    if (BodyManager.Instance != null)
                    {
                        // Here the body is decoded only when BodyManager exists. Once it is
                        // spawned, the "entity.spawn" broadcast passes only its Id, which
                        // StaticManager spawns also use.
                        var body = Data.Deserialize<Body>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        BodyManager.Instance.SpawnBody(body);
                        UKMessenger.Broadcast("entity.spawn", body.Id);
                    }
                    else
                        log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                    break;

                case EventCode.UpdateBody:
                    {
                        // Unlike SpawnBody, this decodes the buffer before checking BodyManager,
                        // so the decode runs even when the update is then dropped.
                        var body = Data.Deserialize<Body>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        if (BodyManager.Instance != null)
                            BodyManager.Instance.UpdateBodyData(body);
                        else
                            log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                        break;
                    }

                case EventCode.UpdateEffects:
                    {
                        // Effects go straight to the UI channel. No manager check is made, so this
                        // case never takes the logging path.
                        var effects = Data.Deserialize<Effects>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        UKMessenger.Broadcast("ui.updateEffects", effects);
                    }
                    break;

                case EventCode.UpdateCoreDelta:
                    {
                        // A delta carries the Id of the body core it changes. Indexing the map
                        // with that Id requires an earlier UpdateCore for the same Id; otherwise
                        // the dictionary indexer throws KeyNotFoundException before any manager is
                        // called.
                        var deltaCU = Data.Deserialize<CoreUpdate>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        // DeltaInflate combines the stored full update with the delta to produce a
                        // new complete update.
                        var completeCU = CoreUpdate.DeltaInflate(lastCompleteCoreUpdateMap[deltaCU.Id], deltaCU);
                        // The inflated result replaces the stored base, so the next delta for this
                        // Id builds on it. The map is updated even if BodyManager is missing and
                        // the update is not applied.
                        lastCompleteCoreUpdateMap[completeCU.Id] = completeCU;

                        if (BodyManager.Instance != null)
                            BodyManager.Instance.UpdateBodyCore(completeCU);
                        else
                            log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                        break;
                    }

                case EventCode.UpdateCore:
                    {
                        // Full updates use CoreUpdate.Decode rather than the generic
                        // Data.Deserialize that the other buffer cases use.
                        var completeCU = CoreUpdate.Decode(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        // Storing the full update here is what allows UpdateCoreDelta events for
                        // this Id to be inflated later. A later full update simply overwrites the
                        // base.
                        lastCompleteCoreUpdateMap[completeCU.Id] = completeCU;

                        if (BodyManager.Instance != null)
                            BodyManager.Instance.UpdateBodyCore(completeCU);
                        else
                            log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                        break;
                    }

                case EventCode.AssignBody:
                    if (LocalControlledManager.Instance != null)
                    {
                        // ChangedAtTime is optional. Without it, StartControlling receives 0, and
                        // when present it must be a boxed long. TargetId is required and must be a
                        // boxed int.
                        long aggroTicks = 0;
                        var targetId = (int)@event.Parameters[(byte)ParameterKey.TargetId];

                        if (@event.Parameters.ContainsKey((byte)ParameterKey.ChangedAtTime))
                            aggroTicks = (long)@event.Parameters[(byte)ParameterKey.ChangedAtTime];

                        log.InfoFormat("assign body with entityid {0}", targetId);

                        LocalControlledManager.Instance.StartControlling(targetId, aggroTicks);
                    }
                    else
                        log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                    break;

                case EventCode.InputAck:
                    if (LocalControlledManager.Instance != null)
                    {
                        // Input acknowledgements have their own InputAck.Decode and are passed
                        // whole to the controlling manager.
                        var inputAck = InputAck.Decode(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        LocalControlledManager.Instance.AckInput(inputAck);
                    }
                    else
                        log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                    break;

                case EventCode.TimeUpdate:
                    if (GameTime.Instance != null)
                    {
                        // Only RelativeTicks is updated here. TimeUpdateEx below sets the full
                        // time state in a single SetTime call.
                        var relativeTicks = (int)@event.Parameters[(byte)ParameterKey.RelativeTicks];
                        GameTime.Instance.RelativeTicks = relativeTicks;
                    }
                    else
                        log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                    break;

                case EventCode.Interaction:
                    if (InteractionManager.Instance != null)
                    {
                        var entityId = (int)@event.Parameters[(byte)ParameterKey.TargetId];
                        var interactionType = (InteractionType)@event.Parameters[(byte)ParameterKey.InteractionType];

                        InteractionManager.Instance.ReceiveInternationInfo(entityId, interactionType);
                    }
                    else
                        log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                    break;

                case EventCode.TimeUpdateEx:
                    if (GameTime.Instance != null)
                    {
                        // The five values must arrive as double, double, int, float and int
                        // respectively, since each is unboxed with an exact cast. The value from
                        // the InGameTick key is passed as SetTime's last argument,
                        // totalRelativeTicks.
                        double realTime = (double)@event.Parameters[(byte)ParameterKey.RealTime];
                        double gameTicks = (double)@event.Parameters[(byte)ParameterKey.GameTicks];
                        int relativeTicks = (int)@event.Parameters[(byte)ParameterKey.RelativeTicks];
                        float ticksPerSecond = (float)@event.Parameters[(byte)ParameterKey.TicksPerSecond];
                        int totalRelativeTicks = (int)@event.Parameters[(byte)ParameterKey.InGameTick];

                        GameTime.Instance.SetTime(realTime, gameTicks, relativeTicks, ticksPerSecond, totalRelativeTicks);
                    }
                    else
                        log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                    break;

                case EventCode.TimeStatus:
                    if (GameTime.Instance != null)
                    {
                        // The status text replaces GameTime's Status as given; a null string is
                        // stored as null.
                        var status = (string)@event.Parameters[(byte)ParameterKey.StatusText];
                        GameTime.Instance.Status = status;
                    }
                    else
                        log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                    break;

                case EventCode.InsanceProjectile:
                    // Projectiles are spawned without an "entity.spawn" broadcast, unlike bodies
                    // and statics. DespawnEntity still reaches them through ProjectileManager.
                    if (ProjectileManager.Instance != null)
                    {
                        var projectile = Data.Deserialize<Projectile>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        ProjectileManager.Instance.SpawnProjectile(projectile);
                    }
                    else
                        log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                    break;

                case EventCode.UpdateProjectile:
                    if (ProjectileManager.Instance != null)
                    {
                        var projectile = Data.Deserialize<Projectile>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        ProjectileManager.Instance.UpdateProjectile(projectile);
                    }
                    else
                        log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                    break;

                case EventCode.GameEvent:
                    // The manager is notified first and the "gameevent" broadcast follows. Both
                    // are skipped, and the error logged, when GameEventManager is missing.
                    if (GameEventManager.Instance != null)
                    {
                        var gameEvent = Data.Deserialize<GameEvent>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        GameEventManager.Instance.NotifyEvent(gameEvent);
                        UKMessenger.Broadcast("gameevent", gameEvent);
                    }
                    else
                        log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                    break;

                case EventCode.InstanceStatic:
                    if (StaticManager.Instance != null)
                    {
                        // The local is spelled "statik" because "static" is a C# keyword. The
                        // spawn reuses the "entity.spawn" channel, so listeners receive body and
                        // static ids alike.
                        var statik = Data.Deserialize<Static>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        StaticManager.Instance.SpawnStatic(statik);
                        UKMessenger.Broadcast("entity.spawn", statik.Id);
                    }
                    else
                        log.ErrorFormat("BLL null when EventCode='{0}' OperationCode='{1}'", @event.Code, @event.Parameters.ContainsKey((byte)255) ? @event.Parameters[(byte)255] : "Unknown");
                    break;

                case EventCode.OpenItemContainer:
                    {
                        // The item container cases below only broadcast on "net." channels and
                        // check no manager, so they never log. Open sends the snapshot's own Id
                        // along with the whole snapshot.
                        var itemContainerSnapshot = Data.Deserialize<ItemContainerSnapshot>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        UKMessenger.Broadcast("net.OpenItemContainer", itemContainerSnapshot.Id, itemContainerSnapshot);
                    }
                    break;

                case EventCode.CloseItemContainer:
                    {
                        // Closing carries only the container id, from the ItemContainerId
                        // parameter, and no buffer is read.
                        var itemContainerId = (int)@event.Parameters[(byte)ParameterKey.ItemContainerId];
                        UKMessenger.Broadcast("net.CloseItemContainer", itemContainerId);
                    }
                    break;

                case EventCode.AddItemToItemContainer:
                    {
                        // The item comes from the buffer and the target container from a separate
                        // ItemContainerId parameter. Both must be present.
                        var item = Data.Deserialize<Item>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        var itemContainerId = (int)@event.Parameters[(byte)ParameterKey.ItemContainerId];
                        UKMessenger.Broadcast("net.AddItemToItemContainer", itemContainerId, item);
                    }
                    break;

                case EventCode.RemoveItemFromItemContainer:
                    {
                        // Removal is keyed by container id and item id alone; the item itself is
                        // not sent.
                        var itemContainerId = (int)@event.Parameters[(byte)ParameterKey.ItemContainerId];
                        var itemId = (int)@event.Parameters[(byte)ParameterKey.ItemId];
                        UKMessenger.Broadcast("net.RemoveItemFromItemContainer", itemContainerId, itemId);
                    }
                    break;

                case EventCode.UpdateItem:
                    {
                        // This is decoded like AddItemToItemContainer but published on the
                        // "net.UpdateItemInItemContainer" channel, not on a channel named after
                        // the event code.
                        var item = Data.Deserialize<Item>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        var itemContainerId = (int)@event.Parameters[(byte)ParameterKey.ItemContainerId];
                        UKMessenger.Broadcast("net.UpdateItemInItemContainer", itemContainerId, item);
                    }
                    break;

                case EventCode.EntitySwitchAnimState:
                    {
                        // One int from the IntAnd parameter carries both coordinates. ReadInt is
                        // called with (16, 0) and with (16, 16), and each result is turned into a
                        // float by FloatFixed.ToFloat with 4, giving x and y.
                        int entityAndDual = (int)@event.Parameters[(byte)ParameterKey.IntAnd];
                        float x;
                        float y;
                        x = FloatFixed.ToFloat(BitUtils.ReadInt(entityAndDual, 16, 0), 4);
                        y = FloatFixed.ToFloat(BitUtils.ReadInt(entityAndDual, 16, 16), 4);

                        byte groupHashed = (byte)@event.Parameters[(byte)ParameterKey.Hash];
                        // The IntFlags value packs two fields. Bits 11 to 27 (17 bits, mask
                        // 0x1ffff after the shift) hold a start offset in ticks. The low 11 bits
                        // (mask 0x7ff, at most 2047) hold the duration in ticks.
                        int tickAndTime = (int)@event.Parameters[(byte)ParameterKey.IntFlags];

                        // GameTime.Instance is read here without a null check, so this case
                        // requires GameTime to exist. For example, tickAndTime = (5 << 11) | 30 =
                        // 10270 with RelativeTicks 1000 gives startTick 1005, durationTicks 30 and
                        // endTick 1035.
                        int startTick = GameTime.Instance.RelativeTicks + ((tickAndTime >> 11) & 0x1ffff);
                        short durationTicks = (short)(tickAndTime & 0x7ff);
                        int endTick = startTick + durationTicks;

                        // The UByteFlags byte packs three fields: bits 0-1 are directionX, bits
                        // 2-3 are directionY, and bit 4 is the absolute flag. Each direction field
                        // ranges from 0 to 3 before the minus one below.
                        byte dualAndDirection = (byte)@event.Parameters[(byte)ParameterKey.UByteFlags];

                        var directionX = dualAndDirection & 0x03;
                        var directionY = (dualAndDirection & 0x0c) >> 2;

                        // Subtracting 1 moves each direction component into -1 to 2. For example,
                        // byte 0x16 gives directionX 2 and directionY 1, so Vec2(1, 0), and its
                        // bit 4 sets isAbsolut. The vector is then converted with InGameToUnity.
                        var position = InGameUnits.InGameToUnity(new Vec2(directionX - 1, directionY - 1));

                        var vec = new Vec2(x, y);
                        bool isAbsolut = (dualAndDirection & 0x10) > 0;

                        // This converts ticks to seconds using GameTime's Delta. If Delta were
                        // 0.05, a 30-tick duration would give 1.5 seconds.
                        float durationSeconds = durationTicks * (float)GameTime.Instance.Delta;
                        // Maps the current tick from the startTick to endTick span onto 1 to 0.
                        // With a start offset of 0, the current tick equals startTick and the
                        // result is 1.0.
                        float relativeEndTime = UKMathHelper.MapIntoRange(GameTime.Instance.RelativeTicks, startTick, endTick, 1.0f, 0.0f);

                        // The step id is a hash of every decoded field plus the raw packed byte,
                        // so two events with identical contents produce the same id. Clear() comes
                        // first because the hasher is reached through a static Instance and may
                        // still hold earlier input.
                        var hash = Assets.Code.Utils.StreamHash.Instance;
                        hash.Clear().Add(x).Add(y).Add(groupHashed)
                            .Add(startTick).Add(durationTicks).Add(dualAndDirection);
                        uint id = hash.CalculateHash();

                        // Without a FootstepManager the step is dropped silently; this case does
                        // not log.
                        if (FootstepManager.Instance != null)
                            FootstepManager.Instance.SpawnStep(id, startTick, "default", InGameUnits.InGameToUnity(vec), relativeEndTime, durationSeconds, isAbsolut, position);
                    }
                    break;

                case EventCode.DespawnEntity:
                    {
                        // The id is handed to every manager that exists, whichever kind of entity
                        // it belongs to. The "entity.despawn" broadcast is sent even when none of
                        // the managers is present.
                        var entityId = (int)@event.Parameters[(byte)ParameterKey.TargetId];
                        if (BodyManager.Instance != null)
                            BodyManager.Instance.DespawnBody(entityId);
                        if (StaticManager.Instance != null)
                            StaticManager.Instance.DespawnStatic(entityId);
                        if (ProjectileManager.Instance != null)
                            ProjectileManager.Instance.DespawnProjectile(entityId);

                        UKMessenger.Broadcast("entity.despawn", entityId);
                    }
                    break;

                case EventCode.MapMarkerCreate:
                    {
                        // Create and update decode the same MapMarker type and differ only in
                        // broadcast channel. Both pass the marker's Id together with the marker.
                        var marker = Data.Deserialize<MapMarker>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        UKMessenger.Broadcast("net.MapMarkerCreate", marker.Id, marker);
                    }
                    break;

                case EventCode.MapMarkerUpdate:
                    {
                        var marker = Data.Deserialize<MapMarker>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        UKMessenger.Broadcast("net.MapMarkerUpdate", marker.Id, marker);
                    }
                    break;

                case EventCode.MapMarkerDestroy:
                    {
                        // Destroy carries only the marker id, read from the generic Int32
                        // parameter key.
                        var markerId = (int)@event.Parameters[(byte)ParameterKey.Int32];
                        UKMessenger.Broadcast("net.MapMarkerDestroy", markerId);
                    }
                    break;

                case EventCode.ItemMoveCommand:
                    {
                        // The server's move command goes straight to the DataServiceMoveItem
                        // singleton. Its arguments are source item id, source container id,
                        // destination container id and destination item id, the same order that
                        // DeferredSendMoveItem sends them in.
                        var moveItemCommand = Data.Deserialize<ItemMoveCommand>(@event.Parameters[(byte)ParameterKey.Buffer] as byte[]);
                        UKUnitySingletonManuallyCreated<DataServiceMoveItem>.Instance.MoveItem(moveItemCommand.SrcItemId, moveItemCommand.SrcContainerId, moveItemCommand.DstContainerId, moveItemCommand.DstItemId);
                        break;
                    }
                default:
                    break;
            }
        }

        public override void OnOperationReturn(Game game, OperationResponse response)
        {
            // Every response code reaches the default case, so this state takes no action on
            // operation responses.
            OperationCode operationCode = (OperationCode)response.OperationCode;
            switch (operationCode)
            {
                default:
                    break;
            }
        }

        /// <summary>
        /// The state does no per-frame work; everything is driven by events and by calls to the
        /// send methods.
        /// </summary>
        public override void OnUpdate(Game gameLogic)
        {
        }

        public override void Enter(Game game)
        {
            // Setting AutomaticallyConnectIntoTheGame on the Session singleton on entry is
            // followed by hiding any open popup through the "popup.hide" broadcast.
            UKUnitySingletonManuallyCreated<Session>.Instance.AutomaticallyConnectIntoTheGame = true;

            UKMessenger.Broadcast("popup.hide");
        }

        public override void Leave(Game game)
        {
            // In-game cleanup is delegated to the Loader and skipped when no Loader instance
            // exists. The core-update map is not touched here.
            if (Loader.Instance != null)
                Loader.Instance.CleanupInGame();
        }

        /// <summary>
        /// Sends a chat.
        /// </summary>
        public void SendChat(Game game, ChatMessageType type, string text)
        {
            // Like every method here that returns void, this calls SendOperation with true as the
            // third argument and gives the caller no response handle.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Text, text }, { (byte)ParameterKey.ChatMessageType, type } };
            game.SendOperation(OperationCode.SendChat, parameters, true);
        }

        public void SendRequestInteractionInfo(Game game, int entityId)
        {
            // Only the entity id is sent, under TargetId, and no reply is returned to the caller.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.TargetId, entityId } };
            game.SendOperation(OperationCode.RequestInteractionInfo, parameters, true);
        }

        /// <summary>
        /// Sends a console command.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendConsoleCommand(Game game, string commandWithArguments)
        {
            // The command line is sent as one raw string under the JSON key; no parsing or
            // splitting happens on the client.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.JSON, commandWithArguments } };
            return game.SendOperationWithResponse(OperationCode.ConsoleCommand, parameters);
        }

        /// <summary>
        /// Sends a open item container.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendOpenItemContainer(Game game, int itemContainerId)
        {
            // The returned Deferred resolves with the server's OperationResponse for this request.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.ItemContainerId, itemContainerId } };
            return game.SendOperationWithResponse(OperationCode.OpenItemContainer, parameters);
        }

        /// <summary>
        /// Sends a clanget.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendClanGet(Game game, int clanId)
        {
            // The clan is identified by its numeric id alone.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.ClanId, clanId } };
            return game.SendOperationWithResponse(OperationCode.ClanGet, parameters);
        }

        /// <summary>
        /// Sends a name query.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendNameQuery(Game game, string name)
        {
            // The name is sent as given, with no trimming or empty check.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Name, name } };
            return game.SendOperationWithResponse(OperationCode.NameQuery, parameters);
        }

        /// <summary>
        /// Sends a respect give.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendRespectGive(Game game, string name, bool isPlayer)
        {
            // Give and QueryGive send an identical Name plus IsPlayer payload. Only the operation
            // code tells the server which one is meant.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Name, name }, { (byte)ParameterKey.IsPlayer, isPlayer } };
            return game.SendOperationWithResponse(OperationCode.RespectGive, parameters);
        }

        /// <summary>
        /// Sends a respect query give.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendRespectQueryGive(Game game, string name, bool isPlayer)
        {
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Name, name }, { (byte)ParameterKey.IsPlayer, isPlayer } };
            return game.SendOperationWithResponse(OperationCode.RespectQueryGive, parameters);
        }

        /// <summary>
        /// Sends a respect query general info.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendRespectQueryGeneralInfo(Game game)
        {
            // Operations without arguments still send an empty dictionary, not null.
            var parameters = new Dictionary<byte, object>() { };
            return game.SendOperationWithResponse(OperationCode.RespectQueryGeneralInfo, parameters);
        }

        /// <summary>
        /// Sends a respect query character history given.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendRespectQueryCharacterHistoryGiven(Game game, int start, int limit)
        {
            // Start and Limit are forwarded unchecked, so range rules for paging are left to the
            // server. The given and received history requests differ only in their code.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Start, start }, { (byte)ParameterKey.Limit, limit } };
            return game.SendOperationWithResponse(OperationCode.RespectQueryCharacterHistoryGiven, parameters);
        }

        /// <summary>
        /// Sends a respect query character history received.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendRespectQueryCharacterHistoryReceived(Game game, int start, int limit)
        {
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Start, start }, { (byte)ParameterKey.Limit, limit } };
            return game.SendOperationWithResponse(OperationCode.RespectQueryCharacterHistoryReceived, parameters);
        }

        /// <summary>
        /// Sends a get data store value.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendGetDataStoreValue(Game game, string context, string name)
        {
            // The context string goes under the DataStoreRequest key and the value name under
            // Name.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.DataStoreRequest, context }, { (byte)ParameterKey.Name, name } };
            return game.SendOperationWithResponse(OperationCode.DataStoreGet, parameters);
        }

        /// <summary>
        /// Sends a respect query clan history received.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendRespectQueryClanHistoryReceived(Game game, int start, int limit)
        {
            // This uses the same Start and Limit paging payload as the character history queries,
            // but targets clan history.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Start, start }, { (byte)ParameterKey.Limit, limit } };
            return game.SendOperationWithResponse(OperationCode.RespectQueryClanHistoryReceived, parameters);
        }

        /// <summary>
        /// Sends a query clan judgement history.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendQueryClanJudgementHistory(Game game)
        {
            // No arguments are sent; the empty dictionary is the whole request.
            var parameters = new Dictionary<byte, object>() { };
            return game.SendOperationWithResponse(OperationCode.ClanJudgementHistory, parameters);
        }

        /// <summary>
        /// Sends a finder clan set.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendFinderClanSet(Game game, ApiFinderSync.ClanEntry clan)
        {
            // The clan entry is encoded with Data.Serialize into Buffer, the counterpart of the
            // Data.Deserialize used on incoming event buffers.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Buffer, Data.Serialize(clan) } };
            return game.SendOperationWithResponse(OperationCode.FinderClanSet, parameters);
        }

        /// <summary>
        /// Sends a finder clan get.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendFinderClanGet(Game game)
        {
            // This takes no arguments, unlike FinderClanList, which pages and filters.
            var parameters = new Dictionary<byte, object>() { };
            return game.SendOperationWithResponse(OperationCode.FinderClanGet, parameters);
        }

        /// <summary>
        /// Sends a finder clan list.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendFinderClanList(Game game, int offset, int limit, bool showClosed)
        {
            // The offset travels under the Start key, as the history queries do. showClosed goes
            // under ClanShowClosed.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Start, offset }, { (byte)ParameterKey.Limit, limit }, { (byte)ParameterKey.ClanShowClosed, showClosed } };
            return game.SendOperationWithResponse(OperationCode.FinderClanList, parameters);
        }

        /// <summary>
        /// Sends a finder clan whisper.
        /// </summary>
        public void SendFinderClanWhisper(Game game, int clanId, string text)
        {
            // A whisper is sent without waiting for any reply, using the same Text key as chat
            // messages.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.ClanId, clanId }, { (byte)ParameterKey.Text, text } };
            game.SendOperation(OperationCode.FinderClanWhisper, parameters, true);
        }

        /// <summary>
        /// Sends a close item container.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendCloseItemContainer(Game game, int itemContainerId)
        {
            // This is the request-with-response counterpart to the CloseItemContainer event
            // handled in OnEventReceive.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.ItemContainerId, itemContainerId } };
            return game.SendOperationWithResponse(OperationCode.CloseItemContainer, parameters);
        }

        /// <summary>
        /// Sends a body movement.
        /// </summary>
        public void SendBodyMovement(Game game, BodyMovement m)
        {
            // Movement is serialized whole into Buffer and sent without a response handle.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Buffer, Data.Serialize(m) } };
            game.SendOperation(OperationCode.BodyMove, parameters, true);
        }

        /// <summary>
        /// Sends a use entity.
        /// </summary>
        public void SendUseEntity(Game game, int entityId)
        {
            // Only the entity id is sent, under TargetId.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.TargetId, entityId } };
            game.SendOperation(OperationCode.UseEntity, parameters, true);
        }

        /// <summary>
        /// Sends a move item.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendMoveItem(Game game, int itemId, int srcContainerId, int dstContainerId, int dstItem = 0)
        {
            // dstItem defaults to 0 and is always included, so the server receives all four keys
            // on every move.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.ItemId, itemId }, { (byte)ParameterKey.ItemContainerId, srcContainerId }, { (byte)ParameterKey.ItemContainerIdDestination, dstContainerId }, { (byte)ParameterKey.ItemIdDestination, dstItem } };
            return game.SendOperationWithResponse(OperationCode.MoveItem, parameters);
        }

        /// <summary>
        /// Sends a item context command.
        /// </summary>
        public void SendItemContextCommand(Game game, int itemId, int itemContainerId, string command, string parameter = null)
        {
            // The optional parameter is put into the dictionary even when it is null.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.ItemId, itemId }, { (byte)ParameterKey.ItemContainerId, itemContainerId }, { (byte)ParameterKey.ItemCommand, command }, { (byte)ParameterKey.ItemParameter, parameter } };
            game.SendOperation(OperationCode.ItemCommand, parameters, true);
        }

        /// <summary>
        /// Sends a entity context command.
        /// </summary>
        public void SendEntityContextCommand(Game game, int entityId, string command, string parameter = null)
        {
            // Entity commands reuse the ItemCommand and ItemParameter keys, and the entity id goes
            // under TargetId instead of an item and container id.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.TargetId, entityId }, { (byte)ParameterKey.ItemCommand, command }, { (byte)ParameterKey.ItemParameter, parameter } };
            game.SendOperation(OperationCode.EntityCommand, parameters, true);
        }

        /// <summary>
        /// Sends a set skill belt.
        /// </summary>
        public void SendSetSkillBelt(Game game, List<Int32> skillIds)
        {
            // The list is sent as an int array created by List.ToArray, so changes to the list
            // after the call do not alter the payload.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.SkillIds, skillIds.ToArray() } };
            game.SendOperation(OperationCode.SkillSetBelt, parameters, true);
        }

        /// <summary>
        /// Sends a request cast start.
        /// </summary>
        public void SendRequestCastStart(Game game, int skillDefId, int relativeTickStart, SkillTargetInfo skillTargetInfo)
        {
            // The start tick is sent under RelativeTicks. The target info is serialized into
            // Buffer next to the skill definition id.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.SkillDefinitionId, skillDefId }, { (byte)ParameterKey.RelativeTicks, relativeTickStart }, { (byte)ParameterKey.Buffer, Data.Serialize(skillTargetInfo) } };
            game.SendOperation(OperationCode.SkillRequestCastStart, parameters, true);
        }

        /// <summary>
        /// Sends a request cast cancel.
        /// </summary>
        public void SendRequestCastCancel(Game game, int skillDefId)
        {
            // Cancel and toggle share the same single-key payload and differ only in operation
            // code.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.SkillDefinitionId, skillDefId } };
            game.SendOperation(OperationCode.SkillRequestCastCancel, parameters, true);
        }

        /// <summary>
        /// Sends a request cast toggle.
        /// </summary>
        public void SendRequestCastToggle(Game game, int skillDefId)
        {
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.SkillDefinitionId, skillDefId } };
            game.SendOperation(OperationCode.SkillRequestCastToggle, parameters, true);
        }

        /// <summary>
        /// Sends a clan leave.
        /// </summary>
        public void SendClanLeave(Game game)
        {
            // This sends no arguments, so the server has to work out which clan is meant without
            // one.
            var parameters = new Dictionary<byte, object>() { };
            game.SendOperation(OperationCode.ClanLeave, parameters, true);
        }

        /// <summary>
        /// Sends a clan disband.
        /// </summary>
        public void SendClanDisband(Game game)
        {
            // The payload is empty, as with ClanLeave; only the operation code differs.
            var parameters = new Dictionary<byte, object>() { };
            game.SendOperation(OperationCode.ClanDisband, parameters, true);
        }

        /// <summary>
        /// Sends a clan create.
        /// </summary>
        public void SendClanCreate(Game game, string clanName)
        {
            // The clan name goes under the generic Name key.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Name, clanName } };
            game.SendOperation(OperationCode.ClanCreate, parameters, true);
        }

        /// <summary>
        /// Sends a clan toggle right.
        /// </summary>
        public void SendClanToggleRight(Game game, long uniqueId, Clan.ClanRight right)
        {
            // The right is cast to int before it is put into the parameters.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.UniqueId, uniqueId }, { (byte)ParameterKey.ClanRight, (int)right } };
            game.SendOperation(OperationCode.ClanToggleRight, parameters, true);
        }

        /// <summary>
        /// Sends a clan transfer leadership.
        /// </summary>
        public void SendClanTransferLeadership(Game game, long uniqueId)
        {
            // Transfer, vote and kick each send one long UniqueId and differ only in operation
            // code.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.UniqueId, uniqueId } };
            game.SendOperation(OperationCode.ClanTransferLeadership, parameters, true);
        }

        /// <summary>
        /// Sends a clan vote for leader.
        /// </summary>
        public void SendClanVoteForLeader(Game game, long uniqueId)
        {
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.UniqueId, uniqueId } };
            game.SendOperation(OperationCode.ClanVoteForLeader, parameters, true);
        }

        /// <summary>
        /// Sends a clan kick.
        /// </summary>
        public void SendClanKick(Game game, long uniqueId)
        {
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.UniqueId, uniqueId } };
            game.SendOperation(OperationCode.ClanKick, parameters, true);
        }

        /// <summary>
        /// Sends a clan invite.
        /// </summary>
        public void SendClanInvite(Game game, string characterName)
        {
            // The invite targets a character by name, not by id.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Name, characterName } };
            game.SendOperation(OperationCode.ClanInvite, parameters, true);
        }

        /// <summary>
        /// Sends a clan accept invite.
        /// </summary>
        public void SendClanAcceptInvite(Game game, int clanId)
        {
            // Accepting refers to the clan by id; SendClanRejectInvite sends the same payload with
            // its own code.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.ClanId, clanId } };
            game.SendOperation(OperationCode.ClanAcceptInvite, parameters, true);
        }

        /// <summary>
        /// Sends a clan set motd.
        /// </summary>
        public void SendClanSetMotd(Game game, string motd)
        {
            // The message of the day goes under the StatusText key, the same key the TimeStatus
            // event uses for GameTime's status.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.StatusText, motd } };
            game.SendOperation(OperationCode.ClanSetMotd, parameters, true);
        }

        /// <summary>
        /// Sends a clan set alliances.
        /// </summary>
        public void SendClanSetAlliances(Game game, ClanAlliance alliances)
        {
            // The alliance data is serialized into Buffer with Data.Serialize.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Buffer, Data.Serialize(alliances) } };
            game.SendOperation(OperationCode.ClanSetAlliances, parameters, true);
        }

        /// <summary>
        /// Sends a party accept invite.
        /// </summary>
        public void SendPartyAcceptInvite(Game game, int partyId)
        {
            // Party invites are accepted by numeric party id, while SendPartyInvite and
            // SendPartyKick use character names.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.PartyId, partyId } };
            game.SendOperation(OperationCode.PartyAcceptInvite, parameters, true);
        }

        /// <summary>
        /// Sends a party invite.
        /// </summary>
        public void SendPartyInvite(Game game, string characterName)
        {
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Name, characterName } };
            game.SendOperation(OperationCode.PartyInvite, parameters, true);
        }

        /// <summary>
        /// Sends a party kick.
        /// </summary>
        public void SendPartyKick(Game game, string characterName)
        {
            // Kicking uses the character name under Name, not an id.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Name, characterName } };
            game.SendOperation(OperationCode.PartyKick, parameters, true);
        }

        /// <summary>
        /// Sends a party leave.
        /// </summary>
        public void SendPartyLeave(Game game)
        {
            // The payload is empty; the operation code alone identifies the request.
            var parameters = new Dictionary<byte, object>() { };
            game.SendOperation(OperationCode.PartyLeave, parameters, true);
        }

        /// <summary>
        /// Sends a get party.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendGetParty(Game game)
        {
            // This is the only party request that returns a Deferred response.
            var parameters = new Dictionary<byte, object>() { };
            return game.SendOperationWithResponse(OperationCode.PartyGet, parameters);
        }

        public void SendClientCalling(Game game, ClientCalling calling)
        {
            // The calling object is serialized into Buffer and sent without a response handle.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Buffer, Data.Serialize(calling) } };
            game.SendOperation(OperationCode.ClientCalling, parameters, true);
        }

        /// <summary>
        /// Sends a clan reject invite.
        /// </summary>
        public void SendClanRejectInvite(Game game, int clanId)
        {
            // The id is sent under ClanId, exactly as SendClanAcceptInvite sends it.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.ClanId, clanId } };
            game.SendOperation(OperationCode.ClanRejectInvite, parameters, true);
        }

        /// <summary>
        /// Sends a popup answere.
        /// </summary>
        public void SendPopupAnswer(Game game, string id, int option, PopupSource source)
        {
            // The popup id is a string, and the source enum is boxed as it is rather than cast to
            // int, unlike SendClanToggleRight.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.PopupId, id }, { (byte)ParameterKey.PopupOption, option }, { (byte)ParameterKey.PopupSource, source } };
            game.SendOperation(OperationCode.PopupAnswer, parameters, true);
        }

        /// <summary>
        /// Sends a skill points spent.
        /// </summary>
        public void SendSkillPointsSpent(Game game, int trainerContainerId, Dictionary<int, int> skillIdPointMap)
        {
            // The skill-to-points map is serialized as a whole into Buffer, and the trainer
            // container id goes alongside it.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Buffer, Data.Serialize(skillIdPointMap) }, { (byte)ParameterKey.ItemContainerId, trainerContainerId } };
            game.SendOperation(OperationCode.SkillSpent, parameters, true);
        }

        /// <summary>
        /// Sends a data admin get value.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendDataAdminGetValue(Game game, string path)
        {
            // Data admin requests address values by a path string under the DataPath key.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.DataPath, path } };
            return game.SendOperationWithResponse(OperationCode.DataAdminGetValueRequest, parameters);
        }

        /// <summary>
        /// Sends a get statistics.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendGetStatistics(Game game)
        {
            // The request takes no arguments; the operation code is used as UsageStastics, exactly
            // as it is spelled.
            var parameters = new Dictionary<byte, object>() { };
            return game.SendOperationWithResponse(OperationCode.UsageStastics, parameters);
        }

        /// <summary>
        /// Sends a data admin set value.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendDataAdminSetValue(Game game, string path, string value)
        {
            // The path and the new value are both sent as strings; no type conversion happens
            // here.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.DataPath, path }, { (byte)ParameterKey.DataValue, value } };
            return game.SendOperationWithResponse(OperationCode.DataAdminSetValueRequest, parameters);
        }

        /// <summary>
        /// Sends a data admin get child names.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendDataAdminGetChildNames(Game game, string path)
        {
            // Only the path is sent; the child names come back in the Deferred response.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.DataPath, path } };
            return game.SendOperationWithResponse(OperationCode.DataAdminGetChildNamesRequest, parameters);
        }

        /// <summary>
        /// Sends a craft with recipe.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendCraftWithRecipe(Game game, int itemContainerId, int blueprintItemDefinitionId, Dictionary<string, float> relValMap, string itemName)
        {
            // The relative value map is serialized into Buffer. Container, blueprint definition
            // and item name travel as separate keys.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.ItemContainerId, itemContainerId }, { (byte)ParameterKey.ItemDefinitionId, blueprintItemDefinitionId }, { (byte)ParameterKey.Buffer, Data.Serialize(relValMap) }, { (byte)ParameterKey.Name, itemName } };
            return game.SendOperationWithResponse(OperationCode.CraftWithRecipe, parameters);
        }

        /// <summary>
        /// Sends a learn skill from pattern item.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendLearnSkillFromPatternItem(Game game, int itemContainerId, int patternItemDefinitionId)
        {
            // The pattern item is identified by definition id together with the container that
            // holds it.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.ItemContainerId, itemContainerId }, { (byte)ParameterKey.ItemDefinitionId, patternItemDefinitionId } };
            return game.SendOperationWithResponse(OperationCode.LearnSkillItem, parameters);
        }

        /// <summary>
        /// Sends a forget skill.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendForgetSkill(Game game, int skillDefinitionId, int itemContainerId)
        {
            // The argument order here is skill id first, then container id.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.SkillDefinitionId, skillDefinitionId }, { (byte)ParameterKey.ItemContainerId, itemContainerId } };
            return game.SendOperationWithResponse(OperationCode.SkillForget, parameters);
        }

        /// <summary>
        /// Sends a set skill bar setup.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendSetSkillBarSetup(Game game, SkillBarSetup skillBarSetup, int itemContainerId)
        {
            // The bar setup is serialized into Buffer, and the container id is sent next to it.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Buffer, Data.Serialize(skillBarSetup) }, { (byte)ParameterKey.ItemContainerId, itemContainerId } };
            return game.SendOperationWithResponse(OperationCode.SkillSetBar, parameters);
        }

        /// <summary>
        /// Sends a get entity by global name.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendGetEntityByGlobalName(Game game, string name)
        {
            // The global name is sent under Name, the same key several other requests use.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Name, name } };
            return game.SendOperationWithResponse(OperationCode.GetEntityByGlobalName, parameters);
        }

        /// <summary>
        /// Sends a general storage get.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendGeneralStorageGet(Game game, string key)
        {
            // The storage key is sent under Name, not under a dedicated key.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Name, key } };
            return game.SendOperationWithResponse(OperationCode.GeneralStorageGet, parameters);
        }

        /// <summary>
        /// Sends a general storage set.
        /// </summary>
        public Deferred<OperationResponse> DeferredSendGeneralStorageSet(Game game, string key, byte[] buffer)
        {
            // The buffer is passed through unchanged, while the other Buffer senders serialize an
            // object with Data.Serialize.
            var parameters = new Dictionary<byte, object>() { { (byte)ParameterKey.Name, key }, { (byte)ParameterKey.Buffer, buffer } };
            return game.SendOperationWithResponse(OperationCode.GeneralStorageSet, parameters);
        }
    }
}
