/*
 * Broadcasts a music change whenever the game enters or leaves the in-game state.
 */
using UnityEngine;

public class DummyBackgroundMusicSelection : MonoBehaviour
{
	public string MusicInGame;
	public string MusicOutOfGame;

	/// <summary>
	/// Starts false, so nothing is broadcast until the game first reaches the in-game state.
	/// </summary>
	private bool trackedInGame;

	private void Update()
	{
		if ( PrilaRia.Game.Instance == null )
		{
			return;
		}

		bool inGame = PrilaRia.Game.Instance.State == PrilaRia.GameState.InGame;
		if ( trackedInGame != inGame )
		{
			trackedInGame = inGame;
			if ( trackedInGame )
			{
				UKMessenger.Broadcast( "audio.play_music", MusicInGame );
			}
			else
			{
				UKMessenger.Broadcast( "audio.play_music", MusicOutOfGame );
			}
		}
	}
}
