/*
 * Keeps a list of open UI windows, builds new windows from named templates and places them on the
 * canvas so they avoid overlapping each other. Two of the CreateWindow overloads choose a size,
 * either from passed-in properties or from properties on this object. Each then calls the
 * position-and-size overload, which instantiates the template, parents any content, sets the
 * resize grid and registers the window. After that, TryToMoveWindowToFreeSpot places the window
 * and an open sound is broadcast. CloseAllWindows empties the list and runs when the game leaves
 * the in-game state and on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class UnityUIWindowManager : UKUnitySingletonManuallyCreated<UnityUIWindowManager>
{
	/// <summary>
	/// Margins in canvas units kept clear around the window area; GetCanvasAreaWithBorders
	/// subtracts them from the scaled screen size.
	/// </summary>
	[Serializable]
	public struct BordersData
	{
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;
	}

	public string FallbackWindow = "WindowDefault";
	/// <summary>
	/// The cast keeps only x and y of the Vector3; the default matches Borders.Left and
	/// Borders.Top.
	/// </summary>
	public Vector2 NewWindowPos = (Vector2)new Vector3(8,80);
	public Vector2 NewWindowSize = new Vector2(640, 480);
	public Transform WindowContainer;
	public CanvasScaler Scaler;
	/// <summary>
	/// Cascade step per other window when no free spot exists; with 3 other windows and 32 the
	/// fallback center shifts by 96 on each axis.
	/// </summary>
	public float overlapDistance = 32;

	public BordersData Borders = new BordersData()
	{
		Left = 8,
		Top = 80,
		Right = 32,
		Bottom = 32,
	};

	public string SoundOpen;
	public string SoundClose;

	public int WindowCount => windows.Count;

	/// <summary>
	/// Registered windows in registration order; CloseAllWindows takes them from the front.
	/// </summary>
	private List<UnityUIWindow> windows = new List<UnityUIWindow>();

	private void Start()
	{
		// Leaving the InGame state closes every registered window.
		UKMessenger.AddListener<PrilaRia.GameState>("state.leave", gameObject, (UKCallback<PrilaRia.GameState>)delegate(PrilaRia.GameState state)
		{
			if (state == PrilaRia.GameState.InGame)
			{
				CloseAllWindows();
			}
		});
	}

	/// <summary>
	/// A ScreenMax flag makes that axis at least the bordered canvas extent, otherwise the
	/// properties' own Width or Height is used, and the properties' grid values replace the
	/// arguments. Null properties hand the whole job to the overload without properties, which does
	/// its own placement and sound.
	/// </summary>
	public UnityUIWindow CreateWindow(UnityUIProperties windowsProperties, string title, string subtitle, string help,
		string tmplWindow, GameObject content, string id = "window", int uuid = 0, int resizeGridX = 16, int resizeGridY = 16)
	{
		UnityUIWindow win = null;
		if (windowsProperties != null)
		{
			float width = NewWindowSize.x;
			float height = NewWindowSize.y;
			if (windowsProperties.ScreenMaxWidth)
			{
				// Example: a 1920 px wide screen at scale factor 1.5 is 1280 canvas units, minus
				// borders 8 and 32 gives 1240, so width becomes max(640, 1240) = 1240.
				width = Mathf.Max(width, Screen.width / Scaler.scaleFactor - Borders.Left - Borders.Right);
			}
			else
			{
				width = windowsProperties.Width;
			}
			if (windowsProperties.ScreenMaxHeight)
			{
				height = Mathf.Max(height, Screen.height / Scaler.scaleFactor - Borders.Top - Borders.Bottom);
			}
			else
			{
				height = windowsProperties.Height;
			}
			resizeGridX = windowsProperties.ResizeGridX;
			resizeGridY = windowsProperties.ResizeGridY;
			win = CreateWindow(NewWindowPos, new Vector2(width, height), title, subtitle, help, tmplWindow, content, id, uuid, resizeGridX, resizeGridY);
			// The passed values are copied onto the new window's own UnityUIProperties component
			// when the template has one.
			var properties = win.GetComponent<UnityUIProperties>();
			if (properties != null)
			{
				properties.SetProperties(windowsProperties);
			}
		}
		else
		{
			return CreateWindow(title, subtitle, help, tmplWindow, content, id, uuid, resizeGridX, resizeGridY);
		}

		TryToMoveWindowToFreeSpot(win, windowsProperties);

		// A non-empty per-window open sound wins; otherwise the manager's SoundOpen is broadcast.
		UKMessenger.Broadcast("audio.play_sound", windowsProperties != null && !string.IsNullOrEmpty(windowsProperties.SoundOpen) ? windowsProperties.SoundOpen : SoundOpen);

		return win;
	}

	/// <summary>
	/// Screen size in canvas units (pixels divided by the scaler factor), inset by Borders, with
	/// its origin at Left/Top.
	/// </summary>
	private Rect GetCanvasAreaWithBorders()
	{
		var width = Screen.width / Scaler.scaleFactor;
		var height = Screen.height / Scaler.scaleFactor;
		var windowRect = new Rect(new Vector2(Borders.Left, Borders.Top),
			new Vector2(width - Borders.Left - Borders.Right, height - Borders.Bottom - Borders.Top));
		return windowRect;
	}

	public UnityUIWindow CreateWindow(string title, string subtitle, string help, string tmplWindow,
		GameObject content, string id = "window", int uuid = 0, int resizeGridX = 16, int resizeGridY = 16)
	{
		// Properties on the manager's own GameObject act as defaults for windows created without
		// explicit properties; without them NewWindowSize and the passed grid sizes stand.
		var properties = GetComponent<UnityUIProperties>();
		UnityUIWindow win = null;
		float width = NewWindowSize.x;
		float height = NewWindowSize.y;
		if (properties != null)
		{
			if (properties.ScreenMaxWidth)
			{
				width = Mathf.Max(width, Screen.width / Scaler.scaleFactor - Borders.Left - Borders.Right);
			}
			else
			{
				width = properties.Width;
			}
			if (properties.ScreenMaxHeight)
			{
				height = Mathf.Max(height, Screen.height / Scaler.scaleFactor - Borders.Top - Borders.Bottom);
			}
			else
			{
				height = properties.Height;
			}
			resizeGridX = properties.ResizeGridX;
			resizeGridY = properties.ResizeGridY;
		}
		win = CreateWindow(NewWindowPos, new Vector2(width, height), title, subtitle, help, tmplWindow, content, id, uuid, resizeGridX, resizeGridY);

		TryToMoveWindowToFreeSpot(win, properties);

		UKMessenger.Broadcast("audio.play_sound", properties != null && !string.IsNullOrEmpty(properties.SoundOpen) ? properties.SoundOpen : SoundOpen);
		return win;
	}

	public UnityUIWindow CreateWindow(Vector2 position, Vector2 size, string title, string subtitle, string help, string tmplWindow, GameObject content, string id = "window", int uuid = 0, int resizeGridX = 16, int resizeGridY = 16)
	{
		// The template is looked up by tmplWindow with FallbackWindow as second name; the prefab
		// must carry UnityUIWindow and Resizeable, as both are used directly.
		var windowInstance = Instantiate<GameObject>(UnityUITemplates.Instance.GetByNames(tmplWindow, FallbackWindow));
		var win = windowInstance.GetComponent<UnityUIWindow>();
		var resize = windowInstance.GetComponent<Resizeable>();
		windowInstance.transform.SetParent(WindowContainer);
		win.SetTitle(title);
		win.SetSubtitle(subtitle);
		win.SetPosition(position);
		win.SetSize(size);
		win.SetScale(1f);
		win.SetHelp(help);

		if (content != null) {
			// Content is stretched to fill win.Content with full anchors, zero offset and size
			// delta, and unit scale, so it needs a RectTransform.
			var rt = content.GetComponent<RectTransform>();
			content.transform.SetParent(win.Content);
			rt.anchoredPosition = new Vector2(0, 0);
			rt.anchorMin = new Vector2(0, 0);
			rt.anchorMax = new Vector2(1, 1);
			rt.sizeDelta = new Vector2(0, 0);
			rt.localScale = new Vector3(1, 1, 1);
		}

		resize.ResizeGridX = resizeGridX;
		resize.ResizeGridY = resizeGridY;

		// Registration broadcasts ui.window.open before Id and UUID are set below, so listeners
		// cannot rely on those yet.
		RegisterWindow(win);

		win.Id = id;
		win.UUID = uuid;

		return win;
	}

	public void RegisterWindow(UnityUIWindow window)
	{
		windows.Add(window);
		UKMessenger.Broadcast("ui.window.open", window);
	}

	/// <summary>
	/// Removing a window that is not in the list still broadcasts the close message and plays the
	/// close sound.
	/// </summary>
	public void UnregisterWindow(UnityUIWindow window)
	{
		windows.Remove(window);
		UKMessenger.Broadcast("ui.window.close", window);

		UKMessenger.Broadcast("audio.play_sound", !string.IsNullOrEmpty(window.Properties.SoundClose) ? window.Properties.SoundClose : SoundClose);
	}

	public void CloseAllWindows()
	{
		// Each window leaves the list before Close runs, so if Close leads back to
		// UnregisterWindow its Remove finds nothing and the loop still ends.
		while (windows.Count > 0)
		{
			UnityUIWindow window = windows[0];
			windows.RemoveAt(0);
			window.Close();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		CloseAllWindows();
	}

	/// <summary>
	/// Windows whose properties ask for Center go straight to the middle of the bordered area.
	/// Otherwise a grid of candidate centers is scanned row by row from (xMin, yMin) in stepSize
	/// steps, and the window takes the first one where it touches no other registered window.
	/// </summary>
	public void TryToMoveWindowToFreeSpot(UnityUIWindow window, UnityUIProperties windowsProperties = null, float stepSize = 20)
	{
		var canvasBasicAreaBounds = GetCanvasAreaWithBorders();
		if (windowsProperties != null && windowsProperties.Center)
		{
			RectTransform r = window.GetComponent<RectTransform>();
			Vector2 size = r.sizeDelta;
			SetRectTransformToRect(r, new Rect(canvasBasicAreaBounds.center - size / 2, size));
			return;
		}

		Rect windowBounds = new Rect();
		List<Rect> windowsBounds = new List<Rect>();
		// The window must already be registered; otherwise windowBounds stays an empty rect and
		// the search runs with zero size.
		foreach (var win in windows)
		{
			var tmpWindowBounds = Resizeable.CalcLeftTopArea(win.GetComponent<RectTransform>());
			if (win != window)
			{
				windowsBounds.Add(tmpWindowBounds);
			}
			else
			{
				windowBounds = tmpWindowBounds;
			}
		}

		// Half sizes shrink the range so every candidate keeps the whole window inside the area; a
		// 640 wide window in an area from 8 to 1248 gets centers from 328 to 928.
		var minXOffset = windowBounds.size.x / 2;
		var minYOffset = windowBounds.size.y / 2;
		float yMin = canvasBasicAreaBounds.yMin;
		float yMax = canvasBasicAreaBounds.yMax;
		float xMin = canvasBasicAreaBounds.xMin;
		float xMax = canvasBasicAreaBounds.xMax;

		xMin += minXOffset;
		yMin += minYOffset;
		xMax -= minXOffset;
		yMax -= minYOffset;

		var windowBoundsCenter = windowBounds.center;
		windowBoundsCenter.x = Mathf.Max(xMin, windowBoundsCenter.x);
		windowBoundsCenter.x = Mathf.Min(xMax, windowBoundsCenter.x);
		windowBoundsCenter.y = Mathf.Max(yMin, windowBoundsCenter.y);
		windowBoundsCenter.y = Mathf.Min(yMax, windowBoundsCenter.y);

		windowBounds.center = windowBoundsCenter;

		// A window larger than the area makes yMin exceed yMax, so no candidate is tried and the
		// fallback below applies.
		for (float y = yMin; y <= yMax; y += stepSize)
		{
			for (float x = xMin; x <= xMax; x += stepSize)
			{
				var position = new Vector2(x, y);
				windowBounds.center = position;

				if (!BoundsDoesOverlap(windowBounds, windowsBounds))
				{
					RectTransform r = window.GetComponent<RectTransform>();
					SetRectTransformToRect(r, windowBounds);
					return;
				}
			}
		}

		// With no free spot, windows cascade from (xMin, yMax) by overlapDistance per other
		// window, moving +x and -y; with 2 others and 32 the center is (xMin+64, yMax-64).
		RectTransform rt = window.GetComponent<RectTransform>();
		windowBounds.center = new Vector2(xMin + windowsBounds.Count * overlapDistance, yMax - windowsBounds.Count * overlapDistance);
		SetRectTransformToRect(rt, windowBounds);
	}

	/// <summary>
	/// Insets from the parent's left and top edges, so rect coordinates run right and down from the
	/// parent's top-left corner.
	/// </summary>
	private void SetRectTransformToRect(RectTransform rt, Rect rect)
	{
		rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, rect.min.x, rect.size.x);
		rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, rect.min.y, rect.size.y);
	}

	/// <summary>
	/// Returns true as soon as one rect intersects windowBounds; an empty list gives false.
	/// </summary>
	private bool BoundsDoesOverlap(Rect windowBounds, List<Rect> bounds)
	{
		foreach (var b in bounds)
		{
			if (b.Intersects(windowBounds))
			{
				return true;
			}
		}

		return false;
	}
}
