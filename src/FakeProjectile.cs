/*
 * Flies a locally spawned projectile in a straight line between ProjectileState's start and end
 * positions, over its start and end game times. It faces along that line and destroys itself once
 * the end time has passed.
 */
using UnityEngine;

[RequireComponent(typeof(ProjectileState))]
public class FakeProjectile : MonoBehaviour
{
    private ProjectileState projectileState;

    void Awake()
    {
        projectileState = GetComponent<ProjectileState>();
    }

    void Start()
    {
        Vector3 startPossition = projectileState.StartPosition;
        Vector3 forward = projectileState.EndPosition - startPossition;
        transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
    }

    void Update()
    {
        float now = Time.time;
        // Times 0 to 2 at now 0.5 give 0.25, a quarter of the path. Vector3.Lerp clamps the factor
        // to 0..1.
        float lerpPoint = UKMathHelper.MapIntoRange(now, projectileState.StartGameTime, projectileState.EndGameTime, 0, 1);
        transform.position = Vector3.Lerp(projectileState.StartPosition, projectileState.EndPosition, lerpPoint);
        if (now > projectileState.EndGameTime)
        {
            Destroy(gameObject);
        }
    }
}
