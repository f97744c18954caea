/*
 * Shows the scrollbar only when the content is larger than its container in height or width. With
 * hide set, the whole scrollbar follows that overlap; otherwise the bar stays visible and only its
 * handle follows it. A size change recomputes overlap at once but applies it in the next
 * LateUpdate through the dirty flag.
 */
using TalGameCommon.Data;
using TalGameCommon.Data.Scripting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIToggleScrollbar : MonoBehaviour
{
	public bool hide = true;
	public RectTransform container;
	public RectTransform content;
	public Scrollbar scrollbar;

	RectTransform scrollRect;

	/// <summary>
	/// Starts true, so without both a container and content the scrollbar stays fully shown.
	/// </summary>
	bool overlap = true;
	bool isDirty;

	void OnEnable ()
	{
		CheckChange ();
		Refresh ();
	}

	void LateUpdate ()
	{
		if (isDirty) {
			Refresh ();
			isDirty = false;
		}
	}

	/// <summary>
	/// Only recomputes overlap and marks the object dirty here; the visibility change waits for the
	/// next LateUpdate.
	/// </summary>
	void OnRectTransformDimensionsChange(){
		CheckChange ();
		isDirty = true;
	}

	public void CheckChange ()
	{
		if (container != null) {
			var containerRect = container.rect;
			if (content != null) {
				var contentRect = content.rect;

				// For example, a container 300 high holding content 500 high sets overlap to true.
				overlap = container.rect.height < content.rect.height || container.rect.width < content.rect.width;
			}
		}
	}

	public void Refresh ()
	{
		if (hide) {
			if (scrollbar != null && scrollbar.gameObject != null) {
				scrollbar.gameObject.SetActive (overlap);
			}

			if (scrollbar != null && scrollbar.handleRect != null) {
				// In hide mode the handle is forced back on, undoing any earlier pass that hid it
				// while hide was off.
				scrollbar.handleRect.gameObject.SetActive (true);
			}
		} else {
			if (scrollbar != null && scrollbar.gameObject != null) {
				scrollbar.gameObject.SetActive (true);
			}

			if (scrollbar != null && scrollbar.handleRect != null) {
				scrollbar.handleRect.gameObject.SetActive (overlap);
			}
		}
	}
}
