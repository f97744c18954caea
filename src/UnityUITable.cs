/*
 * Keeps rows of instantiated GameObjects in step with an observable list of T. Awake subscribes
 * RebuildList to List. On each change it skips the work when the counts match and every entry
 * compares equal; otherwise it trims or adds rows through UKObjectRecycler, keyed by
 * ContentTemplate's name, and calls the subclass's SetContent for every row.
 */
using U3D.KVO;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using System;
using System.Collections.Generic;

//example: UnityUIInventoryProperties
public abstract class UnityUITable<T> : MonoBehaviour
{
	// we need this for now as there is still a memory leak in unity or iOS that causes memory warnings
	public UKObjectRecycler Recycler;

	// add new items here
	public RectTransform ContentRect;
	public GameObject ContentTemplate;

	/// <summary>
	/// Row i always displays list entry i.
	/// </summary>
	private List<GameObject> contentEntries = new List<GameObject>();

	protected abstract void SetContent(int idx, T entry, GameObject contentEntry);
	protected abstract bool IsContentEntryEqual(T a, T b);

	private ListObserving<T> list = new ListObserving<T>();

	public ReadOnlyListObserving<T> ListReadOnly { get { return list; } }
	public ListObserving<T> List { get { return list; } }

	protected UnityUITable()
	{

	}
	void Awake()
	{
		List.RegisterObserverScoped(this.gameObject, RebuildList);
	}

	public void Clear()
	{
		// need to cause events
		list.set = new List<T>();
	}

	public void Rebuild()
	{
		// Example: the first assignment empties the list and recycles every row. The second then
		// differs in count, so every row is refetched and repopulated even if IsContentEntryEqual
		// would call the entries equal.
		var tmp = list.get.ToList();
		list.set = new List<T>();
		list.set = tmp;
	}

	void RebuildList(System.Collections.ObjectModel.ReadOnlyCollection<T> oldL, System.Collections.ObjectModel.ReadOnlyCollection<T> l)
	{
		if (Recycler == null)
		{
			Recycler = UKObjectRecycler.Instance;
		}
		bool modified = false;
		// The equality shortcut applies only when the existing row count already matches the new
		// list.
		if (oldL != null && l != null && oldL.Count == l.Count && l.Count == contentEntries.Count)
		{
			for (int i = 0; i < l.Count; i++)
			{
				if (IsContentEntryEqual(oldL[i], l[i]) == false)
				{
					modified = true;
					break;
				}
			}
			if (modified == false)
			{
				return;
			}
		}

		// is table to big?
		while (contentEntries.Count > l.Count)
		{
			GameObject row = contentEntries[contentEntries.Count - 1];
			contentEntries.RemoveAt(contentEntries.Count - 1);
			// Rows leave from the end, so the remaining rows keep their indices.
			Recycler.DepositObject(ContentTemplate.name, row, true);
		}
		// is table to small
		while (contentEntries.Count < l.Count)
		{
			GameObject row = Recycler.GetObject(ContentTemplate.name, ContentTemplate);
			row.transform.SetParent(ContentRect.transform);
			row.ResetTransformLocal();
			contentEntries.Add(row);
		}

		// populate
		for (int i = 0; i < l.Count; i++)
		{
			SetContent(i, l[i], contentEntries[i]);
		}
	}
}
