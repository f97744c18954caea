/*
 * Holds inspector values matching the effect parameter fields; it has no behaviour of its own.
 */
using UnityEngine;

public class EffectTester : MonoBehaviour
{
  public Vector3 Pos0;
  public Vector3 Pos1;
  public float Size0;
  public float Size1;
  public bool Bool;
  public int EntityId;
  public GameObject Prefab;
  public float Duration = 1f;
}
