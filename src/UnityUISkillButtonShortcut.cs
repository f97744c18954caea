/*
 * Copies the display name of the key bound to ShortcutBinding into the hotkey text of the sibling
 * UnityUISkillButton. It does this at Start and whenever RefreshShortcut is called again, for
 * example after a rebinding.
 */
using UnityEngine;

public class UnityUISkillButtonShortcut : MonoBehaviour
{
	public InputManager.Button ShortcutBinding;
	
	private UnityUISkillButton skillButton;

	// Use this for initialization
	void Start() {
		skillButton = GetComponent<UnityUISkillButton>();
		RefreshShortcut();
	}

	public void RefreshShortcut()
	{
		// Does nothing when there is no sibling button or no InputManager, so the hotkey text
		// keeps its old value.
		if (skillButton != null && UKUnitySingletonManuallyCreated<InputManager>.Instance != null)
		{
			var keyCode =
				UKUnitySingletonManuallyCreated<InputManager>.Instance.GetKeyCodeFromConfig(ShortcutBinding);
			skillButton.hotkey =
				UKUnitySingletonManuallyCreated<InputManager>.Instance.KeyCodeToString(keyCode);
		}
	}
}
