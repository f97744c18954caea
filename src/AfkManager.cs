/*
 * Disconnects the session when the player stays idle during the tutorial. The custom messages
 * "tutorial_start" and "tutorial_stop" switch the check on and off, and entering the InGame state
 * switches it off. A coroutine loop then polls every tenth of AfkDisconnectTime and calls
 * Disconnect once input has been idle for longer than the full time.
 */
using System.Collections;
using System.Collections.Generic;
using PrilaRia;
using UnityEngine;

public class AfkManager : MonoBehaviour
{
    public float AfkDisconnectTime = 60f;
    private bool isAutoDisconnectActive = false;

    IEnumerator Start()
    {
        UKMessenger.AddListener<string>("client_custom", gameObject, delegate (string text)
        {
            if (text == "tutorial_start")
            {
                isAutoDisconnectActive = true;
            }
            else if (text == "tutorial_stop")
            {
                isAutoDisconnectActive = false;
            }
        });
        UKMessenger.AddListener<GameState>("state.enter", gameObject, delegate (GameState gameState)
        {
            if (gameState == GameState.InGame)
            {
                isAutoDisconnectActive = false;
            }
        });

        while (true)
        {
            // With the default 60 seconds the check runs every 6 seconds, so a disconnect can come
            // up to about 6 seconds after the limit has passed.
            yield return new WaitForSeconds(AfkDisconnectTime / 10);

            if (isAutoDisconnectActive)
            {
                if (UKUnitySingletonManuallyCreated<InputManager>.Instance != null)
                {
                    if (UKUnitySingletonManuallyCreated<InputManager>.Instance.TimeSinceLastInput > AfkDisconnectTime)
                    {
                        if (UKUnitySingletonManuallyCreated<Session>.Instance != null)
                        {
                            UKUnitySingletonManuallyCreated<Session>.Instance.Disconnect();
                        }
                    }
                }
            }
        }
    }
}
