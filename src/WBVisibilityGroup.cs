/*
 * Supplies the visibility group id used at export. The id is this object's own value, or one
 * derived from its instance ID, or one taken from another group it points to. A red gizmo line is
 * drawn to that other group.
 */
using TalGameCommon.Data.Map;
using UnityEngine;

public class WBVisibilityGroup : MonoBehaviour {

    [Header("-1 is random, > 0 is manually")]
    public int VisibilityGroup;
    public WBVisibilityGroup TakeVisibilityFromOtherGroup;

    /// <summary>
    /// Computed on the first read and reused after that, so later edits to the fields are not
    /// reflected.
    /// </summary>
    private int? exportedVisibilityGroup = null;
    public int VisibilityGroupForExport {
        get {
            if(!exportedVisibilityGroup.HasValue) {
                if(TakeVisibilityFromOtherGroup == null) {
                    // Zero or negative values, including the header's -1, derive an id from the
                    // instance ID folded into 0..99999. For example, instance ID -12345678 gives
                    // 45678.
                    if(VisibilityGroup <= 0) {
                        exportedVisibilityGroup = Mathf.Abs(GetInstanceID()) % 100000;
                    } else {
                        exportedVisibilityGroup = VisibilityGroup;
                    }
                } else {
                    // Takes the referenced group's export id, following chains of references
                    // recursively.
                    exportedVisibilityGroup = TakeVisibilityFromOtherGroup.VisibilityGroupForExport;
                }
            }

            return exportedVisibilityGroup.Value;
        }
    }

    void OnDrawGizmosSelected() {
        if(TakeVisibilityFromOtherGroup != null) {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position + Vector3.up, TakeVisibilityFromOtherGroup.transform.position + Vector3.up);
        }
    }

}
