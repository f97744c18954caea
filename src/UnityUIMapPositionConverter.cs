/*
 * Maps positions between the world-space map bounds held by UnityUIDataGlobal and local
 * coordinates inside a UI RectTransform. CalculateMapArea must run first: it stores the global
 * data and fits a rectangle with the map's aspect ratio into the transform's size. Until it has
 * run, both conversions return zero. MapPositionToLocalMapPos normalizes a map position against
 * the bounds and scales it into that rectangle, and LocalMapPosToMapPositon applies the same
 * arithmetic in reverse on both axes.
 */
using PrilaRia;
using TalGameCommon;
using TalGameCommon.Data.Core;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIMapPositionConverter
{
    private UnityUIDataGlobal global;

    /// <summary>
    /// Letterboxed map area in local coordinates, centred on the transform's origin.
    /// </summary>
    private Rect mapAreaInRect;

    public void CalculateMapArea(RectTransform rectTransform, UnityUIDataGlobal global) {
        this.global = global;
        var bounds = global.MapBoundsInWorldSpace;
        // The longer side of the bounds fills the transform and the other side is scaled by the
        // aspect ratio. Example: size 400x300 with bounds 200x100 gives a 400x200 area, placed at
        // x -200 and y -150 + (300-200)*0.5 = -100.
        if (bounds.width > bounds.height)  {
          mapAreaInRect = new Rect(0, 0, rectTransform.sizeDelta.x, rectTransform.sizeDelta.x / (bounds.width / bounds.height));
        } else {
          mapAreaInRect = new Rect(0, 0, rectTransform.sizeDelta.y * (bounds.width / bounds.height), rectTransform.sizeDelta.y);
        }
        mapAreaInRect.x = -rectTransform.sizeDelta.x * 0.5f;
        mapAreaInRect.y = -rectTransform.sizeDelta.y * 0.5f;
        if (bounds.width > bounds.height) {
            mapAreaInRect.y += (rectTransform.sizeDelta.y - mapAreaInRect.height) * 0.5f;
        } else {
            mapAreaInRect.x += (rectTransform.sizeDelta.x - mapAreaInRect.width) * 0.5f;
        }
    }

    public Vector3 UnityPosToLocalMapPos(Vector3 untiyPos) {
        return MapPositionToLocalMapPos(InGameUnits.UnityToInGame(untiyPos).ToVector2());
    }

    public Vector3 MapPositionToLocalMapPos(Vec2 gamePos) {
        return MapPositionToLocalMapPos(new Vector2(gamePos.X, gamePos.Y));
    }

    public Vector3 MapPositionToLocalMapPos(Vector2 gamePos) {
        if (global == null) return Vector3.zero;

        var bounds = global.MapBoundsInWorldSpace;
        float positionX = (gamePos.x - bounds.x) / bounds.width;
        float positionY = ((bounds.y - bounds.height) + gamePos.y) / (bounds.height);

        return new Vector3(mapAreaInRect.xMin + mapAreaInRect.width * positionX, mapAreaInRect.yMin + mapAreaInRect.height * positionY, 0);
    }

    public Vector2 LocalMapPosToMapPositon(Vector3 localPos) {
        if (global == null) return Vector2.zero;

        var bounds = global.MapBoundsInWorldSpace;
        float posx = (localPos.x - mapAreaInRect.xMin) * bounds.width / mapAreaInRect.width + bounds.x;
        float posy = ((localPos.y - mapAreaInRect.yMin) / mapAreaInRect.height * bounds.height + bounds.height - bounds.y);
        return new Vector2(posx, posy);
    }
}
