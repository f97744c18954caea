/*
 * Each frame it picks, for every label, the AudioDistance instance nearest to this object, judged
 * by the highest relative value, and only that instance sends its values to Pd. Several sources
 * that share a label therefore drive one set of Pd channels, and the nearest one wins.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioDistanceTracker : MonoBehaviour
{
    // nearest relative distance
    public Dictionary<string, float> _nearestRelativeDistances = new Dictionary<string, float>();
    public Dictionary<string, AudioDistance> _nearestAudioDistance = new Dictionary<string, AudioDistance>();

    void Update()
    {
        // Both maps are rebuilt from scratch each frame, so instances that have been removed and
        // labels no longer present drop out.
        _nearestRelativeDistances.Clear();
        _nearestAudioDistance.Clear();

        var pos = transform.position;
        foreach (AudioDistance ad in UKListedBehaviour<AudioDistance>.Instances)
        {
            float relative = ad.CalculateRelativeDistanceTo(pos);

            if (!_nearestRelativeDistances.ContainsKey(ad.Label))
            {
                _nearestRelativeDistances[ad.Label] = relative;
                _nearestAudioDistance[ad.Label] = ad;
            }
            else
            {
                float oldRelative = _nearestRelativeDistances[ad.Label];
                // A higher relative value means nearer; on a tie the first instance found is kept.
                if (relative > oldRelative)
                {
                    _nearestRelativeDistances[ad.Label] = relative;
                    _nearestAudioDistance[ad.Label] = ad;
                }
            }
        }

        foreach (var entry in _nearestAudioDistance)
        {
            float r = _nearestRelativeDistances[entry.Key];
            entry.Value.SendRelativeDistanceToPd(pos, r);
        }
    }

    void OnDrawGizmos()
    {
        foreach (var entry in _nearestAudioDistance)
        {
            var distance = _nearestRelativeDistances[entry.Key];
            // The colour runs from red when the source is far (0) to green when it is near (1).
            Gizmos.color = Color.Lerp(Color.red, Color.green, distance);
            Gizmos.DrawRay(transform.position, entry.Value.transform.position);
        }
    }

}
