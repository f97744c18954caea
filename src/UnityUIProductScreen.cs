/*
 * Keeps the product list refreshed and manages a token-link popup while a session exists and the
 * player is not in a game. Start schedules Poll every 10 seconds and CheckSwapsterToken every 15
 * seconds, both first after 10 seconds, and runs both at once each time a session id appears. Poll
 * fetches products, rebuilds ProductList and wires each row to toggle the product or open the
 * token page. CheckSwapsterToken shows a yes/no popup with the "swapster" id when the server
 * reports a pending token and closes it when the token is gone.
 */
using System.Collections;
using System.Collections.Generic;
using TalGame.Common.Api;
using Promises;
using UnityEngine;

public class UnityUIProductScreen : MonoBehaviour
{
	public class Product
	{
		public string Id;

		public string Name;

		public string Type;

		public float Amount;

		public string Sprite;

		public string Description;

		public bool IsActive;

		public bool IsPossibleToActive;

		public bool IsInTrade;

		public bool IsPossibleToTrade;
	}

	public UnityUIProductListContainer ProductList;

	public string SwapsterUrlHomepage = "http://swapster.com";

	public string SwapsterUrlToken = "http://swapster.com";

	/// <summary>
	/// True only when the out-of-game menu's state machine is in its GAME state; if either is
	/// missing, it counts as not in game.
	/// </summary>
	public bool IsInGame()
	{
		if (OutOfGameMenu.Instance != null && OutOfGameMenu.Instance.fsm != null)
		{
			return OutOfGameMenu.Instance.fsm.State == FSMOutOfGameMenu.State.GAME;
		}
		return false;
	}

	private IEnumerator Start()
	{
		InvokeRepeating("Poll", 10f, 10f);
		InvokeRepeating("CheckSwapsterToken", 10f, 15f);
		// Waits for a session id, refreshes once, then waits until the id is cleared before
		// waiting for the next one, so each new login gets an immediate refresh.
		while (true)
		{
			if (UKUnitySingletonManuallyCreated<NewSession>.Instance == null || string.IsNullOrEmpty(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId))
			{
				yield return new WaitForSeconds(0.1f);
				continue;
			}
			Poll();
			CheckSwapsterToken();
			while (!string.IsNullOrEmpty(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId))
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
	}

	private void CheckSwapsterToken()
	{
		if (!string.IsNullOrEmpty(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId) && !IsInGame() && !(UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance == null) && !(UKUnitySingletonManuallyCreated<ClientConfig>.Instance == null) && UKUnitySingletonManuallyCreated<ClientConfig>.Instance.UseSwapsterTokenPopup)
		{
			// While the token popup is open, it is closed as soon as the server returns an empty
			// token.
			if (UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.GetOpenId() == "swapster")
			{
				UKUnitySingletonManuallyCreated<ProductsRestApi>.Instance.GetToken(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done(delegate(string token)
				{
					if (string.IsNullOrEmpty(token))
					{
						UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.Close();
					}
				});
			}
			else if (UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.GetOpenId() == null)
			{
				UKUnitySingletonManuallyCreated<ProductsRestApi>.Instance.GetToken(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done(delegate(string token)
				{
					if (!string.IsNullOrEmpty(token))
					{
						string text = $"You or someone requested to link your game account to your SWAPSTER account.\nIf you did this on purpose go to the swapster page http://swapster.com and enter the token: \n\n{token}\n\nIf this is not the case revoke the token.";
						// Yes revokes the token through UnToken; No opens SwapsterUrlHomepage.
						UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.Open("swapster", "Link SWAPSTER?", text, "Revoke token", "Ok, open swapster.com", delegate
						{
							UKUnitySingletonManuallyCreated<ProductsRestApi>.Instance.UnToken(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done(delegate
							{
							});
						}, delegate
						{
							Application.OpenURL(SwapsterUrlHomepage);
						});
					}
				});
			}
		}
	}

	private void Poll()
	{
		if (!string.IsNullOrEmpty(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId) && !IsInGame())
		{
			UKUnitySingletonManuallyCreated<ProductsRestApi>.Instance.GetProducts(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done(delegate(List<ApiProducts.Product> products)
			{
				// The list is cleared only when the request succeeds, so a failed request leaves
				// the old rows in place.
				ProductList.Clear();
				foreach (ApiProducts.Product product in products)
				{
					// The id is copied into a local so each row's listener keeps the id of its own
					// product.
					string productId = product.Id;
					ProductList.Add(product, delegate
					{
						UKUnitySingletonManuallyCreated<ProductsRestApi>.Instance.ToggleActive(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, productId).Done(delegate
						{
							// After a toggle, the list is fetched again to show the new state; the
							// result of GetFeatures is not used here.
							Poll();
							UKUnitySingletonManuallyCreated<ProductsRestApi>.Instance.GetFeatures(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId).Done(delegate(List<string> l)
							{
							});
						});
					}, delegate
					{
						Application.OpenURL(SwapsterUrlToken);
					});
				}
			});
		}
	}

	private void OnDestroy()
	{
	}
}
