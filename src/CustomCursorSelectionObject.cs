/*
 * Holds an inspector-assigned transform used as the cursor selection object.
 */
using UnityEngine;

public class CustomCursorSelectionObject : MonoBehaviour
{
    public Transform SelectionObject;
}
