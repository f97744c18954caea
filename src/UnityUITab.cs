/*
 * A single tab: a toggle with a label and the content object it reveals. On Start it registers
 * itself by Id in the nearest parent UnityUITabContainer and moves its content under that
 * container's TabContainer. SetChecked and ValueChange keep the content's visibility and the label
 * color in step with the toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnityUITab : MonoBehaviour
{
	public string Id = "default";
	public TextMeshProUGUI Label;
	public Color ColorNormal = new Color(1f, 1f, 1f);
	public Color ColorHighlight = new Color(0.5f, 0.5f, 0.5f);
	public Toggle CheckButton;
	public GameObject Container;

	private void Start()
	{
		var parentTabContainer = transform.GetComponentInParent<UnityUITabContainer>();
		if (parentTabContainer != null)
		{
			if (parentTabContainer.tabs.ContainsKey(Id))
			{
				// A duplicate Id gets an underscore plus UKRandomHelper.String(8) appended before
				// insertion, so Add does not throw.
				var newId = Id + "_" + UKRandomHelper.String(8);
				Debug.LogError($"duplicate tab id {Id} -> adding random suffix: {newId}");
				Id = newId;
			}

			parentTabContainer.tabs.Add(Id, this);
			Container.transform.SetParent(parentTabContainer.TabContainer);
			Container.SetActive(CheckButton.isOn);
		}
	}

	public void SetText(string text)
	{
		UnityUIHelper.SetText(Label, text);
	}

	public bool IsChecked()
	{
		// Reports false when no toggle is assigned.
		return CheckButton != null && CheckButton.isOn;
	}

	public void SetChecked(bool check)
	{
		// Without a Container, nothing changes, not even the toggle state.
		if (Container != null)
		{
			CheckButton.isOn = check;
			if (Container != null)
			{
				Container.SetActive(check);

				if (CheckButton.isOn)
				{
					UnityUIHelper.SetColor(Label, ColorHighlight, 0.1f);
				}
				else
				{
					UnityUIHelper.SetColor(Label, ColorNormal, 0.1f);
				}
			}
		}
	}

	public void SetGroup(ToggleGroup group)
	{
		CheckButton.group = group;
	}

	public void SetContainer(GameObject container)
	{
		Container = container;
	}

	public void ValueChange()
	{
		if (Container != null)
		{
			Container.SetActive(CheckButton.isOn);

			if (CheckButton.isOn)
			{
				UnityUIHelper.SetColor(Label, ColorHighlight, 0.1f);

			}
			else
			{
				UnityUIHelper.SetColor(Label, ColorNormal, 0.1f);

			}
		}
	}
}
