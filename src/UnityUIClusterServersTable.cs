/*
 * Lists the servers of the session's current cluster, skipping tutorial-group servers and,
 * optionally, the server the session is on. It shows the best one in BestServer. Requests run on
 * Start, every RequestTimeout seconds, on OnRestart and on OnScreenShow. They are skipped while
 * the object is inactive, when isRequestActive is false, or when there is no cluster id. Each
 * row's buttons copy its server into the UnityUIClusterServer above this table and hide the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TalGame.Common.Api;
using TalGameCommon.Utils;

public class UnityUIClusterServersTable : UnityUITable<DataServiceServers.Entry>
{
    public float RequestTimeout = 60;
    public UnityUIClusterServer BestServer;
    public bool IsCurrentServerHidden;

    private UnityUIScreen screen;
    private UnityUIWindow window;
    private bool isRequestActive
    {
        get
        {
            return (this.screen == null && this.window == null) ||
                (this.screen != null && this.screen.IsVisible) ||
                this.window != null;
        }
    }

    void Start()
    {
        this.InvokeRepeating("Request", this.RequestTimeout, this.RequestTimeout);
        this.OnRestart();
    }

    private void OnRestart()
    {
        this.screen = null;
        UKDIResolve.TryToFill(this, ref this.screen);
        this.window = null;
        UKDIResolve.TryToFill(this, ref this.window);
        this.Request();
    }

    private void OnScreenShow()
    {
        Request();
    }

    private void Request()
    {
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        if (!this.isRequestActive)
        {
            return;
        }

        if (string.IsNullOrEmpty(NewSession.Instance.ClusterId))
        {
            return;
        }

        // A failure only logs, and the next attempt comes from the repeating schedule.
        DataServiceServers.Instance.GetServersByCluster(NewSession.Instance.ClusterId, true, false)
            .Done((servers) =>
            {
                var content = (from it in servers
                               where (!this.IsCurrentServerHidden || (this.IsCurrentServerHidden && it.AppId != NewSession.Instance.ServerId)) &&
                                     it.Group != ClientConfig.Instance.TutorialServerGroup
                               select it).ToList();

                if (content.Count > 0 && this.BestServer != null)
                {
                    this.BestServer.SetServer(UnityUIClusterServersTable.PickBestServer(content));
                }

                // cache ping
                foreach (var it in content)
                {
                    DataServicePing.Instance.GetPing(DataServicePing.GetIp(it.Address));
                }

                this.List.set = content;
            })
            .Fail(() =>
            {
                Debug.LogError("failed to get server list");
            });
    }

    /// <summary>
    /// Servers without a queue come first, then queued ones, each sorted by ascending ping with
    /// negative pings ranked as 99999. For A (queue 0, ping 80), B (queue 0, ping -1) and C (queue
    /// 4, ping 20) the order is A, B, C, and A is returned. First throws on an empty list, so
    /// Request checks the count before calling this.
    /// </summary>
    public static DataServiceServers.Entry PickBestServer(List<DataServiceServers.Entry> servers)
    {
        var available = from it in servers where it.Queue <= 0 orderby (it.Ping < 0 ? 99999 : it.Ping) select it;
        var queueing = from it in servers where it.Queue > 0 orderby (it.Ping < 0 ? 99999 : it.Ping) select it;
        var all = available.Union(queueing);
        return all.First();
    }

    protected override void SetContent(int idx, DataServiceServers.Entry entry, GameObject contentEntry)
    {
        // The target is the UnityUIClusterServer enclosing this table, not the one inside the row.
        var content = base.GetComponentInParent<UnityUIClusterServer>();
        var component = contentEntry.GetComponentInChildren<UnityUIClusterServer>();
        var server = entry;
        component.SetServer(entry);

        if (component.ButtonJoin != null)
        {
            // Existing listeners are removed first, so repeated SetContent calls on the same row
            // do not stack click handlers.
            component.ButtonJoin.onClick.RemoveAllListeners();
            component.ButtonJoin.onClick.AddListener(() => {
                content.SetServer(server);
                content.HideServerList();
            });
        }

        if (component.ButtonQueue != null)
        {
            component.ButtonQueue.onClick.RemoveAllListeners();
            component.ButtonQueue.onClick.AddListener(() => {
                content.SetServer(server);
                content.HideServerList();
            });
        }

        foreach (var it in component.Backgrounds)
        {
            // Even rows are opaque and odd rows use 0.667 alpha, striping the list.
            it.color = idx % 2 == 0
                ? new Color(1f, 1f, 1f, 1f)
                : new Color(1f, 1f, 1f, 0.667f);
        }
    }

    protected override bool IsContentEntryEqual(DataServiceServers.Entry a, DataServiceServers.Entry b)
    {
        return a.Equals(b);
    }
}
