using UnityEngine;

/** base class for steps that only need one image / map configuration layer
 */
public class MapGeneratorStepOneLayer : MapGeneratorStepAbstract
{
	/** layer to input from "map configuration" - this will be mapped to "Input_Layer" automatically
	 */
	public string Param_LayerName;
	public Texture2D Input_Layer;

	/**
		// offset (border)
	 */
	protected Color[] ZoneGetPixels(WBZone zone, int additionalBorder)
	{
		// Reads the zone's pixels with additionalBorder extra pixels on every side, as one
		// row-major array of (size + 2 * border) squared.
		var g = Input_Generator;

		var zonePixelsW = g.ZoneSizePixels;
		var zonePixelsH = g.ZoneSizePixels;

		var zonePixelsX = zone.ZoneX * g.ZoneSizePixels;
		var zonePixelsY = zone.ZoneY * g.ZoneSizePixels;

		// just return normal pixels
		if (zonePixelsX - additionalBorder >= 0
			&& zonePixelsY - additionalBorder >= 0
			&& zonePixelsX + zonePixelsW + additionalBorder < Input_Layer.width
			&& zonePixelsY + zonePixelsH + additionalBorder < Input_Layer.height)
		{
			return Input_Layer.GetPixels(zonePixelsX - additionalBorder, zonePixelsY - additionalBorder, zonePixelsW + 2 * additionalBorder, zonePixelsH + 2 * additionalBorder);
		}
		// or return pixels with some "clamping"
		else
		{
			var w = zonePixelsW + 2 * additionalBorder;
			var h = zonePixelsH + 2 * additionalBorder;
			var result = new Color[w * h];

			var baseX = zonePixelsX - additionalBorder;
			var baseY = zonePixelsY - additionalBorder;

			for (int y = 0; y < h; ++y)
			{
				for (int x = 0; x < w; ++x)
				{
					// Pixels outside the layer repeat the nearest edge pixel.
					var px = Mathf.Clamp(baseX + x, 0, Input_Layer.width - 1);
					var py = Mathf.Clamp(baseY + y, 0, Input_Layer.height - 1);
					result[y * w + x] = Input_Layer.GetPixel(px, py);
				}
			}

			return result;
		}
	}


	/// <summary>
	/// The step turns off if its layer image can't be found; Input_Layer is set only on success.
	/// </summary>
	public override bool IsEnabled()
	{
		var ok = true;
		var img = FindTex(Param_LayerName);
		if (img != null)
		{
			Input_Layer = img;
		}
		else
		{
			Debug.LogErrorFormat(this, "failed to find layer {0}", Param_LayerName);
			ok = false;
		}
		return ok;
	}

}
