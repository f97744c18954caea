/*
 * Every Timeout seconds, makes each terrain loader reconcile its state with forced unloading, and
 * calls UnloadUnusedAssets once if any terrain was destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TerrainLoaderUnloader : MonoBehaviour {
	public float Timeout = 10f;

	IEnumerator Start()
    {
		while(true){
			yield return new WaitForSeconds(Timeout);
			bool something = false;
			foreach(var terrain in TerrainLoader.InstancesAll){
				// Passing false defers the asset unload so that it runs at most once per sweep.
				var status = terrain._Check(true, false);
				something |= status;
			}
			if(something){
				Resources.UnloadUnusedAssets();
			}
		}
	}
}
