/*
 * Shows one system message at a time and queues the rest. QueueText shows a message at once when
 * the object is inactive and otherwise enqueues it. Each message then lasts MaxTime seconds: it
 * fades in along FadeIn, holds full alpha, and fades out along FadeOut over the final stretch.
 * After that, Update pulls the next queued message or deactivates the object. Because Unity skips
 * Update on inactive objects, the queue drains only while a message is showing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TalGameCommon.Utils;

// used for system messages (AI:RiseOfEnemy)
public class UnityUISystemChat : MonoBehaviour
{
    public CanvasGroup CanvasMessage;
    public TextMeshProUGUI TextMessage;

	public AnimationCurve FadeIn;
	public AnimationCurve FadeOut;

    public string SoundGroup = "sfx_event_appear";

    private Queue<string> queuedMessages = new Queue<string>();

    private float timer;
    public float MaxTime = 10.0f;
    private float fadeInTime;
    private float fadeOutTime;

    void Start()
    {
        // Fade lengths come from the time of each curve's last key.
        fadeInTime = FadeIn.keys[FadeIn.length - 1].time;
        fadeOutTime = FadeOut.keys[FadeOut.length - 1].time;
        // Starting past MaxTime sends the first Update into the idle branch, so nothing stays
        // visible until QueueText is called.
        timer = MaxTime + 1.0f;
        Hide();
    }

    void Update()
    {
        timer += Time.deltaTime;

        if (timer <= MaxTime)
        {
            if (timer <= fadeInTime)
            {
                CanvasMessage.alpha = FadeIn.Evaluate(timer);
            }
            else if (timer >= MaxTime - fadeOutTime)
            {
                // Shifts the curve so it runs from 0 to fadeOutTime. Example: with MaxTime 10 and
                // a two-second fade, timer 9 evaluates FadeOut at 1.
                CanvasMessage.alpha = FadeOut.Evaluate(timer - MaxTime + fadeOutTime);
            }
            else if (CanvasMessage.alpha != 1)
            {
                CanvasMessage.alpha = 1;
            }
        }
        else
        {
           if (queuedMessages.Count > 0)
           {
               ShowText(queuedMessages.Dequeue());
           } 
           else
           {
               Hide();
           }
        }
    }

    private void ShowText(string text)
    {
        gameObject.SetActive(true);
        UnityUIHelper.SetText(TextMessage, Tr.__(text));
        timer = 0.0f;
        CanvasMessage.alpha = FadeIn.Evaluate(timer);
        // An empty SoundGroup shows the message silently.
        if (!string.IsNullOrEmpty(SoundGroup))
            UKMessenger.Broadcast<string>("audio.play_sound", SoundGroup);
    }

    private void Hide()
    {
        gameObject.SetActive(false);
    }

    public void QueueText(string text)
    {
        if (!gameObject.activeSelf)
        {
            ShowText(text);
        }
        else
        {
            queuedMessages.Enqueue(text);
        }
    }
}
