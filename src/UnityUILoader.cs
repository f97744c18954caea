/*
 * Loads the unityUI scene additively when the game state enters InGame and unloads it when that
 * state is left, so the UI scene exists only during the in-game state.
 */
using UnityEngine.SceneManagement;
using PrilaRia;
using UnityEngine;
public class UnityUILoader:MonoBehaviour {

    void Start() {
        UKMessenger.AddListener<GameState>("state.enter", gameObject, state =>
        {
            if (state == GameState.InGame)
            {
                SceneManager.LoadScene("unityUI", LoadSceneMode.Additive);
            }
        });

        UKMessenger.AddListener<GameState>("state.leave", gameObject, state =>
        {
            if (state == GameState.InGame)
            {
                SceneManager.UnloadScene("unityUI");
            }
        });
    }
}
