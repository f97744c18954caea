using UnityEngine;
using System.Collections.Generic;

/// 
/// manages implicit assets from inside the scene that need to be
/// preloaded for a fast pop in. e.g. gameobjects that are not used
/// on startup but when a GuiWindow shows up
/// 
public class LinkedAssets : MonoBehaviour
{
    /// <summary>
    /// Holding references here keeps these objects loaded with the scene.
    /// </summary>
    public List<GameObject> GameObjects;
}
