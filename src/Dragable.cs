/*
 * Moves this UI element by each drag event's pointer delta, adding it to the position of the
 * RectTransform cached in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Dragable : MonoBehaviour, IDragHandler
{
    private RectTransform m_transform;

    void Start()
    {
        m_transform = GetComponent<RectTransform>();
    }

    public void OnDrag(PointerEventData eventData)
    {
        var tr = m_transform;
        tr.position += new Vector3(eventData.delta.x, eventData.delta.y);
    }
}
