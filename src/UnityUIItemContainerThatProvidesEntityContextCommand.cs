/*
 * Button handler that sends Command with the entity id of the enclosing UnityUIItemList to
 * InGameState.
 */
using UnityEngine;
using UnityEngine.UI;

using PrilaRia;

public class UnityUIItemContainerThatProvidesEntityContextCommand : MonoBehaviour {

	public string Command;

	[Tooltip("Optional input field that get used as a parameter")]
	public InputField InputParam;

	[Tooltip("Optional text field that get used as a parameter")]
	public Text TextParam;

	public void OnExecute() {
		var list = GetComponentInParent<UnityUIItemList>();
		string param = null;
		if (TextParam != null)
			param = TextParam.text;
		// InputParam is checked last, so its text wins when both fields are set; with neither,
		// param stays null.
		if (InputParam != null)
			param = InputParam.text;
		InGameState.Instance.SendEntityContextCommand(Game.Instance, list.EntityId, Command, param);
	}

}
