/*
 * Assigns each processed zone a biome by sampling one pixel of the zone's layer and matching it
 * against configured colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static TalGameCommon.Data.Map.Zone;
using UnityEngine;

public class MapGeneratorStepBiomes : MapGeneratorStepOneLayer
{
    public List<BiomeColor> BiomeColors;

    public override void ProcessZone(WBZone zone, string zoneName, int zoneX, int zoneY)
    {
        Color[] pixels = ZoneGetPixels(zone, 0);
        // Takes the element at half the array length. For a 3x3 zone, 9/2 = 4 gives the centre
        // pixel.
        Color color = pixels[pixels.Length / 2];
        // The first entry within 0.1 of the sample wins. With no match, the zone keeps its current
        // biome.
        BiomeColor biomeColor = BiomeColors.FirstOrDefault(it => MapGeneratorHelper.ColorEq(it.Color, color, 0.1f));
        if (biomeColor != null)
        {
            zone.Biome = biomeColor.Type;
            zone.BiomeEmptyGroundColor = biomeColor.EmptyGroundColor;
        }
    }

    [Serializable]
    public class BiomeColor
    {
        public BiomeType Type;
        public Color Color;
        public Color EmptyGroundColor;
    }
}
