/*
 * Shows a popup menu of clickable entries at a screen position. Clear removes old entries, Add
 * instantiates a copy of the ContextMenuItem template for each entry, and ShowAt activates the
 * menu, positions it and plays a sound.
 */
using System;
using UnityEngine;

public class UnityUIContextMenu : UKUnitySingletonManuallyCreated<UnityUIContextMenu>
{
    public CanvasGroup ContextArea;
    public UnityUIContextMenuItem ContextMenuItem;
    public String SoundName;
    UnityEngine.UI.CanvasScaler canvasScaler;
	
    void Awake()
    {
        canvasScaler = GetComponentInParent<UnityEngine.UI.CanvasScaler>();
    }
	
    public void ShowAt(Vector2 position)
    {
        gameObject.SetActive(true);
        // Converts screen pixels to canvas units and measures y from the top of the screen: with
        // scale 2, height 1080 and a click at (400, 1000), the position is (200, -40).
        GetComponent<RectTransform>().anchoredPosition = new Vector3(position.x / canvasScaler.scaleFactor, (position.y - Screen.height) / canvasScaler.scaleFactor);
        ContextArea.blocksRaycasts = true;
        UKMessenger.Broadcast<string>("audio.play_sound", SoundName);
    }
	
    public void Hide()
    {
        gameObject.SetActive(false);
        ContextArea.blocksRaycasts = false;
    }
	
    public void Clear()
    {
        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }
	
    public void Add(string name, UnityEngine.Events.UnityAction action)
    {
        UnityUIContextMenuItem item = Instantiate(ContextMenuItem);
        item.SetText(name);
        item.MenuButton.onClick.AddListener(action);
        // Listeners run in the order they were added, so the entry's own action runs before the
        // menu hides.
        item.MenuButton.onClick.AddListener(
            delegate
            {
                Hide();
            });
        item.transform.SetParent(transform);
    }
}
