/*
 * Shows a progress panel for item moves, driven by two messenger events. "ui.moveitem.until"
 * starts a bar that fills toward a game time, and "ui.moveitem.finished" flashes success or
 * failure. Each Show method stops every running coroutine first, so only the latest of the three
 * animations runs. Each animation ends by hiding the panel after Timeout seconds, and the move
 * sound plays on progress and on success.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TalGameCommon.Data.Item;
using PrilaRia;

public class UnityUIItemMoveProgress : MonoBehaviour {

	public GameObject Panel;
	public Slider Slider;
	public Image ImageItem;
	public Text TextStacks;
	public Text TextPercent;
	public Color ColorNormal;
	public Color ColorSuccess;
	public Color ColorFailed;

	public float Timeout = 0.5f;
	public string SoundMove;
	
	void Start() {
		UKMessenger.AddListener<double, int, int>("ui.moveitem.until", gameObject, ShowProgress);
		UKMessenger.AddListener<bool>("ui.moveitem.finished", gameObject, (bool success) => {
			if (success) {
				ShowSuccess();
			} else {
				ShowFailed();
			}
		});

		Panel.SetActive(false);
	}

	public void ShowSuccess() {
		StopAllCoroutines();
		StartCoroutine(CoSuccess());

		UKMessenger.Broadcast ("audio.play_sound", SoundMove);
	}

	public void ShowFailed() {
		StopAllCoroutines();
		StartCoroutine(CoFailed());
	}

	public void ShowProgress(double untilGameTime, int itemDefId, int stacks) {
		StopAllCoroutines();
		StartCoroutine(CoProgress(untilGameTime, itemDefId, stacks));

		UKMessenger.Broadcast ("audio.play_sound", SoundMove);
	}

	/// <summary>
	/// The same color goes into the disabled, normal and highlighted states so the bar shows it
	/// whatever state the slider is in.
	/// </summary>
	private void SetColor(Color col) {
		ColorBlock colors = Slider.colors;
		colors.disabledColor = col;
		colors.normalColor = col;
		colors.highlightedColor = col;
		Slider.colors = colors;
	}

	IEnumerator CoSuccess() {
		Panel.SetActive(true);
		Slider.value = 1f;
		TextPercent.text = "100%";
		SetColor(ColorSuccess);
		
		yield return new WaitForSeconds(Timeout);

		Panel.SetActive(false);
	}

	IEnumerator CoFailed() {
		Panel.SetActive(true);
		SetColor(ColorFailed);
		
		yield return new WaitForSeconds(Timeout);
		
		Panel.SetActive(false);
	}

	IEnumerator CoProgress(double untilGameTime, int itemDefId, int stacks) {
		TextStacks.text = stacks.ToString();
		// The icon is looked up by the Asset name of the item definition for itemDefId.
		ImageItem.sprite = UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(UKUnitySingletonManuallyCreated<GlobalBalancing>.Instance.ItemDefinitions.FindById(itemDefId).Asset);
		// startTime is the 0% point of the mapping below; for example, start 100, until 104 and
		// now 102 map to 0.5 and show "50%".
		double startTime = UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.GameTimeLocalExtrapolated;

		Panel.SetActive(true);
		Slider.value = 0f;
		TextPercent.text = "0%";
		SetColor(ColorNormal);

		double now = UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.GameTimeLocalExtrapolated;

		// Time is read once per frame, so the last pass may map a value past untilGameTime; the
		// lines after the loop then pin the bar at 100%.
		while (now <= untilGameTime) {
			now = UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.GameTimeLocalExtrapolated;
			float val = UKMathHelper.MapIntoRange(now, startTime, untilGameTime, 0f, 1f);
			Slider.value = val;
			TextPercent.text = string.Format("{0:0}%", val * 100f);

			yield return null;
		}

		Slider.value = 1f;
		TextPercent.text = "100%";

		yield return new WaitForSeconds(Timeout);

		Panel.SetActive(false);
	}
}
