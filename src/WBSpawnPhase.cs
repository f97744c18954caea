/*
 * Stores a phase name on a GameObject that also requires WBEntity.
 */
using UnityEngine;

[RequireComponent(typeof(WBEntity))]
public class WBSpawnPhase : MonoBehaviour {

    public string Phase;

}
