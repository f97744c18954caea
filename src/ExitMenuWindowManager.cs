/*
 * Opens and closes the exit menu window, either directly or in response to the "cmd.exit_menu"
 * message, and tracks the open window in one field. A close event clears that field only when it
 * comes from a window holding UnityUIExitMenuSettings.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using static TalGameCommon.Utils.Tr;

public class ExitMenuWindowManager : UKUnitySingletonManuallyCreated<ExitMenuWindowManager>
{
    public string LangExitMenu;
    public string LangHelp;

    UnityUIWindow exitMenuWindow;

	void Start () 
	{
        UKMessenger.AddListener("cmd.exit_menu", this.gameObject, () =>
        {
            ToggleExitMenu();
        });
	}

    public bool IsExitMenuOpen
    {
        get
        {
            // Unity's null comparison also treats a destroyed window as closed.
            return exitMenuWindow != null && exitMenuWindow.gameObject != null;
        }
    }

    public void ToggleExitMenu()
    {
        if (IsExitMenuOpen)
        {
            CloseExitMenu();
        }
        else
        {
            OpenExitMenu();
        }
    }

    void Window_EvClose(UnityUIWindow window)
    {
        if (window.GetComponent<UnityUIExitMenuSettings>() == null) return;

        exitMenuWindow = null;
    }

    /// <summary>
    /// When no menu is open, the null access throws and the empty catch swallows it. The finally
    /// block always clears the field, so this is harmless to call at any time.
    /// </summary>
    public void CloseExitMenu()
    {
        try
        {
            exitMenuWindow.EvClose -= Window_EvClose;

            exitMenuWindow.Close();
        }
        catch { }
        finally
        {
            exitMenuWindow = null;
        }
    }

    /// <summary>
    /// The window is created without content. The template instance is then added as a tab, and the
    /// properties are applied afterwards.
    /// </summary>
    public void OpenExitMenu()
    {
        CloseExitMenu();

        var properties = UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName("ExitMenuSettings");
        var templatesInstance = Instantiate<GameObject>(properties);
        var props = templatesInstance.GetComponent<UnityUIProperties>();


        var window = UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance.CreateWindow(
            props, _(LangExitMenu), null, null, "WindowDefault", 
            null,
            "exit_menu"
            );

        window.Tabs.AddTab("tab_exit_menu", _(LangExitMenu), templatesInstance, true);

        window.SetProperties(props);

        exitMenuWindow = window;
        window.EvClose += Window_EvClose;

        window.SetTitle(_(LangExitMenu));
    }
}
