/*
 * Draws the minimap. The map image is scaled by a smoothed zoom and shifted so the player stays
 * centered, while markers are scaled inversely to keep a steady on-screen size. LateUpdate reloads
 * the map sprite and recomputes the position converter when the global minimap name changes, then
 * reads zoom input, follows the player, places the respawn marker and re-applies fog visibility to
 * static markers. Static markers are created, updated and deleted through public methods keyed by
 * marker id, and pings are spawned under the marker area.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TalGameCommon.Utils;

public class UnityUIMap : UKMonoBehaviour {
	public UnityUIDataGlobal Global;
	public UnityUIDataCharacter Player;
	public UnityUIFoW FogOfWar;

	public Transform MarkerArea;

	public TextMeshProUGUI zoneName;
	public TextMeshProUGUI coordinates;
	private UITranslateText coordinatesTranslation;

	public Button ButtonZoomIn;
	public Button ButtonZoomOut;

	public Vector2 mapSize = new Vector2(64, 64);

	public Vector2 offset = new Vector2();

	private Image mapImage;

	public float zoom = 5;
    /// <summary>
    /// Numerator of the marker scale zoomFactor / zoom: at zoom 10 with factor 2 a marker is scaled
    /// 0.2 inside a map scaled 10, so it shows at size 2 at any zoom.
    /// </summary>
    public float zoomFactor = 2f;
	/// <summary>
	/// Last zoom written to localScale; the scale is rewritten only when zoom differs from it.
	/// </summary>
	private float oldZoom;
	public float zoomDest = 5;
	public float zoomMin = 5;
	public float zoomMax = 10;

	public int zoomCount = 2;

	public GameObject MarkerStatic;
	public GameObject MarkerDynamic;
	public GameObject MarkerRespawn;

	public string lastMapName = "";

	public Dictionary<int, UnityUIDataMapMarker> markerList;

	/// <summary>
	/// Static marker components by marker id; a missing or destroyed entry makes the update, zoom
	/// and delete calls return early.
	/// </summary>
	private Dictionary<int, UnityUIMapMarkerStatic> cachedMarker = new Dictionary<int, UnityUIMapMarkerStatic>();

	private GameObject markerRespawn;

	public UnityUIMapPositionConverter Converter = new UnityUIMapPositionConverter();

	// Use this for initialization
	private void Start()
	{
		coordinatesTranslation = coordinates.GetComponent<UITranslateText>();
		mapImage = GetComponent<Image>();

		// The converter must be set up before any marker position is computed, and it is
		// recomputed whenever the map sprite changes.
		Converter.CalculateMapArea(this.GetComponent<RectTransform>(), Global);

		// Creating Markers
		markerRespawn = Instantiate(MarkerRespawn);
		markerRespawn.transform.SetParent(MarkerArea);
		markerRespawn.name = "minimap_marker_respawn";


		if (UKUnitySingletonManuallyCreated<DataServiceServers>.Instance != null && UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance != null)
		{
			UnityUIHelper.SetText(zoneName, UKUnitySingletonManuallyCreated<DataServiceServers>.Instance.GetServerNameByAppId(UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.ServerApplicationName));
		}

		ButtonZoomIn.onClick.AddListener(ZoomIn);
		ButtonZoomOut.onClick.AddListener(ZoomOut);
	} // Start(
	
	private void LateUpdate()
	{
		if (Global.MinimapSprite != lastMapName)
		{
			mapImage.sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(Global.MinimapSprite);

			// Sizes the image to the sprite's pixel size so the converter recomputed below
			// measures the new map.
			mapImage.GetComponent<RectTransform>().sizeDelta = new Vector2(mapImage.sprite.rect.width, mapImage.sprite.rect.height);

			lastMapName = Global.MinimapSprite;
			Converter.CalculateMapArea(this.GetComponent<RectTransform>(), Global);
			
			mapSize.x = Global.MapBoundsInWorldSpace.width;
			mapSize.y = Global.MapBoundsInWorldSpace.height;
		}

		if (UKUnitySingletonManuallyCreated<InputManager>.Instance != null)
		{
			if (UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonDown(InputManager.Button.MINIMAP_ZOOM_IN))
			{
				ZoomIn();
			}
			else if (UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonDown(InputManager.Button.MINIMAP_ZOOM_OUT))
			{
				ZoomOut();
			}
		}

		if (zoom != zoomDest)
		{
			// Eases zoom toward zoomDest by a frame-time-scaled fraction each frame, rescaling
			// every marker in markerList while the two differ.
			zoom = Mathf.Lerp(zoom, zoomDest, Time.deltaTime*10f);
			foreach (KeyValuePair<int, UnityUIDataMapMarker> entry in markerList)
			{
				UpdateMarkerZoom(entry.Value);
			}
		}

		if (Player.InGameCharacterTransform)
		{
			offset = new Vector2(Player.InGameCharacterTransform.position.x, Player.InGameCharacterTransform.position.z);

			if (oldZoom != zoom)
			{
				CachedRectTransform.localScale = new Vector3(zoom, zoom, 1);
				oldZoom = zoom;
			}

			Vector3 size = Converter.MapPositionToLocalMapPos(Global.MapBoundsInGameSpace.Max) - Converter.MapPositionToLocalMapPos(Global.MapBoundsInGameSpace.Min);
			
			// Converts the negated player position, adds the map extent and multiplies by the zoom
			// scale, which moves the map opposite to the player.
			Vector3 position = (Converter.MapPositionToLocalMapPos(-offset) + size) * CachedRectTransform.localScale.x;

			// Position and coordinate text change only when the result is more than 0.1 from
			// transform.position; the coordinates shown are the truncated world x and z.
			if (Vector3.Distance(position, transform.position) > 0.1f)
			{
				transform.localPosition = position; // center the player relative to the UI
				int x = (int)Player.InGameCharacterTransform.position.x;
				int y = (int)Player.InGameCharacterTransform.position.z;

				UnityUIHelper.SetText(coordinates, Tr._(coordinatesTranslation.CompleteKey, x, y));
			}

			if (Player.RespawnPointInfo != null)
			{
				int changes = 0;
				Vector3 newMarkerRespawnPosition = Converter.MapPositionToLocalMapPos(Player.RespawnPointInfo.Position);
				Vector3 newMarkerRespawnScale = new Vector3(zoomFactor/zoom,zoomFactor/zoom, 1f);

				// When either helper reports a change, the respawn marker moves to the last
				// sibling so it draws above the other markers.
				if (changes != 0 ||
				    UnityUIHelper.SetTransformLocalPosition(markerRespawn.transform, newMarkerRespawnPosition) ||
				    UnityUIHelper.SetTransformLocalScale(markerRespawn.transform, newMarkerRespawnScale))
				{
					markerRespawn.transform.SetAsLastSibling();
				}

				markerRespawn.SetActive(true);
			}
			else
			{
				markerRespawn.SetActive(false);
			}
		}

		if (FogOfWar.HasChanged)
		{
			foreach (KeyValuePair<int, UnityUIDataMapMarker> entry in markerList)
			{
				if (cachedMarker.ContainsKey(entry.Value.Id) && cachedMarker[entry.Value.Id] != null)
				{
					// A static marker stays active if it is flagged visible over fog or the fog
					// check reports true at its position.
					cachedMarker[entry.Value.Id].gameObject.SetActive(entry.Value.IsVisibileOverMapFog || FogOfWar.HasFogByPosition(entry.Value.Position.x, entry.Value.Position.y));
				}
			}
		}
	} // LateUpdate()

	public void ZoomIn()
	{
		// Doubles the target up to zoomMax: with the defaults 5 and 10, one zoom-in reaches 10 and
		// a second stays there. ZoomOut halves it down to zoomMin.
		zoomDest = Mathf.Min(zoomDest*2f, zoomMax);
	}
	
	public void ZoomOut()
	{
		zoomDest = Mathf.Max(zoomDest*0.5f, zoomMin);
	}
	
	public GameObject InstantiateMarker(UnityUIDataCharacter data)
	{
		GameObject marker = Instantiate(MarkerDynamic);
		UnityUIMapMarker mapMarker = marker.GetComponent<UnityUIMapMarker>();
		mapMarker.CharacterData = data;
		mapMarker.TargetObject = data.InGameCharacterTransform;
		marker.transform.SetParent(MarkerArea);
		marker.name = "marker_" + data.Id;
		marker.transform.SetAsLastSibling();
		return marker;
	}

	public void InstantiateStaticMarker(UnityUIDataMapMarker marker)
	{
		GameObject go = Instantiate(MarkerStatic);
		// Dictionary.Add throws if a marker with this id is already cached.
		cachedMarker.Add(marker.Id, go.GetComponent<UnityUIMapMarkerStatic>());
		cachedMarker[marker.Id].gameObject.name = "minimap_marker_" + marker.Id;
		cachedMarker[marker.Id].map = this;
		// Parenting, position, icon and fog visibility come from UpdateStaticMarker; the scale
		// comes from UpdateMarkerZoom.
		UpdateStaticMarker(marker);
		UpdateMarkerZoom(marker);
		cachedMarker[marker.Id].transform.SetAsLastSibling();
	}

	public void UpdateStaticMarker(UnityUIDataMapMarker markerData)
	{
		if (!cachedMarker.ContainsKey(markerData.Id) || cachedMarker[markerData.Id] == null)
		{
			return;
		}
		UnityUIMapMarkerStatic marker = cachedMarker[markerData.Id];
		marker.transform.SetParent(MarkerArea);
		// Stores the map-local position; the marker component applies it itself in its LateUpdate.
		marker.PositionOnMapUI = Converter.MapPositionToLocalMapPos(markerData.Position).SwizzleXY();

		if (!string.IsNullOrEmpty(markerData.Image))
		{
			marker.Icon.sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(markerData.Image);
		}
		else
		{
			marker.Icon.sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName("icon-map-none");
		}

		marker.IsBlinking = markerData.IsBlinking;
		marker.IsForcedInRange = markerData.IsForcedInRange;
		marker.IsHiddenWithinRange = markerData.IsHiddenWithinRange;
		marker.Layer = markerData.Layer;

		marker.gameObject.SetActive(markerData.IsVisibileOverMapFog || FogOfWar.HasFogByPosition(markerData.Position.x, markerData.Position.y));

		// Layer 0 markers move to the first sibling and draw beneath the rest; other layers move
		// to the top.
		if (marker.Layer == 0)
		{
			marker.transform.SetAsFirstSibling();
		}
		else
		{
			marker.transform.SetAsLastSibling();
		}
	}

	public void DeleteStaticMarker(int id)
	{
		if (!cachedMarker.ContainsKey(id) || cachedMarker[id] == null)
		{
			return;
		}
		Transform markerT = cachedMarker[id].transform;
		if (markerT)
		{
			Destroy(markerT.gameObject);
		}
		cachedMarker.Remove(id);
	}

	public void UpdateMarkerZoom (UnityUIDataMapMarker marker) {
		if (!cachedMarker.ContainsKey(marker.Id) || cachedMarker[marker.Id] == null)
		{
			return;
		}
		cachedMarker[marker.Id].transform.localScale = new Vector3(zoomFactor / zoom, zoomFactor / zoom, 1f);
	}

	public void Ping(GameObject marker, float x=0, float y=0, float duration=1f)
	{
		GameObject go = Instantiate(marker);
		go.transform.SetParent(MarkerArea);
		go.GetComponent<UnityUIPing>().Init(duration);
		// x and y are map coordinates converted to marker-area local space.
		go.transform.localPosition = Converter.MapPositionToLocalMapPos(new Vector2(x, y));
	}

	public void ZergPing(GameObject marker, Vector2 position,  int threatLevel, float duration=1f)
	{
		GameObject go = Instantiate(marker);
		go.transform.SetParent(MarkerArea);
		UnityUIZergPing zergping = go.GetComponent<UnityUIZergPing>();
		// Without a UnityUIZergPing component, the spawned object is destroyed instead.
		if (zergping)
		{
			zergping.Init(this, (Vector2)Converter.MapPositionToLocalMapPos(position), threatLevel, duration);
		}
		else
		{
			Destroy(go);
		}
	}
}
