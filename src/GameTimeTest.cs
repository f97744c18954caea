/*
 * Once a second feeds a MonotoneDouble a noisy target near twice the elapsed time; each frame it
 * advances its local time and places the object at x equal to NiceValue.
 */
using MireVio;
using UnityEngine;
using UnitySampleAssets.CrossPlatformInput;
using System.Collections;

public class GameTimeTest : MonoBehaviour
{
	MonotoneDouble s = new MonotoneDouble();
	IEnumerator Start()
	{
		s.Init(0, 2);
		while(true)
		{
			yield return new WaitForSeconds(1f);
			s.SetUgly((Time.time * 2.0f) + Random.Range(-2.0f, 2.0f));
		}
	}

	void Update()
	{
		s.AddLocalTime(Time.deltaTime);
		transform.position = new Vector3((float)s.NiceValue, 0, 0);
	}
}
