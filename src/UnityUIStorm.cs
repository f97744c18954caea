/*
 * Publishes the storm's current safe area to shaders each frame as normalized minimap coordinates,
 * together with a running timer. The SandStorm safe rectangle at the extrapolated game time is
 * shifted by the map's minimum corner and divided by the map size. The result is packed as (min x,
 * max y, max x, min y) into _StormSafeZoneMinimapTexSpace.
 */
using TalGameCommon.Data.Core;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIStorm : MonoBehaviour
{
    public UnityUIDataGlobal Global;
    public RawImage FogImage;

    float timer;

    void Start()
    {
        
    }

    void Update()
    {
        timer += Time.deltaTime;
        var worldRect = Global.MapBoundsInWorldSpace;

        var safeZone = new Rect2();
        if (SandStorm.Instance != null)
        {
            safeZone = SandStorm.Instance.SafeArea.CalculateAt(PrilaRia.Game.Instance.GameTimeLocalExtrapolated);
        }

        var safeZoneMinInWorldSpace = safeZone.Min.ToVector2() - worldRect.min;
        var safeZoneMaxInWorldSpace = safeZone.Max.ToVector2() - worldRect.min;

        var safeZoneInTexSpace = new Vector4();
        // Example: a map with min (0,0) and size 1000x1000 and a safe area from (200,300) to
        // (600,700) give (0.2, 0.7, 0.6, 0.3).
        safeZoneInTexSpace.x = Mathf.Abs(safeZoneMinInWorldSpace.x / worldRect.width);
        safeZoneInTexSpace.y = Mathf.Abs(safeZoneMaxInWorldSpace.y / worldRect.height);
        safeZoneInTexSpace.z = Mathf.Abs(safeZoneMaxInWorldSpace.x / worldRect.width);
        safeZoneInTexSpace.w = Mathf.Abs(safeZoneMinInWorldSpace.y / worldRect.height);


        Shader.SetGlobalVector("_StormSafeZoneMinimapTexSpace", safeZoneInTexSpace);
        // Seconds accumulated across this component's Updates.
        Shader.SetGlobalFloat("_Timer", timer);

        
    }
}
