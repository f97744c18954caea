/*
 * Has no fields or methods, so it carries nothing beyond its presence.
 */
using UnityEngine;

public class WBProp : MonoBehaviour
{
}
