/*
 * Shows a countdown that loses each frame's time in Update and redraws its label every frame.
 * SetCountDownTimeout restarts it, and the value is not clamped, so it goes below zero after
 * expiry.
 */
using UnityEngine;

public class UnityUICountDownTimeout : MonoBehaviour
{
    // Props
    public float Timeout;

    //Components
    public TMPro.TextMeshProUGUI timerText;

    void Start()
    {
        Refresh();
    }

    void Update()
    {
        Timeout -= Time.deltaTime;
        Refresh();
    }

    public void SetCountDownTimeout(float timeout)
    {
        Timeout = timeout;
        Refresh();
    }

    void Refresh()
    {
        UnityUIHelper.SetText(timerText, UnityUIHelper.RenderTimeout(Timeout));
    }
}
