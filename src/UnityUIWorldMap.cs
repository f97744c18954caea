/*
 * Shows the world map, made of a minimap sprite with bulk, ingredients and pigments overlays,
 * static markers, the player marker with a ping and the respawn marker. LateUpdate rebuilds the
 * layout and all markers when flagged dirty, when the minimap sprite name changes or when the
 * screen size changes. That rebuild waits until a marker list exists and the sprite resolves, and
 * the dirty flag stays set until then. Player and respawn markers follow every frame, and right
 * after opening the scrollbar is set to center on the player. Ping requests are ignored while the
 * map is still dirty.
 */
using log4net;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIWorldMap : UKUnitySingletonManuallyCreated<UnityUIWorldMap>
{
	// Binding
	public UnityUIDataGlobal Global;
	public UnityUIDataCharacter Player;
	public UnityUIFoW FogOfWar;

	public RectTransform MapContainer;
	public RectTransform MapBorder;
	public Image MapImage;
	public Image BulkImage;
	public Image IngredientsImage;
	public Image PigmentsImage;
	public Transform MarkerContainer;

	// Prefabs
	public GameObject Marker;
	public GameObject MarkerPlayer;
	public GameObject MarkerRespawn;
	public GameObject PlayerPing;
	public Material GameModeMaterial;
	public Scrollbar MapScrollbar;
	/// <summary>
	/// Markers redrawn on each refresh; while this is null the map is never laid out.
	/// </summary>
	public Dictionary<int, UnityUIDataMapMarker> markerList;

	/// <summary>
	/// Sprite name of the last completed layout; a different Global.MinimapSprite forces a refresh
	/// and reloads the sprites.
	/// </summary>
	public string lastMapName = "";
	public Vector2 mapSize = new Vector2(64, 64);

	public string SoundOpen;
	public string SoundClose;

	private bool isDirty = true;
	/// <summary>
	/// Set on enable and consumed by the next LateUpdate to scroll the map to the player.
	/// </summary>
	private bool isOpened = true;
	private bool showMarkerText = true;
	/// <summary>
	/// Image names whose markers are hidden; a marker's type is identified by its Image.
	/// </summary>
	private List<string> hideMarkerTypes = new List<string>();
	private static readonly ILog log = LogManager.GetLogger(typeof(UnityUIWorldMap));

	public UnityUIMapPositionConverter Converter = new UnityUIMapPositionConverter();

	float mapPercentageSize;
	GameObject markerPlayer;
	GameObject markerRespawn;
	UnityUIMarkerPing playerPing;

	/// <summary>
	/// Screen size at the last layout, so a resolution change triggers a refresh.
	/// </summary>
	Vector2 lastScreen;

	void Start()
	{
		// Initialize MapProperty
		Converter.CalculateMapArea(GetComponent<RectTransform>(), Global);

		// Initialize Player marker
		markerPlayer = Instantiate<GameObject>(MarkerPlayer);
		markerPlayer.transform.SetParent(MarkerContainer);
		markerPlayer.name = "worldmap_marker_player";

		// Initialize Respawn marker
		markerRespawn = Instantiate<GameObject>(MarkerRespawn);
		markerRespawn.transform.SetParent(MarkerContainer);
		markerRespawn.name = "worldmap_marker_respawn";

		// Load Ping object
		playerPing = Instantiate<GameObject>(PlayerPing).GetComponent<UnityUIMarkerPing>();
		playerPing.timer = 0;
		playerPing.transform.SetParent(MarkerContainer);
		playerPing.gameObject.name = "worldmap_marker_player_ping";

		// One immediate pass places the markers at once, then isDirty is set again so the next
		// LateUpdate redoes the layout even if this pass completed it.
		LateUpdate();
		isDirty = true;
	}

	void OnEnable()
	{
		isOpened = true;
		isDirty = true;
		UKMessenger.Broadcast("audio.play_sound", SoundOpen);
	}

	void OnDisable()
	{
		UKMessenger.Broadcast("audio.play_sound", SoundClose);
	}

	private void LateUpdate()
	{
		// Map needs to be refreshed
		if (isDirty || Global.MinimapSprite != lastMapName || lastScreen.x != Screen.width || lastScreen.y != Screen.height)
		{
			// Until markers exist and the sprite resolves, isDirty and lastMapName stay as they
			// are and the check repeats next frame.
			if (markerList != null && UnityUISprites.Instance != null && UnityUISprites.Instance.HasSpriteByName(Global.MinimapSprite))
			{
				// Do this only when Minimap changed
				if (Global.MinimapSprite != lastMapName)
				{
					MapImage.sprite = UnityUISprites.Instance.GetByName(Global.MinimapSprite);
					// Overlay sprites are found by the base name plus -bulk, -ingredients or
					// -pigments.
					UnityUIHelper.SetSprite(BulkImage, UnityUISprites.Instance.GetByName(Global.MinimapSprite + "-bulk"));
					UnityUIHelper.SetSprite(IngredientsImage, UnityUISprites.Instance.GetByName(Global.MinimapSprite + "-ingredients"));
					UnityUIHelper.SetSprite(PigmentsImage, UnityUISprites.Instance.GetByName(Global.MinimapSprite + "-pigments"));
				}

				// Adjust Map width and height correctly
				mapPercentageSize = MapBorder.rect.width / MapImage.sprite.rect.width;
				// Width is fitted to MapBorder and height keeps the sprite's aspect; a 1024x2048
				// sprite in a 512 wide border gives scale 0.5 and height 1024.
				MapContainer.sizeDelta = new Vector2(MapBorder.rect.width, MapImage.sprite.rect.height * mapPercentageSize);
				// Recalculating against the resized container keeps later position conversions in
				// step with the new size.
				Converter.CalculateMapArea(MapContainer, Global);

				mapSize.x = Global.MapBoundsInWorldSpace.width;
				mapSize.y = Global.MapBoundsInWorldSpace.height;

				lastMapName = Global.MinimapSprite;
				// A child of MarkerContainer named after the minimap sprite is switched on if
				// present.
				if (MarkerContainer.Find(Global.MinimapSprite))
				{
					MarkerContainer.Find(Global.MinimapSprite).gameObject.SetActive(true);
				}

				// Refresh Markers
				foreach (KeyValuePair<int, UnityUIDataMapMarker> kvp in markerList)
				{
					UpdateMarker(kvp.Value);
				}

				lastScreen.x = Screen.width;
				lastScreen.y = Screen.height;

				isDirty = false;
			}
		}

		// Player-based markers move every frame, but only while the player's in-game transform
		// exists.
		if (Player.InGameCharacterTransform)
		{
			// Toggle visibility of respawn markers
			if (Player.RespawnPointInfo != null)
			{
				markerRespawn.transform.localPosition = Converter.MapPositionToLocalMapPos(Player.RespawnPointInfo.Position);
				// First sibling draws first, beneath later markers.
				markerRespawn.transform.SetAsFirstSibling();
				markerRespawn.SetActive(true);
			}
			else
			{
				markerRespawn.SetActive(false);
			}

			if (playerPing)
			{
				playerPing.transform.localPosition = Converter.UnityPosToLocalMapPos(Player.InGameCharacterTransform.position);
				playerPing.transform.SetAsFirstSibling();
			}
			if (markerPlayer)
			{
				markerPlayer.transform.localPosition = Converter.UnityPosToLocalMapPos(Player.InGameCharacterTransform.position);
				markerPlayer.transform.SetAsFirstSibling();
			}
		}

		if (isOpened)
		{
			isOpened = false;
			// Scroll value is the clamped top offset over the scrollable range. A 1000-high world
			// with 40% visible gives a 400 window, so a player at y 700 gives focus 500, clamped
			// to 0..600, and a value of 500/600 ≈ 0.83.
			float visibleMapPercentage = MapBorder.rect.height / MapContainer.rect.height;
			float visibleMapSizeInWorldScale = Global.MapBoundsInWorldSpace.height * visibleMapPercentage;
			float focusPoint = Player.Position.y - visibleMapSizeInWorldScale * 0.5f;
			MapScrollbar.value = Mathf.Clamp(focusPoint, 0, (Global.MapBoundsInWorldSpace.height - visibleMapSizeInWorldScale)) / (Global.MapBoundsInWorldSpace.height - visibleMapSizeInWorldScale);
		}
	}

	public void Toggle()
	{
		// Flipping the active state triggers OnEnable or OnDisable, which play the sounds.
		gameObject.SetActive(!gameObject.activeSelf);
		isDirty = true;
	}

	public void Open()
	{
		if (!IsOpen())
			Toggle();
	}

	public void Close()
	{
		if (IsOpen())
			Toggle();
	}

	public bool IsOpen()
	{
		return gameObject.activeSelf;
	}

	/// <summary>
	/// The instance is named by marker Id so that UpdateMarker and DeleteMarker can find it under
	/// MarkerContainer, where UpdateMarker parents it.
	/// </summary>
	public GameObject InstantiateMarker(UnityUIDataMapMarker marker)
	{
		GameObject instance = (GameObject)Instantiate(Marker);
		instance.name = "worldmap_marker_" + marker.Id;
		UpdateMarker(marker, instance);
		instance.transform.SetAsFirstSibling();
		return instance;
	}

	public void UpdateMarker(UnityUIDataMapMarker marker, GameObject markerWorldMap = null)
	{
		// Without an explicit object the marker is found by name; if none is found, a warning is
		// logged and the method returns.
		if (markerWorldMap == null)
		{
			var map = MarkerContainer.Find("worldmap_marker_" + marker.Id);
			if (map != null)
			{
				markerWorldMap = map.gameObject;
			}
		}

		if (markerWorldMap == null)
		{
			if (log.IsWarnEnabled)
			{
				log.WarnFormat("there is not map marker with update with id {0}", marker.Id);
			}
			return;
		}

		UnityUIWorldMapMarkerStatic statik = markerWorldMap.GetComponent<UnityUIWorldMapMarkerStatic>();

		statik.Position = marker.Position;
		markerWorldMap.transform.SetParent(MarkerContainer);
		markerWorldMap.transform.localPosition = Converter.MapPositionToLocalMapPos(marker.Position);

		if (string.IsNullOrEmpty(marker.Image))
		{
			// The placeholder is written into the marker data itself, so it persists.
			marker.Image = "icon-map-none";
		}

		UnityUIHelper.SetSprite(statik.MarkerImage, UnityUISprites.Instance.GetByName(marker.Image));
		statik.MarkerText.text = TalGameCommon.Utils.Tr._(marker.Text);
		statik.MarkerText.gameObject.SetActive(showMarkerText);
		statik.IsBlinking = marker.IsBlinking;
		statik.Layer = marker.Layer;
		// Layer 0 goes behind all markers, any other layer in front.
		if (statik.Layer == 0)
		{
			markerWorldMap.transform.SetAsFirstSibling();
		}
		else
		{
			markerWorldMap.transform.SetAsLastSibling();
		}
		// Shown only if its image type is not hidden and it is either flagged visible over fog or
		// FogOfWar.HasFogByPosition is true there.
		statik.gameObject.SetActive(!hideMarkerTypes.Contains(marker.Image) && (marker.IsVisibileOverMapFog || FogOfWar.HasFogByPosition(marker.Position.x, marker.Position.y)));
	}

	public void DeleteMarker(int id)
	{
		var m = MarkerContainer.Find("worldmap_marker_" + id);
		if (m)
		{
			Destroy(m.gameObject);
		}
	}

	/// <summary>
	/// The prefab must have UnityUIPing; x and y are map coordinates, converted like marker
	/// positions.
	/// </summary>
	public void Ping(GameObject marker, float x=0.0f, float y=0.0f, float duration=1.0f) {
		if (isDirty)
		{
			return;
		}

		GameObject createdPing = Instantiate<GameObject>(marker);
		createdPing.transform.SetParent(MarkerContainer);
		createdPing.GetComponent<UnityUIPing>().Init(duration);
		createdPing.transform.localPosition = Converter.MapPositionToLocalMapPos(new Vector2(x, y));
	}

	public void ZergPing(GameObject marker, Vector2 position, int threatLevel, float duration = 1.0f)
	{
		if (isDirty)
		{
			return;
		}

		GameObject createdPing = Instantiate<GameObject>(marker);
		createdPing.transform.SetParent(MarkerContainer);
		UnityUIZergPing zergPing = createdPing.GetComponent<UnityUIZergPing>();
		// Prefabs without UnityUIZergPing are destroyed at once.
		if (zergPing)
		{
			zergPing.Init(null, (Vector2)Converter.MapPositionToLocalMapPos(position), threatLevel, duration);
		}
		else
		{
			Destroy(createdPing);
		}
	}

	public void SetBulkMap(bool visible)
	{
		BulkImage.gameObject.SetActive(visible);
	}

	public void SetIngredientsMap(bool visible)
	{
		IngredientsImage.gameObject.SetActive(visible);
	}

	public void SetPigmentsMap(bool visible)
	{
		PigmentsImage.gameObject.SetActive(visible);
	}

	public void SetMarkerTextVisibility(bool visible)
	{
		showMarkerText = visible;
		// The new text visibility reaches markers at the next refresh, via isDirty.
		isDirty = true;
	}

	public void ToggleMarkerTypeVisibility(string name)
	{
		if (hideMarkerTypes.Contains(name))
		{
			hideMarkerTypes.Remove(name);
		}
		else
		{
			hideMarkerTypes.Add(name);
		}
		isDirty = true;
	}
}
