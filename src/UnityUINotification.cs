/*
 * Shows a text notice fetched from Url outside of gameplay. Start hides the panel and listens for
 * entering and leaving the InGame state. After InitialDelay it polls the address every
 * RefreshDelay seconds while not in game, keeps the trimmed response and displays it. Entering the
 * game hides the panel, and leaving it shows the last fetched text again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PrilaRia;

public class UnityUINotification : MonoBehaviour {
    public Transform TextNotification;
    public TextMeshProUGUI NotificationEntry;
    public CanvasGroup CanvasVisibility;
    public string Url;
    public float InitialDelay = 3.0f;
    public float RefreshDelay = 60.0f;

    private string notification = "";
    private bool inGame = false;

    private IEnumerator Start () {
        SetVisibility(false);

        UKMessenger.AddListener<GameState>("state.enter", this.gameObject, (GameState gameState) =>
        {
            if (gameState == GameState.InGame) {
                SetVisibility(false);
                inGame = true;
            }
        });
        UKMessenger.AddListener<GameState>("state.leave", this.gameObject, (GameState gameState) =>
        {
            if (gameState == GameState.InGame) {
                Refresh();
                inGame = false;
            }
        });

        yield return new WaitForSeconds(InitialDelay);

        // The wait runs on every pass, so a failed request or an in-game period just waits for the
        // next poll; on failure the previous text is kept.
        while (true) {
            if (!inGame) {
                WWW www = new WWW(Url);
                yield return www;

                if (string.IsNullOrEmpty(www.error)) {
                    notification = www.text.Trim();
    	            Refresh();
                }
            }

            yield return new WaitForSeconds(RefreshDelay);
        }
    }

    public void Refresh() {
        UnityUIHelper.SetText(NotificationEntry, notification);
        // An empty notice hides the panel rather than showing a blank one.
        SetVisibility(!string.IsNullOrEmpty(notification));
    }

    public void SetVisibility(bool visible) {
        CanvasVisibility.alpha = visible ? 1.0f : 0.0F;
        CanvasVisibility.interactable = visible;
        CanvasVisibility.blocksRaycasts = visible;
    }
}
