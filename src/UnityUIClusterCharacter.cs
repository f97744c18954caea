/*
 * One character slot in the cluster character list. It shows a character, an empty slot for
 * creating one, or a buy offer. The owning table fills it through SetCharacter, SetCreate or
 * SetBuy. The buttons call Join, Create, Delete or OnNotificationChanged, which combine the stored
 * character id with the table's ClusterId. The static Join records the ids in the session and in
 * the feedback data, then loads the cluster's servers twice, with false and with true. It then
 * connects to the character's bound server or to a tutorial server, or falls back to the server
 * list.
 */
using System.Linq;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

using TalGame.Common.Api;

public class UnityUIClusterCharacter : MonoBehaviour {
    public TMPro.TextMeshProUGUI TextName;
    public TMPro.TextMeshProUGUI TextServer;

    public GameObject PanelCharacter;
    public GameObject PanelCharacterNotification;
    public GameObject PanelEmpty;
    public GameObject PanelBuy;

	public Toggle Notification;
    public Button ButtonPlay;
    public Button ButtonQueue;

    private ApiCluster api;
    private UnityUIClusterCharactersTable table;
    private string characterId;
    private string currentServerId;
    private bool requiresTutorial;
    private int currentQueue;

    void Start()
    {
        // The API client must exist before any button handler runs, since Delete and
        // OnNotificationChanged use it.
        api = new ApiCluster(UKUnitySingletonManuallyCreated<ClientConfig>.Instance.UrlApiCluster, null);
        OnRestart();
    }

    void OnRestart() {
        table = null;
        // The table is resolved through dependency injection rather than set in the inspector.
        UKDIResolve.TryToFill(this, ref table);
    }

    public void Join()
    {
        // Uses the fields set by SetCharacter, so it needs SetCharacter to have run for this slot.
        Join(characterId, table.ClusterId, currentServerId, requiresTutorial);
    }

    public static void Join(string characterId, string clusterId, string currentServerId, bool requiresTutorial)
    {
        PostFeedback.SetAdditionalValue("last cluster character id", characterId);
        PostFeedback.SetAdditionalValue("last cluster id", clusterId);

        // The ids are stored in the session before the servers load, so they are set even if the
        // lookups fail.
        UKUnitySingletonManuallyCreated<NewSession>.Instance.ClusterCharacterId = characterId;
        UKUnitySingletonManuallyCreated<NewSession>.Instance.ClusterId = clusterId;
	    var orderByLoad = false;

		// The list from the false call feeds the tutorial choice. The nested true call's list is
		// searched for the bound server.
		UKUnitySingletonManuallyCreated<DataServiceServers>.Instance.GetServersByCluster(clusterId, false, orderByLoad)
			.Done((serversWithoutDead) => {
				UKUnitySingletonManuallyCreated<DataServiceServers>.Instance.GetServersByCluster(clusterId, true, orderByLoad)
					.Done((serversWithDead) => {
						if (!string.IsNullOrEmpty(currentServerId))
						{
							// Only an exact AppId match connects. Anything else shows the offline
							// message, even when the cluster has other servers.
							var server = serversWithDead.FirstOrDefault(it => it.AppId == currentServerId);
							if (server.AppId == currentServerId)
							{
								UKUnitySingletonManuallyCreated<NewSession>.Instance.Connect(server.Address, server.AppId);
							}
							else
							{
								UKMessenger.Broadcast("popup.show", Tr._("Your character is bound to a server that is currently offline. Please try again later or contact our support (Key F3). Sorry."));
							}
						}
						else if (requiresTutorial)
						{
							// Tutorial servers are picked in tiers: random among good pings, else
							// among OK pings, else among all. With GoodPingMs 50, OkPingMs 100 and
							// pings of 80 and 120, there is no good server, so the 80 ms server is
							// picked.
							if (serversWithoutDead.Any(it => it.Group == UKUnitySingletonManuallyCreated<ClientConfig>.Instance.TutorialServerGroup))
							{
								var tutorialSrvs = serversWithoutDead.Where(it => it.Group == UKUnitySingletonManuallyCreated<ClientConfig>.Instance.TutorialServerGroup);
								var tutorialSrvsGood = tutorialSrvs.Where(it => it.Ping <= UKUnitySingletonManuallyCreated<ClientConfig>.Instance.GoodPingMs);
								var tutorialSrvsOk = tutorialSrvs.Where(it => it.Ping <= UKUnitySingletonManuallyCreated<ClientConfig>.Instance.OkPingMs);
								DataServiceServers.Entry server = new DataServiceServers.Entry();
								if (tutorialSrvsGood.Count() > 0)
								{
									server = UKRandomHelper.PickRandom(tutorialSrvsGood);
								}
								else if (tutorialSrvsOk.Count() > 0)
								{
									server = UKRandomHelper.PickRandom(tutorialSrvsOk);
								}
								else
								{
									server = UKRandomHelper.PickRandom(tutorialSrvs);
								}
								UKUnitySingletonManuallyCreated<NewSession>.Instance.Connect(server.Address, server.AppId);
							}
							else
							{
								// No tutorial server in the list, so the player chooses from the
								// server list.
								OutOfGameMenu.Instance.fsm.NotifyTrigger(FSMOutOfGameMenu.Trigger.SHOW_SERVERLIST);
							}
						}
						else
						{
							// A character with no bound server and no tutorial requirement also
							// goes to the server list.
							OutOfGameMenu.Instance.fsm.NotifyTrigger(FSMOutOfGameMenu.Trigger.SHOW_SERVERLIST);
						}
					})
					.Fail(() => {
						// The failures at either level are only logged; the player gets no
						// message.
						Debug.LogErrorFormat("failed to join char id {0} in cluster id {1} server id {2}", characterId, clusterId, currentServerId);
					});
			})
			.Fail(() => {
				Debug.LogErrorFormat("failed to join char id {0} in cluster id {1} server id {2}", characterId, clusterId, currentServerId);
			});
    }

    public void Create() {
        // The cluster must be set in the session before character creation is shown.
        UKUnitySingletonManuallyCreated<NewSession>.Instance.ClusterId = table.ClusterId;
        OutOfGameMenu.Instance.fsm.NotifyTrigger(FSMOutOfGameMenu.Trigger.SHOW_CHARCREATION);
    }

    public void Delete() {
        UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.Open(
            "delete_character",
            Tr._("INGAME_UI.DELETE_CHARACTER"),
            Tr._("INGAME_UI.DELETE_CHARACTER_QUESTION"),
            Tr._("INGAME_UI.YES"),
            Tr._("INGAME_UI.NO"),
        () => {
            // Always re-requests the table, so the list refreshes whether the delete succeeded or
            // failed.
            api.DeleteCharacter(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, table.ClusterId, characterId)
                .Always(() => table.Request());
            }, null
        );
    }

    public void SetCharacter(UnityUIClusterCharactersTable.Entry entry) {
        characterId = entry.Id;
        currentServerId = entry.CurrentServerId;
        requiresTutorial = entry.RequiresTutorial;
        currentQueue = entry.CurrentServerQueue;

        // Queue 0 shows Play and 1 or more shows Queue; a negative value shows neither. Both
        // buttons are disabled while the server is offline. For example, queue 3 on an online
        // server shows an enabled Queue button.
        ButtonPlay.gameObject.SetActive(currentQueue == 0);
        ButtonQueue.gameObject.SetActive((currentQueue >= 1));
        ButtonPlay.interactable = !entry.IsServerOffline && currentQueue == 0;
        ButtonQueue.interactable = !entry.IsServerOffline && !(currentQueue < 1);

        Notification.isOn = entry.IsNotificationOnOpen;

        SetMode(UnityUIClusterCharactersTable.Entry.ModeType.CHARACTER);
    }

    public void SetCreate() {
        // Clearing characterId means a later Join or Delete on this slot sends a null id.
        characterId = null; SetMode(UnityUIClusterCharactersTable.Entry.ModeType.EMPTY);
    }

    public void SetBuy() {
        characterId = null; SetMode(UnityUIClusterCharactersTable.Entry.ModeType.BUY);
    }

    public void OnNotificationChanged() {
        api.SetNotificationOnServerOpenForCharacter(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, table.ClusterId, characterId, Notification.isOn);
    }

    void SetMode(UnityUIClusterCharactersTable.Entry.ModeType mode) {
        PanelCharacter.SetActive(mode == UnityUIClusterCharactersTable.Entry.ModeType.CHARACTER);
        PanelEmpty.SetActive(mode == UnityUIClusterCharactersTable.Entry.ModeType.EMPTY);
        PanelBuy.SetActive(mode == UnityUIClusterCharactersTable.Entry.ModeType.BUY);
        // The notification panel appears only in character mode, and only when the client config
        // enables server-start notifications.
        PanelCharacterNotification.SetActive(mode == UnityUIClusterCharactersTable.Entry.ModeType.CHARACTER && UKUnitySingletonManuallyCreated<ClientConfig>.Instance.IsUsingCharacterServerStartNotifications);
    }
}
