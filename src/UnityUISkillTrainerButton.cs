/*
 * Shows the key bound to ShortcutBinding in this object's Text and keeps a Background rect sized
 * around it.
 */
using TalGameCommon;
using UnityEngine;
using UnityEngine.UI;

public class UnityUISkillTrainerButton : MonoBehaviour
{
    public float Padding = 4;
	public InputManager.Button ShortcutBinding;
    public RectTransform Background;
	
	private Text TextShortcut;
    private RectTransform RectShortcut;

	void Start()
	{
		RefreshShortcut();
	}

	private void OnRectTransformDimensionsChange()
	{
		if (RectShortcut == null)
		{
			RectShortcut = this.GetComponent<RectTransform>();
		}

		RectShortcut.anchoredPosition = new Vector2(-this.Padding, 0);
		// Example: text 30 wide with Padding 4 gives a 38-wide background, and the text is shifted
		// 4 to the left.
		Background.sizeDelta = new Vector2(RectShortcut.sizeDelta.x + this.Padding * 2, RectShortcut.sizeDelta.y);
	}

	public void RefreshShortcut()
	{
		if (TextShortcut == null)
		{
            TextShortcut = this.GetComponent<Text>();
        }
		TextShortcut.text = InputManager.Instance.KeyCodeToString(InputManager.Instance.GetKeyCodeFromConfig(ShortcutBinding));
	}
}
