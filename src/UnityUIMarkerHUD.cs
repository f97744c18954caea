/*
 * Draws direction markers, clamped inside this HUD's edges, for positions around the player. The
 * positions come from the ZergManager singleton when UseZergProvider is set. Otherwise they come
 * from this component itself, which collects map markers sent through the net.MapMarkerCreate,
 * Update and Destroy messages and keeps those whose Image matches ValidMarkerImage. Each frame
 * Update grows or shrinks a pool of recycled marker objects to the provider's MarkerCount, then
 * walks the provider's positions in order and pairs the n-th position with the n-th marker.
 */
using System.Collections;
using System.Collections.Generic;
using TalGameCommon.Data.Map;
using TalGameCommon.Data.Core;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIMarkerHUD : MonoBehaviour, UnityUIMarkerHUD.IPositionProvider
{
    public UnityUIDataCharacter Player;
    public GameObject MarkerPrefab;

    public interface IPositionProvider
    {
        int MarkerCount { get; }
        IEnumerable<Vec2> EnumMarkerPositions();
    }

    /// <summary>
    /// Source of positions for Update; it stays null until Start picks one, so no markers are drawn
    /// before that.
    /// </summary>
    private IPositionProvider positionProvider;

    public bool UseZergProvider;

    public int MarkerCount { get { return mapMarkerMap.Count; } }

    public string ValidMarkerImage;

    [Header("Setting")]
    public Vector3 PlayerOffset = new Vector3(0.0f, +1.5f, 0.0f);
    public float BorderPadding = 32.0f;
    public float OrientationFactor = 50.0f;
    public float HideOnRangeNear = 25.0f;
    public float HideOnRangeFar = 150.0f;

    private Transform playerTransform;

    /// <summary>
    /// Marker count at the end of the last processed frame; the pool in list holds this many
    /// markers.
    /// </summary>
    private int oldMarkerCount = 0;

    private Vector3 targetPosition;

    private List<UnityUIZergMarker> list = new List<UnityUIZergMarker>();

    /// <summary>
    /// Network markers keyed by id. A create or update for an id replaces its entry, but one whose
    /// image does not match is ignored, which leaves any earlier entry for that id in place.
    /// </summary>
    private Dictionary<int, UnityUIDataMapMarker> mapMarkerMap = new Dictionary<int, UnityUIDataMapMarker>();

    private void Start() {
        if (UseZergProvider) {
            positionProvider = UKUnitySingletonManuallyCreated<ZergManager>.Instance;
        } else {
            UKMessenger.AddListener<int, MapMarker>("net.MapMarkerCreate", this.gameObject, (int mapMarkerId, MapMarker mapMarker) =>
            {
                var m = (UnityUIDataMapMarker) mapMarker;
                if (IsValidMarker(m)) {
                    mapMarkerMap[mapMarkerId] = m;
                }
            });

            UKMessenger.AddListener<int, MapMarker>("net.MapMarkerUpdate", this.gameObject, (int mapMarkerId, MapMarker mapMarker) =>
            {
                var m = (UnityUIDataMapMarker) mapMarker;
                if (IsValidMarker(m)) {
                    mapMarkerMap[mapMarkerId] = m;
                }
            });

            UKMessenger.AddListener<int>("net.MapMarkerDestroy", this.gameObject, (int mapMarkerId) =>
            {
                if (mapMarkerMap.ContainsKey(mapMarkerId)) {
                    mapMarkerMap.Remove(mapMarkerId);
                }
            });
            positionProvider = this;
        }
    }

    private bool IsValidMarker(UnityUIDataMapMarker m) {
        return m.Image == ValidMarkerImage;
    }

    private void Update() {
        // Until the player's character transform is available, each frame only tries to fetch it
        // and draws nothing.
        if (playerTransform) {

            if (positionProvider != null) {

                // Make sure the list has the correct number of markers
                if (oldMarkerCount < positionProvider.MarkerCount) {
                    for (int i = oldMarkerCount; i < positionProvider.MarkerCount; i++) {
                        var newMarker = UKObjectRecycler.Instance.GetObject(MarkerPrefab);
                        newMarker.transform.SetParent(this.transform);
                        list.Add(newMarker.GetComponent<UnityUIZergMarker>());
                    }
                } else if (oldMarkerCount > positionProvider.MarkerCount) {
                    // Removes from the end so the markers at the front keep their indices.
                    for (int i = oldMarkerCount; i > positionProvider.MarkerCount; i--) {
                        UKObjectRecycler.DepositObject(
                            list[i-1].gameObject,
                            false
                        );
                        list.Remove(list[i-1]);
                    }
                }

                int index = 0;
                foreach (Vec2 enemyPosition in positionProvider.EnumMarkerPositions()) {
                    // Distance is measured on the ground plane: the map Y is compared with the
                    // player's world Z.
                    var distance = Vector2.Distance(new Vector2(enemyPosition.X, enemyPosition.Y), new Vector2(playerTransform.position.x, playerTransform.position.z));
                    // Markers are shown only between HideOnRangeNear and HideOnRangeFar,
                    // inclusive. Others are kept but made transparent, so list indices stay
                    // aligned with positions.
                    if (HideOnRangeNear <= distance && distance <= HideOnRangeFar) {
                        float x = enemyPosition.X - playerTransform.position.x;
                        float y = enemyPosition.Y - playerTransform.position.z;
                        // Atan2(x, y) measures the angle from the +Z axis toward +X. For a target
                        // straight along +X it is pi/2, which gives a z rotation of -90 degrees
                        // below.
                        float angle = Mathf.Atan2(x, y);

                        // The HUD's own local position serves as the half extents of the clamp
                        // area. Example: with local position (400, -300) and padding 32, x is kept
                        // within -368..368 and y within -268..268.
                        float newX = Mathf.Clamp((enemyPosition.X - playerTransform.position.x) * OrientationFactor, -this.transform.localPosition.x + BorderPadding, this.transform.localPosition.x - BorderPadding);
                        float newY = Mathf.Clamp((enemyPosition.Y - playerTransform.position.z) * OrientationFactor, this.transform.localPosition.y + BorderPadding, -this.transform.localPosition.y - BorderPadding);

                        UnityUIHelper.SetTransformLocalPosition(
                            list[index].transform,
                            new Vector3(newX, newY, 0.0f),
                            0.1f
                        );

                        UnityUIHelper.SetTransformEulerRotation(
                            list[index].transform,
                            new Vector3(0.0f, 0.0f, -angle * Mathf.Rad2Deg),
                            0.1f
                        );

                        UnityUIHelper.SetTransformEulerRotation(
                            list[index].Icon.transform,
                            new Vector3(0.0f, 0.0f, 0.0f),
                            0.1f
                        );

                        list[index].Canvas.alpha = 1.0f;
                    } else {
                        list[index].Canvas.alpha = 0.0f;
                    }
                    index++;
                }

                // Stored only after the positions are drawn, so the next frame resizes the pool
                // from this count.
                oldMarkerCount = positionProvider.MarkerCount;
            }
        } else {
            playerTransform = Player.InGameCharacterTransform;
        }
    }

    public IEnumerable<Vec2> EnumMarkerPositions() {
        foreach (var markerItem in mapMarkerMap)
            yield return new Vec2(
                    markerItem.Value.Position.x,
                    markerItem.Value.Position.y
                    );
    }
}
