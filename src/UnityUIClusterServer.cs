/*
 * Shows one server's name, ping, local prime-time hours and its join or queue button, and connects
 * to that server when Join runs. SetServer must be called before Join, since Join reads the server
 * it stored.
 */
using System;
using PrilaRia;
using UnityEngine;
using UnityEngine.UI;
using TalGame.Common.Api;
using TalGameCommon.Utils;
using Boomlagoon.JSON;

public class UnityUIClusterServer : MonoBehaviour
{
    public TMPro.TextMeshProUGUI TextName;
    public TMPro.TextMeshProUGUI TextPing;
    public TMPro.TextMeshProUGUI TextPrimeTime;
    public Button ButtonJoin;
    public Button ButtonQueue;
    public string OnJoinLocalControlledEntityCommand;
    public GameObject ServerList;
    public Image[] Backgrounds;

    private ApiCluster apiCluster;
    private ApiServers apiServers;
    private UnityUIClusterServersTable table;
    private DataServiceServers.Entry server;

    /// <summary>
    /// The server list starts hidden.
    /// </summary>
    private void Awake()
    {
        HideServerList();
    }

    private void Start()
    {
        this.apiCluster = new ApiCluster(ClientConfig.Instance.UrlApiCluster, null);
        this.apiServers = new ApiServers(ClientConfig.Instance.ServerListUrl, null);
        this.OnRestart();
    }

    private void OnRestart()
    {
        this.table = null;
        UKDIResolve.TryToFill(this, ref this.table);
    }

    /// <summary>
    /// Pings below 0, or at the 99999 used by offline placeholders, are shown as n/a.
    /// </summary>
    private static bool IsPingSane(int ping)
    {
        return ping >= 0 && ping < 99999;
    }

    public void SetServer(DataServiceServers.Entry server)
    {
        this.server = server;

        UnityUIHelper.SetTextFormat(this.TextName, "{0}:", server.Name);
        UnityUIHelper.SetText(this.TextPing, IsPingSane(server.Ping) ? string.Format("{0} ms", server.Ping) : Tr._("n/a"));

        // Prime time is a JSON object whose start_gmt and end_gmt hours are shifted by the
        // whole-hour local UTC offset. Adding 24 before the modulo keeps negative sums in range,
        // so start 2 with offset -5 gives (2-5+24)%24 = 21.
        var primeTime = JSONObject.Parse(server.PrimeTime);
        var primeTimeStart = (int)primeTime.GetNumber("start_gmt");
        var primeTimeEnd = (int)primeTime.GetNumber("end_gmt");
        var timeZoneOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
        primeTimeStart = (primeTimeStart + timeZoneOffset + 24) % 24;
        primeTimeEnd = (primeTimeEnd + timeZoneOffset + 24) % 24;
        UnityUIHelper.SetTextFormat(this.TextPrimeTime, "{0}:00 to {1}:00", primeTimeStart, primeTimeEnd);

        // Rows lacking either button skip this step; a queue of 0 or less shows Join, and anything
        // above shows Queue.
        if (this.ButtonJoin != null && this.ButtonQueue != null)
        {
            this.ButtonJoin.gameObject.SetActive(server.Queue <= 0);
            this.ButtonQueue.gameObject.SetActive(server.Queue > 0);
        }
    }
    public TMPro.TextMeshProUGUI TextButton;

    public void Join()
    {
        // The context command is sent only when it is configured and a locally controlled body
        // exists, while the connect below runs in every case.
        if (!string.IsNullOrEmpty(this.OnJoinLocalControlledEntityCommand) &&
            LocalControlled.Instance != null &&
            LocalControlled.Instance.GetBody() != null)
        {
            var body = LocalControlled.Instance.GetBody();
            PrilaRia.InGameState.Instance.SendEntityContextCommand(PrilaRia.Game.Instance, body.Id, this.OnJoinLocalControlledEntityCommand, null);
        }

        NewSession.Instance.NextConnect(this.server.Address, this.server.AppId);
    }

    public void HideServerList()
    {
        if (this.ServerList != null)
        {
            this.ServerList.SetActive(false);
        }
    }
}
