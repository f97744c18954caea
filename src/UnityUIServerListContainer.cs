/*
 * Builds server rows under this transform from the ListItem prefab and removes them again. Add
 * instantiates a copy and sets its label, click handler and tooltip. Clear destroys every child,
 * walking from the last index to the first.
 */
using UnityEngine;
using UnityEngine.Events;

public class UnityUIServerListContainer : MonoBehaviour
{
    public GameObject ListItem;

    public void Add(string name, UnityAction action, string title, string description)
    {
        GameObject gameObject = Object.Instantiate(ListItem);
        UnityUIServerListItem component = gameObject.GetComponent<UnityUIServerListItem>();
        gameObject.transform.SetParent(base.transform);
        component.ServerName.text = name;
        component.ServerConnect.onClick.AddListener(action);
        component.ServerTooltip.Title = title;
        component.ServerTooltip.Description = description;
    }

    public void Clear()
    {
        for (int num = base.transform.childCount - 1; num >= 0; num--)
        {
            Object.Destroy(base.transform.GetChild(num).gameObject);
        }
    }
}
