/*
 * Controls a set of panels and canvas groups, either all together or as a selector where Show(id)
 * leaves only the matching index visible. Canvas groups are hidden by zero alpha plus disabled
 * interaction and raycasts, rather than by deactivation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UnityUITogglePanel : MonoBehaviour {

	public GameObject[] Panels;

	public CanvasGroup[] Canvas;

	public bool IsVisible = true;

	// Use this for initialization
	void Start () {
		// Applies the inspector value once, so the starting state matches IsVisible.
		SetVisibility (IsVisible);
	}

	/// <summary>
	/// Panels and Canvas are indexed separately. An id outside both ranges hides everything, and
	/// IsVisible is left unchanged.
	/// </summary>
	public void Show (int id){
		for (int i = 0; i < Panels.Length; i++) {
			Panels [i].SetActive (i == id);
		}

		for (int i = 0; i < Canvas.Length; i++) {
			Canvas [i].alpha = (i == id) ? 1.0f : 0.0f;
			Canvas [i].interactable = (i == id);
			Canvas [i].blocksRaycasts = (i == id);
		}
	}

	public void SetVisibility(bool visible)
	{
		IsVisible = visible;

		for (int i = 0; i < Panels.Length; i++) {
			Panels [i].SetActive (visible);
		}
		for (int i = 0; i < Canvas.Length; i++) {
			Canvas [i].alpha = (visible) ? 1.0f : 0.0f;
			Canvas [i].interactable = (visible);
			Canvas [i].blocksRaycasts = (visible);
		}
	}

	public void Show()
	{
		SetVisibility(true);
	}

	public void Hide(){
		SetVisibility(false);
	}

	public void Toggle(){
		SetVisibility(!IsVisible);
	}
}
