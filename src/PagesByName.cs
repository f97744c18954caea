/*
 * Shows only the child whose GameObject name equals ActivePageName and rechecks every frame, so a
 * name that matches no child hides every child.
 */
using UnityEngine;

public class PagesByName : MonoBehaviour
{
    public string ActivePageName;

    public void SetActivePage(string name)
    {
        this.ActivePageName = name;
    }

    private void Update()
    {
        foreach (Transform child in transform)
            child.gameObject.SetActive(child.gameObject.name == ActivePageName);
    }
}
