/*
 * Builds the character-slot list for one cluster. It fetches the account's character limit and the
 * cluster's characters, then turns each character's current server into a display name, queue
 * length and online state. It pads the list with create and purchase slots. Fetching starts in
 * Start, repeats every RequestTimeout seconds, and reruns on SetClusterId, OnRestart and
 * OnScreenShow, but is skipped while the object is inactive or its screen is hidden. The two
 * fetches finish independently and each calls Refresh, which merges the last stored characters and
 * limit into List.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TalGame.Common.Api;

public class UnityUIClusterCharactersTable : UnityUITable<UnityUIClusterCharactersTable.Entry>
{
    public struct Entry
    {
        /// <summary>
        /// Chooses how SetContentWithServer draws a row: CHARACTER shows an existing character,
        /// EMPTY a create slot and BUY a purchase slot.
        /// </summary>
        public enum ModeType
        {
            CHARACTER,
            EMPTY,
            BUY,
        }

        public ModeType Mode;
        public string Id;
        public string Name;
        public string CurrentServerId;
        public string CurrentServerName;
        public int CurrentServerQueue;
        public bool RequiresTutorial;
        public bool IsServerOffline;
        public bool IsNotificationOnOpen;

        public override string ToString()
        {
            return string.Format("Entry[Id={0} Name={1} CurrentServerId={2} Mode={3} RequiresTutorial={4}]", new object[]
            {
                this.Id,
                this.Name,
                this.CurrentServerId,
                this.Mode,
                this.RequiresTutorial
            });
        }
    }

    public float RequestTimeout = 60;
    public TMPro.TextMeshProUGUI TitelBar;
    /// <summary>
    /// Caps the slot count in Refresh: a character limit of 0 or less, or one at or above this
    /// value, is replaced by this value.
    /// </summary>
    public int SanityCharacterLimit = 20;

    public string ClusterId
    {
        get { return this.clusterId; }
    }
    private TalGame.Common.Api.ApiCharCreation apiChar;
    private TalGame.Common.Api.ApiCluster apiCluster;
    private string clusterId;
    private UnityUIScreen screen;
    private List<Entry> lastCharacters = new List<Entry>();
    private int lastCharLimit;
    /// <summary>
    /// True when no screen was found for this table or the found screen is visible.
    /// </summary>
    private bool isRequestActive
    {
        get
        {
            return this.screen == null || this.screen.IsVisible;
        }
    }

    private void OnEnable()
    {
        ClientConfig clientConfig = ClientConfig.Instance;
        this.apiChar = new TalGame.Common.Api.ApiCharCreation(clientConfig.UrlApiCharCreation);
        this.apiCluster = new TalGame.Common.Api.ApiCluster(clientConfig.UrlApiCluster, null);
    }

    private void Start()
    {
        InvokeRepeating("Request", RequestTimeout, RequestTimeout);
        this.OnRestart();
    }

    private void OnRestart()
    {
        // Cleared first so that, unless the lookup fills it, the field stays null and requests are
        // not gated by screen visibility.
        this.screen = null;
        UKDIResolve.TryToFill(this, ref this.screen);
        this.Request();
    }

    private void OnScreenShow()
    {
        Request();
    }

    public void Request()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (!isRequestActive)
        {
            return;
        }

        var sessionId = NewSession.Instance != null ? NewSession.Instance.SessionId : null;

        this.apiChar.Limit(sessionId, PrilaRia.Game.Instance.ServerApplicationName).Done((limit) =>
        {
            this.lastCharLimit = limit;
            Refresh();
        });

        // Uses the current clusterId, which stays null until SetClusterId is called.
        this.apiCluster.GetCharacters(sessionId, this.clusterId)
            .Done((characters) =>
            {
                // Each distinct non-empty server id is looked up once, and the results arrive as a
                // map from id to server entry.
                Promises.Deferred.Map<string, DataServiceServers.Entry>(
                    (from it in characters where !string.IsNullOrEmpty(it.CurrentServerId) select it.CurrentServerId).Distinct(),
                    (string serverId) =>
                    {
                        var deferred = new Promises.Deferred<DataServiceServers.Entry>();
                        DataServiceServers.Instance.GetServerByAppId(serverId)
                            .Done((server) =>
                            {
                                deferred.Resolve(server);
                            })
                            .Fail(() =>
                            {
                                // A failed lookup still resolves, with an offline placeholder
                                // whose Ping of 99999 UnityUIClusterServer shows as n/a, so this
                                // lookup never rejects.
                                deferred.Resolve(new DataServiceServers.Entry()
                                {
                                    AppId = serverId,
                                    Name = string.Format("{0} [{1}]", serverId, TalGameCommon.Utils.Tr._("INGAME_UI.OFFLINE")),
                                    ClusterId = this.clusterId,
                                    IsAlive = false,
                                    Ping = 99999,
                                });
                            });
                        return deferred;
                    }).Done((serverIdMap) => {
                        // A character whose server id is null or absent from the map, such as an
                        // empty id skipped above, keeps the raw id as its name, queue 0 and online
                        // state; an empty name later hides the server label.
                        this.lastCharacters = (from it in characters
                                               select new Entry()
                                               {
                                                   Id = it.Id,
                                                   Name = it.Name,
                                                   CurrentServerId = it.CurrentServerId,
                                                   CurrentServerName = it.CurrentServerId != null && serverIdMap.ContainsKey(it.CurrentServerId) ? serverIdMap[it.CurrentServerId].Name : it.CurrentServerId,
                                                   CurrentServerQueue = it.CurrentServerId != null && serverIdMap.ContainsKey(it.CurrentServerId) ? serverIdMap[it.CurrentServerId].Queue : 0,
                                                   RequiresTutorial = !it.HasPlayedTutorial,
                                                   IsServerOffline = it.CurrentServerId != null && serverIdMap.ContainsKey(it.CurrentServerId) ? !serverIdMap[it.CurrentServerId].IsAlive : false,
                                                   IsNotificationOnOpen = it.IsNotificationOnOpen,
                                                   Mode = Entry.ModeType.CHARACTER,
                                               }).ToList();
                        Refresh();
                    })
                    .Fail(() =>
                    {
                        // On failure, one extra Request runs after RequestOnErrorTimeout seconds,
                        // alongside the repeating schedule.
                        this.Invoke("Request", this.RequestOnErrorTimeout);
                    });
            })
            .Fail(() =>
            {
                this.Invoke("Request", this.RequestOnErrorTimeout);
            });
    }

    public float RequestOnErrorTimeout = 10.0f;

    /// <summary>
    /// Example: with a limit of 5, SanityCharacterLimit 20 and 2 characters, the list holds the 2
    /// characters plus 3 EMPTY slots. Before any limit arrives, lastCharLimit is 0, so 20 slots are
    /// used.
    /// </summary>
    private void Refresh()
    {
        var entries = new List<Entry>();
        entries.AddRange(lastCharacters);
        var limit = lastCharLimit > 0 && lastCharLimit < this.SanityCharacterLimit ? lastCharLimit : this.SanityCharacterLimit;
        // Starts at the character count, so no EMPTY slots are added when characters already fill
        // or exceed the limit.
        for (var i = lastCharacters.Count; i < limit; i++)
        {
            entries.Add(new Entry() {
                Mode = Entry.ModeType.EMPTY
            });
        }

        if (!NewSession.Instance.OwnsGame)
        {
            // Only slots between the limit and BuyLimit become BUY entries: a limit of 2 with
            // BuyLimit 3 adds one, while a limit of 3 or more adds none.
            for (var i = limit; i < this.BuyLimit; i++)
            {
                entries.Add(new Entry() {
                    Mode = Entry.ModeType.BUY,
                });
            }
        }

        this.List.set = entries;
    }

    protected override void SetContent(int idx, Entry entry, GameObject contentEntry)
    {
        SetContentWithServer(entry, contentEntry, entry.CurrentServerName);
    }
    
    public int BuyLimit = 3;

    /// <summary>
    /// Name and server text are set in every mode, and the server label is hidden when the name is
    /// null or empty.
    /// </summary>
    private void SetContentWithServer(Entry entry, GameObject contentEntry, string currentServerName)
    {
        UnityUIClusterCharacter character = contentEntry.GetComponent<UnityUIClusterCharacter>();
        var textName = character.TextName;
        var textServerName = character.TextServer;

        UnityUIHelper.SetText(textName, entry.Name);
        UnityUIHelper.SetText(textServerName, currentServerName);
        textServerName.gameObject.SetActive(!string.IsNullOrEmpty(currentServerName));

        switch (entry.Mode)
        {
        case Entry.ModeType.CHARACTER:
            character.SetCharacter(entry);
            break;

        // Any mode value not listed falls through to the create slot.
        default:
        case Entry.ModeType.EMPTY:
            character.SetCreate();
            break;

        case Entry.ModeType.BUY:
            character.SetBuy();
            break;
        }
    }

    /// <summary>
    /// The struct's default Equals compares every field, so a row counts as changed when any field
    /// differs.
    /// </summary>
    protected override bool IsContentEntryEqual(Entry a, Entry b)
    {
        return a.Equals(b);
    }

    /// <summary>
    /// Setting the cluster triggers an immediate request for its characters.
    /// </summary>
    public void SetClusterId(string id)
    {
        this.clusterId = id;
        Request();
    }
}
