/*
 * On each press, moves this element to the end of its parent's children, so it draws above its
 * siblings.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Sortable : MonoBehaviour, IPointerDownHandler
{
    private RectTransform m_transform;

    void Start()
    {
        m_transform = GetComponent<RectTransform>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        m_transform.SetAsLastSibling();
    }
}
