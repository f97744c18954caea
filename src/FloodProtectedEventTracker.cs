/*
 * Rate-limits events by name: the first emission always passes, and later ones pass only when more
 * than TimeTreshold seconds have gone by since the last allowed one.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloodProtectedEventTracker : MonoBehaviour
{
    private Dictionary<string, float> lastTrackedAndAllowed = new Dictionary<string, float>();

    public float TimeTreshold = 0.1f;

    public bool TryToEmit(string eventName)
    {
        if (lastTrackedAndAllowed.ContainsKey(eventName))
        {
            // Rejected attempts do not reset the timer. Example with a threshold of 0.1: 1.00
            // passes, 1.05 fails, 1.12 passes.
            if (Time.time - lastTrackedAndAllowed[eventName] > TimeTreshold)
            {
                lastTrackedAndAllowed[eventName] = Time.time;
                return true;
            }
        }
        else
        {
            lastTrackedAndAllowed[eventName] = Time.time;
            return true;
        }

        return false;
    }
}
