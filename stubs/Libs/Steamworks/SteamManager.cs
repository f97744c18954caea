// Stand-in for the SteamManager script of the Steamworks.NET samples (global namespace): the
// object of the first scene that starts Steam (SteamAPI.Init) in its Awake, is kept across scenes
// and shuts Steam down when it is destroyed. Steam runs only when the Steamworks stand-in is
// switched on (STEAM_USER, see SteamAPI).
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    private static SteamManager instance;

    private bool initialized;

    /// <summary>
    /// True once SteamAPI.Init succeeded.
    /// </summary>
    public static bool Initialized
    {
        get { return instance != null && instance.initialized; }
    }

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        initialized = SteamAPI.Init();
    }

    private void OnDestroy()
    {
        if (instance != this)
        {
            return;
        }
        instance = null;
        if (initialized)
        {
            SteamAPI.Shutdown();
        }
    }
}
