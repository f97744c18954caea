/*
 * In LateUpdate, after normal updates, places displaceCamera at CachedTransform's position plus a
 * fixed displacement.
 */
using UnityEngine;

public class DisplacedFollowCamera : UKMonoBehaviour
{
    public Vector3 displacement;

    public Transform displaceCamera;

    void LateUpdate()
    {
        displaceCamera.position = CachedTransform.position + displacement;
    }
}
