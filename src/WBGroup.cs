/*
 * Holds a group string. GroupWithReplacement replaces every # with this component's instance ID,
 * so "gate#" with ID 42 gives "gate42".
 */
using UnityEngine;

public class WBGroup : MonoBehaviour
{
    [Header("# gets replaced by unique string")]
    public string Group;

    public string GroupWithReplacement
    {
        get { return Group.Replace("#", GetInstanceID().ToString()); }
    }
}
