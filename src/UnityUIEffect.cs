/*
 * Icon with an optional countdown that ticks down every frame. The countdown is shown only while
 * the remaining time is at least zero and below HideTimeoutsBiggerThan.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class UnityUIEffect : MonoBehaviour {

	public UnityEngine.UI.Image Icon;
	public TextMeshProUGUI Countdown;
	public float timeout = 0;
	public float HideTimeoutsBiggerThan = 600; // 10 minutes

	void Start () {
		Refresh();
	}

	void Update () {
		timeout -= Time.deltaTime;
		Refresh();
	}

	public void SetCountDownTimeout (float time) {
		timeout = time;
		Refresh();
	}

	private void Refresh () {
		if (Countdown != null) {
			// For example, 700 s stays hidden until it falls below 600, and negative values are
			// hidden too.
			if (timeout < HideTimeoutsBiggerThan && timeout >= 0) {
				if (!Countdown.gameObject.activeSelf) {
					Countdown.gameObject.SetActive(true);
				}
				UnityUIHelper.SetText( Countdown, UnityUIHelper.RenderTimeout(timeout) );
			} else {
				if (Countdown.gameObject.activeSelf) {
					Countdown.gameObject.SetActive(false);
				}
			}
		}
	}

}
