/*
 * Coroutine helpers that wait one frame at a time until a promise settles, a condition holds, or a
 * real-time deadline passes.
 */
using System;
using System.Collections;
using Promises;
using UnityEngine;

public static class CoroutineTools
{
    public static IEnumerator CoWaitForPromise(Promise p)
    {
        while (!p.IsFulfilled && !p.IsRejected && !p.IsResolved)
            yield return null;
    }

    public static IEnumerator CoWaitForCondition(Func<bool> condition)
    {
        // A null condition ends the wait at once.
        while (condition != null && !condition())
            yield return null;
    }

    public static IEnumerator CoWaitForConditionOrTimeout(float timeout, Func<bool> condition)
    {
        // Uses unscaled real time, so a timeScale of zero does not stall the timeout.
        var curTime = Time.realtimeSinceStartup;
        var endTime = curTime + timeout;
        while (condition != null && !condition() && Time.realtimeSinceStartup < endTime)
            yield return null;
    }
}
