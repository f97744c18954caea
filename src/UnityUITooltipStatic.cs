/*
 * Shows a shared tooltip with this object's title and description while the pointer hovers over
 * it, and hides it on press or exit. Start waits frame by frame until the tooltip area singleton
 * exists, then caches its tooltip; until then every pointer handler returns at once. The
 * isTooltipVisible flag stops repeated enters from showing it again, and press or exit clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using TalGameCommon.Utils;
using System.Security.Cryptography;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using U3D.KVO;
using TMPro;


public class UnityUITooltipStatic : UnityEngine.MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
	public string Title;
	[TextArea(3, 10)]
	public string Description;

	public bool AlignTop = true;

	UnityUITooltipArea tooltipArea;
	UnityUITooltip tooltip;

	bool isTooltipVisible = false;

	IEnumerator  Start()
	{
		while (UKUnitySingletonManuallyCreated<UnityUITooltipArea>.Instance == null)
		{
        	yield return null;
    	}

		tooltipArea = UKUnitySingletonManuallyCreated<UnityUITooltipArea>.Instance;
		tooltip = tooltipArea.Tooltip;

		// Every instance of this class writes into the same tooltip, so OnPointerEnter fills it
		// again each time.
		tooltip.SetTitle(Title, "");
        tooltip.SetDescription(Description);
	}

	public void OnPointerEnter(PointerEventData pointer)
	{
		if (tooltip == null)
		{
			return;
		}

		if (isTooltipVisible)
		{
			return;
		}

		isTooltipVisible = true;

		tooltip.SetTitle(Title, "");
        tooltip.SetDescription(Description);

		tooltip.ShowAt(pointer.position);
		tooltip.AlignTop = AlignTop;
		tooltip.Target = this.transform;
	}

	public void OnPointerDown(PointerEventData pointer)
	{
		if (tooltip == null)
		{
			return;
		}

		isTooltipVisible = false;

		tooltip.Hide();
		tooltip.Target = null;
		tooltip.LastTarget = null;
	}

	public void OnPointerExit(PointerEventData pointer)
	{
		if (tooltip == null)
		{
			return;
		}

		// Skips hiding when no target is set, for example after OnPointerDown has already cleared
		// it.
		if (tooltip.Target == null)
		{
			return;
		}

		Vector3 mousePos = UnityEngine.Input.mousePosition;
        mousePos.y = UnityEngine.Screen.height - mousePos.y;

		isTooltipVisible = false;

		tooltip.Hide();
		tooltip.Target = null;
		tooltip.LastTarget = null;
	}

	public void SetTitle(string title)
	{
		Title = title;
	}

	public void SetDescription(string description)
	{
		Description = description;
	}
}
