using U3D.KVO;
using UnityEngine;

/// <summary>
/// The open rooms of the lobby as an observable list: LobbyController rebuilds its rows whenever
/// the list is set.
/// </summary>
public class LobbyModel : MonoBehaviour
{
    public class Room
    {
        public string name;
        public int players;
        public int maxPlayers;
    }

    public ListObserving<Room> lobby = new ListObserving<Room>();
}
