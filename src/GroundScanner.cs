/*
 * Maps a Unity world position to the terrain asset for the ground there. Awake indexes
 * AssetTerrainDb by GroundId. GetAt converts the position to in-game coordinates, finds the zone
 * in the loaded map and reads the ground type at that point.
 */
using System.Collections.Generic;
using TalGameCommon.Data.Map;
using UnityEngine;

public class GroundScanner : MonoBehaviour {
    private readonly Dictionary<int, AssetTerrain> terrainQuickAccess = new Dictionary<int, AssetTerrain>();
    public string LastGroundSplatTexture;
    private static readonly log4net.ILog log =  log4net.LogManager.GetLogger(typeof(GroundScanner));

    public AssetTerrainDb AssetTerrainDb;

    private void Awake() {
        foreach (var terrain in AssetTerrainDb.Terrains) {
            // A later terrain with the same GroundId overwrites an earlier one.
            terrainQuickAccess[terrain.GroundId] = terrain;
        }
    }

	public AssetTerrain GetAt(Vector3 pos, out bool hasRoad, out bool hasGrass) {
	    hasRoad = false;
	    hasGrass = false;

        // Before a map is loaded, returns null with both flags false.
        if (PrilaRia.LoadingState.Instance == null || PrilaRia.LoadingState.Instance.Map == null) {
            return null;
        }

        var pos2 = InGameUnits.UnityToInGame(pos);
        var zone = PrilaRia.LoadingState.Instance.Map.GetZoneQuick(pos2);
        if (zone == null) {
            if (log.IsWarnEnabled) log.WarnFormat("ground not found at {0}", pos);
            return null;
        } else {
            var groundType = zone.GetGroundTypeAt(pos2);
            var groundId = groundType.GroundId;
            // The flags are set even when no terrain asset matches the ground id.
            hasRoad = groundType.HasRoad;
            hasGrass = groundType.HasGrass;

            if (terrainQuickAccess.ContainsKey(groundId)) {
                var terrain = terrainQuickAccess[groundId];
                // Keeps the last match's texture name; a miss doesn't clear it.
                LastGroundSplatTexture = terrain.Tex.name;
                return terrain;
            }

            if (log.IsDebugEnabled) log.DebugFormat("missing groundid {0}", groundId);
            return null;
        }
	}
}
