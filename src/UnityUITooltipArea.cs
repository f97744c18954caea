/*
 * Singleton owner of the tooltip; it hides the tooltip at Start, whenever this object is disabled,
 * and whenever a ui.window.close message arrives.
 */
using TMPro;
using UnityEngine;


public class UnityUITooltipArea : UKUnitySingletonManuallyCreated<UnityUITooltipArea>
{
	public UnityUITooltip Tooltip;

	// Use this for initialization
	void Start ()
	{
		Tooltip.Hide();
		// The listener is registered against this object and reaches the tooltip through the
		// singleton Instance, checking both for null before hiding it.
		UKMessenger.AddListener<UnityUIWindow>("ui.window.close", this.gameObject, (UnityUIWindow window) => {
			if(UnityUITooltipArea.Instance != null && UnityUITooltipArea.Instance.Tooltip != null){
				UnityUITooltipArea.Instance.Tooltip.Hide();
			}
		});
	}

	void OnDisable(){
		Tooltip.Hide();
	}
}
