/*
 * Mirrors the camera lock of the controls window manager in a Toggle: user changes go to the
 * manager, and each enable reads the manager's current value back into the toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUICameraLock : MonoBehaviour
{
    public Toggle ToggleLock;
    private void Start()
    {
        ToggleLock.onValueChanged.AddListener((bool value) =>
        {
            if (UKUnitySingletonManuallyCreated<ControlsWindowManager>.Instance != null)
            {
                UKUnitySingletonManuallyCreated<ControlsWindowManager>.Instance.SetCameraLock(value);
            }
        });
    }

    private void OnEnable()
    {
        if (UKUnitySingletonManuallyCreated<ControlsWindowManager>.Instance != null)
            ToggleLock.isOn = UKUnitySingletonManuallyCreated<ControlsWindowManager>.Instance.CameraLock;
    }
}
