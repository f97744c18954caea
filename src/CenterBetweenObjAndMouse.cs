/*
 * Places a focus point midway between a tracked object and the spot under the mouse on the
 * horizontal plane at the object's height, and moves a cursor object to that spot. The lock flag
 * comes from InputManager at Start and on "input.loaded", and "camfocus.set" can override it. When
 * locked, the focus sits on the object.
 */
using UnityEngine;

public class CenterBetweenObjAndMouse : MonoBehaviour
{
    public GameObject obj;
    public GameObject cursor;
    public Camera cam;

    public float maxFocusDistanceFromObj;

    public bool LockOntoPlayer;

    Transform cachedTransform;
    Transform cachedObjTransform;
    Transform cachedCursorTransform;

    void Awake()
    {
        cachedTransform = transform;
        cachedObjTransform = obj.transform;
        cachedCursorTransform = cursor.transform;
    }

    void Start()
    {
        UKMessenger.AddListener("input.loaded", gameObject, () =>
        {
            if (InputManager.Instance != null)
            {
                LockOntoPlayer = InputManager.Instance.Config.CameraLock;
            }
        });

        UKMessenger.AddListener<bool>("camfocus.set", gameObject, value =>
        {
            LockOntoPlayer = value;
        });

        if (InputManager.Instance != null)
        {
            LockOntoPlayer = InputManager.Instance.Config.CameraLock;
        }
    }

    void LateUpdate()
    {
        Vector3 objPosition = cachedObjTransform.position;

        // Nothing moves while in-game look is disabled; with no InputMode instance the update
        // always runs.
        if (InputMode.Instance == null || (InputMode.Instance != null && InputMode.Instance.IsInGameLookEnabled))
        {
            Vector3 mousePosition = Input.mousePosition;
            {
                // The mouse position is clamped to the screen, so a pointer outside the window
                // still gives a ray through the screen edge.
                mousePosition.x = mousePosition.x < 0 ? 0 : mousePosition.x > Screen.width ? Screen.width : mousePosition.x;
                mousePosition.y = mousePosition.y < 0 ? 0 : mousePosition.y > Screen.height ? Screen.height : mousePosition.y;
            }
            Ray mouseToGround = cam.ScreenPointToRay(new Vector3(mousePosition.x, mousePosition.y, 0));
            Plane xzPlane = new Plane(Vector3.up, objPosition);

            float distToGround;
            // If the ray misses the plane, for example when parallel to it, neither focus nor
            // cursor moves this frame.
            if (xzPlane.Raycast(mouseToGround, out distToGround))
            {
                Vector3 projectedMousePosition = mouseToGround.origin + mouseToGround.direction * distToGround;
                projectedMousePosition.y = objPosition.y;

                Vector3 targetPosition = objPosition * 0.5f + projectedMousePosition * 0.5f;
                // Object at the origin and mouse point at (10,0,0) give a midpoint of (5,0,0).
                // With maxFocusDistanceFromObj 3, that midpoint is pulled back to (3,0,0).
                if (Vector3.Distance(targetPosition, objPosition) > maxFocusDistanceFromObj)
                {
                    targetPosition = objPosition + (targetPosition - objPosition).normalized * maxFocusDistanceFromObj;
                }

                cachedTransform.position = LockOntoPlayer ? objPosition : targetPosition;

                if (cursor != null)
                {
                    cachedCursorTransform.position = projectedMousePosition;
                }
            }
        }
    }
}
