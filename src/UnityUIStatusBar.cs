/*
 * Drives a value bar from fields or properties of another component, read by name each frame. When
 * targetObject changes, Update looks up the component named componentName on it and builds readers
 * for the value, min, max, display-text and arrow members, then resets the follow-bar state. Each
 * frame it reads those members into value, minValue, maxValue, valueText and arrows. From them it
 * sizes the Bar child, sets the optional Slider, formats the text, sizes the arrow strips and
 * toggles the regeneration arrow objects. Without a reader, the matching public field keeps its
 * inspector value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TalGameCommon.Utils;

/***
 * class for non-prefab, other non-static UI
 * 
 * bar width is determined by correlating MaxValue and the frame's width
 * bar range is determined by Min Value and Value - that bar will not span beyond those corners
 * 
 * if the sprite of the subitem, i.e. Bar or Text, is completely or partially hidden, it will still be updated and recalculated
 * 
***/

public class UnityUIStatusBar : UKMonoBehaviour
{
    public GameObject targetObject;
    Component targetComponent;
    public string componentName;
    public string valueSource;
    public string valueMinSource;
    public string valueMaxSource;
    public string valueTextSource;
    public string arrowSource;

    public GameObject fixObject;

    /// <summary>
    /// Last object the readers were built for. Comparing against it makes the lookup run only when
    /// targetObject is reassigned.
    /// </summary>
    GameObject lastTarget;

    public string leftText = "";
    public string prefix = "";
    public string affix = "";
    public float value = 100;
    public float maxValue = 100;
    public bool showMaxValue;

    public float minValue = 0f;
    public float valueText;
    public int arrows = 0;
    public int arrowWidth = 5;
    public int arrowHeight = 7;

    /// <summary>
    /// Follow-bar state: oldValue is the previous frame's value, dmgValue is the level the trailing
    /// bar still shows, and dmgTimer is the delay before that trail starts shrinking.
    /// </summary>
    float oldValue = 0f;
    float dmgValue = 0f;
    float dmgTimer = 1f;
    public bool FollowBar = true;

    public bool Percent;
    public bool ShortNumbers;
    public bool OnlyShowPrefixIfZero;

    public TextMeshProUGUI StatusText;
    public UnityEngine.UI.Text StatusTextLeft;
    public RectTransform StatusBar;
    RectTransform statusArrows;
    RectTransform statusBackArrows;
    RectTransform statusFollow;
    
    UnityUIHelper.ComponentMemberReader valueField;
    UnityUIHelper.ComponentMemberReader valueMinField;
    UnityUIHelper.ComponentMemberReader valueMaxField;
    UnityUIHelper.ComponentMemberReader valueTextField;
    UnityUIHelper.ComponentMemberReader arrowsField;

    public float Multiplier = 1;

    [Header("Elements")]
    public Slider SliderBar;
    public GameObject[] DeregenerationArrows;
    public GameObject DeregenerationPlus;
    public GameObject[] RegenerationArrows;
    public GameObject RegenerationPlus;

    /// <summary>
    /// Starts at 99 so that, unless arrows is 99, the arrow objects are set on the first Update;
    /// after that they change only when arrows changes.
    /// </summary>
    int lastArrows = 99;

    void Start()
    {
		Transform t = null;
        // A child found by name fills only a reference left empty in the inspector. A missing
        // child leaves the reference null, and every later use checks for that.
        t = CachedTransform.Find("Bar");
        if (StatusBar == null)
        {
            StatusBar = t ? t.GetComponent<RectTransform>() : null;
        }

        t = CachedTransform.Find("Text");
        if (StatusText == null)
        {
            StatusText = t ? t.GetComponent<TextMeshProUGUI>() : null;
        }

		t = CachedTransform.Find("TextLeft");
		if (StatusTextLeft == null)
		{
			StatusTextLeft = t ? t.GetComponent<Text>() : null;
		}

		statusArrows = CachedTransform.Find("Arrows") as RectTransform;
        statusBackArrows = CachedTransform.Find("BackArrows") as RectTransform;
        statusFollow = CachedTransform.Find("FollowBar") as RectTransform;
    }

    void Update()
    {
        if (targetObject && targetObject != lastTarget)
        {
            lastTarget = targetObject;
            targetComponent = targetObject.GetComponent(componentName);
            if (targetComponent)
            {
                valueField = UnityUIHelper.GetComponentMemberReader(targetComponent, valueSource);
                valueMinField = UnityUIHelper.GetComponentMemberReader(targetComponent, valueMinSource);
                valueMaxField = UnityUIHelper.GetComponentMemberReader(targetComponent, valueMaxSource);
                valueTextField = UnityUIHelper.GetComponentMemberReader(targetComponent, valueTextSource);
                arrowsField = UnityUIHelper.GetComponentMemberReader(targetComponent, arrowSource);
            }
            if (statusFollow)
                statusFollow.sizeDelta = new Vector2(0, 0);
            dmgValue = 0f;
            dmgTimer = 1;
            oldValue = 0f;
        }
        // Min and max are read before the value, so the value is capped against this frame's max.
        if (valueMinField != null) minValue = (float)valueMinField.Invoke(targetComponent);
        if (valueMaxField != null) maxValue = (float)valueMaxField.Invoke(targetComponent);
        if (valueField != null)
        {
            // The value is capped at maxValue but not raised to minValue. valueText defaults to
            // this capped value when no text member is configured.
            value = Mathf.Min((float)valueField.Invoke(targetComponent), maxValue);
            if (valueTextField != null) valueText = (float)valueTextField.Invoke(targetComponent);
            else valueText = value;

            if (statusFollow)
            {
                if (FollowBar)
                {
                    // A drop starts a trail at the previous value, but only when no trail is
                    // already above the new value. A further drop during a trail keeps the running
                    // trail and its timer.
                    if (oldValue > value && dmgValue <= value) dmgValue = oldValue;
                    if (dmgValue > value)
                    {
                        // The trail holds still until dmgTimer falls below zero, then loses 1% of
                        // maxValue per frame. With maxValue 200 and a drop from 150 to 100, it
                        // stays at 150 for about a second, then shrinks by 2 each frame until it
                        // reaches 100.
                        if (dmgTimer >= 0) dmgTimer -= Time.deltaTime;
                        else
                        {
                            dmgValue -= maxValue * 0.01f;
                        }
                        if (dmgValue > maxValue)
                        {
                            dmgValue = maxValue;
                        }
                        // Trail width is the floored trail value as a fraction of maxValue, times
                        // this bar's own width: 150 of 200 on a 100-wide bar gives 75.
                        UnityUIHelper.SetSizeDelta(statusFollow, new Vector2(Mathf.Floor(dmgValue) / maxValue * CachedRectTransform.sizeDelta.x, 0), 0.1f);

                    }
                    else if (dmgTimer < 1f)
                    {
                        // Once the value has caught up, a timer that has been used marks the trail
                        // as finished, so it is hidden and reset.
                        UnityUIHelper.SetSizeDelta(statusFollow, new Vector2(0, 0), 0.1f);
                        dmgValue = 0;
                        dmgTimer = 1;
                    }
                }
                else
                {
                    // Without follow mode, the same child shows how far below zero the value is,
                    // scaled against minValue. With minValue -50 and value -25 on a 100-wide bar,
                    // it is 50 wide.
                    if (value < 0)
                        UnityUIHelper.SetSizeDelta(statusFollow, new Vector2(Mathf.Floor(value / minValue * CachedRectTransform.sizeDelta.x), 0), 0.1f);
                    else
                        UnityUIHelper.SetSizeDelta(statusFollow, new Vector2(0, 0), 0.1f);
                }
            }
            oldValue = value;
        }
        // The member must box a float, since unboxing requires the exact type. The cast to int
        // then truncates toward zero, so 2.7 gives 2 and -1.5 gives -1.
        if (arrowsField != null) arrows = (int)(float)arrowsField.Invoke(targetComponent);
        // Keeps the parent placed at the screen point a fixed height above fixObject in world
        // space, projected through Camera.main.
        if (fixObject)
            UnityUIHelper.SetTransformPosition(CachedTransform.parent.transform, Camera.main.WorldToScreenPoint(fixObject.transform.position + new Vector3(0, 6, 0)), 0.1f);

        if (StatusBar)
        {
            if (maxValue > 0)
            {
                if (value >= 0)
                {
                    // Width is the floored share of this bar's own width: value 75 of 100 on a
                    // 200-wide bar gives 150. Negative values and a non-positive max both give
                    // zero width.
                    UnityUIHelper.SetSizeDelta(StatusBar, new Vector2(Mathf.Floor(value / maxValue * CachedRectTransform.sizeDelta.x), 0), 0.1f);
                }
                else
                {
                    UnityUIHelper.SetSizeDelta(StatusBar, new Vector2(0, 0), 0.1f);
                }
            }
            else
            {
                UnityUIHelper.SetSizeDelta(StatusBar, new Vector2(0, 0), 0.1f);
            }
        }

        if (SliderBar != null)
        {
            if (maxValue != 0)
            {
                // The slider gets a fraction clamped to 0..1, so values outside the range pin it
                // to an end. A zero max shows an empty slider.
                SliderBar.value = Mathf.Clamp01(value / maxValue);
            }
            else
            {
                SliderBar.value = 0;
            }
        }

        if (StatusText)
        {
            // Branches are tried in order: a value within 0.00001 of zero shows only the prefix,
            // then Percent, then showMaxValue, then the plain value.
            if (OnlyShowPrefixIfZero && Mathf.Abs(0 - value) < 0.00001)
            {
                UnityUIHelper.SetText(StatusText, prefix._());
            }
            else if (Percent)
            {
                if (maxValue > 0)
                {
                    // Percent divides valueText by maxValue and ignores Multiplier, so 45 of 60
                    // prints 75%.
                    UnityUIHelper.SetText(StatusText, string.Format("{0} {1:0.}%", prefix._(), valueText / maxValue * 100));
                }
                else
                {
                    UnityUIHelper.SetText(StatusText, string.Format("{0} 0%", prefix._()));
                }
            }
            else if (showMaxValue)
            {
                // With ShortNumbers, a value of 1000 or more over a max below 1000 writes no text,
                // so the previous text stays.
                if (ShortNumbers && (value >= 1000 || maxValue >= 1000))
                {
                    if (maxValue >= 1000)
                    {
                        if (value >= 1000)
                        {
                            // The K forms divide by 1000 and round to whole numbers, so 1200 of
                            // 2400 prints 1K / 2K. The form is chosen by value and maxValue, while
                            // the printed numbers come from valueText times Multiplier.
                            UnityUIHelper.SetText(StatusText, string.Format("{0} {1:0.}K / {2:0.}K {3}", prefix._(), valueText * Multiplier * 0.001f, maxValue * Multiplier * 0.001f, affix));
                        }
                        else
                        {
                            UnityUIHelper.SetText(StatusText, string.Format("{0} {1:0.} / {2:0.}K {3}", prefix._(), valueText * Multiplier, maxValue * Multiplier * 0.001f, affix));
                        }
                    }
                }
                else
                {
                    UnityUIHelper.SetText(StatusText, string.Format("{0} {1:0.} / {2:0.}{3}", prefix._(), valueText * Multiplier, maxValue * Multiplier, affix));
                }
            }
            else
            {
                if (ShortNumbers && value >= 1000)
                {
                    UnityUIHelper.SetText(StatusText, string.Format("{0} {1:0.}K {2}", prefix._(), valueText * Multiplier * 0.001f, affix));
                }
                else
                {
                    UnityUIHelper.SetText(StatusText, string.Format("{0} {1:0.}{2}", prefix._(), valueText * Multiplier, affix));
                }
            }
        }
		// An empty leftText leaves the left label as it is rather than clearing it.
		if (StatusTextLeft && leftText != "")
		{
			UnityUIHelper.SetText(StatusTextLeft, leftText);
		}

        if (statusArrows)
        {
            if (arrows >= 1)
            {
                // Forward arrows are capped at six widths. 3 arrows with arrowWidth 5 and
                // arrowHeight 7 give 15 by 7, and anything from 6 up gives 30 by 7.
                UnityUIHelper.SetSizeDelta(statusArrows, new Vector2(Mathf.Min(arrows, 6) * arrowWidth, arrowHeight), 0.1f);
            }
            else
            {
                UnityUIHelper.SetSizeDelta(statusArrows, new Vector2(0, 0), 0.1f);
            }
        }
        if (statusBackArrows)
        {
            if (statusBackArrows && arrows <= -1)
            {
                UnityUIHelper.SetSizeDelta(statusBackArrows, new Vector2(Mathf.Min(-arrows, 6) * arrowWidth, arrowHeight), 0.1f);
            }
            else
            {
                // Unlike the forward strip, the hidden back strip keeps arrowHeight and only drops
                // its width to zero.
                UnityUIHelper.SetSizeDelta(statusBackArrows, new Vector2(0, arrowHeight), 0.1f);
            }
        }
        // DeregenerationPlus and both arrow arrays are used here without checks, so they must be
        // assigned whenever RegenerationPlus is.
        if (RegenerationPlus != null && arrows != lastArrows)
        {
            for (var i = 0; i < RegenerationArrows.Length; i++)
            {
                // The first arrows entries are shown, and the plus object appears when arrows
                // exceeds the array length. So 5 arrows with 3 objects shows all three plus the
                // plus object.
                RegenerationArrows[i].SetActive(arrows > 0 && i < arrows);
            }
            for (var i = 0; i < DeregenerationArrows.Length; i++)
            {
                DeregenerationArrows[i].SetActive(arrows < 0 && i < -arrows);
            }
            RegenerationPlus.SetActive(arrows > RegenerationArrows.Length);
            DeregenerationPlus.SetActive(arrows < -DeregenerationArrows.Length);
            lastArrows = arrows;
        }
    }
}
