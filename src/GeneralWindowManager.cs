using System;
using System.Collections.Generic;
using System.Linq;
using PrilaRia;
using TalGameCommon.Data;
using UnityEngine;

/// <summary>
/// This offers an easy way to create a new "free" window that is not tied to a specific view.
/// It uses the Window Manager to properly get the overlapping behaviour for this window.
/// </summary>
public class GeneralWindowManager : UKUnitySingletonManuallyCreated<GeneralWindowManager>
{
    /// <summary>
    /// At most one window per id. A destroyed window compares equal to null under Unity's
    /// overloaded equality.
    /// </summary>
    private Dictionary<string, UnityUIWindow> idWindowMap = new Dictionary<string, UnityUIWindow>();

    private void Start()
    {
    }

    public bool IsOpen(string id)
    {
        // Treats an entry whose window has been destroyed as closed.
        return idWindowMap.ContainsKey(id) && idWindowMap[id] != null;
    }

    public UnityUIWindow Open(string id, string title, string help, string template)
    {
        //First close any existing instance of that name.
        Close(id);

        // Throws if the template name is unknown.
        GameObject newInner = UnityEngine.Object.Instantiate(UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName(template));
        UnityUIProperties uiProperties = newInner.GetComponent<UnityUIProperties>();
        // Windows whose template carries UnityUIProperties take their settings from it; the rest
        // use defaults.
        UnityUIWindow newWindow = uiProperties != null
            ? UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance.CreateWindow(uiProperties, title, null, help, "WindowDefault", newInner, id)
            : UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance.CreateWindow(title, null, help, "WindowDefault", newInner, id);

        newWindow.EvClose += window_EvClose;
        idWindowMap[id] = newWindow;

        return newWindow;
    }

    /// <summary>
    /// Removes every id that maps to the closed window. ToList copies the entries so removing
    /// during the loop is allowed.
    /// </summary>
    private void window_EvClose(UnityUIWindow window)
    {
        foreach (var kvp in idWindowMap.ToList())
        {
            if (kvp.Value == window)
            {
                idWindowMap.Remove(kvp.Key);
            }
        }
    }

    /// <summary>
    /// Does nothing when the id is unknown; an entry whose window is already destroyed is removed
    /// without calling Close.
    /// </summary>
    public void Close(string id)
    {
        UnityUIWindow oldWindow = null;
        if (idWindowMap.TryGetValue(id, out oldWindow))
        {
            if (oldWindow != null)
            {
                // unsubscribe, otherwise it is triggered as a window close and removes from the dictionary
                oldWindow.EvClose -= window_EvClose;
                oldWindow.Close();
            }
            idWindowMap.Remove(id);
        }
    }
}
