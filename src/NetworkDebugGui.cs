/*
 * Shows an optional on-screen panel of network and frame statistics and updates the public Stats_
 * fields every frame. TrafficStats holds a sampling window of byte counters. Update feeds it the
 * peer's BytesIn and BytesOut each frame, and the Start coroutine enables traffic statistics on
 * the peer and then restarts the window every five seconds. OnGUI draws ping, fps, traffic rates,
 * game time, the controlled body's position and up to three of the busiest packet types, reading
 * the peer directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using PrilaRia;
using UnityEngine;



public class NetworkDebugGui : MonoBehaviour
{
    public class TrafficStats
    {
        public float StartRealTime;
        public long StartBytesIn;
        public long StartBytesOut;
        public float LastRealTime;
        public long LastBytesIn;
        public long LastBytesOut;

        /// <summary>
        /// Rate in thousands of bytes per second over the window. For 50000 bytes received in 5
        /// seconds it gives 10.0, and a zero-length window returns 0 instead of dividing by zero.
        /// </summary>
        public float InKS
        {
            get
            {
                var dt = LastRealTime - StartRealTime;
                if (dt <= 0.0f)
                    return 0.0f;
                return (this.LastBytesIn - this.StartBytesIn) / dt / 1000.0f;
            }
        }
        public float OutKS
        {
            get
            {
                var dt = LastRealTime - StartRealTime;
                if (dt <= 0.0f)
                    return 0.0f;
                return (this.LastBytesOut - this.StartBytesOut) / dt / 1000.0f;
            }
        }

        public TrafficStats()
        {
            StartRealTime = UnityEngine.Time.realtimeSinceStartup;
            StartBytesIn = 0;
            StartBytesOut = 0;
            LastRealTime = StartRealTime;
            LastBytesIn = 0;
            LastBytesOut = 0;
        }

        public void SetInOut(long inBytes, long outBytes)
        {
            LastRealTime = UnityEngine.Time.realtimeSinceStartup;
            LastBytesIn = inBytes;
            LastBytesOut = outBytes;
        }

        public void Reset()
        {
            // The window restarts from the last sampled values, so the rates read 0 until the next
            // SetInOut moves LastRealTime forward.
            this.StartRealTime = LastRealTime;
            this.StartBytesIn = LastBytesIn;
            this.StartBytesOut = LastBytesOut;
        }
    }

    TrafficStats traffic;
    public bool IsVisible = false;
    public float Stats_FpsAvg;
    public float Stats_FpsMin;
    public int Stats_Ping;
    public float Stats_NetInKS;
    public float Stats_NetOutKS;


    IEnumerator Start()
    {
        traffic = new TrafficStats();
        // Waits frame by frame until the game and its peer exist before enabling traffic
        // statistics.
        while (Game.Instance == null || Game.Instance.Peer == null)
            yield return null;

        PhotonPeer peer = Game.Instance.Peer;
        peer.TrafficStatsEnabled = true;
        while (true)
        {
            // Every five seconds, both the peer's counters and the local window are restarted
            // together.
            yield return new WaitForSeconds(5);
            peer.TrafficStatsReset();
            traffic.Reset();
        }
    }

    void Update()
    {
        if (traffic == null || Game.Instance == null || Game.Instance.Peer == null)
        {
            return;
        }
        PhotonPeer peer = Game.Instance.Peer;
        this.traffic.SetInOut(peer.BytesIn, peer.BytesOut);

        var st = GameStatsManager.Instance;
        if (st != null)
        {
            this.Stats_FpsAvg = st.AvgFps;
            this.Stats_FpsMin = st.MinFps;
            // The cast to int drops any fractional part of the ping.
            this.Stats_Ping = (int)st.Ping;
        }

        this.Stats_NetInKS = this.traffic.InKS;
        this.Stats_NetOutKS = this.traffic.OutKS;

    }

    void OnGUI()
    {
        if (!IsVisible)
            return;

        if (traffic == null || Game.Instance == null || Game.Instance.Peer == null)
        {
            return;
        }

        PhotonPeer peer = Game.Instance.Peer;

        // Reads RoundTripTime and UKFps directly instead of the Stats_ fields filled in Update.
        GUILayout.Box(string.Format("ping {0} ms {1:0.0} ({2:0.0} min) fps ",
            peer.RoundTripTime, UKFps.AvgFps, UKFps.MinFps));


        GUILayout.Box(string.Format("traffic in {0:0.0} out {1:0.0} k/s", traffic.InKS, traffic.OutKS));
        if (GameTime.Instance != null)
        {
            // The format ".00" shows two decimals with no leading zero for values under one, so
            // 0.5 is shown as ".50".
            GUILayout.Box(string.Format("gametime {0:.00}", Game.Instance.GameTimeLocalExtrapolated));
            GUILayout.Box(GameTime.Instance.Status);
        }
        if (LocalControlledManager.Instance != null)
        {
            var bs = LocalControlledManager.Instance.GetMainControlledBodyState();
            if (bs != null)
            {
                GUILayout.Box(string.Format("pos {0}", InGameUnits.UnityToInGame(bs.transform.position)));
            }
        }

        if (Game.Instance != null && Game.Instance.TrafficStatistics != null)
        {
            int maxcount = 3;
            // Sorted by descending Sum. maxcount is decremented before each draw and checked after
            // it, so at most three entries are shown.
            foreach (var it in Game.Instance.TrafficStatistics.EnumPacketStats().OrderByDescending(it => it.b.Sum))
            {
                --maxcount;
                GUILayout.Box(string.Format("TRFC {0}: sum {1:0.} count {2:0.} avg {3:0.0} max {4:0.} spd {5:0.00} k/s",
                    (TalGame.Common.EventCode)it.a, it.b.Sum, it.b.Count, it.b.Avg, it.b.Max, it.c / 1024.0f));
                if (maxcount <= 0)
                    break;
            }
        }
    }

}
