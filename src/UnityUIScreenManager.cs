using PrilaRia;

using UnityEngine;

/// <summary>
/// Class that handles the out of game screens. This class is used to
/// manage transitions between different screens.
/// </summary>
public class UnityUIScreenManager : UKUnitySingletonManuallyCreated<UnityUIScreenManager>
{
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(UnityUIScreenManager));

    private UnityUIScreen currentActiveScreen; 

    /// <summary>
    /// Hides the currently active screen.
    /// </summary>
    public void HideActiveScreen()
    {
        if (this.currentActiveScreen != null)
        {
            this.currentActiveScreen.Hide();
        }
        
        // Cleared even when nothing was active.
        this.currentActiveScreen = null;
    }

	/// <summary>
	/// Call this method if you want to display another screen. The currently
	/// active screen is hidden.
	/// </summary>
	/// <param name="screen">Screen to show</param>
    public void ShowScreen(UnityUIScreen screen)
    {
        // Showing the screen that is already active and visible does nothing, which avoids a
        // redundant Hide and Show with their sounds and tracking.
        if (this.currentActiveScreen == screen && screen.IsVisible)
        {
            return;
        }

        if (this.currentActiveScreen != null)
        {
            this.currentActiveScreen.Hide();
        }

        if (log.IsInfoEnabled)
        {
            // A null screen throws here, after the previous screen has already been hidden.
            log.InfoFormat("show screen {0}", screen.gameObject.name);
        }

        this.currentActiveScreen = screen;
        this.currentActiveScreen.Show();
    }
}
