/*
 * Marker component that can only sit beside a UnityUIScreen on the same object.
 */
using UnityEngine;

[RequireComponent(typeof(UnityUIScreen))]
public class UnityUIScreenSplash : MonoBehaviour
{
}
