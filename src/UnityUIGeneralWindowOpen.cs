/*
 * Opens or toggles the general window identified by Id through the window manager, translating
 * LangTitle and LangHelp with Tr._ on every open; Open never reopens a window that is already
 * open, while Toggle closes it.
 */
using TalGameCommon.Utils;
using UnityEngine;

public class UnityUIGeneralWindowOpen : MonoBehaviour {

    public string Id;
    public string LangTitle;
    public string LangHelp;
    public string Template;
    public void Open()
    {
        if (GeneralWindowManager.Instance.IsOpen(Id))
        {
            return;
        }

        GeneralWindowManager.Instance.Open(Id, Tr._(LangTitle), Tr._(LangHelp), Template);
    }

    public void Toggle()
    {
        if (GeneralWindowManager.Instance.IsOpen(Id))
        {
            GeneralWindowManager.Instance.Close(Id);
            return;
        }
    
        GeneralWindowManager.Instance.Open(Id, Tr._(LangTitle), Tr._(LangHelp), Template);
    }
}
