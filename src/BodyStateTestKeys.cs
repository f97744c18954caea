/*
 * Debug helper that flips the sibling BodyState's dead flag on each K press and draws a one-line
 * legend of the test keys.
 */
using UnityEngine;

[RequireComponent(typeof(BodyState))]
public class BodyStateTestKeys : MonoBehaviour
{
    BodyState bodyState;

    void Awake()
    {
        bodyState = GetComponent<BodyState>();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.K))
        {
            bodyState.IsDead = !bodyState.IsDead; 
        }
    }

    private void OnGUI()
    {
        GUILayout.Box("WASD: move, LMB: 1.skill, RMB: 2.skill, K: die");
    }
}
