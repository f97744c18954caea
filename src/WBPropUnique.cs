/*
 * Holds one OverrideAssetName string; the component has no logic.
 */
using UnityEngine;

public class WBPropUnique : MonoBehaviour
{
    public string OverrideAssetName;
}
