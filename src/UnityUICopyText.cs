/*
 * Copies the text of TextObject to the system clipboard, reading a legacy UI Text first and then a
 * TextMeshPro label, and copies an empty string when neither exists.
 */
using UnityEngine;

public class UnityUICopyText : MonoBehaviour
{
	public GameObject TextObject;

	public void Copy()
	{
		GUIUtility.systemCopyBuffer = GetText();
	}

	string GetText()
	{
		if (TextObject == null)
		{
			return "";
		}

		UnityEngine.UI.Text text = TextObject.GetComponent<UnityEngine.UI.Text>();
		if (text != null)
		{
			return text.text;
		}
		
		TMPro.TextMeshProUGUI tmpText = TextObject.GetComponent<TMPro.TextMeshProUGUI>();
		if (tmpText != null)
		{
			return tmpText.text;
		}
		
		return "";
	}
}
