/*
 * Declares an empty MonoBehaviour with no fields or behaviour of its own.
 */
using TalGameCommon.Data;
using UnityEngine;

public class ZoneCullingDontCull : MonoBehaviour {
}
