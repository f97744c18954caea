using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Destroys the listed objects (generated meshes, material copies, atlases) together with its game
/// object.
/// </summary>
public class DestroyObjsOnDestroy : MonoBehaviour
{
    public List<Object> ObjectsToDestroy = new List<Object>();

    void OnDestroy()
    {
        foreach (var o in ObjectsToDestroy)
        {
            if (o != null)
            {
                Destroy(o);
            }
        }
        ObjectsToDestroy.Clear();
    }
}
