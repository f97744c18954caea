/*
 * Tracks the name of the terrain texture under this object. Awake builds a map from ground id to
 * texture name out of the terrain database. Each frame, Update converts the position to in-game
 * units, finds the map zone there and looks up the ground type at that point.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioGroundScanner : MonoBehaviour
{
    public string CurrentGroundSplatTexture;
    public AssetTerrainDb AssetTerrainDb;

    Dictionary<int, string> terrainQuickAccess = new Dictionary<int, string>();
    static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(AudioGroundScanner));
    private void Awake()
    {
        foreach (var entry in AssetTerrainDb.Terrains)
        {
            // If a GroundId appears twice, the later entry's texture name wins.
            terrainQuickAccess[entry.GroundId] = entry.Tex.name;
        }
    }

    void Update()
    {
        if (PrilaRia.LoadingState.Instance == null || PrilaRia.LoadingState.Instance.Map == null)
        {
            return;
        }
        var pos2 = InGameUnits.UnityToInGame(transform.position);
        var zone = PrilaRia.LoadingState.Instance.Map.GetZoneQuick(pos2);
        if (zone != null)
        {
            var groundId = zone.GetGroundTypeAt(pos2).GroundId;
            if (terrainQuickAccess.ContainsKey(groundId))
            {
                CurrentGroundSplatTexture = terrainQuickAccess[groundId];
            }
            else
            {
                // An unknown id leaves the previous texture name in place.
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("missing groundid {0}", groundId);
                }
            }
        }
    }
}
