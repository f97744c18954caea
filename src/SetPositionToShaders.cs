/*
 * Every LateUpdate publishes this object's position, shifted along z by zDisplacement, as
 * _PlayerPos for shaders, together with the falloff and bend-strength globals. The gizmo marks the
 * same shifted point.
 */
using UnityEngine;

public class SetPositionToShaders : MonoBehaviour {

	public float PlayerDistanceFalloff = 10f;
	public float PlayerBendStrength = 1f;

	public float zDisplacement;

	void LateUpdate () {
		Vector3 pos = this.transform.position;
		Shader.SetGlobalVector("_PlayerPos", new Vector4(pos.x, pos.y, pos.z + zDisplacement, 0));
		Shader.SetGlobalFloat("_PlayerDistanceFalloff", PlayerDistanceFalloff);
		Shader.SetGlobalFloat("_PlayerBendStrength", PlayerBendStrength);
	}

	void OnDrawGizmosSelected() {
		Vector3 pos = this.transform.position + new Vector3(0, 0, zDisplacement);
		Gizmos.color = Color.magenta;
		Gizmos.DrawSphere(pos, 1f);
	}
}
