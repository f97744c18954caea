/*
 * Each frame, shows as text a member read from a component on another object. On its first frame
 * it can also pin itself to another object's screen position. Start resolves the component by type
 * name and builds a reader for the member named by source. Update writes that value into a child
 * Text. LateUpdate moves this object over fixTargetObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIInfoText : UKMonoBehaviour {
	
	
	public GameObject targetObject;
	public string componentName;
	public string source;
	
	//Fix text on top of object
	public GameObject fixTargetObject;
	public Vector3 offset;
	public Vector3 worldOffset;
	
	private Component targetComponent;
	private UnityUIDataInfoText targetData;
	private UnityUIHelper.ComponentMemberReader textField;
	private Text text;
	private Vector3 targetPosition;
	
	void Start() {
		if(targetObject) {
			targetComponent = targetObject.GetComponent(componentName);
			targetData = targetObject.GetComponent<UnityUIDataInfoText>();
			text = CachedTransform.GetComponentInChildren<Text>();
			textField = UnityUIHelper.GetComponentMemberReader(targetComponent, source);
		}
	}
	
	void Update() {
		// Text only updates when targetObject carries a UnityUIDataInfoText. If targetObject was
		// unset at Start, this stays null and nothing happens.
		if(targetData == null) {
			return;
		}
		
		// Set text
		object val = textField(targetComponent);		
		// A null member value shows as empty text.
		UnityUIHelper.SetText(text, val != null ? val.ToString() : "");
	}
	
	// Position 
	void LateUpdate() {
		if(fixTargetObject) {
			// The world offset is added before projecting through the main camera, and the screen
			// offset is added afterwards.
			targetPosition = Camera.main.WorldToScreenPoint(fixTargetObject.transform.position + worldOffset) + offset;
			// Flooring snaps to whole pixels, so (100.7, 50.2) becomes (100, 50). z is set to
			// zero.
			CachedTransform.position = new Vector3(
                Mathf.Floor(targetPosition.x),
                Mathf.Floor(targetPosition.y),
                0);
		}
	}
}
