/*
 * Party member status panel that passes one set of settings to its name label and its three status
 * bars (health, energy, determination). On Start, if a target object is set, it looks up the named
 * component on that object and reads the name member once through a UnityUIHelper reader. It then
 * gives each bar the same object and component name, plus that bar's own value, max and arrow
 * member names. With no target object, nothing is set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UnityUIPartyStatus : UKMonoBehaviour
{
	public GameObject targetObject;
	
	public Vector2 offset;
	
	public string componentName;
	public string nameSource;
	
	public string healthSource;
	public string healthMaxSource;
	public string healthRegSource;
	
	public string energySource;
	public string energyMaxSource;
	public string energyRegSource;
	
	public string detSource;
	public string detMaxSource;
	public string detRegSource;

	Component targetComponent;
	UnityUIHelper.ComponentMemberReader nameField;
	
	public Text nameUI;
	
	public UnityUIStatusBar healthUI;
	public UnityUIStatusBar energyUI;
	public UnityUIStatusBar detUI;
	
	void Start()
	{
		if (targetObject)
		{
			targetComponent = targetObject.GetComponent(componentName);
			nameField = UnityUIHelper.GetComponentMemberReader(targetComponent, nameSource);
			
			// The name is read only here, so a later change of the name on the target is not
			// shown.
			nameUI.text = nameField(targetComponent).ToString();
			
			healthUI.targetObject = targetObject;
			healthUI.componentName = componentName;
			healthUI.valueSource = healthSource;
			healthUI.valueMaxSource = healthMaxSource;
			healthUI.arrowSource = healthRegSource;
			
			energyUI.targetObject = targetObject;
			energyUI.componentName = componentName;
			energyUI.valueSource = energySource;
			energyUI.valueMaxSource = energyMaxSource;
			energyUI.arrowSource = energyRegSource;
			
			detUI.targetObject = targetObject;
			detUI.componentName = componentName;
			detUI.valueSource = detSource;
			detUI.valueMaxSource = detMaxSource;
			detUI.arrowSource = detRegSource;
		}
	}
}
