/*
 * Shows a remote copy of an object from snapshots LGNetwork passes to Receive, rendered TimeDelay
 * seconds in the past. Each frame copies the public tuning values into remotePos, so inspector
 * edits apply live, then sets the position from SmoothGet with the delayed time, frame time and
 * current position.
 */
using UnityEngine;
using UnityEngine.UI;

public class LGRemote : UKListedBehaviour<LGRemote>
{
    public int Id;
    public float Speed = 5.0f;
    public float TimeDelay = 0.1f;

    MireVio.RemotePosition remotePos = new MireVio.RemotePosition();

    public float ExtrapolateDeltaTimeLimit = 0.5f;
    public float ForceCorrectionThreshold = 2f;
    public float CorrectionSpeedFactor = 1.1f;
    public float IgnoreCorrectionThreshold;
    public float SMTimeOffset;
    public float SMDistanceThreshold;

    // Use this for initialization
    void Start()
    {

    }
	
    // Update is called once per frame
    void Update()
    {
        remotePos.ExtrapolateDeltaTimeLimit = ExtrapolateDeltaTimeLimit;
        remotePos.ForceCorrectionThreshold = ForceCorrectionThreshold;
        remotePos.CorrectionSpeedFactor = CorrectionSpeedFactor;
        remotePos.IgnoreCorrectionThreshold = IgnoreCorrectionThreshold;
        remotePos.SMTimeOffset = SMTimeOffset;
        remotePos.SMDistanceThreshold = SMDistanceThreshold;

        transform.position = remotePos.SmoothGet(Time.time - TimeDelay, Time.deltaTime, transform.position);

    }

    public void Receive(int seqNr, double currentTime, Vector3 currentPosition, Vector3 currentInput) {
        // Input is scaled by Speed into a velocity, so it matches the sender's motion only when
        // both Speed values agree.
        remotePos.Set(seqNr, currentTime, currentPosition, currentInput * Speed, false);
    }

    void OnDrawGizmos() {
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(transform.position, remotePos.Get(Time.time).a);
    }
}
