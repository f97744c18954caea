/*
 * Each frame this shows either the normal determination bar or the immunity bar, depending on the
 * character data. Whenever the screen width changes, it rearranges the border elements for a
 * narrow or wide screen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using TalGameCommon.Utils;

public class UnityUIPlayerStatus : MonoBehaviour
{
	public UnityUIDataCharacter targetData;
	
	public UnityUIStatusBar detUI;
	public UnityUIStatusBar detImmunityUI;

	int screenWidth;
	
	public float BorderElementY = 188.0f;
	public float BorderElementSpace = 80.0f;

	public int ScreenSwitch = 1000;

	public RectTransform BorderElements;
	public HorizontalLayoutGroup LayoutGroup;

	void Update()
	{	
		detUI.gameObject.SetActive(!targetData.IsDeterminationImmunityActive);
		detImmunityUI.gameObject.SetActive(targetData.IsDeterminationImmunityActive);

		// screenWidth starts at 0, so the layout is applied on the first frame.
		if (screenWidth != Screen.width)
		{
			screenWidth = Screen.width;

			// Below ScreenSwitch (for example 900 px with the defaults), the elements move up 188,
			// get a width delta of -160 and align lower center; otherwise they sit at 0 with no
			// width delta and align upper center.
			BorderElements.localPosition = new Vector3(0.0f, screenWidth < ScreenSwitch ? BorderElementY : 0.0f, 0);
			BorderElements.sizeDelta = new Vector2(screenWidth < ScreenSwitch ? - BorderElementSpace * 2 : 0.0f, BorderElements.sizeDelta.y);
			LayoutGroup.childAlignment = screenWidth < ScreenSwitch ? TextAnchor.LowerCenter : TextAnchor.UpperCenter;
		}
	}
}
