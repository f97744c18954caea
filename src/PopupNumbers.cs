/*
 * Shows a floating number over a transform. A popup is taken from the recycler, placed at root
 * plus StartDisplacement and offset, and parented to root. The text and its black shadow are set
 * on the two child TextMeshes, which must be named "TextMesh" and "TextShadow". The popup rises by
 * YDistance while both fade to transparent over FadeTime, and then it goes back to the recycler.
 */
using UnityEngine;

public class PopupNumbers : MonoBehaviour {
    public GameObject PopupPrefab;
    public Vector3 StartDisplacement;
    public float FadeTime;
    public float YDistance;
    public Vector2 shadowOffset = new Vector2(1f, 1f);

    public void AddPopupNumber(Color color, float amount, Transform root, string affix = "", string prefix = "", float offset = 0) {
        var popup = UKObjectRecycler.Instance.GetObject(PopupPrefab);
        var startPos = root.position + StartDisplacement + new Vector3(0, offset, 0);
        popup.transform.position = startPos;
        popup.transform.parent = root;

        var pupNo = popup.transform.Find("TextMesh").GetComponent<TextMesh>();
        // "0." rounds amount to a whole number, e.g. 12.6 shows as 13; affix is placed before it
        // and prefix after.
        pupNo.text = string.Format("{0}{1:0.}{2}", affix, amount, prefix);
        pupNo.color = color;

        // A relative tween, so the popup rises YDistance above its start.
        Go.to(popup.transform, FadeTime, new GoTweenConfig().localPosition(new Vector3(0, YDistance, 0), true));
        var destColor = color;
        destColor.a = 0;
        Go.to(pupNo, FadeTime, new GoTweenConfig().colorProp("color", destColor));

        var shadow = popup.transform.Find("TextShadow").GetComponent<TextMesh>();
        shadow.text = pupNo.text;
        shadow.color = new Color(0f, 0f, 0f, 1);
        // The shadow is shifted by shadowOffset, scaled by 0.02 horizontally and -0.05 vertically,
        // and pushed 0.01 back in z.
        shadow.transform.position = pupNo.transform.position + new Vector3(shadowOffset.x  * 0.02f, shadowOffset.y * -0.05f, 0.01f);
        Go.to(shadow, FadeTime, new GoTweenConfig().colorProp("color", new Color(0f, 0f, 0f, 0)));

        UKObjectRecycler.DepositObject(popup, FadeTime, true);
    }
}
