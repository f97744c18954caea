/*
 * Shows a tooltip beside the mouse for the hovered entity's interaction, with the key bound to USE
 * filled in. Each time the text changes, it fades in after a short delay.
 */
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUICursorText : UKMonoBehaviour {
	public UnityUIDataGlobal Global;
	public InteractionDb InteractionDb;
	public TextMeshProUGUI text;
	public Vector2 offset = new Vector2(0, -16);
	private string lastText;
	public float fadeDelay = 0.5f;
	public float fadeTime = 0.2f;
	public float timer;

	private void Update() {
		// The timer stops counting once it passes fadeDelay + fadeTime. With the defaults, the
		// text stays invisible for 0.5 s and then its alpha rises linearly over 0.2 s.
		if (timer <= fadeDelay + fadeTime) {
			timer += Time.deltaTime;
			if (timer >= fadeDelay)
				text.color = new Color(1, 1, 1, (timer - fadeDelay) / fadeTime);
		}

		if (InputManager.Instance == null)
			return;

		var newText = string.Format(InteractionDb.FindEntry(Global.HoveredEntityInteraction).Tooltip.@_(), InputManager.Instance.KeyCodeToString(InputManager.Instance.GetKeyCode(InputManager.Button.USE)));
		if (lastText != newText) {
			UnityUIHelper.SetText(text, newText.__());
			timer = 0;
			text.color = new Color(1, 1, 1, 0);
			lastText = newText;
		}
		if (!string.IsNullOrEmpty(newText))
			UnityUIHelper.SetTransformPosition(this.transform, Input.mousePosition + new Vector3(offset.x, offset.y, 0), 0.1f);
	}
}
