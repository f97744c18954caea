/*
 * Shifts UI elements against the mouse to make a parallax effect. Each frame a focus point eases
 * toward the cursor, clamped to the screen, at a rate of deltaTime times MotionTime. Each element
 * is then offset by the focus's distance from the screen centre, as a fraction of the screen size,
 * times its negated strength, with the x strength capped at the element's width. Example: a focus
 * at three quarters of the width with strength.x 40 gives x = 0.25 * -40 = -10.
 */
using UnityEngine;

public class UnityUIMouseParallax : MonoBehaviour {
    [System.Serializable]
    public struct Parallax {
        public RectTransform Element;
        public Vector2 strength;
    }

    public Parallax[] Elements;

    public float MotionTime = 1.0f;

    private int LastScreenWidth = 0;

    private Vector2 focus = default(Vector2);

    private void Start () {
        focus = Input.mousePosition;
    }

    private void Update () {
        var pos = Input.mousePosition;

        pos = new Vector3(Mathf.Clamp(pos.x, 0.0f, Screen.width), Mathf.Clamp(pos.y, 0.0f, Screen.height), pos.z);
        focus = new Vector2(Mathf.Lerp(focus.x, pos.x, Time.deltaTime * MotionTime), Mathf.Lerp(focus.y, pos.y, Time.deltaTime * MotionTime));

        foreach (Parallax par in Elements)
        {
            Parallax p = par;
            p.Element.transform.localPosition = new Vector3((focus.x / Screen.width - 0.5f) * -Mathf.Min(p.strength.x, p.Element.sizeDelta.x), (focus.y / Screen.height - 0.5f) * -p.strength.y, 0f);
        }
     }
 }
