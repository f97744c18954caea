using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Frame rate over the last second of frames. CalculateFps is called once per frame by whoever
/// shows or reports the rate; further calls in the same frame change nothing, so several callers
/// do not count one frame twice. AvgFps is frames per second over the window, MinFps the rate of
/// its slowest frame. Both are 0 until a frame has been measured.
/// </summary>
public static class UKFps
{
    /// <summary>
    /// Length of the measuring window in seconds of unscaled time.
    /// </summary>
    public const float WindowSeconds = 1f;

    private static readonly Queue<float> frameTimes = new Queue<float>();
    private static float windowTime;
    private static int lastFrame = -1;

    public static float AvgFps { get; private set; }

    public static float MinFps { get; private set; }

    public static void CalculateFps()
    {
        int frame = Time.frameCount;
        if (frame == lastFrame)
        {
            return;
        }
        lastFrame = frame;

        float dt = Time.unscaledDeltaTime;
        if (dt <= 0f)
        {
            return;
        }
        frameTimes.Enqueue(dt);
        windowTime += dt;
        // The newest frame always stays, even when it alone is longer than the window.
        while (frameTimes.Count > 1 && windowTime - frameTimes.Peek() >= WindowSeconds)
        {
            windowTime -= frameTimes.Dequeue();
        }

        float longest = 0f;
        foreach (var t in frameTimes)
        {
            if (t > longest)
            {
                longest = t;
            }
        }
        AvgFps = frameTimes.Count / windowTime;
        MinFps = longest > 0f ? 1f / longest : 0f;
    }
}
