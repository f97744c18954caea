/*
 * Runs an endless coroutine that refreshes each active listed FootstepDestroyer, yielding one
 * frame after every RefreshesPerFrame refreshes so the work spreads across frames.
 */
using System.Collections;
using UnityEngine;

public class FootstepRefresher : MonoBehaviour
{
    public int RefreshesPerFrame = 1;

    private IEnumerator Start()
    {
        int count = 0;
        while (true)
        {
            for (int i = 0;i<UKListedBehaviour<FootstepDestroyer>._instances.Count;i++)
            {
                FootstepDestroyer fd = UKListedBehaviour<FootstepDestroyer>._instances[i];
                if (fd != null && fd.isActiveAndEnabled)
                {
                    fd.Refresh();
                    count++;
                }

                if (count >= RefreshesPerFrame)
                {
                    count = 0;
                    yield return null;
                }
            }
            // Without this yield an empty or all-inactive list would loop forever inside one
            // frame.
            yield return null;
        }
    }
}
