/*
 * Lists the clusters that have at least one server, each row hosting a
 * UnityUIClusterCharactersTable for that cluster. Request fetches all clusters, keeps those in
 * ClientConfig's ClusterGroup, then fetches each one's servers. It runs on Start, every
 * RequestTimeout seconds, on OnRestart, OnScreenShow and UserRequest, unless the object is
 * inactive or its screen is hidden. Either failure logs and retries after ErrorReRequestTimeout
 * seconds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TalGame.Common.Api;

public class UnityUIClustersTable : UnityUITable<UnityUIClustersTable.Entry>
{
    public struct Entry
    {
        public string Id;
        public string Name;
        public int UnixTimestampStart;
        public int UnixTimestampEnd;
        public string Group;
    }

    public float ErrorReRequestTimeout = 3.0f;
    public float RequestTimeout = 60;

    private TalGame.Common.Api.ApiCluster api;
    private UnityUIScreen screen;
    /// <summary>
    /// True when no screen was found or the found screen is visible.
    /// </summary>
    private bool isRequestAllowed
    {
        get { return this.screen == null || this.screen.IsVisible; }
    }

    private void Start()
    {
        InvokeRepeating("Request", RequestTimeout, RequestTimeout);
        this.api = new ApiCluster(ClientConfig.Instance.UrlApiCluster, null);
        this.OnRestart();
    }

    private void OnRestart()
    {
        this.screen = null;
        UKDIResolve.TryToFill(this, ref this.screen);
        this.Request();
    }

    private void OnScreenShow()
    {
        Request();
    }

    /// <summary>
    /// Public entry point for a manual refresh, running the same gated Request.
    /// </summary>
    public void UserRequest()
    {
        Request();
    }

    private void Request()
    {
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        if (!this.isRequestAllowed)
        {
            return;
        }

        this.api.GetClusters()
            .Done((clusters) =>
            {
                // A missing ClientConfig or an empty ClusterGroup leaves filterGroup empty, which
                // lets every cluster through.
                var filterGroup = ClientConfig.Instance != null ? ClientConfig.Instance.ClusterGroup : null;
                // fetch hosts, if we have one
                Promises.Deferred.Map(
                    from it in clusters where string.IsNullOrEmpty(filterGroup) || filterGroup == it.Group select it,
                    (it) => DataServiceServers.Instance.GetServersByCluster(it.Id, true, false))
                    .Done((map) => {
                        // Filter out clusters without host
                        this.List.set = (from it in map where it.Value.Count > 0 select new UnityUIClustersTable.Entry()
                        {
                            Id = it.Key.Id,
                            Name = it.Key.Name,
                            Group = it.Key.Group,
                            UnixTimestampStart = it.Key.UnixTimestampStart,
                            UnixTimestampEnd = it.Key.UnixTimestampEnd,
                        }).ToList();
                    })
                    .Fail(() =>
                    {
                        Debug.LogError("get servers failed");
                        Invoke("Request", this.ErrorReRequestTimeout);
                    });
            })
            .Fail(() => {
                Debug.LogError("get clusters failed");
                Invoke("Request", this.ErrorReRequestTimeout);
            });
    }

    /// <summary>
    /// Sets the row title to the localized season label and the cluster name; passing the id makes
    /// the child table request that cluster's characters.
    /// </summary>
    protected override void SetContent(int idx, Entry entry, GameObject contentEntry)
    {
        UnityUIClusterCharactersTable component = contentEntry.GetComponentInChildren<UnityUIClusterCharactersTable>();
        UnityUIHelper.SetTextFormat(component.TitelBar, "{0}: {1}", TalGameCommon.Utils.Tr._("MENU.SEASON"), entry.Name);
        component.SetClusterId(entry.Id);
    }

    /// <summary>
    /// The default struct Equals compares every field, so a cluster counts as changed when any of
    /// its five fields differs.
    /// </summary>
    protected override bool IsContentEntryEqual(Entry a, Entry b)
    {
        return a.Equals(b);
    }
}
