/*
 * Runs a callback after a delay in seconds, using a coroutine on one shared manager instance.
 */
using UnityEngine;
using System.Collections;

public class InvokeManager : UKUnitySingletonManuallyCreated<InvokeManager>
{
    public void InvokeLater(System.Action fun, float delay)
    {
        StartCoroutine(CoInvokeLater(fun, delay));
    }

    IEnumerator CoInvokeLater(System.Action fun, float delay)
    {
        yield return new WaitForSeconds(delay);

        // A null callback still waits out the delay and then does nothing.
        if (fun != null)
        {
            fun();
        }
    }
}
