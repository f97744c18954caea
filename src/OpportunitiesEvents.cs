/*
 * Polls the local player's position to broadcast opportunity hints and solved zones. On timers it
 * also broadcasts a regular hint, and another hint when the manager has tracked no update for a
 * while. Map markers that carry an opportunity arrive over the messenger and are kept by id for
 * CheckMarker to scan.
 */
using UnityEngine;
using TalGameCommon.Data;
using TalGameCommon.Data.Map;
using System.Collections.Generic;
using TalGameCommon.Data.Core;
using log4net;

[RequireComponent(typeof(OpportunitiesManager))]
public class OpportunitiesEvents : MonoBehaviour {
	public float TimeoutZone = 5f;
	public float TimeoutMarker = 5f;
	public float DistanceMarker = 10f;
	public float TimeoutRegularInMinutes = 1f;
	public float TimeoutWithoutNewOptInMinutes = 1f;

	public GameObject LocalPlayer;

	/// <summary>
	/// Holds only markers whose OpportunityShowed is non-empty.
	/// </summary>
	Dictionary<int, MapMarker> mapMarkerMap = new Dictionary<int, MapMarker>();
	private Zone lastZone;
	private OpportunitiesManager optManager;

	void Awake() {
		optManager = GetComponent<OpportunitiesManager>();
	}

	void Start() {
		// check for zone entry/leaving
		InvokeRepeating("CheckZone", TimeoutZone, TimeoutZone);

		// check for marker area
		InvokeRepeating("CheckMarker", TimeoutMarker + 1f, TimeoutMarker); // first with an offset

		// This check runs on a fixed 30 s cycle, while TimeoutWithoutNewOptInMinutes only sets its
		// threshold.
		InvokeRepeating("ShowNoNew", 30f, 30f);
		InvokeRepeating("ShowRegular", TimeoutRegularInMinutes * 60f, TimeoutRegularInMinutes * 60f);

		UKMessenger.AddListener<int, MapMarker>("net.MapMarkerCreate", gameObject, (int mapMarkerId, MapMarker mapMarker) => {
			// Removing first keeps Dictionary.Add from throwing on an id that is already present,
			// and drops a marker whose update cleared its opportunity.
			RemoveMarker(mapMarkerId);
			AddMarker(mapMarkerId, mapMarker);
		});

		UKMessenger.AddListener<int, MapMarker>("net.MapMarkerUpdate", gameObject, (int mapMarkerId, MapMarker mapMarker) => {
			RemoveMarker(mapMarkerId);
			AddMarker(mapMarkerId, mapMarker);
		});

		UKMessenger.AddListener<int>("net.MapMarkerDestroy", gameObject, (int mapMarkerId) => {
			RemoveMarker(mapMarkerId);
		});
	}

	void AddMarker(int mapMarkerId, MapMarker mapMarker) {
		if (string.IsNullOrEmpty(mapMarker.OpportunityShowed))
			return;
		mapMarkerMap.Add(mapMarkerId, mapMarker);
	}

	void RemoveMarker(int mapMarkerId) {
		mapMarkerMap.Remove(mapMarkerId);
	}

	// checks if last update is within timeframe; otherwise show notification
	void ShowNoNew() {
		// Compares the seconds since the last tracked update with the timeout in minutes times 60,
		// so with the default of 1, a gap of 60 s or more triggers.
		if (TimeUtils.UnixTimestamp() - optManager.UnixTimestampOfLastTrackedUpdate >= TimeoutWithoutNewOptInMinutes * 60f) {
			UKMessenger.Broadcast("opportunity.show", "mins_without_new_opt");
		}
	}

	void ShowRegular() {
		UKMessenger.Broadcast("opportunity.show", "regular");		
	}

	void CheckMarker() {
		if (LocalPlayer == null)
			return;

		Vec2 pPosInGame = InGameUnits.UnityToInGame(LocalPlayer.transform.position);

		foreach (var pair in mapMarkerMap) {
			// Distance is measured in game units after converting the player's Unity position, and
			// only the first marker in range is broadcast.
			if (pair.Value.Position.DistTo(pPosInGame) <= DistanceMarker) {
				UKMessenger.Broadcast("opportunity.show", pair.Value.OpportunityShowed);
				break; // break early, otherwise it wants to show all 10+ opportunities from the zone
			}
		}
	}

	void CheckZone() {
		if (MapCurrent.Instance != null && LocalPlayer != null) {
			var curZone = MapCurrent.Instance.GetZoneAt(LocalPlayer.transform.position);
			// Only a change to a non-null zone counts. Stepping into no zone keeps lastZone, so
			// returning to that same zone does not fire again.
			if (curZone != null && lastZone != curZone) {
				if (!string.IsNullOrEmpty(curZone.OpportunitySolved)) {
					UKMessenger.Broadcast("opportunity.solve", curZone.OpportunitySolved);
				}
				lastZone = curZone;
			}
		}
	}
}
