/*
 * Shows a panel with the name and the health, energy and det bars of whichever character a global
 * component currently points at. The members to read are named by strings and read through
 * UnityUIHelper member readers, so inspector fields choose which component and which values are
 * shown. Update polls the target each frame and reconfigures the three UnityUIStatusBar children
 * only when the target changes. With no target the whole panel is deactivated.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUISelectionHUD : UKMonoBehaviour
{
    public UnityUIDataCharacter targetObject;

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

    public GameObject globalObject;

    private Component globalComponent;

    public string globalComponentName;

    public string targetSource;

    private UnityUIDataCharacter lastTarget;

    /// <summary>
    /// Position recorded at Start and restored whenever a target appears.
    /// </summary>
    private Vector3 positionVisible;

    private UnityUIHelper.ComponentMemberReader targetField;

    private Component targetComponent;

    private UnityUIHelper.ComponentMemberReader nameField;

    private Text nameUI;

    private UnityUIStatusBar healthUI;

    private UnityUIStatusBar energyUI;

    private UnityUIStatusBar detUI;

    private void Start()
    {
        // Captured before Refresh runs, since Refresh writes this value back to the transform.
        positionVisible = CachedTransform.position;
        globalComponent = globalObject.GetComponent(globalComponentName);
        targetField = UnityUIHelper.GetComponentMemberReader(globalComponent, targetSource);
        // Child objects named Name, HealthBar, EnergyBar and DetBar must exist under this
        // transform.
        nameUI = CachedTransform.Find("Name").GetComponent<Text>();
        healthUI = CachedTransform.Find("HealthBar").GetComponent<UnityUIStatusBar>();
        energyUI = CachedTransform.Find("EnergyBar").GetComponent<UnityUIStatusBar>();
        detUI = CachedTransform.Find("DetBar").GetComponent<UnityUIStatusBar>();
        Refresh();
    }

    private void Update()
    {
        targetObject = targetField(globalComponent) as UnityUIDataCharacter;
        // The comparison is by reference, so switching to another character triggers one Refresh.
        // lastTarget is updated afterwards, so the next frame sees no change.
        if (targetObject != lastTarget)
        {
            Refresh();
            lastTarget = targetObject;
        }
    }

    private void Refresh()
    {
        if (targetObject != null)
        {
            // The name reader is rebuilt on each target change because it is created for the
            // specific component instance of that character.
            targetComponent = targetObject.GetComponent(componentName);
            nameField = UnityUIHelper.GetComponentMemberReader(targetComponent, nameSource);
            UnityUIHelper.SetText(nameUI, nameField(targetComponent).ToString());
            // Each bar gets the target's game object, the shared component name, and its own
            // value, max and regeneration member names; the regeneration name goes to the bar's
            // arrowSource.
            healthUI.targetObject = targetObject.gameObject;
            healthUI.componentName = componentName;
            healthUI.valueSource = healthSource;
            healthUI.valueMaxSource = healthMaxSource;
            healthUI.arrowSource = healthRegSource;
            energyUI.targetObject = targetObject.gameObject;
            energyUI.componentName = componentName;
            energyUI.valueSource = energySource;
            energyUI.valueMaxSource = energyMaxSource;
            energyUI.arrowSource = energyRegSource;
            detUI.targetObject = targetObject.gameObject;
            detUI.componentName = componentName;
            detUI.valueSource = detSource;
            detUI.valueMaxSource = detMaxSource;
            detUI.arrowSource = detRegSource;
            CachedTransform.position = positionVisible;
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
