/*
 * Sets the camera's transparency sort mode when enabled, in edit mode too; later edits to SortMode
 * apply only after re-enabling.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode()]
public class CameraSetTransparentSorting : MonoBehaviour
{
    public TransparencySortMode SortMode;
    private void OnEnable()
    {
        GetComponent<Camera>().transparencySortMode = SortMode;
    }
}
