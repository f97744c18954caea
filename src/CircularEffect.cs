/*
 * Places a circle effect at Pos0, scales its model evenly by Size0, and destroys it after Duration
 * seconds.
 */
using UnityEngine;
using System.Collections;

public class CircularEffect : MonoBehaviour
{
  public Transform Model;

  public void SetParameterHelper(Vector3 pos0, float size0, Vector3 pos1, float size1, float fadeTimeout)
  {
    transform.position = pos0;
    Model.transform.localScale = Vector3.one*size0;
    // Stopping earlier timers makes a repeat call restart the countdown; at Time.time 10 with
    // timeout 2, destruction comes on the first frame at or after 12.
    StopAllCoroutines();
    StartCoroutine(CoFadeOut(fadeTimeout));
  }

  IEnumerator CoFadeOut(float duration)
  {
    var end = Time.time + duration;
    while (Time.time < end)
    {
      yield return null;
    }
    Destroy(gameObject);
  }

  public void SetParameter(VfxManager.EffectParameter param)
  {
    SetParameterHelper(param.Pos0, param.Size0, param.Pos1, param.Size1, param.Duration);
  }
}
