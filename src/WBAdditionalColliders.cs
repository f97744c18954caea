/*
 * Holds two flags, IgnoreOnExport and IgnoreOnBake; no logic.
 */
using UnityEngine;
using TalGameCommon;

public class WBAdditionalColliders : MonoBehaviour {
    public bool IgnoreOnExport;
    public bool IgnoreOnBake;
}
