/*
 * Broadcasts the shake_cam message once, delayTime seconds after the object starts.
 */
using UnityEngine;

public class CallCamShake : MonoBehaviour
{
    public float delayTime;
    void Start()
    {
        Invoke("callShake",delayTime);
    }
    void callShake()
    {
        UKMessenger.Broadcast("shake_cam");
    }
}
