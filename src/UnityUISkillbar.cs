/*
 * Collects all child shortcut components at Start. RefreshHotkeys re-reads the key of each one,
 * and it must not run before Start has filled the array.
 */
using UnityEngine;

public class UnityUISkillbar : MonoBehaviour
{
	private UnityUISkillButtonShortcut[] skillButtonShortcuts;
	
	// Use this for initialization
	void Start ()
	{
		skillButtonShortcuts = GetComponentsInChildren<UnityUISkillButtonShortcut>();
	}

	public void RefreshHotkeys()
	{
		foreach (var skillButtonShortcut in skillButtonShortcuts)
		{
			skillButtonShortcut.RefreshShortcut();
		}
	}
}
