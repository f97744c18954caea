/*
 * Button that sends Command, with an optional text parameter, to the first item in the parent
 * UnityUIItemList whose definition's Provides equals Provides. The command goes through
 * InGameState with that item's id and the list's container id.
 */
using UnityEngine;
using UnityEngine.UI;
using PrilaRia;
using System.Linq;
using TalGameCommon.Data.Item;

public class UnityUIItemThatProvidesCommandButton : MonoBehaviour {
    [Tooltip("Executes the command on the first item that provides this")]
    public string Provides;
    public string Command;
    [Tooltip("Optional input field that get used as a parameter")]
    public InputField InputParam;
    [Tooltip("Optional text field that get used as a parameter")]
    public Text TextParam;

    void Awake()
    {
    }

    public void OnExecute() {
        var itemui = GetComponentInParent<UnityUIItemList>();
	    var itemContainer = itemui.EnumItemsWithDefinitions().FirstOrDefault(it => it.b.Provides == Provides);
        string param = null;

        if (TextParam != null) {
            param = TextParam.text;
        }

        // When both fields are set, the input field's text wins because it is read last.
        if (InputParam != null) {
            param = InputParam.text;
        }

        // Without an item matching Provides there is nothing to send the command to.
        if (itemContainer.a == null) {
            return;
        }
        InGameState.Instance.SendItemContextCommand(Game.Instance, itemContainer.a.Id, itemui.ItemContainerId, Command, param);
	}
}
