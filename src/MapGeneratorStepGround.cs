using System;
using System.Collections.Generic;
using System.IO;
using ProceduralToolkit;
using UnityEngine;
using Math = System.Math;
using UKM = UKMathHelper;

using SplatTexture = MapGeneratorConfig.SplatTexture;

/// <summary>
/// Turns the painted area layer into per-pixel blend weights for up to Param_TexLimitTotal ground
/// textures, then writes one splat material and plane mesh per zone.
/// </summary>
public class MapGeneratorStepGround : MapGeneratorStepOneLayer
{
	public int Param_TexLimitTotal = 32;

	public bool CheckRemoveColliders = true;
	public bool CheckRoads = true;
	public bool CheckGras = true;

	public override void Process()
	{
		var g = Input_Generator;

		splatsSet = new HashSet<SplatTexture>();
		splats = new List<SplatTexture>();

		var w = Input_Layer.width;
		var h = Input_Layer.height;
		var AREAS = Input_Layer.GetPixels();

		// 2D
		{

			//------------------------------------------------------------
			// calculate texture of splat images and also the "splatFactors"
			// ------------------------------------------------------------

			splatFactors = new float[AREAS.Length * Param_TexLimitTotal];

			// Despite its name this is the full world width of the map, so each pixel covers that
			// width divided by the layer width in world units.
			float minWorldX = Input_ZonesX * g.ZoneSizeWorld;

			// Example: 4 zones of 64 world units on a 512 pixel layer gives 0.5 world units per
			// pixel.
			float factorMapIntoWorldSpace = minWorldX / w;

			for (int y = 0; y < h; ++y)
			{
				for (int x = 0; x < w; ++x)
				{
					var pixIdx = y * w + x;

					// get (zone's) area color:
					var areaColor = AREAS[pixIdx];
					{

						// clamp world position to pixel of zone's color:

						var worldPos = new Vector3(x * factorMapIntoWorldSpace + 0.5f * factorMapIntoWorldSpace, 0f, y * factorMapIntoWorldSpace + 0.5f * factorMapIntoWorldSpace);

						// Ground that was removed falls back to the empty-ground colour of the
						// zone below, so the area lookup can succeed for it.
						if (IsWorldPositionGenerated(worldPos))
						{
							var isRemoved = MapGeneratorStepRemoveMap.IsWorldRemoved(worldPos, CheckRemoveColliders, CheckRoads, CheckGras);
							if (isRemoved)
							{
								var zoneBelow = FindWBZoneBelow(worldPos);
								if (zoneBelow != null)
								{
									areaColor = zoneBelow.BiomeEmptyGroundColor;
								}
							}
						}
					}

					// FindArea must return a value for every colour that reaches this line; .Value
					// throws on an unknown colour.
					var area = g.Config.FindArea(areaColor).Value;


					// calculate splatFactors for given pixel:
					var currSplatFactorsForPix = new float[Param_TexLimitTotal];
					{

						// some noise for all splats at given pixel position ... (used for different splat textures)
						var noise = area.GetNoiseAt(x, y, w, h);

						// Stays null if every splat of the area was skipped at the texture limit,
						// which also skips the border blur below.
						int? splatIdxAtPixel = null;

						for (int i = 0; i < area.SplatTextures.Count; ++i)
						{
							var splat = area.SplatTextures[i];

							if (!splatsSet.Contains(splat))
							{
								// Once the total limit is reached, new textures are dropped for
								// the whole map; ones already registered still apply.
								if (splats.Count >= Param_TexLimitTotal) { continue; }

								splatsSet.Add(splat);
								splats.Add(splat);
							}

							// Global index of this texture; the same texture always keeps the same
							// slot across areas.
							splatIdxAtPixel = splats.IndexOf(splat);

							// Four noise channels are shared and rotated by the area's offset, so
							// areas with more than four textures reuse channels.
							var noiseValue = noise[(i + area.NoiseOffset) % 4];

							// The noise is remapped into the area's range, raised by the texture's
							// own bias and clamped to 0..1.
							currSplatFactorsForPix[(splatIdxAtPixel ?? -1)] = Mathf.Clamp01(UKM.MapIntoRange(noiseValue, 0f, 1f, area.NoiseRange.x, area.NoiseRange.y) + splat.SplatAdd);
						}

						// factor (noise) of the current texture
						for (int i = 0; i < Param_TexLimitTotal; ++i)
						{
							// Taking the maximum keeps higher weights that earlier pixels' border
							// blur already pushed into this pixel.
							splatFactors[pixIdx * Param_TexLimitTotal + i] = Mathf.Max(splatFactors[pixIdx * Param_TexLimitTotal + i], currSplatFactorsForPix[i]);
						}

						if (splatIdxAtPixel != null)
						{
							// Only the last texture the area lists is blurred outward across its
							// border.
							var factor = currSplatFactorsForPix[splatIdxAtPixel.Value];

							// This equals the absolute value of BorderBlur; a BorderBlur of 0
							// makes both loops cover only the centre, so no blur happens.
							var borderBlurF = Mathf.Sqrt(area.BorderBlur * area.BorderBlur);
							// aY moves along x and aX along y; the bounds check and neighbour
							// index below keep this same pairing.
							for (int aY = -area.BorderBlur; aY <= area.BorderBlur; aY++)
							{
								for (int aX = -area.BorderBlur; aX <= area.BorderBlur; aX++)
								{
									var isNotCenter = aY != 0 || aX != 0;
									if (isNotCenter)
									{
										// bounds checking: per splat per area (zone):
										if (!(aY + x < 0 || aY + x >= w || aX + y < 0 || aX + y >= h))
										{
											// calculate factor of "indent" effect per splat color side
											var f = UKM.MapIntoRange(Mathf.Sqrt(aY * aY + aX * aX), 0f, borderBlurF, 1f, 0f);
											// Falloff is linear from 1 at the centre to 0 at
											// BorderBlur pixels away, and goes negative beyond
											// that in the square's corners, which the maximum then
											// ignores.
											if (area.BorderBlurCurve != null)
											{
												f = area.BorderBlurCurve.Evaluate(f);
											}

											var npx = ((y + aX) * w + (x + aY));
											splatFactors[npx * Param_TexLimitTotal + splatIdxAtPixel.Value] = Mathf.Max(splatFactors[npx * Param_TexLimitTotal + splatIdxAtPixel.Value], factor * f);
										}
									}
								}
							}
						}
					}
				}
			}

			// store debug images
			DebugSplatFactors = new List<Texture2D>();
			// One greyscale image per registered texture is written as a PNG into the project's
			// data folder on every run.
			for (int s = 0; s < splats.Count; ++s)
			{
				var t = new Texture2D(w, h, TextureFormat.ARGB32, false, true);
				t.name = splats[s].Texture.name;
				var AREAS_DEBUG = t.GetPixels();
				for (int y = 0; y < h; ++y)
				{
					for (int x = 0; x < w; ++x)
					{
						var f = splatFactors[((y * w + x) * Param_TexLimitTotal) + s];
						AREAS_DEBUG[y * w + x] = new Color(f, f, f, 1f);
					}
				}
				t.SetPixels(AREAS_DEBUG);
				t.Apply();

				DebugSplatFactors.Add(t);
				File.WriteAllBytes(string.Format("{0}/tmp-debug-tex-{1}-{2}.png", Application.dataPath, s, t.name), t.EncodeToPNG());
			}

		}
	}


	/** create mesh and material with textures&splat*/
	public override void ProcessZone(WBZone zone, string zoneName, int zoneX, int zoneY)
	{
		// Every pixel of the zone gets its own weight for each texture that appears in it; four
		// textures share one RGBA splat image.
		var g = Input_Generator;

		int INPUT_w = Input_Layer.width;

		#region pixel positions within the zone (not within the complete map! positions within just current zone! :) )
		// The zone's rectangle grows by ZonePixelBorder on every side, so it reaches outside the
		// map at the edges.
		var minX = zoneX * g.ZoneSizePixels - g.ZonePixelBorder;
		var minY = zoneY * g.ZoneSizePixels - g.ZonePixelBorder;

		var maxX = (zoneX + 1) * g.ZoneSizePixels - 1 + g.ZonePixelBorder;
		var maxY = (zoneY + 1) * g.ZoneSizePixels - 1 + g.ZonePixelBorder;

		var limitedW = maxX - minX + 1;
		var limitedH = maxY - minY + 1;
		#endregion

		// the following lists represent the data we need for creating one zone for the ground created (one entire zone is just one mesh with one material with some textures)

		var splatsInZone = new List<SplatTexture>();
		var texSplats = new List<Texture2D>();
		var texSplatPixels = new List<Color[]>();

		// phase 1: split splats into zones (into 2D 1-Layer-textures)
		var texSplatLayerCount = -1;
		for (int i = 0; i < splats.Count; ++i)
		{
			var atLeastOneSplatPresent = false;

			#region splats in current zone
			for (int y = minY; y <= maxY; y++)
			{
				for (int x = minX; x <= maxX; x++)
				{
					{
						// Clamping repeats edge pixels for the border that lies outside the map.
						var idx = (Mathf.Clamp(y, 0, (int)Input_ZonesY * g.ZoneSizePixels - 1)) * INPUT_w + Mathf.Clamp(x, 0, (int)Input_ZonesX * g.ZoneSizePixels - 1);
						var fsIdx = (y - minY) * limitedW + (x - minX);

						/** here we work with the factors (0.0 = no splat, >0.0f -> some splat)
							*/
						if (splatFactors[idx * Param_TexLimitTotal + i] > 0f)
						{
							if (!atLeastOneSplatPresent)
							{
								splatsInZone.Add(splats[i]);
								atLeastOneSplatPresent = true;
								// Counts textures used in this zone; layer n goes to image n / 4,
								// channel n % 4.
								texSplatLayerCount += 1;
							}
							// A texture's first pixel in the zone can start a new image, e.g.
							// layer 4 opens the second image.
							if (texSplats.Count <= texSplatLayerCount / 4) // check what's the index of the next texture in list: always +1 (if list item exists) or new
							{
								var t = new Texture2D(limitedW, limitedH, TextureFormat.RGBA32, false, true);
								t.filterMode = FilterMode.Bilinear;
								t.wrapMode = TextureWrapMode.Clamp;
								texSplats.Add(t);
								var p = texSplats[texSplatLayerCount / 4].GetPixels();
								texSplatPixels.Add(p);
								// Cleared so channels of textures absent at a pixel have weight 0.
								for (var j = 0; j < p.Length; ++j)
								{
									p[j] = new Color(0f, 0f, 0f, 0f);
								}
							}
							var px = texSplatPixels[texSplatLayerCount / 4][fsIdx];

							// Color is a struct, so px is a copy and must be written back.
							px[texSplatLayerCount % 4] = splatFactors[idx * Param_TexLimitTotal + i];

							// required so the extracted static value gets stored
							texSplatPixels[texSplatLayerCount / 4][fsIdx] = px;
						}
					}
				}
			}
			#endregion

		}

		// phase 2: create zone gameObject and material and apply to ground with textures
		var ground = new GameObject("ground");
		ground.transform.SetParent(zone.transform);
		ground.transform.ResetTransformLocal();

		var mat = new Material(g.Config.ZoneSplatMaterial);
		mat.name = zoneName;
		ground.AddComponent<MeshRenderer>().sharedMaterial = mat; // apply material to ground

		// Slot i of the material lines up with layer i of the splat images, because both follow
		// the order of splatsInZone.
		for (int i = 0; i < splatsInZone.Count; ++i)
		{
			mat.SetTexture("_Tex" + i, splatsInZone[i].Texture); // set texture

			mat.SetFloat("_Depth" + i, splatsInZone[i].Depth);
			mat.SetFloat("_Height" + i, splatsInZone[i].Height);
			mat.SetVector("_Move" + i, splatsInZone[i].Move);
		}

		for (int i = 0; i < texSplats.Count; ++i)
		{
			texSplats[i].SetPixels(texSplatPixels[i]);
			texSplats[i].Apply();
		}

		// add the splat width&height pixel count from inspector (imported as SplatSizeInPixel) so we can upscale (or downscale) all the textures at once
		for (int i = 0; i < texSplats.Count; ++i)
		{
			// Scales the bordered width by SplatSizeInPixels / ZoneSizePixels; the height is set
			// to the same value, so the image is square.
			var targetWidthForSplats = (int)(((float)limitedW) * ((float)g.SplatSizeInPixels) / ((float)g.ZoneSizePixels));
			if (texSplats[i].width != targetWidthForSplats)
			{
				TextureScale.Point(texSplats[i], targetWidthForSplats, targetWidthForSplats); // point instead of bilinear mode, so splatting is 50/50%/%100 which shows "texture splatting" more clearly
			}

			/** this can be configured in "AreaStandard.Editor.YAML"
			 */
			if (g.GroundSplatBlurRadius > 0 && g.GroundSplatBlurIterations > 0)
			{
				var blur = new MapGeneratorHelper.LinearBlur();
				texSplats[i] = blur.Blur(texSplats[i], g.GroundSplatBlurRadius, g.GroundSplatBlurIterations);
			}

			mat.SetTexture("_TexSplat" + i, texSplats[i]);
		}

		mat.SetFloat("_SplatCount", splatsInZone.Count); // set real number of splat textures

		// Fraction of the splat image taken up by one border, e.g. 4 / (64 + 8) = 0.0556.
		mat.SetFloat("_Border", g.ZonePixelBorder / (float)(g.ZoneSizePixels + 2 * g.ZonePixelBorder));
		mat.SetVector("_MoveDisplacement", g.Config.GlobalSplatMoveDisplacement);
		mat.SetFloat("_GlobalScale", 1.0f / g.ZoneSizeWorld * g.Config.GlobalSplatTextureScale);

		#region create mesh and link material
		var md = MeshDraft.Plane(g.ZoneSizeWorld, g.ZoneSizeWorld, g.ZoneGroundSegments, g.ZoneGroundSegments);
		Mesh msplat = md.ToMesh();
		// Bounds are set by hand to a cube of the zone's size that starts at the origin.
		msplat.bounds = new Bounds(Vector3.one * g.ZoneSizeWorld / 2.0f, Vector3.one * g.ZoneSizeWorld);
		msplat.RecalculateNormals();
		ground.AddComponent<MeshFilter>().sharedMesh = msplat;
		#endregion
	}


	#region impl
	private HashSet<SplatTexture> splatsSet;
	private List<SplatTexture> splats;
	private float[] splatFactors;
	public List<Texture2D> DebugSplatFactors;

	/// <summary>
	/// Copies a gw by gh rectangle at (gx, gy) from a row-major image of width w; there is no
	/// bounds check.
	/// </summary>
	public Color[] GetPixels(Color[] pixels, int w, int h, int gx, int gy, int gw, int gh)
	{
		var result = new Color[gw * gh];
		for (int y = 0; y < gh; ++y)
		{
			for (int x = 0; x < gw; ++x)
			{
				result[y * gw + x] = pixels[(gy + y) * w + (gx + x)];
			}
		}
		return result;
	}
	#endregion
}
