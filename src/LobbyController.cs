/*
 * Rebuilds the lobby room list whenever the model's lobby observable changes. It destroys every
 * existing child of the container and instantiates one room per entry, passing its 1-based index.
 */
using UnityEngine;
using System.Collections.ObjectModel;

public class LobbyController : MonoBehaviour
{
    // Dependencies
    public LobbyRoom roomPrefab;
    public RectTransform lobbyContainer;
    public LobbyModel model;

    void Start()
    {
        // Watch for new rooms poping up
        model.lobby.RegisterObserver(UpdateLobby);
    }

    private void UpdateLobby(ReadOnlyCollection<LobbyModel.Room> oldLobby, ReadOnlyCollection<LobbyModel.Room> lobby)
    {
        // Delete all rows
        while (lobbyContainer.childCount > 0)
        {
            // Immediate destruction lowers childCount on each pass, which the while loop needs in
            // order to end.
            DestroyImmediate(lobbyContainer.GetChild(0).gameObject);
        }

        // Recreate the rows
        int i = 1;
        foreach (LobbyModel.Room room in lobby)
        {
            LobbyRoom lr = Instantiate(roomPrefab);
            lr.Set(i, room);
            i++;
            lr.transform.SetParent(lobbyContainer);
        }
    }
}
