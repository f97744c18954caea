/*
 * A singleton that holds a camera and a fade-in curve; Start records the time of the curve's last
 * key as maxTime.
 */
using UnityEngine;

public class BlurCamera : UKUnitySingletonManuallyCreated<BlurCamera>
{
    public Camera CameraObject;
    public AnimationCurve FadeIn;
    
    private float timer = 0;
    private float maxTime;

    void Start()
    {
        // This reads the final key, so FadeIn needs at least one key.
        this.maxTime = this.FadeIn.keys[this.FadeIn.length - 1].time;
    }

    void Update()
    {

    }

    public void Show()
    {
    }

    public void Hide()
    {
    }

    public float SizeMax = 2f;
    public float IterationMax = 4f;
}
