/*
 * Creates, moves, swaps and removes the scene objects for static world entities, keyed by entity
 * id in two maps: one holds each spawned object, the other its latest Static data. Messenger
 * events update an existing entry's position, asset or info text; an asset change despawns the
 * entry and spawns it again. Spawning, moving and despawning each queue a fog-of-war rebuild over
 * the collider's footprint two frames later, and spawn and despawn are broadcast as "static.spawn"
 * and "static.despawn".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Scripting;
using UnityEngine;

public class StaticManager : UKUnitySingletonManuallyCreated<StaticManager> {
	Dictionary<int, GameObject> staticGameObjectMap = new Dictionary<int, GameObject>();
	Dictionary<int, Static> staticInfoMap = new Dictionary<int, Static>();

	public Vector3 RandomOffsetToFightZFighting;

	void Start() {
		UKMessenger.AddListener<int, string>("ev.static_asset", gameObject, OnUpdateStaticAsset);
		UKMessenger.AddListener<int, Vec2>("ev.static_position", gameObject, OnUpdateStaticPosition);
		UKMessenger.AddListener<int, string, UKTuple<string, Dictionary<string, TalGameCommon.Data.Scripting.Value>>>("ev.info_text", gameObject, new UKCallback<int, string, UKTuple<string, Dictionary<string, TalGameCommon.Data.Scripting.Value>>>((entityId, text, pair) => {
			this.OnUpdateInfoText(entityId, text, pair.a, pair.b);
		}));
	}

	void OnUpdateInfoText(int entityId, string text, string uiTemplate, Dictionary<string, TalGameCommon.Data.Scripting.Value> keyValueMap) {
		// Info text for an id that has not been spawned yet is dropped, not queued.
		if (this.staticInfoMap.ContainsKey(entityId)) {
			this.staticInfoMap[entityId].InfoText = text;
			this.staticInfoMap[entityId].InfoTextTemplate = uiTemplate;
			this.staticInfoMap[entityId].InfoTextKeyValueMap = keyValueMap;
		}
	}

	void OnUpdateStaticPosition(int entityId, Vec2 pos) {
		if (this.staticGameObjectMap.ContainsKey(entityId)) {
			var gameObject = this.staticGameObjectMap[entityId];
			// Each move adds a fresh random fraction of RandomOffsetToFightZFighting, so the
			// offset differs from the one chosen at spawn.
			Vector3 randomOffset = RandomOffsetToFightZFighting * UnityEngine.Random.value;
			gameObject.transform.position = InGameUnits.InGameToUnity(pos) + randomOffset;
			RebuildFowForObject(gameObject);
		}
	}

	void OnUpdateStaticAsset(int entityId, string asset) {
		if (this.staticGameObjectMap.ContainsKey(entityId)) {
			// The stored data is read before DespawnStatic removes it; the entry then respawns
			// under the same id with the new asset.
			Static aStatic = this.staticInfoMap[entityId];
			aStatic.Asset = asset;
			this.DespawnStatic(entityId);
			this.SpawnStatic(aStatic);
		}
	}

	public void SpawnStatic(Static aStatic) {
		if (this.staticGameObjectMap.ContainsKey(aStatic.Id) == false) {
			this.staticInfoMap[aStatic.Id] = aStatic;
			GameObject gameObject = GameObject.Instantiate(InGamePrefabDb.Instance.FindPrefabByNameCached(aStatic.Asset, "Cube"));
			gameObject.name = "s_" + aStatic.Id;
			EntityInfo entityInfo = gameObject.AddComponent<EntityInfo>();
			entityInfo.EntityId = aStatic.Id;
			entityInfo.Type = EntityInfo.EntityType.Static;
			entityInfo.Radius = aStatic.Radius;
			gameObject.transform.parent = this.transform;
			gameObject.ResetTransformLocal();
			// Components on the new object receive the Static data through OnSpawnStatic before
			// the object is registered or positioned.
			gameObject.SendMessage("OnSpawnStatic", aStatic, SendMessageOptions.DontRequireReceiver);
			this.staticGameObjectMap[aStatic.Id] = gameObject;
			Vector3 randomOffset = RandomOffsetToFightZFighting * UnityEngine.Random.value;
			gameObject.transform.position = InGameUnits.InGameToUnity(aStatic.Position) + randomOffset;
			RebuildFowForObject(gameObject);
			UKMessenger.Broadcast<int, Static, GameObject>("static.spawn", aStatic.Id, aStatic, gameObject);
		} else {
			// For an id that is already spawned, only the position and stored data change: there
			// is no random offset, rebuild or broadcast.
			this.staticGameObjectMap[aStatic.Id].transform.position = InGameUnits.InGameToUnity(aStatic.Position);
			this.staticInfoMap[aStatic.Id] = aStatic;
		}
	}

	public GameObject FindByEntityId(int id) {
		if (this.staticGameObjectMap.ContainsKey(id)) {
			return this.staticGameObjectMap[id];
		}
		return null;
	}

	public void DespawnStatic(int id) {
		if (this.staticGameObjectMap.ContainsKey(id)) {
			this.staticInfoMap.Remove(id);
			GameObject thisGameobject = this.staticGameObjectMap[id];
			// The rebuild is queued before Destroy, while the collider bounds can still be read;
			// the coroutine runs on this manager, not on the destroyed object.
			RebuildFowForObject(thisGameobject);
			GameObject.Destroy(thisGameobject);
			this.staticGameObjectMap.Remove(id);
			UKMessenger.Broadcast<int>("static.despawn", id);
		}
	}

	private void RebuildFowForObject(GameObject o) {
		var col = o.GetComponentInChildren<Collider>();
		if (col != null) {
			Bounds colB = col.bounds;
			colB.size = colB.size.SetY(1000f);

			MarkForFowRebuild(colB);
		}
	}

	private void MarkForFowRebuild(Bounds b) {
		StartCoroutine(CoMarkForFowRebuild(b));
	}

	private IEnumerator CoMarkForFowRebuild(Bounds b) {
		// Waits for two end-of-frame points, then skips the rebuild when no FOWSystem instance
		// exists.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		if (FOWSystem.instance != null) {
			FOWSystem.RebuildArea(b);
		}
	}
}
