using UnityEngine;

/// <summary>
/// MonoBehaviour that caches its own transform, for components that move every frame and would
/// otherwise fetch the transform on each access.
/// </summary>
public abstract class UKMonoBehaviour : MonoBehaviour
{
    private Transform cachedTransform;
    private RectTransform cachedRectTransform;

    /// <summary>
    /// The transform of this component's object, fetched once.
    /// </summary>
    public Transform CachedTransform
    {
        get
        {
            if (ReferenceEquals(cachedTransform, null))
            {
                cachedTransform = transform;
            }
            return cachedTransform;
        }
    }

    /// <summary>
    /// The RectTransform of this component's object, fetched once; null on objects without one.
    /// </summary>
    public RectTransform CachedRectTransform
    {
        get
        {
            if (cachedRectTransform == null)
            {
                cachedRectTransform = GetComponent<RectTransform>();
            }
            return cachedRectTransform;
        }
    }
}
