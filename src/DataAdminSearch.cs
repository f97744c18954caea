/*
 * Builds a flat, filterable list of data-admin tree nodes. LoadAll walks the tree from TreeRoot's
 * current path through DataAdminTreeService, going down up to Depth levels and filling Entries as
 * asynchronous responses arrive. UpdateFilter then redraws up to 500 result rows under Root whose
 * name, path and value together contain every space-separated filter word, and each row's button
 * moves TreeRoot to that entry's path. The SetRootId methods point TreeRoot at an entity, item
 * container, item or clan, using the id typed into InputId.
 */
using System;
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data.Admin;
using UnityEngine;
using UnityEngine.UI;

public class DataAdminSearch : MonoBehaviour
{
	/// <summary>
	/// The doubled braces become literal braces, so id 42 gives "/EntityWorld/Entities/Entity{42}".
	/// </summary>
	public string IdPathFormatEntity = "/EntityWorld/Entities/Entity{{{0}}}";

	public string IdPathFormatItemContainer = "/ItemContainer/ItemContainerMap/{0}";

	public string IdPathFormatItem = "/ItemContainer/ItemMap/{0}";

	public string IdPathFormatClan = "/Clan/ClanMap/{0}";

	public int Depth = 4;

	public InputField InputFieldFilter;

	public InputField InputFieldDepth;

	public InputField InputId;

	public string Filter;

	public Text TextInfo;

	public List<Entry> Entries = new List<Entry>();

	private string[] FilterParts;

	public GameObject Root;

	public UnityUITreeRoot TreeRoot;

	public GameObject PrefabSearchResult;

	public void UpdateDepth()
	{
		// Non-numeric input makes TryParse set Depth to 0, and LoadAll then fetches nothing.
		int.TryParse(InputFieldDepth.text, out Depth);
	}

	public void SetRootIdEntity()
	{
		TreeRoot.ResetPathTo(string.Format(IdPathFormatEntity, InputId.text));
	}

	public void SetRootIdItemContainer()
	{
		TreeRoot.ResetPathTo(string.Format(IdPathFormatItemContainer, InputId.text));
	}

	public void SetRootIdItem()
	{
		TreeRoot.ResetPathTo(string.Format(IdPathFormatItem, InputId.text));
	}

	public void SetRootIdClan()
	{
		TreeRoot.ResetPathTo(string.Format(IdPathFormatClan, InputId.text));
	}

	public void LoadAll()
	{
		Entries.Clear();
		// Loading is asynchronous, so Entries keeps growing over later frames after this returns;
		// the rows only change on the next UpdateFilter.
		PopulateEntries(TreeRoot.Path, Depth);
	}

	private void PopulateEntries(string root, int depthLeft)
	{
		// With Depth 4, this lists the root's children and three further levels below them.
		if (depthLeft <= 0)
		{
			return;
		}
		DataAdminTreeService.GetChildsAt(root, delegate(List<UKTuple<string, string>> l)
		{
			// A null list means the request failed, and this whole branch is skipped.
			if (l == null)
			{
				return;
			}
			foreach (UKTuple<string, string> val in l)
			{
				string value = val.Item2;
				Entry en = new Entry
				{
					Name = val.Item1,
					Path = value
				};
				Entries.Add(en);
				// Each entry's value is requested on its own and may arrive after its row was
				// drawn; that row shows no value until the next Refresh.
				DataAdminTreeService.GetValueAt(value, delegate(string v)
				{
					en.Value = v;
				});
				PopulateEntries(value, depthLeft - 1);
			}
		});
	}

	public void UpdateFilter()
	{
		Filter = InputFieldFilter.text;
		Refresh();
	}

	/// <summary>
	/// PrepareFilter lowercases the filter words, so matching ignores case. Words hold no spaces,
	/// so each word must occur inside a single field of Combined.
	/// </summary>
	private bool Matches(string t)
	{
		t = t.ToLower();
		if (FilterParts == null)
		{
			return true;
		}
		string[] filterParts = FilterParts;
		foreach (string value in filterParts)
		{
			if (!t.Contains(value))
			{
				return false;
			}
		}
		return true;
	}

	private void PrepareFilter()
	{
		if (string.IsNullOrEmpty(Filter))
		{
			FilterParts = null;
		}
		else
		{
			FilterParts = Filter.ToLower().Split(' ');
		}
	}

	private void Start()
	{
		InputFieldDepth.text = Depth.ToString();
	}

	private void Update()
	{
		TextInfo.text = $"Entries: {Entries.Count}";
	}

	private void Refresh()
	{
		PrepareFilter();
		foreach (Transform item in Root.transform)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		// Caps the number of drawn rows: the counter drops with each match, and the loop stops at
		// the 500th.
		int num = 500;
		foreach (Entry entry in Entries)
		{
			if (Matches(entry.Combined))
			{
				num--;
				GameObject gameObject = UnityEngine.Object.Instantiate(PrefabSearchResult);
				gameObject.transform.SetParent(Root.transform);
				// Copied for each row so that every button jumps to its own entry's path.
				string path = entry.Path;
				gameObject.transform.Find("Button").GetComponent<Button>().onClick.AddListener(delegate
				{
					TreeRoot.ResetPathTo(path);
				});
				gameObject.transform.Find("Text").GetComponent<Text>().text = entry.Path + ": " + entry.Value;
				if (num <= 0)
				{
					break;
				}
			}
		}
	}

	[Serializable]
	public class Entry
	{
		public string Name;

		public string Path;

		public string Value;

		public string Combined => Name + " " + Path + " " + Value;
	}
}
