/*
 * Displays one Item and offers its context commands. Setting Item stores the value, finds the
 * Dragable if needed and calls Refresh. Refresh fills the labels, icon and command button from the
 * ItemDefinition that matches the item's DefinitionId, then sends OnItemRefresh to sibling
 * components. The queued marker follows DataServiceMoveItem and is refreshed again on the
 * "ui.updateItemQueuedStatus" messenger event. ContainingItemList supplies the container id for
 * commands and is cleared by OnDeposit. The static ExecuteItemCommandWithPopup sends an item
 * command, showing a popup first when the definition asks for one.
 */
using UnityEngine;
using PrilaRia;
using UnityEngine.UI;
using System.Collections.Generic;
using TalGameCommon.Data.Item;
using TMPro;

public class UnityUIItem : MonoBehaviour {
    public string UnknownSpriteName = "item-unknown";
    public Text LabelStack;
    public Text LabelParam;
    public Text LabelLevel;
    public TextMeshProUGUI LabelName;
    public TextMeshProUGUI LabelDescription;
    public Text LabelNameCreator;
    public Image SpriteIcon;
    public Button ButtonCommand;
    public string CommandType;
    public GameObject Queued;
    public GameObject IsMergedFromInventory;
    RectTransform LabelStackRect;
    /// <summary>
    /// Items whose definition type equals CommandType, which also get the command button, put the
    /// stack label at the top. All others use the bottom position.
    /// </summary>
    public Vector2 StackPositionTop = new Vector2(4f, 36f);
    public Vector2 StackPositionBottom = new Vector2(4f, 0f);   
    /// <summary>
    /// Icon alpha for a normal item. InInventoryAlpha is used instead when the item is merged from
    /// inventory.
    /// </summary>
    public float DefaultAlpha = 1;
    public float InInventoryAlpha = 0.5f;

    public Item Item {
        get {
            return this.item;
        }
        set {
            // An item with the same Id and equal content is ignored: there is no Refresh and no
            // OnSetItem.
            if (this.item != null && value != null && this.item.Id == value.Id && this.item.ContentEquals(value)) {
                return;
            }

            this.item = value;
            // Dragable is looked up on this object only once, on the first assignment where it is
            // still unset.
            if (Dragable == null) {
                Dragable = transform.GetComponent<UnityUIDragable>();
            }

            Refresh();
            // Custom call
            gameObject.SendMessage("OnSetItem", this.item, SendMessageOptions.DontRequireReceiver);
        }
    }

    public int ItemId {
        get {
            // Returns 0 when no item is assigned.
            return this.item != null ? this.item.Id : 0;
        }
    }

    public UnityUIItemList ContainingItemList;
    public UnityUIDragable Dragable;

    Item item;

	void Start() {
        OnRestart();
	}


    void OnDeposit() {
        // The OnDeposit message detaches the item from its list. Later commands read
        // ContainingItemList when they run.
        this.ContainingItemList = null;
    }

    void OnRestart() {
        if (LabelStack != null) {
            LabelStackRect = LabelStack.GetComponent<RectTransform>();
        }

        UKMessenger.AddListener("ui.updateItemQueuedStatus", gameObject, RefreshQueued);
        this.Refresh();
    }


    void Refresh() {
        // OnRestart calls Refresh before any item may be assigned, and in that case only this
        // warning happens.
        if (this.item == null) {
            Debug.LogWarning("Refresh on a null item", this);
            return;
        }

        // def is null when Items.Instance is missing or the lookup yields nothing. The fields
        // below then fall back to "???" and UnknownSpriteName.
        ItemDefinition def = Items.Instance != null ? Items.Instance.GetDefinitionById(this.item.DefinitionId) : null;
        

        if (LabelStack != null) {
            UnityUIHelper.SetText(LabelStack, this.item.Stacks.ToString());
            // The count text is always written, but it is shown only for 2 or more stacks.
            LabelStack.gameObject.SetActive(this.item.Stacks > 1);

            if (LabelStackRect != null) {
                LabelStackRect.anchoredPosition = def != null && def.Type == CommandType ? StackPositionTop : StackPositionBottom;
            }
        }

        if (LabelName != null) {
            UnityUIHelper.SetText(LabelName, def != null ? def.Name.Tr() : "???" );
        }

        if (LabelLevel != null) {
            UnityUIHelper.SetText(LabelLevel, this.item.Level.ToString());
        }

        if (LabelParam != null) {
            UnityUIHelper.SetText(LabelParam, this.item.Param.ToString());
        }

        if (LabelDescription != null) {
            UnityUIHelper.SetText(LabelDescription, def != null ? def.Description.Tr() : "???");
        }

        if (LabelNameCreator != null) {
            UnityUIHelper.SetText(LabelNameCreator, this.item.NameCreator);
        }

        if (SpriteIcon != null) {
            UnityUIHelper.SetSprite(SpriteIcon, UnityUISprites.Instance.GetByName(def != null ? def.Asset : UnknownSpriteName));
        }

        if(Dragable != null) {
            Dragable.DragSpriteName = def != null ? def.Asset : UnknownSpriteName;
        }

        if(ButtonCommand != null) {
            ButtonCommand.gameObject.SetActive((def != null && def.Type == CommandType));
        }

        // Sent after every field is filled, so receivers see the updated state.
        gameObject.SendMessage("OnItemRefresh", SendMessageOptions.DontRequireReceiver);
        RefreshQueued();
        RefreshIsMergedFromInventory();
    }

    public void RefreshQueued() {
        // activeSelf checks only this object's own flag, not its parents'.
        if(gameObject.activeSelf && Queued != null) {
            Item item = this.Item;
            bool isQueued = item != null && DataServiceMoveItem.Instance != null && DataServiceMoveItem.Instance.IsItemQueued(item.Id);
            Queued.SetActive(isQueued);
        }
    }

    public void RefreshIsMergedFromInventory() {
        if(gameObject.activeSelf && IsMergedFromInventory != null) {
            IsMergedFromInventory.SetActive(Item != null && Item.IsMergedFromInventory);
        }
        // Fades the icon when the item is merged from inventory: alpha 0.5 by default, otherwise
        // 1.
        if (gameObject.activeSelf && SpriteIcon != null) {
            UnityUIHelper.SetColor(SpriteIcon, new Color(1f, 1f, 1f, //
            	Item.IsMergedFromInventory ? InInventoryAlpha : DefaultAlpha), 0.1f);
        }
    }

    /// <summary>
    /// The popup type decides when the command is sent to the server. With no popup entry, or type
    /// None, it is sent at once. YesNo sends it from the confirm callback. Wireless and
    /// InputWithApplyTarget use the text popup, and InputUserName uses the input popup; both send
    /// the entered value. If a popup singleton is absent, the command goes out directly, with "" as
    /// the input for input types. Other popup types send nothing.
    /// </summary>
    public static void ExecuteItemCommandWithPopup(Item item, ItemDefinition itemDef, int itemContainerId, string command) {
        ItemDefinition.ContextCommandPopup ccp = itemDef.GetContextCommandPopup(command);
        if(ccp == null) {
            InGameState.Instance.SendItemContextCommand(Game.Instance, item.Id, itemContainerId, command);
            return;
        }

        switch(ccp.Type) {
            case ItemDefinition.ContextCommandPopupType.None: {
                InGameState.Instance.SendItemContextCommand(Game.Instance, item.Id, itemContainerId, command);
                break;
            }
            case ItemDefinition.ContextCommandPopupType.YesNo: {
                if(UnityUIPopupYesNo.Instance != null) {
                    UnityUIPopupYesNo.Instance.Open(
                        command, 
                        ccp.Title.Tr(),
                        ccp.Description.Tr(),
                        "INGAME_UI.YES".Tr(), "INGAME_UI.NO".Tr(),
                        () => {
                            InGameState.Instance.SendItemContextCommand(Game.Instance, item.Id, itemContainerId, command);
                        });
                }
                else {
                    InGameState.Instance.SendItemContextCommand(Game.Instance, item.Id, itemContainerId, command);
                }
                break;
            }
            case ItemDefinition.ContextCommandPopupType.Wireless:
            case ItemDefinition.ContextCommandPopupType.InputWithApplyTarget: {
                if(UnityUIPopupText.Instance != null) {
                    UnityUIPopupText.Instance.Open(
                        command, 
                        ccp.Title.Tr(),
                        ccp.Description.Tr(),
                        new System.Action<string>(delegate(string inputValue) {
                            InGameState.Instance.SendItemContextCommand(Game.Instance, item.Id, itemContainerId, command, inputValue);
                        }));
                }
                else {
                    InGameState.Instance.SendItemContextCommand(Game.Instance, item.Id, itemContainerId, command, "");
                }
                break;
            }
            case ItemDefinition.ContextCommandPopupType.InputUserName: {
                if(UnityUIPopupInput.Instance != null) {
                    UnityUIPopupInput.Instance.Open(
                        command, 
                        ccp.Title.Tr(),
                        ccp.Description.Tr(),
                        new System.Action<string>(delegate(string inputValue) {
                            InGameState.Instance.SendItemContextCommand(Game.Instance, item.Id, itemContainerId, command, inputValue);
                        }));
                }
                else {
                    InGameState.Instance.SendItemContextCommand(Game.Instance, item.Id, itemContainerId, command, "");
                }
                break;
            }
        }
    }

    public List<UKTuple<string, UnityEngine.Events.UnityAction>> GetCommandList() {
    	List<UKTuple<string, UnityEngine.Events.UnityAction>> ls = new List<UKTuple<string, UnityEngine.Events.UnityAction>>();

        // this.item is dereferenced here, so an item must be assigned before the list is built.
        ItemDefinition def = Items.Instance != null ? Items.Instance.GetDefinitionById(this.item.DefinitionId) : null;

        if (def != null && def.ContextMenuCommands != null) {
            foreach (string command in def.ContextMenuCommands) {
                // Each action captures this per-command copy, so each button sends its own
                // command.
                string boundComamnd = command;
                ls.Add(new UKTuple<string, UnityEngine.Events.UnityAction>(
                    command,
                    () => {
                        // item and ContainingItemList are read when the action runs, not when the
                        // list is built.
                        ExecuteItemCommandWithPopup(this.item, def, this.ContainingItemList.ItemContainerId, boundComamnd);
                    }));
            }
        }

        return ls;
    }
}
