/*
 * Keeps its GameObject active only while the game is in the configured GameState. State enter and
 * leave messages drive it, plus one check at start.
 */
using PrilaRia;
using UnityEngine;

public class ActiveInGameState : MonoBehaviour
{
    public GameState GameState;

    void Start()
    {
        UKMessenger.AddListener<GameState>("state.enter", gameObject, delegate(GameState gs)
        {
            gameObject.SetActive(gs == GameState);
        });
        UKMessenger.AddListener<GameState>("state.leave", gameObject, delegate(GameState gs)
        {
            // Leaving any other state switches the object on.
            gameObject.SetActive(!(gs == GameState));
        });
        gameObject.SetActive(UKUnitySingletonManuallyCreated<Game>.Instance != null &&
                             UKUnitySingletonManuallyCreated<Game>.Instance.State == GameState);
    }
}
