/*
 * A component whose Start does nothing.
 */
using UnityEngine;

public class UnityUIRefinery : MonoBehaviour
{
	private void Start()
	{
	}
}
