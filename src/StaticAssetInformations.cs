/*
 * Tags a static asset prefab with a detail level and lowers that level at small scales.
 * GetDetailWithScaling measures scale by vector magnitude, so a uniform scale s gives about 1.73
 * times s. A missing component counts as UNKNOWN.
 */
using TalGameCommon.Data.Core;
using UnityEngine;

public class StaticAssetInformations : MonoBehaviour {
	public DetailType Detail = DetailType.UNKNOWN;
	public float IgnoreCollisionAreaThreshold = 0.1f;

	public enum DetailType {
		UNKNOWN = 0,
		TINY_DETAIL,
		DETAIL,
		IMPORTANT
	}

	public static StaticAssetInformations.DetailType GetDetailWithScaling(StaticAssetInformations staticAssetInfo, Vector3 scale) {
		StaticAssetInformations.DetailType detail = (staticAssetInfo != null ? staticAssetInfo.Detail : StaticAssetInformations.DetailType.UNKNOWN);

		// Example: scale (0.3, 0.3, 0.3) has a magnitude of about 0.52, which turns UNKNOWN or
		// IMPORTANT into DETAIL.
		float scaling = scale.magnitude;

		switch (detail) {
		case StaticAssetInformations.DetailType.UNKNOWN:
			// UNKNOWN uses the same thresholds as IMPORTANT but stays UNKNOWN at 0.75 and above.
			if (scaling < 0.5f) {
				return StaticAssetInformations.DetailType.TINY_DETAIL;
			} else if (scaling < 0.75f) {
				return StaticAssetInformations.DetailType.DETAIL;
			} else
				return StaticAssetInformations.DetailType.UNKNOWN;
		// Between 0.5 and 0.75 IMPORTANT drops to DETAIL, and under 0.5 to TINY_DETAIL.
		case StaticAssetInformations.DetailType.IMPORTANT:
			if (scaling < 0.5f) {
				return StaticAssetInformations.DetailType.TINY_DETAIL;
			} else if (scaling < 0.75f) {
				return StaticAssetInformations.DetailType.DETAIL;
			} else
				return StaticAssetInformations.DetailType.IMPORTANT;
		case StaticAssetInformations.DetailType.DETAIL:
			if (scaling < 0.5f) {
					return StaticAssetInformations.DetailType.TINY_DETAIL;
			} else
				return StaticAssetInformations.DetailType.DETAIL;
		// TINY_DETAIL never changes, and DETAIL drops only below 0.5.
		case StaticAssetInformations.DetailType.TINY_DETAIL:
			return StaticAssetInformations.DetailType.TINY_DETAIL;
		default:
			return detail;
		}
	}
}
