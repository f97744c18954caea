/*
 * Looks up a prefab in `AvailablePrefabs` by its object name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AudioTriggerMapLoader : MonoBehaviour
{
    public List< GameObject > AvailablePrefabs;

    public GameObject LoadPrefab( string name )
    {
        // Returns the first non-null entry whose name matches exactly, or null when none does.
        GameObject prefabTemplate = AvailablePrefabs.FirstOrDefault( it => it != null && it.name == name );
        if ( prefabTemplate != null)
        {
            return prefabTemplate;
        }
        return null;
    }
}
