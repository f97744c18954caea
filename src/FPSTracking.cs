/*
 * Each frame feeds the frame-rate averager, and every Timeout seconds the floored average frame
 * rate is sent as a tracking event and page hit.
 */
using UnityEngine;

public class FPSTracking : MonoBehaviour{
    public float Timeout = 60 * 1f;

    void Start(){
        InvokeRepeating("Track", Timeout, Timeout);
    }

    void Update () {
        UKFps.CalculateFps();
    }

    void Track(){
        int fps = Mathf.FloorToInt(UKFps.AvgFps);
        Tracking.TrackEvent("performance", "render", "fps", fps);
        Tracking.Track("/fps/"+fps, "fps");
    }
}
