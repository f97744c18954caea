/*
 * Tracks which items have a move request pending so the UI can show them as queued. MoveItem adds
 * the id and sends the request, and the reply removes it unless the container was busy. In the
 * busy case, container move game events take over: a source event marks the active item, and a
 * destination event removes it, or clears everything when its count is zero. A UI update message
 * is broadcast only when the set actually changes.
 */
using System.Collections.Generic;
using Promises;
using PrilaRia;
using TalGame.Common;
using TalGameCommon.Data;
using TalGameCommon.Utils;

public class DataServiceMoveItem : UKUnitySingletonManuallyCreated<DataServiceMoveItem> {
  private HashSet<int> queuedItemIds = new HashSet<int>();
  /// <summary>
  /// Item id from the most recent source event; the next destination event with a nonzero count
  /// removes this id.
  /// </summary>
  private int currentQueueActiveItemId = 0;

  private void Start() {
    UKMessenger.AddListener<GameState>("state.enter", gameObject, gameState => {
      if (gameState == GameState.InGame) {
        // Clear sends no UI update message.
        Clear();
      }
    });

    UKMessenger.AddListener<TalGameCommon.Data.GameEvent>("gameevent", gameObject, (ev) => {
      switch (ev.Type) {
      case TalGameCommon.Data.GameEvent.GameEventType.CONTAINER_MOVE_ITEM_SRC:
        currentQueueActiveItemId = ev.ItemId;
        if (queuedItemIds.Add(ev.ItemId)) NotifyUpdateQueuedItemIds();
        break;
      case TalGameCommon.Data.GameEvent.GameEventType.CONTAINER_MOVE_ITEM_DST:
        if (ev.Count == 0) {
          queuedItemIds.Clear();
          NotifyUpdateQueuedItemIds();
        } else {
          if (queuedItemIds.Remove(currentQueueActiveItemId)) NotifyUpdateQueuedItemIds();
        }
        break;
      }
    });
  }

  void NotifyUpdateQueuedItemIds() {
    UKMessenger.Broadcast("ui.updateItemQueuedStatus");
  }

  public void Clear() {
    currentQueueActiveItemId = 0;
    queuedItemIds.Clear();
  }

  public void MoveItem(int itemId, int srcContainerId, int dstContainerId, int dstItem = 0) {
    if (queuedItemIds.Add(itemId)) NotifyUpdateQueuedItemIds();

    InGameState.Instance.DeferredSendMoveItem(Game.Instance, itemId, srcContainerId, dstContainerId, dstItem)
      .Done(response => {
        // A busy container leaves the item queued until a destination game event removes it.
        if (response.Payload<MoveItemResult>().Result != MoveItemResult.ResultType.ERROR_CONTAINER_IS_BUSY) {
          if (queuedItemIds.Remove(itemId)) NotifyUpdateQueuedItemIds();
        }
      })
      .Fail(response => {
        if (!string.IsNullOrEmpty(response.DebugMessage)) {
          UKMessenger.Broadcast("popup.show", Tr._(response.DebugMessage));
        }

        if (queuedItemIds.Remove(itemId)) NotifyUpdateQueuedItemIds();
      })
    ;
  }

  public bool IsItemQueued(int itemId) {
    return queuedItemIds != null && queuedItemIds.Contains(itemId);
  }
}
