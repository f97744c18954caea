/*
 * Start and Update have empty bodies, so the component has no behaviour.
 */
using UnityEngine;

public class WBAudioTriggerMap : MonoBehaviour
{
    private void Start()
    {
    }
    private void Update()
    {
    }
}
