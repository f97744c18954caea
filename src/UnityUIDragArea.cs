/*
 * Singleton overlay that draws the drag icon at the pointer and records the object being dragged.
 * The icon starts hidden and is hidden again whenever a window closes, so an interrupted drag
 * leaves no icon behind.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIDragArea : UKUnitySingletonManuallyCreated<UnityUIDragArea> {
	public Image DragIcon;
	public GameObject DragObject;

	void Start () {
		HideIcon();
		UKMessenger.AddListener < UnityUIWindow > ("ui.window.close", gameObject, delegate (UnityUIWindow window) {
			if (UnityUIDragArea.Instance != null)
				UnityUIDragArea.Instance.HideIcon();
		});
	}

	public void SetDragSprite (string name) {
		DragIcon.sprite = UnityUISprites.Instance.GetByName(name, null);
	}

	public void SetIconPosition (Vector2 position) {
		DragIcon.transform.position = new Vector3(position.x, position.y, 0);
	}

	public void ShowIcon () {
		DragIcon.gameObject.SetActive(true);
	}

	public void HideIcon () {
		DragIcon.gameObject.SetActive(false);
	}
}
