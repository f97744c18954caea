/*
 * On start, if Steamworks is initialized, logs the user's Steam ID and persona name. It also logs
 * the handle returned for an auth session ticket written into a 512-byte buffer, together with the
 * ticket's length. It then registers a callback that logs whenever the Steam overlay opens or
 * closes.
 */
using Steamworks;
using TalGameCommon.Data;
using TalGameCommon.Utils;
using UnityEngine;


public class Steam : MonoBehaviour
{
	/// <summary>
	/// Held in a field so the callback object stays referenced while the component exists.
	/// </summary>
	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

	void Start () {
		if (SteamManager.Initialized)
        {
            CSteamID SteamID = SteamUser.GetSteamID();

            string userName = SteamFriends.GetPersonaName();

            Debug.Log(SteamID);
            Debug.Log(userName);

            var buf = new byte[512];
            uint len = 0;
            Debug.Log(SteamUser.GetAuthSessionTicket(buf, 512, out len));
            Debug.Log(len);
        }
        m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
                
	}

    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        // A nonzero m_bActive means the overlay was shown; zero means it was closed.
        if (pCallback.m_bActive != 0)
        {
            Debug.Log("Steam Overlay has been activated");
        }
        else
        {
            Debug.Log("Steam Overlay has been closed");
        }
    }
}
