/*
 * Pushes the current biome's look into global shader properties. Start applies BioEmerald at once,
 * then polls every UpdateTimeout seconds for the MapCurrent zone at ZonePosition. It reapplies
 * only when the biome differs from the last one applied, or on every poll in DebugMode, where
 * DebugZone replaces the zone's biome. SetBiomeByZone reads the matching AssetBiomeDb entry and
 * writes its strength, contrast, colours and cutoff, the gradient and ramp textures, and the
 * ground and rim colours.
 */
using System.Collections;
using System.Collections.Generic;
using TalGameCommon.Data.Map;
using UnityEngine;

[ExecuteInEditMode]
public class SetBiomeToShader : MonoBehaviour {

	public float UpdateTimeout = 0.1f;
	public AssetBiomeDb AssetBiomeDb;

    public bool DebugMode;
    public Zone.BiomeType DebugZone;
    public Texture2D Gradientmap;
    public Texture2D Lightramp;
	public Material GroundDebug;

	public Transform ZonePosition;
	/// <summary>
	/// Not updated by the initial BioEmerald call, only by the polling loop.
	/// </summary>
	private Zone.BiomeType lastBiome;

    IEnumerator Start() {
		this.SetBiomeByZone(Zone.BiomeType.BioEmerald);
		while (true) {
			// Keeps polling until a map singleton exists and has a zone at the watched position.
			if (UKUnitySingletonManuallyCreated<MapCurrent>.Instance != null) {
				var zone = UKUnitySingletonManuallyCreated<MapCurrent>.Instance.GetZoneAt(this.ZonePosition.position);
				if (zone != null) {
					Zone.BiomeType newbiome = DebugMode ? DebugZone : zone.Biome;
					// In DebugMode every poll reapplies, so edits to DebugZone or the biome data
					// show without a biome change.
					if (DebugMode || lastBiome != newbiome) {
						this.lastBiome = newbiome;
						this.SetBiomeByZone(newbiome);
					}
				}
			}
			yield return new WaitForSeconds(UpdateTimeout);
		}
    }

	public void SetBiomeByZone(Zone.BiomeType zone) {
		var biome = this.AssetBiomeDb.FindByType(zone);
		// An unknown biome leaves the previous global values in place.
		if (biome != null) {
			Shader.SetGlobalFloat("_GlobalBiomeStrength", biome.AssetSettings.Strength);
			Shader.SetGlobalFloat("_GlobalBiomeContrast", biome.AssetSettings.Contrast);
			Shader.SetGlobalFloat("_GlobalBiomeAssetContrast", biome.AssetSettings.AssetContrast);
			Shader.SetGlobalFloat("_GlobalBiomeAssetSaturation", biome.AssetSettings.AssetSaturation);
			// Colours are sent as Vector3, so their alpha is dropped.
			Shader.SetGlobalVector("_GlobalBiomeColor", new Vector3(biome.AssetSettings.Color.r, biome.AssetSettings.Color.g, biome.AssetSettings.Color.b));
			Shader.SetGlobalVector("_GlobalBiomeColor2", new Vector3(biome.AssetSettings.Color2.r, biome.AssetSettings.Color2.g, biome.AssetSettings.Color2.b));
			Shader.SetGlobalFloat("_GlobalBiomeCutoff", biome.AssetSettings.Cutoff);
			Shader.SetGlobalTexture("_Gradientmap", this.Gradientmap);
			Shader.SetGlobalTexture("_Ramp", this.Lightramp);

			Shader.SetGlobalColor("_GroundColor", biome.CharacterSettings.GroundReflectionColor);
			Shader.SetGlobalColor("_RimColor", biome.CharacterSettings.SkyColor);

			if (this.GroundDebug != null) {
				this.GroundDebug.SetColor("_Color", biome.CharacterSettings.GroundReflectionColor);
			}
		}
	}
}
