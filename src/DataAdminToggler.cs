/*
 * Shows or hides the data-admin panel when an "admin.data.toggle" message arrives. If the panel
 * opens while left Shift is held and a nearest entity is known, it drives the panel to browse that
 * entity's data node.
 */
using System.Collections;
using PrilaRia;
using UnityEngine;

public class DataAdminToggler : MonoBehaviour
{
	public GameObject ToggleObject;

	private void Start()
	{
		UKMessenger.AddListener("admin.data.toggle", base.gameObject, delegate(bool state)
		{
			ToggleObject.SetActive(state);
			if (ToggleObject.activeSelf && Input.GetKey(KeyCode.LeftShift) && UKUnitySingletonManuallyCreated<RaycastToEntity>.Instance != null && UKUnitySingletonManuallyCreated<RaycastToEntity>.Instance.UnfilteredNearestEntityInfo != null)
			{
				int id = UKUnitySingletonManuallyCreated<RaycastToEntity>.Instance.UnfilteredNearestEntityInfo.EntityId;
				StartCoroutine(CoJumpToSelectedEntity(id));
			}
		});
	}

	/// <summary>
	/// The steps run a frame apart so each page switch takes effect first. GetComponentInChildren
	/// skips inactive objects by default, so DataAdminSearch is looked up only after the Search
	/// page is active.
	/// </summary>
	private IEnumerator CoJumpToSelectedEntity(int id)
	{
		yield return null;
		ToggleObject.GetComponentInChildren<PagesByName>().SetActivePage("Search");
		yield return null;
		DataAdminSearch search = ToggleObject.GetComponentInChildren<DataAdminSearch>();
		yield return null;
		search.InputId.text = id.ToString();
		yield return null;
		search.SetRootIdEntity();
		yield return null;
		ToggleObject.GetComponentInChildren<PagesByName>().SetActivePage("Browser");
		yield return null;
		ToggleObject.GetComponentInChildren<UnityUITreeRoot>().ResetPathToInputField();
		yield return null;
	}
}
