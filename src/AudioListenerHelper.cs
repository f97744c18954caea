/*
 * Gives the position that audio is heard from: the main controlled body if there is one, otherwise
 * the AudioListenerPosition singleton, and otherwise the world origin.
 */
using UnityEngine;
using DarkTonic.MasterAudio;


public class AudioListenerHelper
{
    public static Vector3 Position
    {
        get
        {
            if (UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance != null)
            {
                var bs = UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance.GetMainControlledBodyState();
                if (bs != null)
                {
                    return bs.transform.position;
                }
            }

            if (UKUnitySingletonManuallyCreated<AudioListenerPosition>.Instance != null)
            {
                return UKUnitySingletonManuallyCreated<AudioListenerPosition>.Instance.transform.position;
            }

            return Vector3.zero;
        }
    }
}
