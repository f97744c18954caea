using UnityEngine;

//add this component to an object that we dont want to move.. 
public class ForceLocalZeroTransform : MonoBehaviour
{
    /// <summary>
    /// Runs after other updates each frame to undo any motion applied to this object.
    /// </summary>
    void LateUpdate()
    {
        transform.ResetTransformLocal();
    }
}
