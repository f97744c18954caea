/*
 * Every UpdateTimeout seconds, finds the map zone at ZonePosition, looks up its biome asset and
 * copies that biome's fog-of-war colours, alpha, desaturation and textures into the fader, which
 * then eases and cross-fades toward them.
 */
using System.Collections;
using UnityEngine;

public class FOWColorFaderSettingsFromMap : MonoBehaviour
{
    public AssetBiomeDb AssetBiomeDb;
    public FOWColorFader FOWColorFader;
    public float UpdateTimeout;
    public Transform ZonePosition;

    private IEnumerator Start()
    {
        while (true)
        {
            // The pass is skipped while there is no fader, no current map, or no zone at the
            // position, and is retried after the next wait.
            if (this.FOWColorFader != null && MapCurrent.Instance != null)
            {
                TalGameCommon.Data.Map.Zone z = MapCurrent.Instance.GetZoneAt(this.ZonePosition.position);
                if (z != null)
                {
                    AssetBiome b = this.AssetBiomeDb.FindByType(z.Biome);
                    this.FOWColorFader.UnexploredColor = b.FOWSettings.UnexploredColor;
                    this.FOWColorFader.ExploredColor = b.FOWSettings.ExploredColor;
                    this.FOWColorFader.ExploredAlpha = b.FOWSettings.ExploredAlpha;
                    this.FOWColorFader.ExploredDesaturate = b.FOWSettings.ExploredDesaturate;
                    this.FOWColorFader.Tex0 = b.FOWSettings.Tex0;
                    this.FOWColorFader.Tex1 = b.FOWSettings.Tex1;
                }
            }
            yield return new WaitForSeconds(UpdateTimeout);
        }
    }
}
