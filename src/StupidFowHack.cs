using UnityEngine;
using System.Collections;

/// <summary>
/// If it takes 5 fixed frame to synchronize everything in the cluster then I'll do this
/// </summary>
public class StupidFowHack : MonoBehaviour {

	/// <summary>
	/// This waits five frames, then disables FOWEffect for one frame and enables it again.
	/// </summary>
	IEnumerator Start()
	{
		for (int i = 0; i < 5; i++)
		{
			yield return new WaitForEndOfFrame();
		}

		var fow = GetComponent<FOWEffect>();
		fow.enabled = false;

		yield return new WaitForEndOfFrame();

		fow.enabled = true;

		yield return new WaitForEndOfFrame();
	}
}
