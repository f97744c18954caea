using TalGameCommon.Utils;
using UnityEngine;

/// <summary>
/// Opens and closes the window listing the opportunities (the "Opportunity" template with its
/// UnityUIOpportunity), at most one at a time.
/// </summary>
public class OpportunityWindowManager : UKUnitySingletonManuallyCreated<OpportunityWindowManager>
{
	public string LangOpportunities;
	public string LangHelp;

	/// <summary>
	/// The open window, or null.
	/// </summary>
	public UnityUIWindow opportunityWindow;

	public bool IsOpportunityOpen
	{
		get
		{
			// A destroyed window compares equal to null, so a window closed elsewhere reads as
			// closed.
			return opportunityWindow != null && opportunityWindow.gameObject != null;
		}
	}

	/// <summary>
	/// Only clears the reference when the closing window carries the opportunities content.
	/// </summary>
	void Window_EvClose(UnityUIWindow window)
	{
		if (window.GetComponentInChildren<UnityUIOpportunity>() == null)
		{
			return;
		}

		opportunityWindow = null;
	}

	public void CloseOpportunity()
	{
		if (opportunityWindow != null)
		{
			opportunityWindow.EvClose -= Window_EvClose;
			opportunityWindow.Close();
		}
		opportunityWindow = null;
	}

	public void OpenOpportunity()
	{
		CloseOpportunity();

		GameObject content = GameObject.Instantiate(UnityUITemplates.Instance.GetByName("Opportunity"));
		UnityUIProperties properties = content.GetComponent<UnityUIProperties>();

		opportunityWindow = UnityUIWindowManager.Instance.CreateWindow(properties, Tr._(LangOpportunities), null, Tr._(LangHelp), "WindowDefault", content, "opportunity", 0, 16, 16);
		opportunityWindow.EvClose += Window_EvClose;
	}
}
