/*
 * A singleton marker whose transform is the fallback listening position for AudioListenerHelper.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class AudioListenerPosition : UKUnitySingletonManuallyCreated<AudioListenerPosition>
{
}
