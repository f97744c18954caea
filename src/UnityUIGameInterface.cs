/*
 * Connects game state to the HUD. Start subscribes to messenger and network events, and Update
 * copies time, body, skill and effect data into UI data components on each frame. Bodies are
 * tracked in characterMap from spawn to despawn, but they get UI objects only while
 * IsCharacterVisible holds. Those objects are a data object, a status bar, a chat bubble, a map
 * marker and, for party members, a second entry in partyMap. The HUD objects built for an entity
 * are recorded in its binding's DestroyOnDespawnList so they can be torn down together. Effect
 * events only mark entities dirty, network markers, pings and stash locations go to both the
 * minimap and the world map, and the two maps share one marker dictionary.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using log4net;
using PrilaRia;
using TalGameCommon;
using TalGameCommon.Data;
using TalGameCommon.Data.Clan;
using TalGameCommon.Data.Map;
using TalGameCommon.Data.Scripting;
using TalGameCommon.Utils;

/// <summary>
/// Unity adds a UnityUIGameInterfaceWrite to the same GameObject whenever this component is added,
/// so that component is present alongside it.
/// </summary>
[RequireComponent(typeof(UnityUIGameInterfaceWrite))]
public class UnityUIGameInterface : UKUnitySingletonManuallyCreated<UnityUIGameInterface> {

	private static readonly ILog log = LogManager.GetLogger(typeof(UnityUIGameInterface));
	/// <summary>
	/// Entity ids whose effects changed since the last frame. The effect handlers only insert here,
	/// and UpdateEffects consumes and clears the set once per Update. Because it is a set, ten
	/// effect events for one entity in a frame cause a single rebuild.
	/// </summary>
	private HashSet<int> entitiesWithDirtyEffects = new HashSet<int>();

	/// <summary>
	/// Shared per-frame values such as time, input-mode flags and the selected character.
	/// UpdateGlobal and UpdateSelectedCharacter write them, and the cast, skill and lock code reads
	/// them.
	/// </summary>
	public UnityUIDataGlobal Global;
	/// <summary>
	/// Data of the local body, refreshed by UpdateLocalPlayer. Its Id decides the Self type, the
	/// local effect rebuild and the exclusion of the local body from hover selection.
	/// </summary>
	public UnityUIDataCharacter LocalPlayer;
	public UnityUIDataEffects LocalEffects;
	public UKObjectRecycler Recycler;

	public GameObject LuaRoot;
	public GameObject StaticHUD;
	public GameObject WorldHUD;
	public GameObject LockScreen;
	public GameObject Menu;
	public GameObject ObjectHUD;
	public GameObject StatusHUD;
	public GameObject PartyHUD;
	public UnityUIMap Map;
	public UnityUIWorldMap WorldMap;
	public GameObject PingMarker;
	public GameObject ZergPingMarker;
	public GameObject PartyPanel;
	public GameObject EffectBar;
	public GameObject NegativeEffectBar;
	public GameObject Effect;
	public GameObject NegativeEffect;
	public GameObject Chat;
	public GameObject SystemChat;
	public GameObject CharacterPrefab;
	public GameObject PlayerStatus;
	public GameObject ChatBubble;
	public GameObject BubbleHUD;
	public GameObject OverWeight;
	public GameObject RespawnMessage;
	public GameObject OutOfLivesMessage;
	public UnityUIClanInvite ClanInvite;
	public UnityUIPartyInvite PartyInvite;
	public UnityUIOpportunity Opportunity;
	public UnityUIOpportunitiesHUD OpportunitiesHUD;
	public CanvasGroup DropArea;
	public GameObject LoginQueueMessage;

	/// <summary>
	/// Last UI-mode state applied by UpdateUILock. Because it starts at true, the first frame with
	/// UI mode off runs the unlock branch once, which puts the lock screen, world HUD and drop area
	/// into a known state.
	/// </summary>
	private bool uiLockMode = true;
	public float CooldownShowThreshold = 0.25f; // all cooldown percentages smaller bars will stay hidden

	public string SpriteNoSkill = "icon-none";
	public string SpriteLocked = "icon-skill-locked";

	/// <summary>
	/// Slot views indexed by belt position. UpdateSkillSlots rewrites them from the local SkillBelt
	/// on each frame, while the ui.skillslot messages set the aiming, available and toggled flags
	/// in between.
	/// </summary>
	public List<UnityUIDataSkill> SkillSlots;

	/// <summary>
	/// Bodies received through body.spawn, keyed by entity id and kept until body.despawn whether
	/// or not they are visible. An entry's Data is null while it is not spawned into the UI.
	/// </summary>
	private Dictionary<int, CharacterBindingInfo> characterMap = new Dictionary<int, CharacterBindingInfo>();
	/// <summary>
	/// Party members get a second, separate data object for the party panel. It is created from
	/// OnCharacterAppears and removed through OnPartyDespawn when the character disappears.
	/// </summary>
	private Dictionary<int, CharacterBindingInfo> partyMap = new Dictionary<int, CharacterBindingInfo>();
	/// <summary>
	/// Info text bindings for statics, keyed by entity id, created on static.spawn and removed on
	/// static.despawn.
	/// </summary>
	private Dictionary<int, InfoTextBindingInfo> infoTextMap = new Dictionary<int, InfoTextBindingInfo>();

	public Transform CharactersRoot;
	public Transform PartyRoot;
	public Transform InfoTextRoot;
	public GameObject PointerArea;
	public GameObject Windows;

	public UnityUIGameInterfaceWrite GameWriteInterface;

	/// <summary>
	/// Selected character will only be updated every X seconds to get rid of flickering while hovering over targets.
	/// </summary>
	public float UpdateSelectedCharacterTimeout = 1f;
	public float UpdateLoginQueueMessageTimeout = 3f;

	/// <summary>
	/// Network map markers by id. Start hands this same dictionary instance to Map and WorldMap, so
	/// inserts and removals made by the marker listeners are seen by both.
	/// </summary>
	private Dictionary<int, UnityUIDataMapMarker> mapMarkerMap = new Dictionary<int, UnityUIDataMapMarker>();
	/// <summary>
	/// Markers built from the local body's private stash locations. They are kept outside
	/// mapMarkerMap and owned by UpdateStashLocations, which deletes and recreates them as a group.
	/// </summary>
	private List<UnityUIDataMapMarker> stashLocationMarkers = new List<UnityUIDataMapMarker>();
	public string SpriteStashLocation = "icon-map-res-box-marked";

	public UnityUIUIEvents UIEvents;

	public bool IsLocalControlledHudHidden;


	// This class contains entities and all information to link them to a gameobject in the UI.
	private class BindingInfo {
		public int EntityId;
		public List<GameObject> DestroyOnDespawnList = new List<GameObject>();

		/// <summary>
		/// Empties the list from front to back. Objects carrying UKObjectRecyclerDepositMe, such as
		/// a status bar taken from Recycler, go back to the pool, and the rest are destroyed. The
		/// list is empty afterwards, so a second call does nothing.
		/// </summary>
		public void DestroyAllOnDespawnList() {
			while (DestroyOnDespawnList != null && DestroyOnDespawnList.Count > 0) {
				GameObject go = DestroyOnDespawnList[0];
				// if gameobject has UKObjectRecyclerDepositMe attached, DepositMe, else destroy
				if (go.GetComponent<UKObjectRecyclerDepositMe>() != null) {
					UKObjectRecycler.DepositObject(go);
				} else {
					GameObject.Destroy(go);
				}
				DestroyOnDespawnList.RemoveAt(0);
			}
		}
	}

	private class CharacterBindingInfo : BindingInfo {
		public UnityUIDataCharacter Data;
		public BodyGameObjectContainer InGameContainer;
		public FOWRenderers FOWRenderers;
		public UnityUIDataEffects Effects;

		/// <summary>
		/// True between OnCharacterAppears and OnCharacterDisappears. UpdateCharacter compares it
		/// with the current visibility, so a change of visibility fires exactly one transition.
		/// </summary>
		public bool IsSpawnedIntoUI;
	}

	private class InfoTextBindingInfo : BindingInfo {
		public UnityUIDataInfoText Data;
	}

	/// <summary>
	/// Chat entry handed to UnityUIChat and also used by OnChat to decide on chat bubbles. Network
	/// chat, system messages and party chat all build one.
	/// </summary>
	public class ChatMessage {
		public int EntityId;
		public string Nick;
		public string Text;
		public ChatMessageType Type;
		public string Receiver;
		public string ServerId;
		public string ServerName;

		/// <summary>
		/// The network handler sets this by comparing ServerId with the session's server id. Party
		/// chat sets it to true, and system messages leave it false.
		/// </summary>
		public bool IsFromSameServer;

		public override string ToString() {
			return $"ChatMessage[EntityId={EntityId} Nick={Nick} Text={Text} Type={Type} Receiver={Receiver} ServerId={ServerId} ServerName={ServerName} IsFromSameServer={IsFromSameServer}]";
		}
	}

	/// <summary>
	/// Registers the listeners, each bound to this gameObject, and starts two repeating timers.
	/// PointerArea and Windows are taken from their singletons and stay null if those do not exist
	/// yet; UpdateUILock checks PointerArea for this.
	/// </summary>
	void Start() {
		PointerArea = UKUnitySingletonManuallyCreated<UnityUIDragArea>.Instance == null ? null : UKUnitySingletonManuallyCreated<UnityUIDragArea>.Instance.gameObject;
		Windows = UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance == null ? null : UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance.gameObject;
		 
		// Create / destroy characters

		UKMessenger.AddListener<int, BodyGameObjectContainer>("body.spawn", gameObject, OnCharacterSpawn);
		UKMessenger.AddListener<int>("body.despawn", gameObject, OnCharacterDespawn);

		// Statics get info text HUD objects instead of character bindings, so they never enter
		// characterMap.
		UKMessenger.AddListener<int, Static, GameObject>("static.spawn", gameObject, OnStaticSpawn);
		UKMessenger.AddListener<int>("static.despawn", gameObject, OnStaticDespawn);
		UKMessenger.AddListener<int, float, float>("ev.static_health_update", gameObject, OnUpdateStaticHealth);
		UKMessenger.AddListener<int, Static, GameObject>("static.spawn", gameObject, delegate(int eid, Static st, GameObject go) {
			OnUpdateStaticHealth(eid, st.HealthCurrent, st.HealthMax);
		});
		UKMessenger.AddListener<int>("static.despawn", gameObject, delegate(int eid) {
			OnUpdateStaticHealth(eid, 0, 0);
		});


		// Update character infotext

		UKMessenger.AddListener<int, string, UKTuple<string, Dictionary<string, Value>>>("ev.info_text", gameObject, delegate(int entityId, string text, UKTuple<string, Dictionary<string, Value>> pair) {
			OnUpdateInfoText(entityId, text, pair.a, pair.b);
		});

		// The effect handlers ignore the effect they receive and only mark the entity dirty. The
		// actual list is read from the body's BodyState in UpdateEffects.
		UKMessenger.AddListener<int, EffectType>("ev.add_effect", gameObject, OnEffectAdd);
		UKMessenger.AddListener<int, EffectType>("ev.remove_effect", gameObject, OnEffectRemove);
		UKMessenger.AddListener<int>("ev.remove_all_effects", gameObject, OnEffectRemoveAll);

		// Cast events carry an entity id that may match the local player, a world character and a
		// party entry at once, and all of them are updated.
		UKMessenger.AddListener<int, int, double>("ev.cast.start", gameObject, OnCastStart);
		UKMessenger.AddListener<int, bool>("ev.cast.cancel", gameObject, OnCastCancel);
		UKMessenger.AddListener<int>("ev.cast.finish", gameObject, OnCastFinish);

		UKMessenger.AddListener<Vector3, float>("map.ping", gameObject, OnMapPing);
		UKMessenger.AddListener<ZergInfo, float>("zerg.create", gameObject, OnZergPing);

		// Party chat arrives without an entity id, so EntityId stays 0 and OnChat never adds a
		// bubble for it. Nick and text go through Tr._ before display.
		UKMessenger.AddListener<string, string>("ev.party_chat", gameObject, delegate(string nick, string text) {
			SendChat(new ChatMessage() {
				Nick = Tr._(nick), Text = Tr._(text), Type = ChatMessageType.Party, IsFromSameServer = true
			});
		});

		// A skillNr of 0 or less clears aiming on all slots. A positive value marks only the slot
		// at that index, so 2 marks SkillSlots[2] and clears the rest. The slot at index 0 cannot
		// be marked this way.
		UKMessenger.AddListener<int>("ui.skillslot.mark_active", gameObject, delegate(int skillNr) {
			for (int i = 0; i < SkillSlots.Count; i++) {
				SkillSlots[i].IsInAimingMode = (skillNr <= 0 ? false : i == skillNr);
			}
		});

		// Negative or out-of-range slot numbers are ignored. The IsAvailable value set here is
		// read back by the cooldown correction in UpdateSkillSlot.
		UKMessenger.AddListener<int, bool>("ui.skillslot.mark_available", gameObject, delegate(int slotNr, bool canCast) {
			if (SkillSlots != null && slotNr >= 0 && slotNr < SkillSlots.Count) {
				SkillSlots[slotNr].IsAvailable = canCast;
			}
		});
		UKMessenger.AddListener<int, bool>("ui.skillslot.mark_toggled", gameObject, delegate(int slotNr, bool isToggled) {
			if (SkillSlots != null && slotNr >= 0 && slotNr < SkillSlots.Count) {
				SkillSlots[slotNr].IsToggled = isToggled;
			}
		});
		
		UKMessenger.AddListener<Effects>("ui.updateEffects", gameObject, OnUpdateLocalEffects);
		UKMessenger.AddListener<int, string>("ui.clan_invite", gameObject, OnClanInvite);
		UKMessenger.AddListener<int, string>("ui.party_invite", gameObject, OnPartyInvite);
		UKMessenger.AddListener<UnityUIDataOpportunities.Entry>("ui.opportunities.completed", gameObject, OnOpportunitiyCompleted);
		UKMessenger.AddListener<UnityUIDataOpportunities>("ui.opportunities.changed", gameObject, OnOpportunitiesUpdate);

		// listen to chat / system msgs
		RegisterChatListener();
		// listen to map markers
		SetupMapMarkerListener();

		// start timer to update selected character
		InvokeRepeating("UpdateSelectedCharacter", UpdateSelectedCharacterTimeout, UpdateSelectedCharacterTimeout);

		// Both maps get the same dictionary instance as mapMarkerMap, not a copy of it.
		Map.markerList = mapMarkerMap;
		WorldMap.markerList = mapMarkerMap;

		// InvokeRepeating waits one interval before the first call, so with the default of 3 the
		// queue message is first checked after 3 seconds and then every 3 seconds.
		InvokeRepeating("UpdateLoginQueueMessage", UpdateLoginQueueMessageTimeout, UpdateLoginQueueMessageTimeout);

		// Only the flag flips here. IsCharacterVisible reads it, so the local body's UI objects
		// are removed or rebuilt at the next UpdateCharacter.
		UKMessenger.AddListener("localhud.toggle", gameObject, delegate() {
			IsLocalControlledHudHidden = !IsLocalControlledHudHidden;
		});

		UKMessenger.AddListener<WaitingQueueInfo>("waiting_queue_info", gameObject, delegate(WaitingQueueInfo info) {
			lastLoginQueueInfo = info;
		});

	}

	/// <summary>
	/// Most recent queue info. Once received it stays set, so afterwards the message depends only
	/// on whether a local body is assigned.
	/// </summary>
	private WaitingQueueInfo lastLoginQueueInfo;

	/// <summary>
	/// Shows the queue message while no local body is assigned and queue info has arrived. While
	/// shown, it rebroadcasts the stored info so other listeners refresh; the listener in Start
	/// receives the same object back and stores it again.
	/// </summary>
	private void UpdateLoginQueueMessage() {
		bool isActive = !(UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance != null && UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance.IsAssigned) && lastLoginQueueInfo != null;
		LoginQueueMessage.SetActive(isActive);
		if (isActive) {
			UKMessenger.Broadcast<WaitingQueueInfo>("waiting_queue_info", lastLoginQueueInfo);
		}
	}

	private void OnUpdateStaticHealth(int entityId, float current, float max) {
	}

	/// <summary>
	/// Call in Start.
	/// </summary>
	private void SetupMapMarkerListener() {
		// Clearing first means the listeners start from an empty dictionary even though Map and
		// WorldMap already reference it.
		mapMarkerMap.Clear();

		// The explicit cast throws InvalidCastException if the message carries another MapMarker
		// type. Create and update both overwrite the dictionary entry, so an update for an unknown
		// id also inserts the marker before updating the map views.
		UKMessenger.AddListener<int, MapMarker>("net.MapMarkerCreate", gameObject, delegate(int mapMarkerId, MapMarker mapMarker) {
			UnityUIDataMapMarker m = (UnityUIDataMapMarker) mapMarker;
			mapMarkerMap[mapMarkerId] = m;
			OnMapMarkerCreate(m);
		});
		UKMessenger.AddListener<int, MapMarker>("net.MapMarkerUpdate", gameObject, delegate(int mapMarkerId, MapMarker mapMarker) {
			UnityUIDataMapMarker m = (UnityUIDataMapMarker)mapMarker;
			mapMarkerMap[mapMarkerId] = m;
			OnMapMarkerUpdate(m);
		});
		// Destroy messages for ids that are not known are ignored, so neither map view is asked to
		// delete them.
		UKMessenger.AddListener<int>("net.MapMarkerDestroy", gameObject, delegate(int mapMarkerId) {
			if (mapMarkerMap.ContainsKey(mapMarkerId)) {
				mapMarkerMap.Remove(mapMarkerId);
				OnMapMarkerDelete(mapMarkerId);
			}
		});
	}

	/// <summary>
	/// Call in Start.
	/// </summary>
	private void RegisterChatListener() {
		
		// Network chat is subscribed only if Game exists when Start runs. Otherwise only system
		// and party messages reach the chat.
		if (UKUnitySingletonManuallyCreated<Game>.Instance != null) {
			UKUnitySingletonManuallyCreated<Game>.Instance.MessageBus.AddListener(TalGame.Common.EventCode.Chat, gameObject, delegate(ExitGames.Client.Photon.EventData msg) {
				// A missing nick or text shows "???", a missing chat type counts as Global, and
				// the missing strings stay whatever GetString returns without a default.
				var chatMsg = new ChatMessage {
					Nick =					msg.GetString(TalGame.Common.ParameterCode.Username, "???"),
					ServerId =				msg.GetString(TalGame.Common.ParameterCode.ServerId),
					ServerName =			msg.GetString(TalGame.Common.ParameterCode.ServerName),
					Receiver =				msg.GetString(TalGame.Common.ParameterCode.ChatReceiver),
					Text =					msg.GetString(TalGame.Common.ParameterCode.Message, "???"),
					EntityId =				msg.GetInt(TalGame.Common.ParameterCode.EntityId), 
					Type =					msg.Get(TalGame.Common.ParameterCode.ChatType, ChatMessageType.Global), 
				};
				chatMsg.IsFromSameServer = UKUnitySingletonManuallyCreated<NewSession>.Instance.ServerId == chatMsg.ServerId;

				OnChat(chatMsg);
			});
		}

		// System messages have no entity id, so they never produce a chat bubble. The text is
		// translated with Tr.__ and the nick with Tr._.
		UKMessenger.AddListener<string>("ev.system_msg", gameObject, delegate(string text) {
			OnChat(new ChatMessage {
				Type = ChatMessageType.System,
				Text = Tr.__(text),
				Nick = Tr._("SYSTEM"),
			});
		});
	}

	/// <summary>
	/// Looks up the UnityUIOpportunity in the open window again on each call and stores it in
	/// Opportunity. The HUD is refreshed from OpportunitiesManager's data, not from the completed
	/// entry.
	/// </summary>
	private void OnOpportunitiyCompleted(UnityUIDataOpportunities.Entry opportunity) {
		if (UKUnitySingletonManuallyCreated<OpportunityWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<OpportunityWindowManager>.Instance.opportunityWindow != null) {
			Opportunity = UKUnitySingletonManuallyCreated<OpportunityWindowManager>.Instance.opportunityWindow.GetComponentInChildren<UnityUIOpportunity>();
			Opportunity.EntryCompleted(opportunity);
		}
		if (UKUnitySingletonManuallyCreated<OpportunitiesManager>.Instance != null) {
			OpportunitiesHUD.EntriesUpdate(UKUnitySingletonManuallyCreated<OpportunitiesManager>.Instance.GetData());
		}
	}

	/// <summary>
	/// As with completion, the window view takes the given data, while the HUD again reads
	/// OpportunitiesManager directly.
	/// </summary>
	private void OnOpportunitiesUpdate(UnityUIDataOpportunities opportunities) {
		if (UKUnitySingletonManuallyCreated<OpportunityWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<OpportunityWindowManager>.Instance.opportunityWindow != null) {
			Opportunity = UKUnitySingletonManuallyCreated<OpportunityWindowManager>.Instance.opportunityWindow.GetComponentInChildren<UnityUIOpportunity>();
			Opportunity.EntriesUpdate(opportunities);
		}
		if (UKUnitySingletonManuallyCreated<OpportunitiesManager>.Instance != null) {
			OpportunitiesHUD.EntriesUpdate(UKUnitySingletonManuallyCreated<OpportunitiesManager>.Instance.GetData());
		}
	}

	/// <summary>
	/// The world x and z coordinates serve as the two map coordinates, and the height is dropped,
	/// on both the minimap and the world map.
	/// </summary>
	private void OnMapPing(Vector3 worldPos, float duration) {
		Map.Ping(PingMarker, worldPos.x, worldPos.z, duration);
		WorldMap.Ping(PingMarker, worldPos.x, worldPos.z, duration);
	}

	private void OnMapMarkerCreate(UnityUIDataMapMarker marker) {
		Map.InstantiateStaticMarker(marker);
		WorldMap.InstantiateMarker(marker);
	}

	private void OnMapMarkerDelete(int id) {
		Map.DeleteStaticMarker(id);
		WorldMap.DeleteMarker(id);
	}

	private void OnMapMarkerUpdate(UnityUIDataMapMarker marker) {
		Map.UpdateStaticMarker(marker);
		WorldMap.UpdateMarker(marker);
	}

	/// <summary>
	/// Zerg pings pass the position converted by ToVector2 and the threat level to both maps with
	/// the same marker prefab.
	/// </summary>
	private void OnZergPing(ZergInfo zergInfo, float duration) {
		Map.ZergPing(ZergPingMarker, zergInfo.Position.ToVector2(), zergInfo.ThreatLevel, duration);
		WorldMap.ZergPing(ZergPingMarker, zergInfo.Position.ToVector2(), zergInfo.ThreatLevel, duration);
	}

	/// <summary>
	/// Public entry point that routes a message through the same path as received chat, including
	/// the chat-bubble check.
	/// </summary>
	public void SendChat(ChatMessage message) {
		OnChat(message);
	}

	/// <summary>
	/// Adds the message to the chat window and, for Say messages from a character known to
	/// characterMap, also places a bubble above that character.
	/// </summary>
	private void OnChat(ChatMessage message) {
		ChatMessageType msgType = message.Type;
		int entityId = message.EntityId;
		string text = message.Text;
		Chat.GetComponent<UnityUIChat>().AddMessage(message);

		// add chat bubble
		if (msgType == ChatMessageType.Say && entityId > 0 && characterMap.ContainsKey(entityId)) {
			// OnCharacterAppears names bubble HUDs bubble_<id>, so only characters currently
			// spawned into the UI have one. Entries that are in characterMap but invisible find
			// nothing here and get no bubble.
			Transform bubbleHud = WorldHUD.transform.Find("bubble_" + entityId);
			Transform bubbleContainer = bubbleHud != null ? bubbleHud.GetComponent<UnityUIBubbleHUD>().bubbleContainer : null;
			if (bubbleHud != null && bubbleContainer != null) { // even if chat bubble created, might return null as not every char gets ui stuff assigned, like statics
				GameObject chatBubbleObj = Instantiate(ChatBubble) as GameObject;
				// Long texts are cut to their first 80 characters. A 100-character message becomes
				// those 80 characters, a space and " [...]", and the cut happens before
				// translation with Tr.__.
				if (text.Length > 80) {
					text = string.Format("{0} {1}", text.Substring(0, 80), " [...]");
				}

				chatBubbleObj.transform.SetParent(bubbleContainer);
				UnityUIHelper.ResetTransform(chatBubbleObj.transform);
				chatBubbleObj.name = "chat_bubble_" + entityId;
				UnityUIChatBubble chatbubble = chatBubbleObj.GetComponent<UnityUIChatBubble>();
				chatbubble.bubbleHUD = bubbleHud;
				chatbubble.bubbleContainer = bubbleContainer;

				var bubbleHudScript = bubbleHud.GetComponent<UnityUIBubbleHUD>();

				UnityUIChatBubble bubble = chatBubbleObj.GetComponent<UnityUIChatBubble>();
				UnityUIHelper.SetText(bubble.BubbleText, Tr.__(text));
				
				// The bubble text takes the color of its bubble HUD, passed with a value of 0.1f,
				// and Refresh then lets the HUD handle the new child.
				UnityUIHelper.SetColor(bubble.BubbleText, bubbleHudScript.textColor, 0.1f);

				bubbleHudScript.Refresh();
			}
		}
	}

	private void OnEffectAdd(int entityId, EffectType eff) {
		entitiesWithDirtyEffects.Add(entityId);
	}

	/// <summary>
	/// Local effects arrive as a complete Effects object and are applied directly, bypassing the
	/// dirty set.
	/// </summary>
	private void OnUpdateLocalEffects(Effects eff) {
		LocalEffects.UpdateData(eff);
	}

	private void OnEffectRemove(int entityId, EffectType eff) {
		entitiesWithDirtyEffects.Add(entityId);
	}

	private void OnEffectRemoveAll(int entityId) {
		entitiesWithDirtyEffects.Add(entityId);
	}

	/// <summary>
	/// Removes the party panel objects and the party data object for an id. Ids without a party
	/// entry are ignored, so OnCharacterDisappears can call this for any character.
	/// </summary>
	private void OnPartyDespawn(int entityId) {
		if (partyMap.ContainsKey(entityId)) {
			if (log.IsDebugEnabled) {
				log.DebugFormat("OnPartyDespawn {0}", entityId);
			}

			var info = partyMap[entityId];
			info.DestroyAllOnDespawnList();
			if (info.Data != null) {
				Destroy(info.Data.gameObject);
			}
			partyMap.Remove(entityId);

		}
	}

	/// <summary>
	/// Builds a plain GameObject under PartyRoot with its own UnityUIDataCharacter and
	/// UnityUIDataEffects, separate from the world character data, and then a party HUD under
	/// PartyPanel bound to it. A second call for an id that is already present does nothing.
	/// </summary>
	private void OnPartySpawn(int entityId, BodyGameObjectContainer inGameContainer) {
		if (!partyMap.ContainsKey(entityId)) {
			if (log.IsDebugEnabled) {
				log.DebugFormat("OnPartySpawn {0}", entityId);
			}

			var go = new GameObject("entity_" + entityId);
			go.transform.SetParent(PartyRoot);

			// add to data
			var data = go.AddComponent<UnityUIDataCharacter>();
			data.InGameCharacterTransform = inGameContainer.GameObject.transform;
			UpdateDataCharacter(data, inGameContainer.BodyState, inGameContainer.MostRecentBodyData);

			// add effects
			var effects = go.AddComponent<UnityUIDataEffects>();
			// Effects start from the body's ActiveEffects and are marked dirty so the HUD picks
			// them up. Later changes come through UpdateEffects.
			effects.UpdateDataSimple(inGameContainer.BodyState.ActiveEffects);
			effects.MarkDirty();

			partyMap[entityId] = new CharacterBindingInfo() { EntityId = entityId, Data = data, InGameContainer = inGameContainer, Effects = effects };
			partyMap[entityId].DestroyOnDespawnList.Add(go);

			// create hud
			if (PartyPanel != null) {
				GameObject ho = Instantiate(PartyHUD) as GameObject;
				ho.GetComponent<UnityUIPartyStatus>().targetObject = go;
				ho.transform.SetParent(PartyPanel.transform);
				ho.name = "partyhud_" + entityId;
				partyMap[entityId].DestroyOnDespawnList.Add(ho);

				// copy effects to hud
				ho.transform.BroadcastMessage("OnSetDataEffects", effects, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Start is the local Global.Time and finish is the given game time. From these two,
	/// UpdateDataCharacter derives IsCasting, CastDuration and CastPercentage on each frame.
	/// </summary>
	private void OnCastStart(int entityId, int skillId, double untilTime) {
		foreach (UnityUIDataCharacter createdData in EnumEntityIdDatas(entityId)) {
			SkillDefinition skillDef = UKUnitySingletonManuallyCreated<Skills>.Instance.GetById(skillId);

			createdData.CastIcon = skillDef.Icon;
			createdData.CastFinishGameTime = untilTime;
			createdData.CastStartGameTime = Global.Time;
		}
	}

	/// <summary>
	/// Setting the finish to the current time makes IsCasting false at the next
	/// UpdateDataCharacter, because casting requires the time to be strictly before the finish. On
	/// interruption, the status bar is found by the statusbar_&lt;id&gt; name given in
	/// OnCharacterAppears.
	/// </summary>
	private void OnCastCancel(int entityId, bool wasInterrupted) {
		foreach (UnityUIDataCharacter createdData in EnumEntityIdDatas(entityId)) {
			createdData.CastFinishGameTime = Global.Time;
		}

		if (wasInterrupted) {
			var bar = GameObject.Find("statusbar_" + entityId);
			if (bar != null) {
				GameObject skillCharge = bar.FindChildByNameDeep("SkillCharge");
				var unityUISkillButton = skillCharge.GetComponent<UnityUISkillButton>();
				unityUISkillButton.hasSkillColor = true;
			}
		}
	}

	/// <summary>
	/// A finished cast is closed the same way as a cancelled one, by moving its finish time to now.
	/// </summary>
	private void OnCastFinish(int entityId) {
		foreach (UnityUIDataCharacter createdData in EnumEntityIdDatas(entityId)) {
			createdData.CastFinishGameTime = Global.Time;
		}
	}

	/// <summary>
	/// Gives a visible body its UI: a data object from CharacterPrefab, an optional party entry, a
	/// status bar, a bubble HUD and a minimap marker. All of these except the prefab instance
	/// itself go into DestroyOnDespawnList.
	/// </summary>
	private void OnCharacterAppears(CharacterBindingInfo info) {
		if (log.IsDebugEnabled) {
			log.DebugFormat("OnCharacterAppears {0}", info.EntityId);
		}
		info.IsSpawnedIntoUI = true;

		var go = Instantiate(CharacterPrefab) as GameObject;
		go.name = "entity_" + info.EntityId;
		go.transform.SetParent(CharactersRoot);

		// add to data
		var data = go.GetComponent<UnityUIDataCharacter>();
		info.Data = data;
		// UpdateDataCharacter has to run before the effects and the type are read, because it
		// fills data.Effects and decides data.Type.
		UpdateDataCharacter(data, info.InGameContainer.BodyState, info.InGameContainer.MostRecentBodyData);

		var effects = go.GetComponent<UnityUIDataEffects>();
		info.Effects = effects;
		effects.UpdateDataSimple(data.Effects);
		effects.MarkDirty();

		data.InGameCharacterTransform = info.InGameContainer.GameObject.transform;

		// OnPartySpawn is reached only from here. A body therefore joins the party panel only if
		// its type is Party at the moment it appears; a later change of party needs a new
		// appearance.
		if (data.Type == UnityUIDataCharacter.DataCharacterType.Party) {
			OnPartySpawn(info.EntityId, info.InGameContainer);
		}

		// Statusbar appears when player or npc is targeted.
		GameObject so = Recycler.GetObject(StatusHUD);
		var statusHud = so.GetComponent<UnityUIStatusHUD>();
		statusHud.targetObject = go;
		statusHud.DataCharacter = go.GetComponent<UnityUIDataCharacter>();
		statusHud.EffectBar.SetDataEffects(effects);
		statusHud.fixTargetObject = info.InGameContainer.GameObject;
		statusHud.SkillChargeUI.targetObject = go;
		statusHud.SkillChargeUI.DataSkill = go.GetComponent<UnityUIDataSkill>();
		so.transform.SetParent(WorldHUD.transform);
		UnityUIHelper.ResetTransform(so.transform);
		so.name = "statusbar_" + info.EntityId;
		// With the sorting flag of ClientConfig set, each world HUD canvas overrides sorting with
		// order 0. The bubble HUD and info text HUD repeat this.
		if (UKUnitySingletonManuallyCreated<ClientConfig>.Instance.UseSortingHack) {
			Canvas canvas = so.GetComponent<Canvas>();
			canvas.overrideSorting = true;
			canvas.sortingOrder = 0;
		}
		info.DestroyOnDespawnList.Add(so);

		// ChatBubbleHud
		GameObject bo = Instantiate(BubbleHUD) as GameObject;
		var bubbleHud = bo.GetComponent<UnityUIBubbleHUD>();
		bubbleHud.targetObject = go;
		bubbleHud.fixTargetObject = info.InGameContainer.GameObject;
		bo.transform.SetParent(WorldHUD.transform);
		UnityUIHelper.ResetTransform(bo.transform);
		bo.name = "bubble_" + info.EntityId;
		if (UKUnitySingletonManuallyCreated<ClientConfig>.Instance.UseSortingHack) {
			Canvas canvas = bo.GetComponent<Canvas>();
			canvas.overrideSorting = true;
			canvas.sortingOrder = 0;
		}
		info.DestroyOnDespawnList.Add(bo);

		// Map Markers
		GameObject markerObject = Map.InstantiateMarker(info.Data);
		if (markerObject != null) {
			info.DestroyOnDespawnList.Add(markerObject);
		}

		// Notify Opportunity that character has enter the gamescene/dungeon
		if (data.Type == UnityUIDataCharacter.DataCharacterType.Mob) {
			UKMessenger.Broadcast<string>("opportunity.show", "near_mob");
		} else if (data.Type != UnityUIDataCharacter.DataCharacterType.Self) {
			UKMessenger.Broadcast<string>("opportunity.show", "near_player");
		}
	}

	/// <summary>
	/// Removes the party entry first, then the listed HUD objects, then the character object, which
	/// is not in the list. Data becomes null so the update loops and EnumEntityIdDatas skip the
	/// entry while it is invisible.
	/// </summary>
	private void OnCharacterDisappears(CharacterBindingInfo info) {
		if (log.IsDebugEnabled) {
			log.DebugFormat("OnCharacterDisappears {0}", info.EntityId);
		}

		info.IsSpawnedIntoUI = false;
		OnPartyDespawn(info.EntityId);
		info.DestroyAllOnDespawnList();
		Destroy(info.Data.gameObject);
		info.Data = null;
	}

	/// <summary>
	/// Despawn removes the UI only if the entry is currently spawned into it. Unknown ids are
	/// ignored.
	/// </summary>
	private void OnCharacterDespawn(int entityId) {
		if (log.IsDebugEnabled) {
			log.DebugFormat("OnCharacterDespawn {0}", entityId);
		}

		if (characterMap.ContainsKey(entityId)) {

			var info = characterMap[entityId];
			if (info.IsSpawnedIntoUI) {
				OnCharacterDisappears(info);
			}
			characterMap.Remove(entityId);

		}
	}

	/// <summary>
	/// A repeated spawn for a known id keeps the existing entry, including its first container.
	/// UpdateCharacter runs at once so a visible body gets its UI in this frame, and the login
	/// queue message is re-evaluated now rather than at the next timer tick.
	/// </summary>
	private void OnCharacterSpawn(int entityId, BodyGameObjectContainer inGameContainer) {
		if (log.IsDebugEnabled) {
			log.DebugFormat("OnCharacterSpawn {0}", entityId);
		}

		if (!characterMap.ContainsKey(entityId)) {
			var curInfo = new CharacterBindingInfo() { EntityId = entityId, Data = null, InGameContainer = inGameContainer, FOWRenderers = inGameContainer.GameObject.GetComponent<FOWRenderers>() };
			characterMap[entityId] = curInfo;
		}

		var info = characterMap[entityId];
		UpdateCharacter(info);
		UpdateLoginQueueMessage();
	}

	/// <summary>
	/// The entry leaves the map before its objects are destroyed, so later info text updates for
	/// this id are ignored.
	/// </summary>
	private void OnStaticDespawn(int entityId) {
		// kill info text, udpate time
		if (infoTextMap.ContainsKey(entityId)) {
			var info = infoTextMap[entityId];
			infoTextMap.Remove(entityId);
			info.DestroyAllOnDespawnList();
			Destroy(info.Data.gameObject);
		}
	}

	/// <summary>
	/// A first spawn builds a data object under InfoTextRoot and a UnityUIInfoHUD under WorldHUD
	/// that follows the static's GameObject. A repeated spawn only refreshes the text fields.
	/// </summary>
	private void OnStaticSpawn(int entityId, Static staticEntity, GameObject go) {
		if (!infoTextMap.ContainsKey(entityId)) {
			var innerGo = new GameObject("infotext_" + entityId);
			innerGo.transform.SetParent(InfoTextRoot.transform);

			// add to data
			var data = innerGo.AddComponent<UnityUIDataInfoText>();
			data.Text = Tr._(staticEntity.InfoText);
			data.InGameTransform = go.transform;
			data.Template = staticEntity.InfoTextTemplate;
			data.KeyValueMap = staticEntity.InfoTextKeyValueMap;
			// FrameLastChange records the frame of the latest change; OnUpdateInfoText sets it
			// again.
			data.FrameLastChange = Time.frameCount;

			infoTextMap[entityId] = new InfoTextBindingInfo() { EntityId = entityId, Data = data };

			var subgo = new GameObject();
			subgo.AddComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
			var textInfoHud = subgo.AddComponent<UnityUIInfoHUD>();
			textInfoHud.DataObject = data;
			textInfoHud.FixTargetObject = go;
			textInfoHud.Recycler = Recycler;
			// The info HUD sits 3 units above the static's position in world space.
			textInfoHud.WorldOffset = new Vector3(0, 3, 0);

			subgo.transform.SetParent(WorldHUD.transform);
			subgo.name = "infotext_" + entityId;
			if (UKUnitySingletonManuallyCreated<ClientConfig>.Instance.UseSortingHack) {
				Canvas canvas = subgo.GetComponent<Canvas>();
				canvas.overrideSorting = true;
				canvas.sortingOrder = 0;
			}
			infoTextMap[entityId].DestroyOnDespawnList.Add(subgo);
		} else {
			OnUpdateInfoText(entityId, staticEntity.InfoText, staticEntity.InfoTextTemplate, staticEntity.InfoTextKeyValueMap);
		}
	}

	/// <summary>
	/// Text is translated with Tr._, while the template and key-value map are stored as given. Ids
	/// without a binding are ignored.
	/// </summary>
	private void OnUpdateInfoText(int entityId, string text, string uiTemplate, Dictionary<string, Value> keyValueMap) {
		if (infoTextMap.ContainsKey(entityId)) {
			var info = infoTextMap[entityId];
			if (info != null && info.Data != null) {
				info.Data.Text = Tr._(text);
				info.Data.Template = uiTemplate;
				info.Data.KeyValueMap = keyValueMap;
				info.Data.FrameLastChange = Time.frameCount;
			}
		}
	}


	/// <summary>
	/// UpdateGlobal runs first so that the time and input flags used by the skill, character and
	/// lock steps are current for this frame. UpdateEffects runs after UpdateCharacters, so
	/// entities that disappeared this frame are already without Data.
	/// </summary>
	void Update() {
		UpdateGlobal();
		UpdateLocalPlayer();
		UpdateSkillSlots();
		UpdateCharacters();
		UpdateParty();
		UpdateEffects();
		UpdateUILock();
		UpdateOverWeight();
		UpdateRespawnMessage();
		UpdateStashLocations();
	}

	/// <summary>
	/// Mirrors the local body's private stash locations as blinking markers that stay visible over
	/// the map fog. The markers are rebuilt only when the count changes, so at an unchanged count
	/// the existing markers stay as they are.
	/// </summary>
	private void UpdateStashLocations() {
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null || UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null) { return; }

		Body body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
		int newAmount = body != null && body.Private != null && body.Private.PrivateStashLocations != null ? body.Private.PrivateStashLocations.Count : 0;
		int oldAmount = stashLocationMarkers.Count;

		// content of marker list might have changed, reset if amount grew or shrunk
		if (newAmount != oldAmount) {
			// cleanup previous markers
			if (oldAmount > 0) {
				foreach (var marker in stashLocationMarkers) {
					OnMapMarkerDelete(marker.Id);
				}
				stashLocationMarkers.Clear();
			}

			// create new markers
			if (newAmount > 0) {
				foreach (var locationPos in body.Private.PrivateStashLocations) {
					// Ids count up from 20000 in list order: with three stash locations the
					// markers get 20000, 20001 and 20002, and a rebuild reuses the same ids after
					// deleting the old ones.
					int id = 20000 + stashLocationMarkers.Count;

					var marker = new UnityUIDataMapMarker() {
						Id = id,
						Image = SpriteStashLocation,
						Position = locationPos.ToVector2(),
						IsVisibileOverMapFog = true,
						IsBlinking = true,
						Layer = 1,
					};
					OnMapMarkerCreate(marker);

					stashLocationMarkers.Add(marker);
				}
			}
		}
	}

	/// <summary>
	/// Called every UpdateSelectedCharacterTimeout.
	/// </summary>
	private void UpdateSelectedCharacter() {
		// The selection is cleared first, so any early return leaves no selected character. The
		// body nearest to RaycastToEntity's position is chosen, the local player is excluded, and
		// Data may still be null if that body is not spawned into the UI.
		Global.SelectedCharacter = null;
		if (UKUnitySingletonManuallyCreated<BodyManager>.Instance == null) {
			return;
		}
		if (UKUnitySingletonManuallyCreated<RaycastToEntity>.Instance == null) {
			return;
		}
		if (LocalPlayer == null) {
			return;
		}

		BodyGameObjectContainer bodyContainer = UKUnitySingletonManuallyCreated<BodyManager>.Instance.FindNearestByPosition(UKUnitySingletonManuallyCreated<RaycastToEntity>.Instance.transform.position);
		if (bodyContainer != null && bodyContainer.MostRecentBodyData.Id != LocalPlayer.Id) {
			int selectedId = bodyContainer.MostRecentBodyData.Id;

			// only display entities, not player
			if (characterMap.ContainsKey(selectedId)) {
				Global.SelectedCharacter = characterMap[selectedId].Data;
			}
		}
	}

	/// <summary>
	/// Rebuilds effects for the dirty ids in each place they appear: the world character, the party
	/// entry and, for the local player's id, LocalPlayer. The source is the current BodyState, not
	/// the events. Ids found in none of these are dropped.
	/// </summary>
	private void UpdateEffects() {
		if (entitiesWithDirtyEffects.Count > 0) {
			foreach (int entityId in entitiesWithDirtyEffects) {
				if (characterMap.ContainsKey(entityId)) {
					CharacterBindingInfo info = characterMap[entityId];
					if (info.Data != null) {
						info.Data.Effects.Clear();
						info.Data.Effects.AddRange(info.InGameContainer.BodyState.ActiveEffects);
					}
					if (info.Effects != null) {
						info.Effects.UpdateDataSimple(info.InGameContainer.BodyState.ActiveEffects);
						info.Effects.MarkDirty();
					}
				}
				if (partyMap.ContainsKey(entityId)) {
					CharacterBindingInfo info = partyMap[entityId];
					if (info.Data != null) {
						info.Data.Effects.Clear();
						info.Data.Effects.AddRange(info.InGameContainer.BodyState.ActiveEffects);
					}
					if (info.Effects != null) {
						info.Effects.UpdateDataSimple(info.InGameContainer.BodyState.ActiveEffects);
						info.Effects.MarkDirty();
					}
				}
				if (LocalPlayer != null && LocalPlayer.Id == entityId) {
					if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null && UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBodyState() != null) {
						BodyState bodyState = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBodyState();

						LocalPlayer.Effects.Clear();
						LocalPlayer.Effects.AddRange(bodyState.ActiveEffects);
					}
				}

			}
		}
		// Clearing after the loop means an effect event for a body that is not tracked yet is not
		// retried later.
		entitiesWithDirtyEffects.Clear();
	}

	/// <summary>
	/// Runs the visibility check and the data refresh for all tracked bodies, visible or not.
	/// </summary>
	private void UpdateCharacters() {
		foreach (KeyValuePair<int, CharacterBindingInfo> entry in characterMap) {
			UpdateCharacter(entry.Value);
		}
			
	}
	/// <summary>
	/// Party data objects are refreshed separately because they are distinct from the world
	/// character data of the same body.
	/// </summary>
	private void UpdateParty() {
		foreach (KeyValuePair<int, CharacterBindingInfo> entry in partyMap) {
			CharacterBindingInfo info = entry.Value;
			UnityUIDataCharacter data = info.Data;
			var container = info.InGameContainer;
			if (data != null) {
				UpdateDataCharacter(data, container.BodyState, container.MostRecentBodyData);
			}
		}		
	}
	/// <summary>
	/// Appears or disappears only on a change of visibility, then refreshes Data if the entry has
	/// one. An invisible entry keeps its binding but has no Data to refresh.
	/// </summary>
	private void UpdateCharacter(CharacterBindingInfo info) {
		bool isVisible = IsCharacterVisible(info);
		if (!isVisible && info.IsSpawnedIntoUI) {
			OnCharacterDisappears(info);
		} else if (isVisible && !info.IsSpawnedIntoUI) {
			OnCharacterAppears(info);
		}

		UnityUIDataCharacter data = info.Data;
		var container = info.InGameContainer;
		if (data != null) {
			UpdateDataCharacter(data, container.BodyState, container.MostRecentBodyData);
		}
	}

	/// <summary>
	/// The local body is hidden while the local HUD toggle is on or while it is a spectator. Any
	/// other body is visible if it has no FOWRenderers component, or if that component reports it
	/// visible with renderers.
	/// </summary>
	private bool IsCharacterVisible(CharacterBindingInfo info) {
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null && UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() != null) {
			Body me = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
			if (me.Id == info.EntityId) {
				// never show me like other people
				if (IsLocalControlledHudHidden) {
					return false;
				}

				// spectators are invisible
				if (me.IsSpectator) {
					return false;
				}
			}
		}

		return info.FOWRenderers == null || info.FOWRenderers.isVisibleAndHasRenderers;
	}

	/// <summary>
	/// Game time is stored both as a float and as a double. Cast start times take the float, while
	/// the skill and cast percentages compare against TimeDouble.
	/// </summary>
	private void UpdateGlobal() {
		if (UKUnitySingletonManuallyCreated<Game>.Instance == null) {
			return;
		}

		Global.Time = (float) UKUnitySingletonManuallyCreated<Game>.Instance.GameTimeLocalExtrapolated;
		Global.TimeDouble = UKUnitySingletonManuallyCreated<Game>.Instance.GameTimeLocalExtrapolated;

		if (UKUnitySingletonManuallyCreated<InputMode>.Instance != null) {
			Global.IsChatActive = UKUnitySingletonManuallyCreated<InputMode>.Instance.IsChatEnabled;
			Global.IsConsoleActive = UKUnitySingletonManuallyCreated<InputMode>.Instance.IsConsoleEnabled;
			Global.IsFeedbackActive = UKUnitySingletonManuallyCreated<InputMode>.Instance.IsFeedbackEnabled;
			Global.IsUiModeActive = UKUnitySingletonManuallyCreated<InputMode>.Instance.IsUiEnabled;
		}
	}

	/// <summary>
	/// Each slot is rewritten by its index, so a belt shorter than SkillSlots shows the surplus
	/// slots as empty or locked.
	/// </summary>
	private void UpdateSkillSlots() {
		for (int i = 0; i < SkillSlots.Count; i++) {
			UpdateSkillSlot(i, SkillSlots[i]);
		}
	}

	/// <summary>
	/// Returns the local main body's known level for the skill and 0 when the manager, the body or
	/// the belt is missing. Through GetValueOrDefault, an unknown skill also yields 0.
	/// </summary>
	public int TryToGetLocalSkillPointsSpent(SkillDefinition skillDef) {
		// safety checks
		if (UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance == null) {
			return 0;
		}
		
		Body body = UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance.GetMainControlledLastReceivedBody();
		if (body == null) {
			return 0;
		}

		if (body.SkillBelt == null) {
			return 0;
		}

		return body.SkillBelt.GetKnownSkillLevel(skillDef.Id).GetValueOrDefault();
	}

	/// <summary>
	/// Fills one slot view from the belt and the game time. IsAvailable is left as the
	/// ui.skillslot.mark_available message set it, and the cooldown display is corrected with it.
	/// </summary>
	private void UpdateSkillSlot(int nr, UnityUIDataSkill unityUIDataSkill){
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null || UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null) { return;}
		if (UKUnitySingletonManuallyCreated<Skills>.Instance == null) { return; }

		Body body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
		if (body.SkillBelt == null || body.SkillBelt.Skills == null) { return; }

		List<SkillCastStatus> skills = body.SkillBelt.Skills;
		int maxActiveSlots = body.SkillBelt.MaxActiveSkillSlots;

		// Missing or empty slots below MaxActiveSkillSlots show SpriteNoSkill, the rest
		// SpriteLocked. With 4 active slots, an empty slot 2 shows no skill and slot 5 shows
		// locked.
		if (nr < 0 || nr >= skills.Count || skills[nr].IsEmpty) { // empty slot
			unityUIDataSkill.Icon = nr < maxActiveSlots ? SpriteNoSkill : SpriteLocked;
			unityUIDataSkill.Id = 0;
			unityUIDataSkill.Nr = nr;
			unityUIDataSkill.Name = "";
			unityUIDataSkill.Description = "";
			unityUIDataSkill.IsAvailable = false;
			unityUIDataSkill.IsInAimingMode = false;
			unityUIDataSkill.IsToggled = false;
			unityUIDataSkill.SkillPointsSpent = 0;
		} else { // valid slot
			SkillCastStatus skillCastStatus = skills[nr];
			SkillDefinition skillDef = UKUnitySingletonManuallyCreated<Skills>.Instance.GetById(skillCastStatus.Id);

			unityUIDataSkill.Icon = skillDef.Icon;
			unityUIDataSkill.Id = skillCastStatus.Id;
			unityUIDataSkill.Nr = nr;
			unityUIDataSkill.Name = skillDef.Name;
			unityUIDataSkill.SkillPointsSpent = TryToGetLocalSkillPointsSpent(skillDef);
			unityUIDataSkill.Description = skillDef.DescriptionWithReplacements(unityUIDataSkill.SkillPointsSpent, UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.Balancing.MaxSkillPointsPerSkill);

			double time = Global.TimeDouble;
			// Casting counts only strictly inside the cast window; at exactly the start or the
			// until time it is false.
			unityUIDataSkill.IsCasting = skillCastStatus.CastStartGameTime < time && time < skillCastStatus.CastUntilGameTime;
			unityUIDataSkill.CastTimePercentage = UKMathHelper.MapIntoRange(time, skillCastStatus.CastStartGameTime, skillCastStatus.CastUntilGameTime, 0, 1);
			unityUIDataSkill.CastDuration = (float) (skillCastStatus.CastUntilGameTime - skillCastStatus.CastStartGameTime);

			var cooldownDuration = (float) (skillCastStatus.CooldownUntilGameTime - skillCastStatus.CooldownStartGameTime);
			// Cooldowns no longer than CooldownShowThreshold get 0. A 0.2 second cooldown with the
			// default 0.25 shows no bar, while a 2 second one is mapped from its start and until
			// times.
			unityUIDataSkill.CooldownPercentage = cooldownDuration > CooldownShowThreshold ? UKMathHelper.MapIntoRange(time, skillCastStatus.CooldownStartGameTime, skillCastStatus.CooldownUntilGameTime, 0, 1) : 0;
			// A full bar on an unavailable skill is reset to 0, and an available skill with an
			// empty bar shows 1. So the 0.2 second cooldown above shows 1 whenever the skill is
			// marked available.
			if (!unityUIDataSkill.IsAvailable && unityUIDataSkill.CooldownPercentage == 1) {
				unityUIDataSkill.CooldownPercentage = 0;
			} else if (unityUIDataSkill.IsAvailable && unityUIDataSkill.CooldownPercentage == 0) {
				unityUIDataSkill.CooldownPercentage = 1;
			}
			// Remaining cooldown never goes negative: with an until time of 12 and a current time
			// of 13 it shows 0.
			unityUIDataSkill.CooldownTime = Mathf.Max(0, (float)(skillCastStatus.CooldownUntilGameTime - time));
		}
	}

	/// <summary>
	/// Copies one body's state into a data object: stats, clan, type, cast progress, experience and
	/// alliance. It is the shared refresh for the local player, world characters and party entries.
	/// </summary>
	private void UpdateDataCharacter(UnityUIDataCharacter data, BodyState bodyState, Body body) {
		data.Effects.Clear();
		data.Effects.AddRange(bodyState.ActiveEffects);

		data.Health = body.Health.Value;
		data.HealthMax = body.Health.Max;
		data.HealthReg = body.HealthReg;
		data.IsKo = body.IsDead;
		data.Id = body.Id;
		data.Name = Tr.__(body.Name);
		data.Position = new Vector2(body.Position.X, body.Position.Y);

		data.Det = body.DeterminationCurrent.Value;
		data.DetMin = body.DeterminationCurrent.Min;
		data.DetMax = body.DeterminationCurrent.Max;
		data.DetInCharacterView = body.Determination;
		data.IsDeterminationImmunityActive = body.IsCCImmunityActive;
		data.IsSpectator = body.IsSpectator;
		data.SecondsUntilDeterminationImmunityEnds = body.SecondsUntilDeterminationImmunityEnds;
		// The share of immunity left is seconds left over the full duration, so 3 of 6 gives 0.5.
		// A zero duration gives 0 instead of a division by zero.
		data.DeterminationImmunityPercentage = body.DeterminationImmunityDuration > 0 ? body.SecondsUntilDeterminationImmunityEnds / body.DeterminationImmunityDuration : 0;

		data.DetReg = 0;
		data.Energy = body.Energy.Value;
		data.EnergyMax = body.Energy.Max;
		data.EnergyReg = body.EnergyReg;
		// The rates are divided after they are assigned: a HealthReg of 10 shows as 2, and an
		// EnergyReg of 50 shows as 2.
		data.HealthReg /= 5;
		data.EnergyReg /= 25;

		data.WeightCurrent = body.WeightCurrent;
		data.WeightMax = body.WeightMax;

		data.IsFriendly = body.IsFriendly;
		data.Rank = body.Rank;
		data.IsLookingForClan = body.IsLookingForClan;
		data.RespawnPointInfo = body.RespawnPointInfo;

		data.InGameCharacterTransform = bodyState.transform;

		data.HasLimitedLives = body.HasLimitedLives;
		data.LivesLeft = body.LivesLeft;
		data.LivesMax = body.LivesMax;

		// isData is set only when the clan lookup succeeds. The Clan type below depends on it, so
		// an unresolved clan never counts as the local player's clan.
		var isData = false;        // Look whether we have information about this clan
		if (body.ClanId > 0 && UKUnitySingletonManuallyCreated<DataServiceClans>.Instance != null) {
			ClanInfo clanInfo = UKUnitySingletonManuallyCreated<DataServiceClans>.Instance.GetClan(body.ClanId);

			if (clanInfo != null) {
				data.ClanName = Tr.__(clanInfo.Name);
				data.ClanId = body.ClanId;
				isData = true;
			} else {
				// An unresolved clan shows its id as text but keeps ClanId at 0, so clan 42
				// without info shows "42".
				data.ClanName = body.ClanId.ToString();
				data.ClanId = 0;
			}
		} else {
			data.ClanName = "";
			data.ClanId = 0;
			if (data.IsLookingForClan) {
				data.ClanName = Tr.__("HUD.LOOKING_FOR_CLAN");
			}
		}
		
		// The type is decided by priority: Self, then Party, then Clan when the clan is known and
		// matches the local one, and otherwise Mob for NPCs or Other.
		if (LocalPlayer != null && LocalPlayer.Id == data.Id) {
			data.Type = UnityUIDataCharacter.DataCharacterType.Self;
		} else if (LocalPlayer != null && body.IsInSameParty) {
			data.Type = UnityUIDataCharacter.DataCharacterType.Party;
		} else if (LocalPlayer != null && isData && data.ClanId == LocalPlayer.ClanId) {
			data.Type = UnityUIDataCharacter.DataCharacterType.Clan;
		} else {
			if (body.IsNpc) {
				data.Type = UnityUIDataCharacter.DataCharacterType.Mob;
			} else {
				data.Type = UnityUIDataCharacter.DataCharacterType.Other;
			}
		}

		// The cast fields come from the times written by the cast events, so the values are
		// recomputed from the current time on each refresh.
		data.IsCasting = data.CastStartGameTime < Global.TimeDouble && Global.TimeDouble < data.CastFinishGameTime;
		data.CastDuration = (float) (data.CastFinishGameTime - data.CastStartGameTime);
		data.CastPercentage = (float) UKMathHelper.MapIntoRange(Global.TimeDouble, data.CastStartGameTime, data.CastFinishGameTime, 0, 1);
		if (body.Progress != null) {
			CharacterProgress prog = body.Progress;
			data.XPActivities = prog.XpActivities.Value;
			data.XPActivitiesMax = prog.XpActivities.Max;
			data.XpActivitiesMultiplier = prog.XpActivitiesMultiplier;
			data.XPConsumableMultiplier = prog.XpConsumableMultiplier;
			data.XpAcitivitiesRemainingRested = prog.XpAcitivitiesRemainingRested;
			data.XpConsumableRemainingRested = prog.XpConsumableRemainingRested;
			data.XPConsumable = prog.XpConsumable.Value;
			data.XPConsumableMax = prog.XpConsumable.Max;

			// Experience values are shifted to start at the current level. With a level start of
			// 1000, a current value of 1250 and a next level at 2000, the bar shows 250 of 1000.
			data.XPCap = prog.XpCap - prog.XpCurrentLevelStart;
			data.XPCurrent = prog.XpCurrent - prog.XpCurrentLevelStart;
			data.XPMin = 0;
			data.XPMax = prog.XpNextLevel - prog.XpCurrentLevelStart;
			data.Level = prog.Level;
		}
		data.IsCalled = (UKUnitySingletonManuallyCreated<DataServiceClientCalling>.Instance != null) && UKUnitySingletonManuallyCreated<DataServiceClientCalling>.Instance.IsCalled(body.Id);
		data.IsNpc = body.IsNpc;
		data.IsInSameParty = body.IsInSameParty;
		data.IncomingEntityIdLinks = body.IncomingEntityIdLinks;
		data.OutgoingEntityIdLinks = body.OutgoingEntityIdLinks;
		data.IncomingEntityIdLinkAssets = body.IncomingEntityIdLinkAssets;
		data.OutgoingEntityIdLinkAssets = body.OutgoingEntityIdLinkAssets;

		data.ThirstStartGameTime = body.ThirstStartGameTime;
		data.ThirstUntilGameTime = body.ThirstUntilGameTime;

		data.Pet = body.Pet;

		// CLAN ENEMY / FRIEND STATUS
		if (bodyState.IsClanEnemy) {
			data.Alliance = UnityUIDataCharacter.DataCharacterAlliance.Enemy;
		} else if (bodyState.IsClanFriend) {
			data.Alliance = UnityUIDataCharacter.DataCharacterAlliance.Friend;
		} else {
			data.Alliance = UnityUIDataCharacter.DataCharacterAlliance.None;
		}
	}

	/// <summary>
	/// The local player's view is refreshed from LocalControlled on each frame, separately from any
	/// world character entry for the same body.
	/// </summary>
	private void UpdateLocalPlayer() {
		if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null || UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null) { return;}
		Body body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
		BodyState bodyState = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBodyState();
		
		UpdateDataCharacter(LocalPlayer, bodyState, body);
	}

	/// <summary>
	/// Acts only on a change of UI mode. Turning it on shows the lock screen and blur, hides the
	/// world HUD and lets the drop area catch raycasts; turning it off reverses this and closes the
	/// input and text popups.
	/// </summary>
	private void UpdateUILock() {
		if (uiLockMode != Global.IsUiModeActive) {
			if (Global.IsUiModeActive) {				// enable ui
				LockScreen.SetActive(true);
				UKUnitySingletonManuallyCreated<BlurCamera>.Instance.Show();
				WorldHUD.SetActive(false);
				DropArea.blocksRaycasts = true;
			} else {									// disable ui
				LockScreen.SetActive(false);
				if (UKUnitySingletonManuallyCreated<BlurCamera>.Instance != null) {
					UKUnitySingletonManuallyCreated<BlurCamera>.Instance.Hide();
				}
				WorldHUD.SetActive(true);
				if (UKUnitySingletonManuallyCreated<UnityUIPopupInput>.Instance != null) {
					UKUnitySingletonManuallyCreated<UnityUIPopupInput>.Instance.Close();
				}
				if (UKUnitySingletonManuallyCreated<UnityUIPopupText>.Instance != null) {
					UKUnitySingletonManuallyCreated<UnityUIPopupText>.Instance.Close();
				}
				DropArea.blocksRaycasts = false;
			}
			// Tooltip, drag icon and context menu are hidden on both transitions, so nothing from
			// the previous mode stays on screen.
			if (PointerArea != null) {
				PointerArea.GetComponent<UnityUITooltipArea>().Tooltip.Hide();
				PointerArea.GetComponent<UnityUIDragArea>().HideIcon();
				PointerArea.GetComponent<UnityUIContextMenuManager>().Hide();
			}

			uiLockMode = Global.IsUiModeActive; // update uilock state
		}
	}

	/// <summary>
	/// Being out of lives overrides the respawn message: a dead body without lives shows only
	/// OutOfLivesMessage. A missing or destroyed manager or body state hides both messages, because
	/// of Unity's object-to-bool check.
	/// </summary>
	private void UpdateRespawnMessage() {
		bool isDead = false;
		bool isOutOfLives = false;
		LocalControlledManager lcm = UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance;
		if (lcm) {
			BodyState body = lcm.GetMainControlledBodyState();
			if (body) {
				isDead = body.IsDead;
				isOutOfLives = body.IsOutOfLives;
			}
		}
		RespawnMessage.SetActive(!isOutOfLives && isDead);
		OutOfLivesMessage.SetActive(isOutOfLives);
	}


	/// <summary>
	/// The warning shows only when the weight exceeds a positive maximum, so a weight of 5 with a
	/// maximum of 0 shows nothing.
	/// </summary>
	public void UpdateOverWeight() {
		if (LocalPlayer.WeightCurrent > LocalPlayer.WeightMax && LocalPlayer.WeightMax > 0) {
			OverWeight.SetActive(true);
		} else {
			OverWeight.SetActive(false);
		}
	}

	/// <summary>
	/// GameObject.Find only sees active objects, and it returns null when no active "UI Root"
	/// exists, which makes this call throw.
	/// </summary>
	public void CloseOldGUI() {
		GameObject.Find("UI Root").SetActive(false);
	}

	/// <summary>
	/// Sets a player as invited to a clan
	/// </summary>
	private void OnClanInvite(int clanId, string clanName) {
		ClanInvite.SetInvite(clanId, clanName);
	}

	/// <summary>
	/// Sets a player as invited to a party
	/// </summary>
	private void OnPartyInvite(int partyId, string inviterName) {
		PartyInvite.SetInvite(partyId, inviterName);
	}

	/// <summary>
	/// Yields up to three data objects for one entity, in the order local player, world character
	/// and party entry. Entries without Data are skipped, so cast updates reach only the views that
	/// exist.
	/// </summary>
	public IEnumerable<UnityUIDataCharacter> EnumEntityIdDatas(int entityId) {
		// get data
		if (LocalPlayer != null && LocalPlayer.Id == entityId) {
			yield return LocalPlayer;
		}
		if (characterMap.ContainsKey(entityId)) {
			UnityUIDataCharacter characterData = characterMap[entityId].Data;
			if (characterData != null) {
				yield return characterData;
			}
		}
		if (partyMap.ContainsKey(entityId)) {
			UnityUIDataCharacter partyData = partyMap[entityId].Data;
			if (partyData != null) {
				yield return partyData;
			}
		}
	}

	/// <summary>
	/// The window state queries return false when the owning manager singleton does not exist and
	/// otherwise report that manager's open flag or check.
	/// </summary>
	public bool IsExitMenuOpen() {
		return UKUnitySingletonManuallyCreated<ExitMenuWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<ExitMenuWindowManager>.Instance.IsExitMenuOpen;
	}
	
	public bool IsInventoryOpen() {
		return UKUnitySingletonManuallyCreated<UnityUILocalPlayersWindows>.Instance != null && UKUnitySingletonManuallyCreated<UnityUILocalPlayersWindows>.Instance.IsInventoryOpen;
	}
	
	public bool IsCharacterOpen() {
		return UKUnitySingletonManuallyCreated<StatsWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<StatsWindowManager>.Instance.IsLocalCharacterOpen;
	}
	
	public bool IsPartyOpen() {
		return UKUnitySingletonManuallyCreated<GeneralWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<GeneralWindowManager>.Instance.IsOpen("party");
	}

	public bool IsSkillsOpen() {
		return UKUnitySingletonManuallyCreated<SkillsWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<SkillsWindowManager>.Instance.IsSkillsOpen;
	}
	
	public bool IsRespectOpen() {
		return UKUnitySingletonManuallyCreated<RespectWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<RespectWindowManager>.Instance.IsRespectOpen;
	}
	
	public bool IsJudgementOpen() {
		return UKUnitySingletonManuallyCreated<InputMode>.Instance != null && UKUnitySingletonManuallyCreated<InputMode>.Instance.ConditionJudgementOpen();
	}

	public bool IsClanOpen() {
		return UKUnitySingletonManuallyCreated<ClanWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<ClanWindowManager>.Instance.IsClanOpen;
	}

	public bool IsOpportunityOpen() {
		return UKUnitySingletonManuallyCreated<OpportunityWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<OpportunityWindowManager>.Instance.IsOpportunityOpen;
	}
	
	public bool IsWorldmapOpen() {
		return UKUnitySingletonManuallyCreated<UnityUIWorldMap>.Instance != null && UKUnitySingletonManuallyCreated<UnityUIWorldMap>.Instance.IsOpen();
	}
	
	public bool IsStatisticsOpen() {
		return UKUnitySingletonManuallyCreated<StatisticsWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<StatisticsWindowManager>.Instance.IsStatisticsOpen;
	}
	
	public bool IsAudioOpen() {
		return UKUnitySingletonManuallyCreated<AudioWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<AudioWindowManager>.Instance.IsAudioOpen;
	}

	public bool IsEventScheduleOpen() {
		return UKUnitySingletonManuallyCreated<EventScheduleManager>.Instance != null && UKUnitySingletonManuallyCreated<EventScheduleManager>.Instance.IsEventScheduleOpen;
	}

	public bool IsControlsOpen() {
		return UKUnitySingletonManuallyCreated<ControlsWindowManager>.Instance != null && UKUnitySingletonManuallyCreated<ControlsWindowManager>.Instance.IsControlsOpen;
	}
}
