/*
 * Holds a reference to one UI GameObject for other code to use.
 */
using UnityEngine;

public class UIOfflineInfo : MonoBehaviour
{
    public GameObject UIObject;
}
