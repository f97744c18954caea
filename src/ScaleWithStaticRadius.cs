/*
 * Sets every listed object's uniform scale to Factor times the static's radius; for example,
 * Factor 2 and Radius 3 give scale 6 on each axis.
 */
using System.Collections.Generic;
using UnityEngine;
using TalGameCommon.Utils;

public class ScaleWithStaticRadius : MonoBehaviour
{
	public List<GameObject> GameObjects;
	public float Factor;

	void OnSpawnStatic(TalGameCommon.Data.Static info)
	{
		foreach (var go in GameObjects)
		{
			go.transform.localScale = Vector3.one * Factor * info.Radius;
		}
	}
}
