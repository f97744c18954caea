/*
 * Shows or hides one spawned map zone and keeps its terrain and fog of war in step. SetVisible
 * turns direct children on or off, leaving out the terrain loader's child and any child marked
 * ZoneCullingDontCull. Becoming visible rebuilds fog of war over the zone's area and loads
 * terrain; becoming hidden unloads terrain.
 */
using UnityEngine;

public class MapZone : MonoBehaviour {
    public TalGameCommon.Data.Map.Map Map;
    public TalGameCommon.Data.Map.Zone Zone;

    bool _isVisible;
    bool _isInitialized;

    public TerrainLoader TerrainLoader;

    public bool IsVisible { get { return _isVisible; } }
    
    public void SetVisible(bool isVisible) {
        // The initialised flag makes the first call always apply, even when it asks for the
        // default hidden state.
        if (_isVisible != isVisible || !_isInitialized) {
            _isInitialized = true;
            
            _isVisible = isVisible;
        
            foreach (Transform transformChild in transform) {
                bool doChange = false;
                
                // dont affect terrain loader (since we handle that automatically)
                if (TerrainLoader != null && TerrainLoader.transform == transformChild) {
                    doChange = true;
                }
                
                // dont cull the clutter (which is a complete scene)
                if (transformChild.GetComponent<ZoneCullingDontCull>() != null) {
                    doChange = true;
                }
                
                if (!doChange) {
                    transformChild.gameObject.SetActive(isVisible);                    
                }
            }

            // FOW update visibility
            if (isVisible) {
                // Fog is rebuilt over the zone's AABB using in-game X and Y as world x and z, with
                // a fixed height of 20.
                var center = Zone.AABB.Center;
                var size = Zone.AABB.Size;
                if (FOWSystem.instance != null) {
                    FOWSystem.RebuildArea(new Bounds(
                        new Vector3(center.X, 0, center.Y), 
                        new Vector3(size.X, 20f, size.Y))
                    );
                }

                if (TerrainLoader != null) {
                    TerrainLoader.Load();
                }                
            } else {
                if (TerrainLoader != null) {
                    TerrainLoader.Unload();                    
                }
            }
        }    
    }
}
