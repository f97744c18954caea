/*
 * Spins this object every frame about its local axes, at the set degrees per second, scaled by
 * frame time.
 */
using UnityEngine;

public class VFX_rotateThis : MonoBehaviour {
    [SerializeField] private float rotationSpeedX = 90f;
    [SerializeField] private float rotationSpeedY;
    [SerializeField] private float rotationSpeedZ;

    private void Update() {
        transform.Rotate(new Vector3(rotationSpeedX, rotationSpeedY, rotationSpeedZ) * Time.deltaTime);
    }
}
