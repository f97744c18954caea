/*
 * Keeps a list of game servers by polling a remote server list every RemoteUpdateTimeout seconds
 * while the game is disconnected, and shows the visible ones in a UnityUIServerListContainer with
 * a connect action each. Each poll rebuilds serverInfos from the name-sorted remote list, filtered
 * by heartbeat age, VIP status and build branch. It then appends entries from a local servers.txt
 * and, in dev builds, a localhost entry, and finally fills in pings. Visibility is a second filter
 * applied only when the list box is rebuilt, so toggling IsShowInactiveAndOthers redraws without a
 * new request. Selecting an entry copies its address and ids into the game and session singletons
 * and starts a connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using PrilaRia;
using TalGame.Common.Api;
using UnityEngine;
using UnityEngine.Events;

public class UnityUIServerList : MonoBehaviour
{
    /// <summary>
    /// One server as listed. CCU, CCUMax, Version and LastHeartbeat are kept as text, with
    /// LastHeartbeat holding Unix time in seconds.
    /// </summary>
    public class ServerInfo
    {
        public string Name;

        public string AppId;

        public string Address;

        public string Branch;

        public string Group;

        public string CCU;

        public string CCUMax;

        public string Version;

        public string LastHeartbeat;

        public bool Inactive;

        public bool HasClassSelection;

        public bool IsVip;

        /// <summary>
        /// Set for servers.txt entries so they pass IsServerVisible whatever their branch or
        /// activity.
        /// </summary>
        public bool IsAlwaysVisible;

        /// <summary>
        /// Shown as milliseconds in the list label. The localhost entry starts at 9999, which the
        /// ping lookup overwrites when DataServicePing exists.
        /// </summary>
        public int Ping;

        public string Cluster;

        public int Queue;

        public string BuildId;

        public int Load;

        public string Ip
        {
            get
            {
                if (Address != null && Address.Contains(":"))
                {
                    return Address.Split(':')[0];
                }
                return Address;
            }
        }

        public override string ToString()
        {
            // Index 7 is the inactive marker, placed after the counts. For example, an inactive
            // server gives "Alpha (10/100) INACTIVE? [app,master,eu,3] ".
            return string.Format("{0} ({1}/{2}) {7} [{3},{4},{5},{6}] ", Name, CCU, CCUMax, AppId, Branch, Group, Version, Inactive ? "INACTIVE?" : "");
        }
    }

    private static readonly ILog log = LogManager.GetLogger(typeof(UnityUIServerList));

    private TalGame.Common.Api.ApiServers api;

    private List<ServerInfo> serverInfos = new List<ServerInfo>();

    /// <summary>
    /// Seconds between loop iterations, whether or not a request was sent.
    /// </summary>
    public float RemoteUpdateTimeout = 60f;

    /// <summary>
    /// Heartbeat age in seconds beyond which a listed server is flagged inactive.
    /// </summary>
    public int InactiveServerTimeout = 300;

    /// <summary>
    /// Heartbeat age in seconds beyond which a server is dropped from the list; 86400 seconds is
    /// one day.
    /// </summary>
    public int OfflineServerTimeout = 86400;

    private bool isShowInactiveAndOthers;

    public UnityUIServerListContainer ServerList;

    /// <summary>
    /// Setting it redraws the list box at once from the cached serverInfos.
    /// </summary>
    public bool IsShowInactiveAndOthers
    {
        get
        {
            return isShowInactiveAndOthers;
        }
        set
        {
            isShowInactiveAndOthers = value;
            UpdateListboxContent();
        }
    }

    private void Awake()
    {
        serverInfos.Clear();
    }

    public string FindAddressByServerId(string serverId)
    {
        // Returns the first server with a matching AppId, or null when none matches, as with an
        // empty list before the first poll completes.
        ServerInfo serverInfo = serverInfos.FirstOrDefault((ServerInfo it) => it.AppId == serverId);
        if (serverInfo == null)
        {
            return null;
        }

        return serverInfo.Address;
    }

    private bool IsServerInList(string branch, string grp, string version, string last_heartbeat, bool isVip)
    {
        // TryParse writes 0 when the text is not a number, so an unreadable heartbeat counts as
        // very old and the server is dropped. With a readable one, now 1000000 and heartbeat
        // 900000 give an age of 100000, which is over 86400, so that server is dropped too.
        int num = TimeUtils.UnixTimestamp();
        int value = num;
        int.TryParse(last_heartbeat, out value);
        if (num - value > OfflineServerTimeout)
        {
            return false;
        }

        // VIP servers are dropped only when a session exists and is not VIP; with no session they
        // stay.
        if (isVip && UKUnitySingletonManuallyCreated<NewSession>.Instance != null && !UKUnitySingletonManuallyCreated<NewSession>.Instance.IsVip)
        {
            return false;
        }

        // Dev builds and builds not made on the build server accept any branch; otherwise the
        // server's branch must equal this build's branch.
        if (TalGame.Common.BuildInfo.IsDev() || !TalGame.Common.BuildInfo.IS_BUILD_SERVER)
        {
            return true;
        }

        return TalGame.Common.BuildInfo.BRANCH == branch;
    }

    private IEnumerator CoUpdateServerList()
    {
        while (true)
        {
            // Requests go out only while the game is disconnected, and both branches wait
            // RemoteUpdateTimeout, so each iteration sends at most one request.
            if (UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance != null && UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.State == PrilaRia.GameState.Disconnected)
            {
                // The coroutine does not wait for the response; this callback rebuilds serverInfos
                // from scratch whenever a response arrives.
                api.GetServers().Done(delegate (List<ApiServersSync.Server> l)
                {
                    // Sorting by name fixes the list box order for remote servers; servers.txt and
                    // localhost entries are appended after them.
                    l.Sort((ApiServersSync.Server a, ApiServersSync.Server b) => string.Compare(a.Name, b.Name));
                    serverInfos.Clear();
                    foreach (ApiServersSync.Server server in l)
                    {
                        
                        string address = server.Address;
                        
                        string name = server.Name;
                        string branch = server.Branch;
                        string text = server.Group;
                        string ccu = server.Ccu.ToString();
                        string ccuMax = server.CcuMax.ToString();
                        string version = server.Version.ToString();
                        string appId = server.AppId;
                        string lastHeartbeat = server.LastHeartbeat.ToString();

                        // Remote servers never get class selection here.
                        bool hasClassSelection = false;
                        bool isVip = server.IsVip;
                        if (IsServerInList(branch, text, version, lastHeartbeat, isVip))
                        {
                            // Inactivity uses the shorter timeout, so a server with a heartbeat
                            // age between 300 and 86400 seconds stays listed but flagged. For
                            // example, an age of 600 is kept and marked inactive.
                            bool inactive = IsServerInactive(branch, text, version, lastHeartbeat);
                            serverInfos.Add(new ServerInfo
                            {
                                Address = address,
                                Name = name,
                                Branch = branch,
                                Group = text,
                                CCU = ccu,
                                CCUMax = ccuMax,
                                Version = version,
                                AppId = appId,
                                Cluster = server.Cluster,
                                Queue = server.Queue,
                                BuildId = server.BuildId,
                                LastHeartbeat = lastHeartbeat,
                                Load = server.Load,
                                Inactive = inactive,
                                HasClassSelection = hasClassSelection,
                                IsVip = isVip
                            });
                        }
                    }

                    // Each non-blank trimmed line of servers.txt becomes an always-visible entry
                    // whose address is the line itself. Lines starting with "#" or "//" are
                    // skipped. An exception is logged, and the entries added before it stay.
                    if (Storage.Instance != null && Storage.Instance.Exists("servers.txt"))
                    {
                        try
                        {
                            foreach (string item in from it in Storage.Instance.LoadText("servers.txt").Split('\n')
                                                    select it.Trim() into it
                                                    where !string.IsNullOrEmpty(it) && !it.StartsWith("#") && !it.StartsWith("//")
                                                    select it)
                            {
                                serverInfos.Add(new ServerInfo
                                {
                                    Address = item,
                                    Name = $"{item} (servers.txt)",
                                    AppId = "TalGame",
                                    LastHeartbeat = TimeUtils.UnixTimestamp().ToString(),
                                    Inactive = false,
                                    HasClassSelection = false,
                                    IsVip = false,
                                    IsAlwaysVisible = true
                                });
                            }
                        }
                        catch (Exception exception)
                        {
                            Debug.LogException(exception);
                        }
                    }

                    if (TalGame.Common.BuildInfo.IsDev())
                    {
                        // In dev builds a localhost entry on port 5055 is added after all others.
                        serverInfos.Add(new ServerInfo
                        {
                            Address = "127.0.0.1:5055",
                            Name = "localhost (just for devs convenience)",
                            Branch = "master",
                            Group = "local",
                            Version = TalGame.Common.BuildInfo.VERSION.ToString(),
                            AppId = "TalGame",
                            LastHeartbeat = TimeUtils.UnixTimestamp().ToString(),
                            Inactive = false,
                            HasClassSelection = false,
                            Ping = 9999
                        });
                    }

                    // Pings are looked up by Ip, the host without the port, for every entry,
                    // including the local ones.
                    if (UKUnitySingletonManuallyCreated<DataServicePing>.Instance != null)
                    {
                        for (int i = 0; i < serverInfos.Count; i++)
                        {
                            serverInfos[i].Ping = UKUnitySingletonManuallyCreated<DataServicePing>.Instance.GetPing(serverInfos[i].Ip);
                        }
                    }

                    UpdateListboxContent();
                });
                yield return new WaitForSeconds(RemoteUpdateTimeout);
            }
            else
            {
                yield return new WaitForSeconds(RemoteUpdateTimeout);
            }
        }
    }

    private bool IsServerInactive(string branch, string grp, string version, string last_heartbeat)
    {
        int num = TimeUtils.UnixTimestamp();
        int value = num;
        int.TryParse(last_heartbeat, out value);
        return num - value > InactiveServerTimeout;
    }

    private void Start()
    {
        UKUnityThread.Init();
        // The API client is built from ClientConfig's URL and key before the coroutine starts,
        // because the coroutine uses api.
        api = new TalGame.Common.Api.ApiServers(UKUnitySingletonManuallyCreated<ClientConfig>.Instance.ServerListUrl, UKUnitySingletonManuallyCreated<ClientConfig>.Instance.ServerListApiKey);
        StartCoroutine(CoUpdateServerList());
    }

    private bool IsServerVisible(ServerInfo info)
    {
        // Showing everything bypasses all checks. Otherwise always-visible entries pass, and the
        // rest must be active and on this build's branch.
        if (isShowInactiveAndOthers)
        {
            return true;
        }

        if (info.IsAlwaysVisible)
        {
            return true;
        }

        // When BRANCH is the literal "_BRANCH_", "master" is compared instead.
        string text = ((TalGame.Common.BuildInfo.BRANCH == "_BRANCH_") ? "master" : TalGame.Common.BuildInfo.BRANCH);
        return !info.Inactive && info.Branch == text;
    }

    public void ConnectToSelection(ServerInfo info)
    {
        // If a step throws, the assignments made before it are kept, the rest are skipped, and the
        // exception message is logged.
        try
        {
            UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.ServerAddress = info.Address;
            UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.ServerApplicationName = info.AppId;
            // The session's server id is the AppId, the same key FindAddressByServerId searches
            // by.
            UKUnitySingletonManuallyCreated<NewSession>.Instance.ServerId = info.AppId;
            UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.ServerReadableName = info.Name;
            OutOfGameMenu.Instance.HasSelectedServerClassSelection = info.HasClassSelection;
            Tracking.Track($"/connect_server/{info.Name}", "");
            UKUnitySingletonManuallyCreated<Session>.Instance.Connect();
        }
        catch (Exception ex)
        {
            log.ErrorFormat(ex.Message);
        }
    }

    private void UpdateListboxContent()
    {
        if (ServerList == null)
        {
            return;
        }
        ServerList.Clear();
        for (int i = 0; i < serverInfos.Count; i++)
        {
            // A fresh local on each iteration, so each connect delegate captures its own server.
            ServerInfo boundInfo = serverInfos[i];
            if (IsServerVisible(boundInfo))
            {
                // For example, "Alpha [eu] (42 ms)".
                string name = $"{boundInfo.Name} [{boundInfo.Cluster}] ({boundInfo.Ping} ms)";
                string title = $"{boundInfo.Name}";
                string description = $"\nName: {boundInfo.Name}\nId: {boundInfo.AppId}\nCluster: {boundInfo.Cluster}\nPing: {boundInfo.Ping}\nCCU: {boundInfo.CCU} / {boundInfo.CCUMax}\nLoad: {boundInfo.Load}\nQueue: {boundInfo.Queue}\nBranch: {boundInfo.Branch}\nGroup: {boundInfo.Group}\nVersion: {boundInfo.Version}\nBuild: {boundInfo.BuildId}";
                UnityAction action = delegate
                {
                    ConnectToSelection(boundInfo);
                };
                ServerList.Add(name, action, title, description);
            }
        }
    }
}
