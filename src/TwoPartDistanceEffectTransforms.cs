/*
 * Moves optional start and target transforms to the two effect positions, both raised by the same
 * height offset; an offset of 1.5 moves a point at y 0 to y 1.5.
 */
using UnityEngine;

public class TwoPartDistanceEffectTransforms : MonoBehaviour {

	public Transform transStart;
	public Transform transTarget;

	public float m_fHeightOffset; // + is higher

	public void SetParameter(VfxManager.EffectParameter param) {
		var pos0 = param.Pos0;
		pos0.y+=m_fHeightOffset;
		var pos1 = param.Pos1;
		pos1.y+=m_fHeightOffset;
		if (transStart != null) {
			transStart.position = pos0;
		}
		if (transTarget != null) {
			transTarget.position = pos1;
		}
	}
}
