/*
 * On Start, instantiates Prefab Count times.
 */
using UnityEngine;

public class Spawner : MonoBehaviour {

  public int Count;
  public GameObject Prefab;

  void Start()
  {
    for(int i = 0; i < Count; i++)
    {
      GameObject.Instantiate(Prefab);
    }
  }
}
