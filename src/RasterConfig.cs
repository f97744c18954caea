/*
 * Attaches one UKImageVectorization.RasterConfig value to a GameObject; no logic.
 */
using UnityEngine;
using static UKImageVectorization;

public class RasterConfig : MonoBehaviour
{
    public UKImageVectorization.RasterConfig Config;
}
