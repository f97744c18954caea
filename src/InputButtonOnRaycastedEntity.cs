/*
 * When the configured button goes down while the sibling RaycastToEntity reports an entity under
 * the ray, asks the server to use that entity and broadcasts "send.use_entity" with its id.
 */
using PrilaRia;
using UnityEngine;

/**
 * Uses a raycast result to determine the used object, if a button is pressed.
 */
[RequireComponent(typeof(RaycastToEntity))]
public class InputButtonOnRaycastedEntity : MonoBehaviour
{
    private RaycastToEntity raycastToEntity;
    public InputManager.Button Button;
    
    void Awake()
    {
        this.raycastToEntity = this.GetComponent<RaycastToEntity>();
    }

    void Update()
    {
        // All three conditions must hold; with no InputManager instance, or with no entity under
        // the ray, nothing is sent.
        if(UKUnitySingletonManuallyCreated<InputManager>.Instance != null && UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonDown(this.Button) == true && this.raycastToEntity.CurrentEntityInfo != null)
        {
            UKUnitySingletonManuallyCreated<InputMode>.Instance.ActionSuppressWindowTimerClear();

            EntityInfo entityInfo = raycastToEntity.CurrentEntityInfo;

            InGameState.Instance.SendUseEntity(UKUnitySingletonManuallyCreated<Game>.Instance, entityInfo.EntityId);
            UKMessenger.Broadcast("send.use_entity", entityInfo.EntityId);
        }
    }
}
