/*
 * Polls the storm state and the shrinking safe area from the global data store, and feeds them to
 * shaders every frame. Start schedules UpdateSafeArea to run first after Timeout seconds and then
 * every Timeout seconds. Each run issues eleven reads, and each callback writes one field of
 * IsStormActive or SafeArea when its read completes. In testing mode the poll instead installs a
 * fixed box from TestingRect. Update evaluates SafeArea at the extrapolated local game time and
 * publishes a 0/1 storm strength plus the safe rectangle's corners in fog-of-war texture space.
 */
using UnityEngine;
using TalGameCommon.Data.Scripting;
using PrilaRia;
using TalGameCommon.Data.Physics;
using TalGameCommon.Data.Core;

public class SandStorm : UKUnitySingletonManuallyCreated<SandStorm>
{
    /// <summary>
    /// Seconds before the first poll and between polls; it is read only when Start runs.
    /// </summary>
    public float Timeout = 5f;
    public bool IsStormActive;
    public ShrinkingBox SafeArea = new ShrinkingBox();

    public bool IsTesting;
    public Rect TestingRect;
    
    void Start()
    {
        InvokeRepeating("UpdateSafeArea", Timeout, Timeout);
    }

    void UpdateSafeArea()
    {
        // game act only on client
        if ( DataServiceDataStore.Instance == null )
        {
            return;
        }
        if ( Game.Instance == null || Game.Instance.State != GameState.InGame )
        {
            return;
        }
        if ( IsTesting == true )
        {
            var myRect = new Rect2(TestingRect.xMin, TestingRect.yMin, TestingRect.xMax, TestingRect.yMax);
            Debug.Log(myRect);
            IsStormActive = true;
            // Min and max rectangles are the same and ShrinkTime is zero, so the box stays fixed
            // at the testing rectangle from the current game time.
            SafeArea = new ShrinkingBox()
            {
                BaseTime = GameTime.Instance.TimeGame,
                MinRect = myRect,
                MaxRect = myRect,
                ShrinkTime = 0,
            };
            return;
        }
        // Results are not awaited here; each callback writes its field whenever its own read
        // completes.
        DataServiceDataStore.Instance.GetValue("global", "world_end.is_storm_active")
            .Done((Value val_is_storm_active) =>
            {
                IsStormActive = val_is_storm_active.AsBoolean();
            });
        
        DataServiceDataStore.Instance.GetValue("global", "world_end.storm.duration")
            .Done((Value val_duration) =>
            {
                SafeArea.ShrinkTime = val_duration.AsFloat();
            });

        DataServiceDataStore.Instance.GetValue("global", "world_end.storm.start_time")
            .Done((Value val_start_time) =>
            {
                SafeArea.BaseTime = val_start_time.AsFloat();
            });

        //NOTE: min
        DataServiceDataStore.Instance.GetValue("global", "world_end.storm.safe_area_min.right")
            .Done((Value val) =>
            {
                SafeArea.MinRect.Right = val.AsFloat();
            });

        DataServiceDataStore.Instance.GetValue("global", "world_end.storm.safe_area_min.left")
            .Done((Value val) =>
            {
                SafeArea.MinRect.Left = val.AsFloat();
            });

        DataServiceDataStore.Instance.GetValue("global", "world_end.storm.safe_area_min.top")
            .Done((Value val) =>
            {
                SafeArea.MinRect.Top = val.AsFloat();
            });

        DataServiceDataStore.Instance.GetValue("global", "world_end.storm.safe_area_min.bottom")
            .Done((Value val) =>
            {
                SafeArea.MinRect.Bottom = val.AsFloat();
            });

        //NOTE: max
        DataServiceDataStore.Instance.GetValue("global", "world_end.storm.safe_area_max.right")
            .Done((Value val) =>
            {
                SafeArea.MaxRect.Right = val.AsFloat();
            });

        DataServiceDataStore.Instance.GetValue("global", "world_end.storm.safe_area_max.left")
            .Done((Value val) =>
            {
                SafeArea.MaxRect.Left = val.AsFloat();
            });

        DataServiceDataStore.Instance.GetValue("global", "world_end.storm.safe_area_max.top")
            .Done((Value val) =>
            {
                SafeArea.MaxRect.Top = val.AsFloat();
            });

        DataServiceDataStore.Instance.GetValue("global", "world_end.storm.safe_area_max.bottom")
            .Done((Value val) =>
            {
                SafeArea.MaxRect.Bottom = val.AsFloat();
            });
    }


    void Update()
    {
        Shader.SetGlobalFloat("_StormStrength", IsStormActive ? 1f : 0f);

        // Without SafeArea or a Game instance, the default Rect2 is used.
        Rect2 r = new Rect2();
        if ( SafeArea != null && Game.Instance != null )
        {
            r = SafeArea.CalculateAt(Game.Instance.GameTimeLocalExtrapolated);
        }
        var minSafeZone = Vector3.zero;
        var maxSafeZone = Vector3.zero;
        if ( FOWSystem.instance != null )
        {
            // The rectangle's corner X and Y become world X and Z before conversion to fog-of-war
            // texture space.
            maxSafeZone = FOWSystem.instance.TransformPointToFOWTextureSpace(new Vector3(r.Max.X, 0, r.Max.Y));
            minSafeZone = FOWSystem.instance.TransformPointToFOWTextureSpace(new Vector3(r.Min.X, 0, r.Min.Y));
        }
        // Packed as (min.x, min.z, max.x, max.z), and all zeros when no FOWSystem exists.
        Shader.SetGlobalVector("_StormSafeZoneFOWTexSpace", new Vector4(minSafeZone.x, minSafeZone.z, maxSafeZone.x, maxSafeZone.z));
        
    }
}
