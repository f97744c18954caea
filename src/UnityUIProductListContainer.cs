/*
 * Builds the rows of a product list as children of this object from the ListItem prefab. Add fills
 * a row from an ApiProducts.Product, chooses its status text, wires the caller's actions to the
 * row's Action and Trade buttons, and picks which of them can be pressed. Clear destroys all rows,
 * and ItemCount tracks how many were added since then.
 */
using TalGame.Common.Api;
using log4net;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.Events;

public class UnityUIProductListContainer : MonoBehaviour
{
	private static readonly ILog log = LogManager.GetLogger(typeof(UnityUIProductListContainer));

	public UnityEngine.UI.Button StyleButtonDisable;

	public UnityEngine.UI.Button StyleButtonEnable;

	public GameObject ListItem;

	/// <summary>
	/// Counts rows added since the last Clear; other components read it instead of the child count.
	/// </summary>
	public int ItemCount;

	public void Add(ApiProducts.Product product, UnityAction actionAction, UnityAction actionTrade)
	{
		ItemCount++;
		GameObject gameObject = Object.Instantiate(ListItem);
		UnityUIProductListItem component = gameObject.GetComponent<UnityUIProductListItem>();
		gameObject.transform.SetParent(base.transform);
		UnityUIHelper.SetText(component.Name, global::TalGameCommon.Utils.Tr._(product.Name));
		UnityUIHelper.SetText(component.Description, global::TalGameCommon.Utils.Tr._(product.Description));
		UnityUIHelper.SetTextFormat(component.Amount, "{0:0}", product.Amount);
		UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.SetImageByUrlOrName(product.Sprite, component.Sprite);
		// Status priority: being in trade wins, then active, then inactive when activation is
		// possible, otherwise "-".
		if (product.IsInTrade)
		{
			UnityUIHelper.SetText(component.Status, global::TalGameCommon.Utils.Tr._("MENU.POSTED_FOR_TRADE"));
		}
		else if (product.IsPossibleToActive && product.IsActive)
		{
			UnityUIHelper.SetText(component.Status, global::TalGameCommon.Utils.Tr._("MENU.ACTIVE"));
		}
		else if (product.IsPossibleToActive && !product.IsActive)
		{
			UnityUIHelper.SetText(component.Status, global::TalGameCommon.Utils.Tr._("MENU.INACTIVE"));
		}
		else
		{
			component.Status.text = "-";
		}
		// Listeners are added without removing any, which works because each row is a new
		// instance.
		component.Action.onClick.AddListener(actionAction);
		component.Trade.onClick.AddListener(actionTrade);
		// Example: a product in trade has Action disabled and Trade enabled, even if it cannot be
		// traded otherwise.
		component.Action.interactable = !product.IsInTrade && product.IsPossibleToActive;
		component.Trade.interactable = product.IsInTrade || product.IsPossibleToTrade;
		// Active products get a Disable label and the disable style's colors; all others get
		// Enable.
		if (product.IsActive)
		{
			UnityUIHelper.SetText(component.ActionText, global::TalGameCommon.Utils.Tr._("MENU.DISABLE"));
			component.Action.colors = StyleButtonDisable.colors;
		}
		else
		{
			UnityUIHelper.SetText(component.ActionText, global::TalGameCommon.Utils.Tr._("MENU.ENABLE"));
			component.Action.colors = StyleButtonEnable.colors;
		}
	}

	public void Clear()
	{
		// Children are destroyed from the last index down; Destroy is deferred to the end of the
		// frame, so ItemCount is reset here to show the empty state at once.
		for (int num = base.transform.childCount - 1; num >= 0; num--)
		{
			Object.Destroy(base.transform.GetChild(num).gameObject);
		}
		ItemCount = 0;
	}
}
