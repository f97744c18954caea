/*
 * Shared UI state: map data read once at Start, flags for modal UIs, the selected character, and
 * the entity under the mouse refreshed each frame. Start copies the minimap sprite and bounds only
 * if the loading state and its map both exist; otherwise those fields keep their defaults. Update
 * clears the hover while UI mode is active, and otherwise takes it from the raycast singleton,
 * adding that entity's interaction when an interaction manager exists.
 */
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Data.Map;
using UnityEngine;
using TalGameCommon.Data.Core;

public class UnityUIDataGlobal : MonoBehaviour
{
    public float Time;
    public double TimeDouble;


    void Start()
    {
        if (LoadingState.Instance != null)
        {
            var map = LoadingState.Instance.Map;
            if (map != null)
            {
                MinimapSprite = map.MinimapSprite;
                MapBoundsInGameSpace = map.Bounds;
                // The same bounds converted from game units to Unity world units.
                MapBoundsInWorldSpace = InGameUnits.InGameToUnity(map.Bounds);
            }
        }
    }

    /// <summary>
    /// The minimap sprite.
    /// Initialised at Start.
    /// </summary>
    public string MinimapSprite;

    /// <summary>
    /// The map bounds in world space.
    /// Initialised at Start.
    /// </summary>
    public Rect MapBoundsInWorldSpace;


    ////////////////////////////////////////////////////////////////////////////////////
    /// Flag any modal component UIs
    ////////////////////////////////////////////////////////////////////////////////////

    public bool IsUiModeActive;

    public bool IsChatActive;

    public bool IsConsoleActive;

    public bool IsFeedbackActive;


    ////////////////////////////////////////////////////////////////////////////////////
    /// Player Targeting
    ////////////////////////////////////////////////////////////////////////////////////

    public UnityUIDataCharacter SelectedCharacter;


    ////////////////////////////////////////////////////////////////////////////////////
    /// Mouse Hover
    ////////////////////////////////////////////////////////////////////////////////////

    public int HoveredEntityId;

    public InteractionType HoveredEntityInteraction;

    void Update()
    {
        // While UI mode is active the hover is cleared every frame and the raycast is not
        // consulted.
        if (IsUiModeActive)
        {
            HoveredEntityId = 0;
            HoveredEntityInteraction = InteractionType.None;
            return;
        }

        // When the raycast singleton is missing, the hover fields keep their last values.
        if (UKUnitySingletonManuallyCreated<RaycastToEntity>.Instance != null)
        {
            if (UKUnitySingletonManuallyCreated<RaycastToEntity>.Instance.CurrentEntityInfo != null)
            {
                HoveredEntityId = UKUnitySingletonManuallyCreated < RaycastToEntity>.Instance.CurrentEntityInfo.EntityId;
                // Reset first, so a missing interaction manager yields None rather than the
                // previous entity's interaction.
                HoveredEntityInteraction = InteractionType.None;
                if (UKUnitySingletonManuallyCreated<InteractionManager>.Instance != null)
                {
                    HoveredEntityInteraction = UKUnitySingletonManuallyCreated<InteractionManager>.Instance.GetInteraction(UKUnitySingletonManuallyCreated < RaycastToEntity>.Instance.CurrentEntityInfo.EntityId);
                }
            }
            else
            {
                HoveredEntityId = 0;
                HoveredEntityInteraction = InteractionType.None;
            }
        }
    }

    ////////////////////////////////////////////////////////////////////////////////////
    /// Map Bounds (for rendering borders)
    ////////////////////////////////////////////////////////////////////////////////////

    public Rect2 MapBoundsInGameSpace;
}
