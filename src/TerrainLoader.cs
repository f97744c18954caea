/*
 * Loads a terrain prefab asynchronously from Resources and parents it under this object, tracking
 * both its current and its desired load state. Load and Unload only set the desired state and call
 * _Check. Loading starts at once, but the terrain is destroyed only when _Check runs with
 * forceUnloadNow, which the periodic unloader does.
 */
using UnityEngine;
using System.Collections;

public class TerrainLoader : UKListedBehaviour<TerrainLoader> {
    public enum StateType
    {
        NOT_LOADED,
        LOADING,
        LOADED,
    }

    public string BaseFolder = "Terrain/";
    public string AssetName;

    GameObject TerrainObject;

    public StateType State;
    public StateType DesiredState;

    public ResourceRequest LoadPrefabAsync(string name){
		// BaseFolder ends with a slash, so a name 'X' loads 'Terrain/X'.
		return Resources.LoadAsync(BaseFolder + name, typeof(GameObject));
    }

    /// <summary>
    /// Polls the request once per frame until it is done, then instantiates the prefab and resets
    /// its local transform under this object.
    /// </summary>
    IEnumerator CoLoad(){
        State = StateType.LOADING;
        var req = LoadPrefabAsync(AssetName);
        while (!req.isDone){
            yield return null;
		}
        TerrainObject = Instantiate(req.asset) as GameObject;
        TerrainObject.transform.SetParent(transform);
        TerrainObject.transform.ResetTransformLocal();
        State = StateType.LOADED;
	    _Check(false, false);
    }

    private bool InUse
    {
		get {
			return (State == StateType.LOADED || State == StateType.LOADING) && DesiredState == StateType.LOADED;
		}
    }

    /// <summary>
    /// Returns true only when it destroyed the terrain, so the caller knows to free unused assets.
    /// While LOADING, neither branch acts, so an Unload during loading leaves the object in place
    /// until a later forced check.
    /// </summary>
    public bool _Check(bool forceUnloadNow, bool callUnloadAssets) {
		// Starting only from NOT_LOADED stops a second Load during loading from starting another
		// coroutine.
		if (State == StateType.NOT_LOADED && DesiredState == StateType.LOADED) {
			StartCoroutine(CoLoad());
		}else{
			if(forceUnloadNow && (State == StateType.LOADED && DesiredState == StateType.NOT_LOADED)){
				Destroy(TerrainObject);
				TerrainObject = null;
				if(callUnloadAssets){
					Resources.UnloadUnusedAssets();
				}
                State = StateType.NOT_LOADED;
				return true;
			}
		}
		return false;
	}

    public void Load(){
        DesiredState = StateType.LOADED;
	    _Check(false, false);
    }
    public void Unload(){
        DesiredState = StateType.NOT_LOADED;
	    _Check(false, false);
    }
}
