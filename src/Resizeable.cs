/*
 * Lets a UI window be moved by a strip along its top and resized from its right and bottom edges.
 * OnPointerDown caches the parent, scaler and own RectTransform, decides from where the press
 * landed whether to drag or resize, and records the start position, size and top-left inset.
 * OnDrag reuses that state on every drag event, so it relies on the event system sending the press
 * first. Moves snap to a grid of MoveGrid screen pixels, and resizes snap to ResizeGridX and
 * ResizeGridY.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Resizeable : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    public float TitleHeight    = 40;
    public float Border         = 24;
    public float Margin         = 8;
    public float MoveGrid       = 1;
    public float ResizeGridX    = 16;
    public float ResizeGridY    = 16;
    public bool Dragable        = true;

    public UnityUIProperties Properties;
    public RectTransform DragContainer;

    private CanvasScaler canvasScaler;

    private bool isDrag;
    private bool isResizeRight;
    private bool isResizeBottom;
    private Vector3 dragOffset;
    private Vector3 dragPos;
    private RectTransform parentRt;
    private Vector2 sizeStart;
    private Vector2 eventStartPos;
    private RectTransform rt;
    private Vector2 startLeftTop;

    void Setup()
    {
        parentRt = transform.parent.GetComponent<RectTransform>();
        canvasScaler = GetComponentInParent<CanvasScaler>();
        rt = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Calculate position that is relative to a corder of the target RectTransform.
    /// </summary>
    /// <param name="cornerIdx">Corner index. Clockwise starting at top left being 0.</param>
    /// <returns></returns>
    Vector2 GetAbsolutePosInLocalSpaceToCorner(RectTransform rectT, Vector2 pos, Camera cam, int cornerIdx = 0)
    {
        var rectCorners = new Vector3[4];
        var localPosition = default(Vector2);
        // Unity's local corners run clockwise from bottom-left, so index 1 is top-left; the result
        // is the pointer's offset from that corner in this window's local space.
        rt.GetLocalCorners(rectCorners);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectT, pos, cam, out localPosition);
        return localPosition - rectCorners[cornerIdx].SwizzleXY();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Setup();

        // check if pointer down is inside the menu
        Vector2 localDragOffset = GetAbsolutePosInLocalSpaceToCorner(rt, eventData.position, eventData.pressEventCamera, 1);

        // With the top-left corner as origin, -localDragOffset.y is the distance below the top
        // edge; e.g. a 300x200 window with Border 24 and TitleHeight 40 drags within 24 of the top
        // and resizes its bottom beyond 160.
        isDrag = -localDragOffset.y < Border;
        isResizeBottom = -localDragOffset.y > rt.sizeDelta.y - TitleHeight;
        isResizeRight = (localDragOffset.x > rt.sizeDelta.x - Border);

        // setup drag
        Vector2 mouse;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRt, eventData.position, eventData.pressEventCamera, out mouse);
        // Offset from the pointer's world point to the window position, so a drag keeps the
        // grabbed point under the pointer instead of jumping the pivot to it.
        dragOffset = transform.position - parentRt.TransformPoint(mouse);
        dragPos = transform.position;

        // setup resize
        sizeStart = rt.sizeDelta;
        eventStartPos = eventData.position;
        // This inset stays fixed during the resize, so only the right or bottom edge moves.
        startLeftTop = CalcLeftTop(rt);
    }

    /// <summary>
    /// Calculate LeftTop coordinate expressed in RectTransform space.
    /// CanvasScaler referenceResolution should be same as parentRt.rect (CanvasScaler calls SetSize using referenceResolution).
    /// Use this to change reference scale in code.
    /// </summary>
    /// <param name="rt"></param>
    /// <returns></returns>
    public static Vector2 CalcLeftTop(RectTransform rt)
    {
        var position = rt.anchoredPosition;
        var pivot = rt.pivot;
        var size = rt.sizeDelta;
        // x is the left edge after pivot adjustment; y is the top edge negated so it grows
        // downward. E.g. anchoredPosition (100,-50), pivot (0.5,0.5), size (200,100) gives (0,0).
        return new Vector2(position.x - pivot.x*size.x, -(position.y + (1f - pivot.y)*size.y));
    }

    public static Rect CalcLeftTopArea(RectTransform rt)
    {
        return new Rect(CalcLeftTop(rt), rt.sizeDelta);
    }

    float Snap(float v, float d)
    {
        // Floors v to a multiple of d, e.g. Snap(37, 16) is 32 and Snap(-5, 16) is -16; d must be
        // non-zero.
        return Mathf.FloorToInt(v/d)*d;
    }

    public void OnDrag(PointerEventData eventData)
    {
        var mouse = new Vector2(eventData.position.x, eventData.position.y);

        var localDragOffset = GetAbsolutePosInLocalSpaceToCorner(rt, eventData.position, eventData.pressEventCamera);

        // calc grid size in parentRt space
        var parentMouse = GetAbsolutePosInLocalSpaceToCorner(parentRt, mouse, eventData.pressEventCamera);
        Vector2 parentOrigin;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRt, mouse, eventData.pressEventCamera, out parentMouse);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRt, new Vector2(0, 0), eventData.pressEventCamera, out parentOrigin);
        Vector2 parentGridOrigin;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRt, new Vector2(MoveGrid, MoveGrid), eventData.pressEventCamera, out parentGridOrigin);

        Vector3 origin = parentRt.TransformPoint(parentOrigin);
        // World-space length of MoveGrid screen pixels along each axis, used as the snap step when
        // dragging.
        Vector3 gridSize = parentRt.TransformPoint(parentGridOrigin) - origin;

        dragPos = parentRt.TransformPoint(parentMouse) + dragOffset;

        if (isDrag && Dragable)
        {
            // drag
            transform.position = new Vector3(Snap(dragPos.x, gridSize.x), Snap(dragPos.y, gridSize.y), dragPos.z);
        }

        if (!isDrag && (isResizeRight || isResizeBottom))
        {
            // resize
            Vector2 mouseDiff = eventData.position - eventStartPos;
            // Without a CanvasScaler the scale is 1. With one, a 1920 wide screen and a 1280
            // reference width give a scale of 1280/1920.
            var scaleX = (canvasScaler != null) ? canvasScaler.referenceResolution.x/Screen.width : 1;
            var scaleY = (canvasScaler != null) ? canvasScaler.referenceResolution.y/Screen.height : 1;

            // Example: sizeStart.x 300 and a 90 pixel move right at scale 2/3 give 360, snapped
            // with ResizeGridX 16 to 352; screen y grows upward, so a downward move adds height.
            Vector2 size = new Vector2(
                Snap(isResizeRight ? sizeStart.x + mouseDiff.x*scaleX : sizeStart.x, ResizeGridX), 
                Snap(isResizeBottom ? sizeStart.y - mouseDiff.y*scaleY : sizeStart.y, ResizeGridY));

            if (Properties != null)
            {
                // The minimum is applied after snapping, so the size may not be a grid multiple
                // when a minimum is larger.
                size = new Vector2(Mathf.Max(size.x, Properties.MinWidth), Mathf.Max(size.y, Properties.MinHeight));
            }

            if (isResizeRight)
            {
                rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, startLeftTop.x, size.x);
            }

            if (isResizeBottom)
            {
                rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, startLeftTop.y, size.y);
            }
        }
    }
}
