using UnityEngine;
using UnityEngine.UI;

// shows the storm bounds in the minimap -> in and out of the rect should be the same but since we have a circular mask we can't just make the storm itself the radar of the storm
// instead we create a rect
public class UnityUIStormPanel : MonoBehaviour
{
    public UnityUIDataGlobal Global;
    public RectTransform Worldmap; // your "km" rect
    public RectTransform Panel;
	public CanvasGroup PanelCanvas;
	public float PanelMaxAlpha = 0.8f; // otherwise it looks over exposed and cheap

	Rect worldRect;

    void Update()
    {
        Refresh();
    }

    public void Refresh()
    {
		if(SandStorm.Instance != null && SandStorm.Instance.IsStormActive)
		{
            // Without Global the last known bounds are reused; on the first frame they are a zero
            // rect and the scale divides by zero.
            if (Global != null) {
				worldRect = Global.MapBoundsInWorldSpace;
			}

			// Map units per world unit; e.g. a 500-wide map rect over 2000 world units scales by
			// 0.25.
			float worldToMapXScaleFactor = Worldmap.sizeDelta.x / worldRect.width;
            float worldToMapYScaleFactor = Worldmap.sizeDelta.y / worldRect.height;
            var worldToMapScale = new Vector2(worldToMapXScaleFactor, worldToMapYScaleFactor);

            var safeZone = SandStorm.Instance.SafeArea.CalculateAt(PrilaRia.Game.Instance.GameTimeLocalExtrapolated);

            // Corners are scaled from world origin, not offset by the map bounds' minimum, so the
            // panel matches only if the Worldmap anchor sits at that origin.
            var safeZoneMinInMapSpace = Vector2.Scale(safeZone.Min.ToVector2(), worldToMapScale);
            var safeZoneMaxInMapSpace = Vector2.Scale(safeZone.Max.ToVector2(), worldToMapScale);

			float anchoredPosX = safeZoneMinInMapSpace.x;
			float anchoredPosY = safeZoneMinInMapSpace.y;
			float sizeDeltaX = (safeZoneMaxInMapSpace.x - safeZoneMinInMapSpace.x);
			float sizeDeltaY = (safeZoneMaxInMapSpace.y - safeZoneMinInMapSpace.y);

            Panel.anchoredPosition = new Vector2(anchoredPosX, anchoredPosY);
            Panel.sizeDelta = new Vector2(sizeDeltaX, sizeDeltaY);

			PanelCanvas.alpha = PanelMaxAlpha;
			return;
		}
		// No active storm hides the panel by alpha while keeping it in place.
		PanelCanvas.alpha = 0;
    }
}
