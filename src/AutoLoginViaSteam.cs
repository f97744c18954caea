/*
 * Checks once a second, and when the out-of-game menu is in LOGIN_STEAM with nothing else in
 * flight, it starts a login through NewSession.LoginViaSteam, then waits five more seconds before
 * checking again.
 */
using System.Collections;
using PrilaRia;
using UnityEngine; 

public class AutoLoginViaSteam : MonoBehaviour
{
    void Start()
    {
        this.StartCoroutine(this.CoAutoLogin());
    }

    private IEnumerator CoAutoLogin()
    {
        while (true)
        {
            // The checks below read from all three singletons, so this waits until each of them
            // exists.
            if (Game.Instance == null || NewSession.Instance == null || OutOfGameMenu.Instance == null)
            {
                yield return new WaitForSeconds(1);
                continue;
            }

            // Once the game state is InGame, nothing counts as running. Otherwise a pending
            // request, a session start, a connect wait, or the LOADING or RECONNECTING menu state
            // blocks a new attempt.
            var gameRequestsRunning = Game.Instance.State != GameState.InGame
                                      && (Game.Instance.IsRequestRunning
                                          || NewSession.Instance.IsInProgress
                                          || Game.Instance.State == GameState.WaitForConnect
                                          || OutOfGameMenu.Instance.fsm.State == FSMOutOfGameMenu.State.LOADING
                                          || OutOfGameMenu.Instance.fsm.State == FSMOutOfGameMenu.State.RECONNECTING
                );

            if (!gameRequestsRunning)
            {
                var shouldTrySteamLogin = OutOfGameMenu.Instance.fsm.State == FSMOutOfGameMenu.State.LOGIN_STEAM;

                if (shouldTrySteamLogin)
                {
                    NewSession.Instance.LoginViaSteam();
                    yield return new WaitForSeconds(5);
                }
            }

            yield return new WaitForSeconds(1);
        }
    }
}
