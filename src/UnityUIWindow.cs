/*
 * Drives a UI window frame: title, optional subtitle, help button, size, position and a properties
 * component holding its dimensions. Content added through OnAddContent is queued and merged in the
 * next Update, which grows the stored width, height and minimums to fit each child. Close notifies
 * EvClose subscribers, unregisters the window from the stats and window managers when they exist,
 * hands its children to UKObjectRecycler and destroys the window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using TalGameCommon.Utils;
using System.Security.Cryptography;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using PrilaRia;
using TalGame.Common;

public class UnityUIWindow : MonoBehaviour
{
    public delegate void EventOnClose(UnityUIWindow window);
    public event EventOnClose EvClose;

    public RectTransform WindowRect;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Subtitle;
    public UnityUITabContainer Tabs;
    public RectTransform Content;

    public UnityUIProperties Properties;

    public RectTransform HelpRect;

    public string LangHelpTitle;
    public string HelpTemplate;
    public string HelpWindowId;

    public int UUID;
    public string Id;

    string helpText;

    /// <summary>
    /// Child properties waiting to be merged; OnAddContent fills the queue and Update drains it.
    /// </summary>
    Queue<UnityUIProperties> dirtyChildProps = new Queue<UnityUIProperties>();

    public void Awake()
    {
        UnityUIHelper.SetText(Title, "");
        // The subtitle stays hidden until SetSubtitle receives a non-empty title.
        if (Subtitle != null) { 
            UnityUIHelper.SetText(Subtitle, "");
            Subtitle.gameObject.SetActive(false);
        }
    }

    public void SetTitle(string title)
    {
        UnityUIHelper.SetText(Title, Tr._(title));
    }

    public void SetSubtitle(string title)
    {
        if (Subtitle != null)
        {
            UnityUIHelper.SetText(Subtitle, Tr._(title));
            Subtitle.gameObject.SetActive(string.IsNullOrEmpty(title) == false);
        }
    }

    public void SetPosition(Vector2 position) 
    {
        WindowRect.anchoredPosition = position;
    }

    public void SetSize(Vector2 size) 
    {
        WindowRect.sizeDelta = new Vector2(size.x, size.y);
    }

    public void SetScale(float scale) 
    {
        WindowRect.transform.localScale = new Vector3(scale, scale, scale);
    }

    public void SetProperties(UnityUIProperties windowsProperties) {
        Properties.SetProperties(windowsProperties);

        // The rect takes the merged size, and then the window manager is asked to move the window
        // to a free spot.
        WindowRect.sizeDelta = new Vector2(Properties.Width, Properties.Height);

        UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance.TryToMoveWindowToFreeSpot(this, windowsProperties, 20);
    }

    public void Close() 
    {
        // Subscribers run before the window is unregistered or destroyed, so they can still read
        // its state.
        if (EvClose != null) {
            EvClose.Invoke(this);
        }

        if (UKUnitySingletonManuallyCreated<StatsWindowManager>.Instance != null)
            UKUnitySingletonManuallyCreated<StatsWindowManager>.Instance.CloseLocalCharacterStats(this);

        if (UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance != null)
            UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance.UnregisterWindow(this);

        if (gameObject != null) {
            UKObjectRecycler.DespositAllChilds(gameObject);
            GameObject.Destroy(gameObject);
        }
    }

    public void ShowHelp() 
    {
        // An open help window is closed first, so it opens again with the current text.
        if (UKUnitySingletonManuallyCreated<GeneralWindowManager>.Instance.IsOpen(HelpWindowId)) {
            UKUnitySingletonManuallyCreated<GeneralWindowManager>.Instance.Close(HelpWindowId);
        }

        UnityUIWindow window = UKUnitySingletonManuallyCreated<GeneralWindowManager>.Instance.Open(HelpWindowId, Tr._(LangHelpTitle), null, HelpTemplate);
        GameObject continentGo = window.gameObject;

        // Expects the help template to contain a descendant named TextHelp that has a
        // TextMeshProUGUI.
        TextMeshProUGUI text = continentGo.FindChildByNameDeep("TextHelp").GetComponent<TextMeshProUGUI>();
        text.text = helpText;
    }

    public void SetHelp(string help) {
        helpText = help;
        // The help button is hidden while no help text is set.
        HelpRect.gameObject.SetActive(string.IsNullOrEmpty(help) == false);
    }

    public void OnAddContent(GameObject tab) 
    {
        // Only the first UnityUIProperties found in the tab is queued; a tab without one adds
        // nothing.
        UnityUIProperties props = tab.GetComponentInChildren<UnityUIProperties>();

        if (props != null) {
            dirtyChildProps.Enqueue(props);
        }
    }

    void Update() {
        if (dirtyChildProps.Count > 0) {
            while (dirtyChildProps.Count > 0) {
                UnityUIProperties child = dirtyChildProps.Dequeue();

                if (Properties != null && child != null && WindowRect != null) {
                    // Each dimension only grows: a 400x300 window with a 500x200 child becomes
                    // 500x300.
                    Properties.Width = Mathf.Max(Properties.Width, child.Width);
                    Properties.Height = Mathf.Max(Properties.Height, child.Height);
                    Properties.MinWidth = Mathf.Max(Properties.MinWidth, child.MinWidth);
                    Properties.MinHeight = Mathf.Max(Properties.MinHeight, child.MinHeight);
                }
            }

            // Uses the larger of the stored and current size, so a rect that is already larger
            // than the properties keeps its size.
            WindowRect.sizeDelta = new Vector2(Mathf.Max(Properties.Width, WindowRect.sizeDelta.x), Mathf.Max(Properties.Height, WindowRect.sizeDelta.y));
        }
    }
}
