/*
 * Singleton tooltip that follows the mouse and fades in over time along FadeCurve, with three
 * title slots and a description area that can hold instantiated content. ShowAt activates it and
 * restarts the fade. Update then repositions it against the cursor every frame and advances the
 * fade. Hide deactivates it and collapses the description area. Screen pixels are divided by the
 * parent CanvasScaler's scale factor, and y is offset by the screen height so that it is measured
 * downward from the top edge.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Utils;

public class UnityUITooltip : UKUnitySingletonManuallyCreated<UnityUITooltip>
{
	public TextMeshProUGUI Title;
	public TextMeshProUGUI TitleCenter;
	public TextMeshProUGUI TitleRight;
	public TextMeshProUGUI Description;
	public GameObject TitleContainer;
	public GameObject DescriptionContainer;
	public GameObject DefaultContent;
	public CanvasGroup GroupContainer;
	public AnimationCurve FadeCurve;
	public Vector2 Offset = new Vector2(16.0f, 16.0f);
	public bool AlignTop = true;

	public Transform Target;
	public Transform LastTarget;

	CanvasScaler canvasScaler;
	RectTransform rect;

	/// <summary>
	/// Seconds since the last ShowAt or Hide, used as the time input to FadeCurve.
	/// </summary>
	float FadeInTimer;

	protected override void Awake(){
		base.Awake ();
		rect = GetComponent<RectTransform> ();
		canvasScaler = GetComponentInParent<CanvasScaler> ();
	}

	// Use this for initialization
	void Start ()
	{
		// Starts invisible, with the description area collapsed until content is set.
		GroupContainer.alpha = 0.0f;
		DescriptionContainer.SetActive(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(AlignTop){
			// For example, with the mouse at (100, 700) on a screen 1080 high, scale 1 and offset
			// 16, the position is (116, -396): right of and below the cursor.
			rect.anchoredPosition = new Vector3((Input.mousePosition.x + Offset.x) / canvasScaler.scaleFactor, (Input.mousePosition.y - Offset.y - Screen.height) / canvasScaler.scaleFactor);
		}else{
			// Without AlignTop no offset is applied, and the tooltip's own height is added, which
			// shifts it up by that height.
			rect.anchoredPosition = new Vector3((Input.mousePosition.x) / canvasScaler.scaleFactor, (Input.mousePosition.y - Screen.height) / canvasScaler.scaleFactor + rect.sizeDelta.y);
		}
		FadeInTimer += Time.deltaTime;
		GroupContainer.alpha = FadeCurve.Evaluate(FadeInTimer);
	}

	public void ShowAt(Vector2 position) {
		gameObject.SetActive(true);
		rect.anchoredPosition = new Vector3((position.x + Offset.x) / canvasScaler.scaleFactor, (position.y - Offset.y - Screen.height) / canvasScaler.scaleFactor);
		FadeInTimer = 0.0f;
		GroupContainer.alpha = 0.0f;
	}

	public void Hide() {
		if (gameObject != null) {
			gameObject.SetActive(false);
		}
		FadeInTimer = 0.0f;
		if (GroupContainer != null) {
			GroupContainer.alpha = 0.0f;
		}
		DescriptionContainer.SetActive(false);
	}

	/// <summary>
	/// Each title slot is hidden when its text is empty; the first slot hides TitleContainer. The
	/// first two slots are translated with Tr._, the third with Tr.__.
	/// </summary>
	public void SetTitle(string title, string title2 = "", string title3 = ""){
		UnityUIHelper.SetText (Title, Tr._(title));
		TitleContainer.SetActive (!string.IsNullOrEmpty(title));

		UnityUIHelper.SetText (TitleCenter, Tr._(title2));
		TitleCenter.gameObject.SetActive (!string.IsNullOrEmpty(title2));

		UnityUIHelper.SetText (TitleRight, Tr.__(title3));
		TitleRight.gameObject.SetActive (!string.IsNullOrEmpty(title3));
	}

	public void SetDescription(string description){
		// When there is no description label yet, the area is cleared, DefaultContent is
		// instantiated into it, and that content's first text label becomes Description.
		if (Description == null) {
			gameObject.SetActive (true);

			ClearContent ();
			var content = AddContent (DefaultContent);

			Description = content.GetComponentInChildren<TextMeshProUGUI> ();
		}

		if (Description != null) {
			UnityUIHelper.SetText (Description, Tr._(description));
			DescriptionContainer.SetActive (!string.IsNullOrEmpty(description));
		}
	}

	/// <summary>
	/// The clone is parented under DescriptionContainer with its transform reset, and the container
	/// is shown; returns null when go is null.
	/// </summary>
	public Transform AddContent(GameObject go){
		if (go != null) {
			var c = GameObject.Instantiate(go);
			if (c.transform) {
				c.transform.SetParent (DescriptionContainer.transform);
				UnityUIHelper.ResetTransform (c.transform);
				DescriptionContainer.SetActive (true);
				return c.transform;
			}
		}
		return null;
	}

	public void ClearContent(){
		// Destroy takes effect at the end of the frame, so the children stay counted under the
		// container until then.
		for (int i = DescriptionContainer.transform.childCount - 1; i >= 0; i--) {
			Destroy (DescriptionContainer.transform.GetChild(i).gameObject);
		}
	}
}
