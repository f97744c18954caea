/*
 * Every Timeout seconds, sends the network peer's round-trip time as a tracking page hit and
 * event, and skips the report while there is no game instance or peer.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class PingTracking : MonoBehaviour{
    public float Timeout = 60 * 1f;

    void Start(){
        InvokeRepeating("Track", Timeout, Timeout);
    }

    void Track(){
        if (PrilaRia.Game.Instance == null) {
            return;
        }
        PhotonPeer peer = PrilaRia.Game.Instance.Peer;
        if (peer == null) {
            return;
        }
        int ping =  peer.RoundTripTime;
        Tracking.Track("/ping/"+ping, "ping");
        Tracking.TrackEvent("performance", "network", "ping", ping);
    }
}
