using TalGameCommon.Data;
using UnityEngine;

/// <summary>
/// Provides a global game statistics interface.
/// If needed, expand this to actually record more stats and log them for example.
/// </summary>
public class GameStatsManager : UKUnitySingletonManuallyCreated<GameStatsManager>
{
    public float AvgFps = 0;
    public float MinFps = 0;
    public float Ping = 0;

    /// <summary>
    /// Refreshed every frame. Ping keeps its last value while no peer exists.
    /// </summary>
    private void Update()
    {
        if (PrilaRia.Game.Instance != null && PrilaRia.Game.Instance.Peer != null)
        {
            // Photon round-trip time, in milliseconds.
            Ping = PrilaRia.Game.Instance.Peer.RoundTripTime;
        }

        // Must run before the averages are read so they reflect the current frame.
        UKFps.CalculateFps();
        AvgFps = UKFps.AvgFps;
        MinFps = UKFps.MinFps;
    }
}
