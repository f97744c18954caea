/*
 * Opens Url through Application.OpenURL when OpenUrl is called, or on pointer click if
 * IsListeningOnClick is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UrlOpener : MonoBehaviour, IPointerClickHandler
{
	public string Url;

	public bool IsListeningOnClick = false;

	public void OpenUrl()
	{
		Application.OpenURL(Url);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (IsListeningOnClick)
			OpenUrl();
	}
}
