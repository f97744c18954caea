/*
 * Each frame shows ShowThis when the product list on this object is missing, has no row prefab, or
 * holds zero items.
 */
using UnityEngine;

[RequireComponent(typeof(UnityUIProductListContainer))]
public class UnityUIProductListShowIfEmpty : MonoBehaviour
{
	private UnityUIProductListContainer list;

	public GameObject ShowThis;

	private void Awake()
	{
		list = GetComponent<UnityUIProductListContainer>();
	}

	private void Update()
	{
		bool active = list == null || list.ListItem == null || list.ItemCount == 0;
		ShowThis.SetActive(active);
	}
}
