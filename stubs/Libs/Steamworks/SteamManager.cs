// Stand-in for the SteamManager script of the Steamworks.NET samples (global namespace), on a
// machine where the Steam client is not running: Steam never initializes.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>
    /// True once SteamAPI.Init succeeded; never here.
    /// </summary>
    public static bool Initialized
    {
        get { return false; }
    }
}
