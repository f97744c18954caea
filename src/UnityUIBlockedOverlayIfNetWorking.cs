/*
 * Shows a spinning busy icon outside the game while network or session work is running, once that
 * work has lasted longer than DurationUntilVisible. The icon is hidden by making it transparent
 * rather than deactivating it, so Update keeps running. Menu states listed in
 * DontShowSpinnerInStates suppress the icon.
 */
using System.Collections.Generic;
using PrilaRia;
using TalGame.Common.Api;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIBlockedOverlayIfNetWorking : MonoBehaviour
{
    public float Speed = 100f;
    public float Angles = 1f;

    public Image Icon;
    public Color IconColor;

    private float rotation;
    /// <summary>
    /// Starts true so that the Hide call in Start actually applies the transparent color.
    /// </summary>
    private bool isVisible = true;
    private float lastTimeInactive;
    public float DurationUntilVisible = 0.5f;

    public List<FSMOutOfGameMenu.State> DontShowSpinnerInStates = null;

    void Start()
    {
        this.Hide();
    }

    public void Show()
    {
        if (!this.isVisible)
        {
            this.Icon.color = this.IconColor;
            this.isVisible = true;
            this.transform.localRotation = new Quaternion();
        }
    }

    public void Hide()
    {
        if (this.isVisible)
        {
            this.Icon.color = new Color(1f, 1f, 1f, 0f);
            this.isVisible = false;
        }
    }

    private void Update()
    {
        if (Game.Instance != null && NewSession.Instance != null && OutOfGameMenu.Instance != null)
        {		
            // Counts as busy only when not in game and at least one of these holds: a game request
            // is running, the session is in progress, ApiStats reports running requests, or the
            // game is waiting to connect.
            var inProgress = Game.Instance.State != GameState.InGame && (Game.Instance.IsRequestRunning || NewSession.Instance.IsInProgress || ApiStats.RunningRequests > 0 || Game.Instance.State == GameState.WaitForConnect);

            if (inProgress && DontShowSpinnerInStates != null && DontShowSpinnerInStates.Contains(OutOfGameMenu.Instance.fsm.State))
            {
                inProgress = false;
            }

            if (inProgress)
            {
                // lastTimeInactive is updated on every idle frame, so the delay is measured from
                // the last idle frame. With 0.5, the icon appears on the first busy frame that
                // comes more than 0.5 s after it.
                if (Time.time - lastTimeInactive > DurationUntilVisible)
                {
                    Show();

                    this.rotation -= Time.deltaTime * this.Speed;
                    // The angle snaps down to multiples of Angles. With Angles 30, a rotation of
                    // -45 gives floor(-1.5) = -2, which is -60 degrees; with Angles 1 the turn
                    // looks almost smooth.
                    this.transform.eulerAngles = new Vector3(0f, 0f, Mathf.Floor(this.rotation / this.Angles) * this.Angles);
                }
            }
            else
            {
                lastTimeInactive = Time.time;
                Hide();
            }
        }
    }
}
