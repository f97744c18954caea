/*
 * Tells Pd when footsteps on one ground texture should be heard. The sound is on while the body
 * moves over the texture named GroundSplatTexture, as reported by the AudioGroundScanner.
 */
using UnityEngine;

[RequireComponent(typeof(AudioGroundScanner))]
public class AudioFootsteps : MonoBehaviour
{
    public string GroundSplatTexture;
    public bool LastTrackedState;
    public string Label;
    private AudioGroundScanner scanner;

    public BodyState BodyState;

    void Awake()
    {
        scanner = GetComponent<AudioGroundScanner>();
        if (this.BodyState == null)
        {
            this.BodyState = GetComponent<BodyState>();
        }
    }

    void Update()
    {
        bool isMoving = this.BodyState.IsMoving;

        var isFootstepAudible = scanner.CurrentGroundSplatTexture == GroundSplatTexture && isMoving;
        
        // Only changes are sent, as 1 or 0 on Label, so Pd gets one message per switch instead of
        // one per frame.
        if (isFootstepAudible != LastTrackedState)
        {
            KalimbaPd.SendFloat((isFootstepAudible ? 1f : 0f), Label);
            LastTrackedState = isFootstepAudible;
        }
    }
}
