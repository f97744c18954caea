/*
 * Opens and closes the local player's inventory and equipment as item-container windows, driven by
 * the cmd.inventory and cmd.equipment messages. Each window is held in a field whose non-null
 * value means it is open. An open call is skipped when that window is already open or no local
 * body exists. Both windows close when local control is deassigned.
 */
using TalGameCommon.Data;
using UnityEngine;
using TalGameCommon.Utils;
public class UnityUILocalPlayersWindows : UKUnitySingletonManuallyCreated<UnityUILocalPlayersWindows> {

    public string LangYourInventory;
    public string LangHelpInventory;
    public string LangYourEquipment;
    public string LangHelpEquipment;
    /// <summary>
    /// Null means closed; the Close methods reset these after closing so the Toggle methods see the
    /// right state.
    /// </summary>
    UnityUIWindow inventoryWindow = null;
    UnityUIWindow equipmentWindow = null;

    public bool IsInventoryOpen { get { return inventoryWindow != null; } }
    public bool IsEquipmentOpen { get { return equipmentWindow != null; } }

    void Start() {
        UKMessenger.AddListener("cmd.inventory", gameObject, () => ToggleInventory());
        UKMessenger.AddListener("cmd.equipment", gameObject, () => ToggleEquipment());
        UKMessenger.AddListener("local_controlled.deassigned", gameObject, () => {
            CloseInventory();
            CloseEquipment();
        });
        UKMessenger.AddListener<Body>("local_controlled.assigned", gameObject, (Body body) => {

        });
    }

    public void ToggleEquipment() {
        if (IsEquipmentOpen) {
            CloseEquipment();
        } else {
            OpenEquipment();
        }
    }

    public void ToggleInventory() {
        if (IsInventoryOpen) {
            CloseInventory();
        } else {
            OpenInventory();
        }
    }

    /// <summary>
    /// Returns the local controller's body, or null when there is no controller instance or it has
    /// no body; callers then skip opening.
    /// </summary>
    Body GetLocalBody() {
        if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null || UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null) {
            return null; // he has no body
        }
        return (Body)UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
    }

    public void OpenInventory() {
        if (inventoryWindow != null) {
            return;
        }
        Body lb = GetLocalBody();
        if (lb == null) {
            return;
        }
        // The window is opened for the body's inventory container id, cast to UnityUIWindow and
        // kept so CloseInventory can close it later.
        inventoryWindow = (UnityUIWindow)UKUnitySingletonManuallyCreated<UnityUIItemContainerWindowManager>.Instance.OpenAsWindow(lb.InventoryContainerId,"Inventory",Tr._(LangYourInventory), null, Tr._(LangHelpInventory), Tr._(LangYourInventory));
    }

    public void CloseInventory() {
        if (inventoryWindow == null) {
            return;
        }
        // Closes the window before dropping the reference, so the next open call creates a fresh
        // window.
        inventoryWindow.Close();
        inventoryWindow = null;
    }

    public void CloseEquipment() {
        if (equipmentWindow ==null) {
            return;
        }
        equipmentWindow.Close();
        equipmentWindow = null;
    }

    public void OpenEquipment() {
        if (equipmentWindow != null) {
            return;
        }
        Body lb = GetLocalBody();
        if (lb == null) {
            return;
        }
        equipmentWindow = (UnityUIWindow)UKUnitySingletonManuallyCreated<UnityUIItemContainerWindowManager>.Instance.OpenAsWindow(lb.EquipmentContainerId,"Equipment",Tr._(LangYourEquipment), null, Tr._(LangHelpEquipment), Tr._(LangYourEquipment));
    }
}
