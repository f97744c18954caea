/*
 * Holds the ordered list of grass layers that GrassPatch reads. Each GrassConfig sets one layer's
 * density, size, rotation and position jitter, UV rectangle, and its disabled and random-placement
 * flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GrassPatchConfig : MonoBehaviour {

    public List<string> Names;
    public TextAsset Json;

    /// <summary>
    /// The order matters, because it sets each layer's seed offset and how the shared point budget
    /// is spent.
    /// </summary>
    public List<GrassConfig> Configs;


    [Serializable]
    public class GrassConfig {
        public string Name;

        [Range(0, 10)]
        public float Density;

        public Vector2 Size;
        public Vector2 SizeVariance;

        public float Scale;

        public Vector3 Rotation;
        public Vector3 RotationVariance;

        public Vector3 PositionVariance;

        public Vector2 UVMin;
        public Vector2 UVMax;
        public Vector2 NormalSizeInPx;

        public bool IsDisabled;
        public bool IsRandom;
    }

}
