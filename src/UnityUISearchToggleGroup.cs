/*
 * At start, puts this object's Toggle, if it has one, into the nearest ToggleGroup found on itself
 * or a parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUISearchToggleGroup : MonoBehaviour
{
    private void Start()
    {
        var button = GetComponent<Toggle>();
        if (button != null)
        {
            var parentGroup = GetComponentInParent<ToggleGroup>();
            if (parentGroup)
            {
                button.group = parentGroup;
            }
        }
    }
}
