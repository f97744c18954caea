/*
 * Every UpdateTimeout seconds, looks up the zone at ZonePosition and, when its biome changes,
 * sends a bang through KalimbaPd to that biome's AudioEnterTriggerReceiver. In DebugMode,
 * DebugZone is sent on every tick instead. Because of ExecuteInEditMode, it also runs in the
 * editor.
 */
using System.Collections;
using TalGameCommon.Data;
using TalGameCommon.Data.Map;
using UnityEngine;

[ExecuteInEditMode]
public class SetBiomeToAudio : MonoBehaviour
{
    public AssetBiomeDb AssetBiomeDb;
    public bool DebugMode;
    public Zone.BiomeType DebugZone;
    public Transform ZonePosition;
    public float UpdateTimeout = 0.1f;

    private bool isLastBiomeSet = false;
    private Zone.BiomeType lastBiome = new Zone.BiomeType();

    private IEnumerator Start()
    {
        while (true)
        {
            if (MapCurrent.Instance != null)
            {
                var currentZone = MapCurrent.Instance.GetZoneAt(this.ZonePosition.position);
                if (currentZone != null)
                {
                    var newBiome = DebugMode ? this.DebugZone : currentZone.Biome;
                    // isLastBiomeSet makes the first zone found trigger a bang even when its biome
                    // equals the default value of lastBiome.
                    if (DebugMode || !this.isLastBiomeSet || lastBiome != newBiome)
                    {
                        this.lastBiome = newBiome;
                        this.isLastBiomeSet = true;
                        SetBiomeByZone(newBiome);
                    }
                }
            }

            yield return new WaitForSeconds(UpdateTimeout);
        }
    }

    public void SetBiomeByZone(Zone.BiomeType zone)
    {
        var assetBiome = AssetBiomeDb.FindByType(zone);
        // A biome with no asset entry, or with an empty receiver name, sends nothing.
        if (assetBiome != null && !string.IsNullOrEmpty(assetBiome.AudioEnterTriggerReceiver))
        {
            KalimbaPd.SendBangToReceiver(assetBiome.AudioEnterTriggerReceiver);
        }
    }
}
