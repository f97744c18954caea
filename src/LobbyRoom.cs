using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the lobby (LobbyController): the room's position, name and how full it is.
/// </summary>
public class LobbyRoom : MonoBehaviour
{
    // Dependencies
    public Text positionText;
    public Text nameText;
    public Text playersText;

    public void Set(int position, LobbyModel.Room room)
    {
        positionText.text = position.ToString();
        nameText.text = room.name;
        playersText.text = string.Format("{0}/{1}", room.players, room.maxPlayers);
    }
}
