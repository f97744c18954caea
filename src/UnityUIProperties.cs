/*
 * Holds a window's size, limits, resize grid, centering flag and sounds; the popups read Width and
 * Height from it to size and center themselves.
 */
using UnityEngine;

public class UnityUIProperties : MonoBehaviour
{
	public int Width = 320;

	public int Height = 240;

	public int MinWidth = 320;

	public int MinHeight = 240;

	public int MaxWidth = 640;

	public int MaxHeight = 480;

	public bool ScreenMaxWidth;

	public bool ScreenMaxHeight;

	public int ResizeGridX = 16;

	public int ResizeGridY = 16;

	public int ResizeGridOffsetX;

	public int ResizeGridOffsetY;

	public bool Center;

	public string SoundOpen;

	public string SoundClose;

	/// <summary>
	/// Copies all fifteen settings from props; a null props leaves this object unchanged.
	/// </summary>
	public void SetProperties(UnityUIProperties props)
	{
		if (props != null)
		{
			Width = props.Width;
			Height = props.Height;
			MinWidth = props.MinWidth;
			MinHeight = props.MinHeight;
			MaxWidth = props.MaxWidth;
			MaxHeight = props.MaxHeight;
			ScreenMaxWidth = props.ScreenMaxWidth;
			ScreenMaxHeight = props.ScreenMaxHeight;
			ResizeGridX = props.ResizeGridX;
			ResizeGridY = props.ResizeGridY;
			ResizeGridOffsetX = props.ResizeGridOffsetX;
			ResizeGridOffsetY = props.ResizeGridOffsetY;
			Center = props.Center;
			SoundOpen = props.SoundOpen;
			SoundClose = props.SoundClose;
		}
	}
}
