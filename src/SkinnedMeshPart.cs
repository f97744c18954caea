/*
 * Holds an on/off flag that Toggle flips.
 */
using UnityEngine;

public class SkinnedMeshPart : MonoBehaviour
{
  public bool Active;

  public void Toggle()
  {
    Active = !Active;
  }
}
