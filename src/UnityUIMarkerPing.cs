/*
 * Plays a looping ping on ImageBlink. Each frame the elapsed time, wrapped into LoopTime, picks a
 * scale from AnimationPing, and the image fades as it grows: its alpha is 1 minus the scale,
 * capped at MaxAlpha. Enabling the component restarts the loop.
 */
using UnityEngine;
using UnityEngine.UI;

 public class UnityUIMarkerPing : MonoBehaviour {
    public Image ImageBlink;
    public float LoopTime = 5.0F;
    public float MaxAlpha = 0.5f;
    public float timer = 0.0f;
    public Color DefaultColor = Color.white;
    public AnimationCurve AnimationPing;

    private float size = 1.0f;

    void OnEnable () {
        this.timer = 0.0f;
    }
    void Update() {
         timer += Time.deltaTime;
         timer %= LoopTime;

         size = AnimationPing.Evaluate(timer / LoopTime);
         ImageBlink.transform.localScale = new Vector3(size, size, 1.0F);
         ImageBlink.color = new Color(DefaultColor.r, DefaultColor.g, DefaultColor.b, Mathf.Min(MaxAlpha, 1.0f - size));
     }
 }
