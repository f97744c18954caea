// Part of the game-server stand-in (not the game's server): the world's happenings that the game's
// server sends on triggers of its own (its map markers, pings, party and clan positions, zerg detection, event schedule, storm,
// popups, admin commands, opportunities). The stand-in has none of those triggers: its methods here
// are the plainest trigger, called by the tests. It also answers the operations these happenings
// lead to: a client's call of a target (passed on to every player in the world), a data-store read
// (from the values set here) and a popup answer (kept with the popup it answers).
using System.Collections.Generic;
using log4net;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using TalGameCommon.Data.Scripting;
using TalGameCommon.Structures;

namespace Server
{
    public class WorldEvents
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WorldEvents));

        /// <summary>
        /// An answer to a popup: who answered, the popup and the option counted from 1 (0 for
        /// dismissed).
        /// </summary>
        public class PopupAnswer
        {
            public string CharacterName;
            public string PopupId;
            public int Option;
            public PopupSource Source;
        }

        private readonly GameServer server;
        private readonly object sync = new object();
        private readonly Dictionary<string, Value> dataStore = new Dictionary<string, Value>();
        private readonly Dictionary<string, Popup> popups = new Dictionary<string, Popup>();
        private readonly List<PopupAnswer> popupAnswers = new List<PopupAnswer>();

        public WorldEvents(GameServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Sets the data-store value context.name (e.g. "global", "world_end.is_storm_active").
        /// </summary>
        public void SetDataStoreValue(string context, string name, Value value)
        {
            lock (sync)
            {
                dataStore[context + "." + name] = value;
            }
        }

        /// <summary>
        /// The answers to the popups so far, in the order they came.
        /// </summary>
        public List<PopupAnswer> PopupAnswers()
        {
            lock (sync)
            {
                return new List<PopupAnswer>(popupAnswers);
            }
        }

        public void CreateMarker(MapMarker marker)
        {
            SendToAll(EventCode.MapMarkerCreate, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(marker) } });
        }

        public void UpdateMarker(MapMarker marker)
        {
            SendToAll(EventCode.MapMarkerUpdate, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(marker) } });
        }

        public void DestroyMarker(int markerId)
        {
            SendToAll(EventCode.MapMarkerDestroy, new Dictionary<byte, object> { { (byte)ParameterKey.Int32, markerId } });
        }

        /// <summary>
        /// A ping on the map at position (game units) for duration seconds.
        /// </summary>
        public void Ping(Vec2 position, float duration)
        {
            SendGameEvent(new GameEvent { Type = GameEvent.GameEventType.Ping, Position = position, Duration = duration });
        }

        /// <summary>
        /// Where a member of the player's party (partyId above 0) or clan is, for their minimap.
        /// </summary>
        public void TrackPosition(int entityId, Vec2 position, int partyId, int clanId)
        {
            SendGameEvent(new GameEvent { Type = GameEvent.GameEventType.VisualGuideMinimapUpdate, EntityId = entityId, Position = position, IsInParty = partyId > 0, PartyId = partyId, ClanId = clanId });
        }

        public void NotifyZerg(ZergInfo zerg)
        {
            SendGameEvent(new GameEvent { Type = GameEvent.GameEventType.ZergNotification, Payload = Data.Serialize(zerg) });
        }

        /// <summary>
        /// The server's schedule of events; it replaces the one sent before.
        /// </summary>
        public void SendEventSchedule(EventSchedule schedule)
        {
            SendGameEvent(new GameEvent { Type = GameEvent.GameEventType.EventSchedule, Payload = Data.Serialize(schedule) });
        }

        public void AddOneShotEvent(EventScheduled scheduled)
        {
            SendGameEvent(new GameEvent { Type = GameEvent.GameEventType.EventScheduleOneShotAdd, Payload = Data.Serialize(scheduled) });
        }

        public void RemoveOneShotEvent(string id)
        {
            SendGameEvent(new GameEvent { Type = GameEvent.GameEventType.EventScheduleOneShotRemove, Text = id });
        }

        /// <summary>
        /// Asks every player in the world to answer the popup (PopupAnswer).
        /// </summary>
        public void ShowPopup(Popup popup)
        {
            lock (sync)
            {
                popups[popup.Id] = popup;
            }
            SendGameEvent(new GameEvent { Type = GameEvent.GameEventType.Popup, Payload = Data.Serialize(popup) });
        }

        /// <summary>
        /// A message box with text.
        /// </summary>
        public void ShowMessageBox(string text)
        {
            SendGameEvent(new GameEvent { Type = GameEvent.GameEventType.MessageBox, Text = text });
        }

        /// <summary>
        /// An admin's command for the clients to run (music, sound, popup, disconnect, quit).
        /// </summary>
        public void SendClientCommand(string command, params string[] arguments)
        {
            var clientCommand = new ClientCommand { Command = command, Arguments = new List<string>(arguments) };
            SendToAll(EventCode.AdminMessage, new Dictionary<byte, object> { { (byte)ParameterCode.ClientCommand, Data.Serialize(clientCommand) } });
        }

        /// <summary>
        /// A message for the client's scripts, e.g. "tutorial_start".
        /// </summary>
        public void SendClientCustom(string text)
        {
            SendGameEvent(new GameEvent { Type = GameEvent.GameEventType.ClientCustom, Text = text });
        }

        public void SolveOpportunity(string id)
        {
            SendGameEvent(new GameEvent { Type = GameEvent.GameEventType.OpportunitySolved, Text = id });
        }

        /// <summary>
        /// Passes a player's call of a target on to every player in the world, the caller's body
        /// as the sender.
        /// </summary>
        internal void OnClientCalling(Body sender, Dictionary<byte, object> request)
        {
            object buffer;
            if (sender == null || !request.TryGetValue((byte)ParameterKey.Buffer, out buffer) || !(buffer is byte[]))
            {
                return;
            }
            var calling = Data.Deserialize<ClientCalling>((byte[])buffer);
            SendGameEvent(new GameEvent
            {
                Type = GameEvent.GameEventType.ClientCallingEvent,
                Text = calling.Command,
                EntityId = sender.Id,
                OtherEntityId = calling.EntityId,
                Position2 = calling.Position,
            });
        }

        /// <summary>
        /// The value of the request's context and name, or null when none is set.
        /// </summary>
        internal Value DataStoreGet(Dictionary<byte, object> request)
        {
            object context, name;
            request.TryGetValue((byte)ParameterKey.DataStoreRequest, out context);
            request.TryGetValue((byte)ParameterKey.Name, out name);
            lock (sync)
            {
                Value value;
                return dataStore.TryGetValue(context + "." + name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Keeps the answer to a popup this server showed, once per player; other answers are
        /// refused with the reason.
        /// </summary>
        internal string OnPopupAnswer(string characterName, Dictionary<byte, object> request)
        {
            object id, option, source;
            request.TryGetValue((byte)ParameterKey.PopupId, out id);
            request.TryGetValue((byte)ParameterKey.PopupOption, out option);
            request.TryGetValue((byte)ParameterKey.PopupSource, out source);
            lock (sync)
            {
                Popup popup;
                if (!popups.TryGetValue(id as string ?? "", out popup))
                {
                    return "no such popup";
                }
                int chosen = option is int ? (int)option : -1;
                if (chosen < 0 || chosen > popup.Options.Count)
                {
                    return "no such option";
                }
                if (popupAnswers.Exists(it => it.PopupId == popup.Id && it.CharacterName == characterName))
                {
                    return "already answered";
                }
                popupAnswers.Add(new PopupAnswer { CharacterName = characterName, PopupId = popup.Id, Option = chosen, Source = source is byte ? (PopupSource)(byte)source : PopupSource.None });
                log.InfoFormat("{0} answered popup {1} with {2}", characterName, popup.Id, chosen);
                return null;
            }
        }

        private void SendGameEvent(GameEvent gameEvent)
        {
            SendToAll(EventCode.GameEvent, new Dictionary<byte, object> { { (byte)ParameterKey.Buffer, Data.Serialize(gameEvent) } });
        }

        private void SendToAll(EventCode code, Dictionary<byte, object> parameters)
        {
            foreach (var peer in server.PeersInGame())
            {
                peer.SendEvent(code, parameters);
            }
        }
    }
}
