/*
 * Positions a static minimap marker each frame relative to the player. Markers near the player can
 * be hidden. Markers flagged forced-in-range are clamped to a rectangle around the player whose
 * half-size is mapBorder divided by zoom, with a direction arrow pointing toward them while they
 * are outside it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIMapMarkerStatic : UKMonoBehaviour
{
    public UnityUIMap map;
    public bool IsBlinking;
    public bool IsForcedInRange;
    public bool IsHiddenWithinRange;
    public int Layer;
    public Vector3 PositionOnMapUI;
    public Image Icon;
    public Image Direction;
    public Image BlinkAnimation;
    public float BlinkInterval = 2f;
    private bool IsBlinkingAllowed = false;
    private bool wasForcedInMapRange = false;
    private bool InRange = true;
    public float hideRadius = 50;
    public float mapRadius = 200;
    public Vector2 mapBorder = new Vector2(270, 90);
    private bool InMapRange = true;
    private bool InMapRangeX = true;
    private bool InMapRangeY = true;
    public float IconBorderDistance = 20;

    private void LateUpdate()
    {

        IsBlinkingAllowed = false;
        if (map == null || map.Player == null || map.Player.InGameCharacterTransform == null)
        {
            return;
        }

        var personOnMap = map.Converter.UnityPosToLocalMapPos(map.Player.InGameCharacterTransform.position);

        // InRange compares map-local distances against hideRadius, so it does not depend on zoom.
        InRange = Vector2.Distance(personOnMap, PositionOnMapUI) <= hideRadius;

        if (IsForcedInRange)
        {
            // Checks each axis against the zoom-scaled border: mapBorder.x 270 at zoom 5 allows 54
            // units. These flags are recomputed only while forced and otherwise keep their last
            // values.
            InMapRangeX = Mathf.Abs(personOnMap.x - PositionOnMapUI.x) <= mapBorder.x/map.zoom;
            InMapRangeY = Mathf.Abs(personOnMap.y - PositionOnMapUI.y) <= mapBorder.y/map.zoom;
            InMapRange = InMapRangeX && InMapRangeY;
            if (InMapRange)
            {
                if (!IsHiddenWithinRange)
                {
                    // True only on the frame the forced flag turns on, which resets the icon
                    // offset.
                    if (wasForcedInMapRange != IsForcedInRange)
                    {
                        UnityUIHelper.SetTransformLocalPosition(Icon.transform, new Vector3(0, 0, 0));
                    }
                    IsBlinkingAllowed = true;
                }
            }
            else
            {
                // Atan2 of x over y measures the angle from up toward right: a marker directly to
                // the right gives 90 degrees, so the arrow turns -90 and sits IconBorderDistance
                // to the right.
                var rad = Mathf.Atan2(PositionOnMapUI.x - personOnMap.x, PositionOnMapUI.y - personOnMap.y);
                UnityUIHelper.SetTransformEulerRotation(Direction.transform, new Vector3(0, 0, -rad * Mathf.Rad2Deg));
                UnityUIHelper.SetTransformLocalPosition(Direction.transform, new Vector3(Mathf.Sin(rad) * IconBorderDistance, Mathf.Cos(rad) * IconBorderDistance, 0));
            }
        }
        else
        {
            IsBlinkingAllowed = true;
        }

        Icon.gameObject.SetActive(!InRange                                      // not in close range
                                | !IsHiddenWithinRange                          // not hidden by range
                                | (!InMapRange && IsForcedInRange));    // view is forced into map range

        wasForcedInMapRange = IsForcedInRange;

        if (IsBlinkingAllowed && IsBlinking)
        {
            BlinkAnimation.transform.Rotate(new Vector3(0, 0, 1), -Time.deltaTime * 100f);
        }

        // On each axis outside the border, the marker is pinned to the border on the marker's
        // side: with player x 100, zoom 5 and the marker to the left, x becomes 46.
        UnityUIHelper.SetTransformLocalPosition(transform, new Vector3(
             (!InMapRangeX && IsForcedInRange ? personOnMap.x + ((mapBorder.x *Mathf.Sign(PositionOnMapUI.x - personOnMap.x))/map.zoom) : PositionOnMapUI.x)			// x pos
            , (!InMapRangeY && IsForcedInRange ? personOnMap.y + ((mapBorder.y *Mathf.Sign(PositionOnMapUI.y - personOnMap.y))/map.zoom) : PositionOnMapUI.y)			// y pos
            , 0));

        BlinkAnimation.gameObject.SetActive(IsBlinkingAllowed && IsBlinking);
        Direction.gameObject.SetActive(!InMapRange && IsForcedInRange);
    }
}
