/*
 * Makes a UI element draggable with the left button. A copy of its sprite appears in the shared
 * drag area and follows the pointer, while the element fades to a quarter of its opacity. When the
 * drag ends, the icon hides, the dragged object is cleared and an optional sound plays.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnityUIDragable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
	public bool Dragable = true;

	[Header("1. tries to use string as drag image")]
	public string DragSpriteName;
	[Header("2. tries to use image from this sprite")]
	public Image DragSpriteImage;

	public string SoundDrag;

	private UnityUIDragArea dragArea;
	private CanvasGroup container;
	private Image imageSelf;
	
	protected void Start () {
		dragArea = UKUnitySingletonManuallyCreated<UnityUIDragArea>.Instance;
		container = transform.GetComponent<CanvasGroup>();
		imageSelf = (Image)transform.GetComponent<Image>();
	}

	void OnEnable () {
		if (container)
			container.alpha = 1.0f;
	}

	public void OnBeginDrag (PointerEventData data) {
		if (Dragable && data.button == PointerEventData.InputButton.Left) {
			// The sprite is chosen in priority order: the configured name, then the assigned
			// image's sprite, then this object's own image. If none applies, the icon keeps its
			// previous sprite.
			if (DragSpriteName != "")
				dragArea.SetDragSprite(DragSpriteName);
			else if (DragSpriteImage != null)
				dragArea.SetDragSprite(DragSpriteImage.sprite.name);
			else if (imageSelf != null)
				dragArea.SetDragSprite(imageSelf.sprite.name);
			dragArea.SetIconPosition(data.position);
			if (container)
				container.alpha = 0.25f;
			dragArea.ShowIcon();
		}
	}

	public void OnDrag (PointerEventData data) {
		if (Dragable) {
			dragArea.DragIcon.transform.position = new Vector3(data.position.x, data.position.y, 0);
			dragArea.DragObject = gameObject;
		}
	}
		
	public void OnEndDrag (PointerEventData data) {
		if (Dragable) {
			if (container)
				container.alpha = 1.0f;
			dragArea.HideIcon();
			dragArea.DragObject = null;
			if (!string.IsNullOrEmpty(SoundDrag))
				UKMessenger.Broadcast("audio.play_sound", SoundDrag);
		}
	}
}
