/*
 * Opens, closes and toggles one window with a donation tab and an earned tab, driven by the
 * "cmd.respect" message. The open window is held in respectWindow, and both CloseRespect and the
 * window's close event clear it.
 */
using Promises;
using TalGameCommon.Utils;
using UnityEngine;

public class RespectWindowManager : UKUnitySingletonManuallyCreated<RespectWindowManager> 
{
	public string LangRespect;
	public string LangRespectDonation;
	public string LangRespectEarned;
	public string LangHelp;
	private UnityUIWindow respectWindow;
	

	private void Start()
	{
		UKMessenger.AddListener("cmd.respect", gameObject, () =>
		{
			this.ToggleRespect();
		});
	}

	public bool IsRespectOpen
	{
		get 
		{ 
			// Unity's overloaded null check also reads a destroyed window object as null.
			return respectWindow != null && respectWindow.gameObject != null;
		}
	}

	public void ToggleRespect()
	{
		if(IsRespectOpen)
		{
			CloseRespect();
		}
		else
		{
			OpenRespect();
		}
	}

	private void Window_EvClose(UnityUIWindow window)
	{
		// The reference is cleared only for a window that carries UnityUIRespectDonation on its
		// own object.
		if (window.GetComponent<UnityUIRespectDonation>() == null)
		{
			return;
		}

		respectWindow = null;
	}

	public void CloseRespect()
	{
		try
		{
			// Unsubscribing before Close keeps Window_EvClose out of this close. With no window
			// open, the dereference throws, the catch swallows it, and finally still nulls the
			// field.
			respectWindow.EvClose -= this.Window_EvClose;
			respectWindow.Close();
		}
		catch
		{
			
		}
		finally
		{
			respectWindow = null;
		}
	}

	public void OpenRespect()
	{
		this.CloseRespect();

		var window = UnityUIWindowManager.Instance.CreateWindow(title: Tr._(this.LangRespect), subtitle: null, help: Tr._(this.LangHelp), tmplWindow: "WindowDefault", content: null, id: "respect");

		var tabContainer = window.Tabs;

		var dnTemplate = Instantiate(UnityUITemplates.Instance.GetByName("RespectDonation")) as GameObject;
		var uiprops = dnTemplate.GetComponent<UnityUIProperties>();
		tabContainer.AddTab("tab_respect_donation", Tr._(this.LangRespectDonation), dnTemplate, isActive: true);

		var erTemplate = Instantiate(UnityUITemplates.Instance.GetByName("RespectEarned")) as GameObject;
		tabContainer.AddTab("tab_respect_earned", Tr._(this.LangRespectEarned), erTemplate);

		window.SetProperties(uiprops);

		this.respectWindow = window;
		window.EvClose += this.Window_EvClose;

		window.SetTitle(Tr._(this.LangRespect));
	}
}
