using UnityEngine;

/// <summary>
/// This script makes sure the orthographic sizes corresponds to the
/// screen size. Use this script if you have no scaling on your
/// UICanvas Scaler.
/// </summary>

public class UnityUICamera : UKMonoBehaviour
{
    private float screenWidth = 0;
    private float screenHeight = 0;

    /// <summary>
    /// Only recalculates when the screen size differs from the cached size; both caches start at 0,
    /// so the first frame always runs.
    /// </summary>
    void Update()
    {
        if (screenWidth != Screen.width
            || screenHeight != Screen.height)
        {
            // Centres the camera on half the screen so world units map one-to-one to pixels, e.g.
            // 1920x1080 gives position (960, 540) and size 540.
            CachedTransform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            GetComponent<Camera>().orthographicSize = Screen.height * 0.5f;

            screenWidth = Screen.width;
            screenHeight = Screen.height;
        }
    }
}
