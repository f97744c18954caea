/*
 * Every LateUpdate, keeps this UI element at the screen position of the in-game character that
 * belongs to fixTargetObject's UnityUIDataCharacter, plus a pixel offset.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UnityUIBasic : UKMonoBehaviour
{
    public GameObject fixTargetObject;
    public Vector3 offset;

    private GameObject lastTargetObject;
    private Transform targetTransform;

    private void LateUpdate()
    {
        if(fixTargetObject)
        {
            // The character transform is only looked up when the target object changes. If the
            // character is not there yet, lastTargetObject stays unchanged, so the lookup is tried
            // again next frame.
            if(lastTargetObject != fixTargetObject)
            {
                if (fixTargetObject.GetComponent<UnityUIDataCharacter>().InGameCharacterTransform == null)
                {
                    return;
                }

                targetTransform = fixTargetObject.GetComponent<UnityUIDataCharacter>().InGameCharacterTransform.transform;
                lastTargetObject = fixTargetObject;
            }

            if (targetTransform)
            {
                CachedTransform.position = Camera.main.WorldToScreenPoint(targetTransform.position) + offset;
            }
        }
    }
}
