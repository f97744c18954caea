/*
 * Every 60 seconds, logs a warning with Promises.Config.CountFulfilledPromises whenever that count
 * is above zero.
 */
using System.Collections;
using UnityEngine;

public class PromiseDebugger : MonoBehaviour
{
    private IEnumerator Start()
    {
        while (true)
        {
            yield return new WaitForSeconds(60);

            if (Promises.Config.CountFulfilledPromises > 0)
            {
                Debug.LogWarningFormat("{0} unfinished promises", Promises.Config.CountFulfilledPromises);
            }
        }
    }
}
