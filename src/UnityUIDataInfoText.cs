/*
 * Holds display text or a template with key values, shown at an offset from a transform, plus the
 * frame of its last change.
 */
using System.Collections.Generic;
using TalGameCommon.Data.Scripting;
using UnityEngine;

public class UnityUIDataInfoText : MonoBehaviour
{
    public string Text = "Object";
    public string Template;
    public Vector3 HeadOffset = new Vector3(0, 2, 0);

    public Dictionary<string, Value> KeyValueMap;

    public Transform InGameTransform;

    public int FrameLastChange;
}
