/*
 * Logs an error naming this object if it still exists AlertAfterTimeout seconds after Start.
 * Destroying it earlier ends the coroutine.
 */
using UnityEngine;
using System.Collections;

public class VfxAlertIfNotDestroyed : MonoBehaviour
{
    public float AlertAfterTimeout = 60f;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(AlertAfterTimeout);
        Debug.LogErrorFormat(gameObject, "vfx obj {0} is still alive, is the destroy code missing?", gameObject);
    }
}
