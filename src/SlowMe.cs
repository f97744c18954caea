/*
 * Stalls the main thread SleepTimeInMs milliseconds every frame, lowering frame rate.
 */
using System.Threading;
using UnityEngine;

public class SlowMe : MonoBehaviour {

	public int SleepTimeInMs;

	void Update () {
		Thread.Sleep(this.SleepTimeInMs);
	}
}
