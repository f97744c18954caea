using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extension methods on engine types: copies of vectors and colours with one component replaced,
/// swizzles between the 2D and 3D vectors, rectangle overlap, and building and walking an
/// object's hierarchy.
/// </summary>
public static class UKExtensions
{
    /// <summary>
    /// A copy of v with y replaced, e.g. to flatten a position onto the ground: p.SetY(0).
    /// </summary>
    public static Vector3 SetY(this Vector3 v, float y)
    {
        return new Vector3(v.x, y, v.z);
    }

    /// <summary>
    /// A copy of c with alpha replaced, e.g. Color.red.SetA(0.5f) for half transparent red.
    /// </summary>
    public static Color SetA(this Color c, float a)
    {
        return new Color(c.r, c.g, c.b, a);
    }

    /// <summary>
    /// (x, y) of v as a ground position (x, 0, y), e.g. a map rectangle's centre in world space.
    /// </summary>
    public static Vector3 SwizzleX0Y(this Vector2 v)
    {
        return new Vector3(v.x, 0f, v.y);
    }

    /// <summary>
    /// (x, y) of v, dropping z, e.g. a screen or canvas position.
    /// </summary>
    public static Vector2 SwizzleXY(this Vector3 v)
    {
        return new Vector2(v.x, v.y);
    }

    /// <summary>
    /// (x, z) of v, the ground position of a world position.
    /// </summary>
    public static Vector2 SwizzleXZ(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    /// <summary>
    /// The direct children of go, active or not, in sibling order.
    /// </summary>
    public static IEnumerable<GameObject> EnumChilds(this GameObject go)
    {
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            yield return t.GetChild(i).gameObject;
        }
    }

    /// <summary>
    /// Every descendant of go, active or not, depth first (a child, then its children, then the
    /// next child); go itself is not included.
    /// </summary>
    public static IEnumerable<GameObject> EnumChildsDeep(this GameObject go)
    {
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            GameObject child = t.GetChild(i).gameObject;
            yield return child;
            foreach (GameObject grandChild in child.EnumChildsDeep())
            {
                yield return grandChild;
            }
        }
    }

    /// <summary>
    /// The components of type T on go and on all its descendants, active or not, go's own first
    /// and then depth first like EnumChildsDeep.
    /// </summary>
    public static IEnumerable<T> EnumComponentsDeep<T>(this GameObject go)
    {
        foreach (T component in go.GetComponents<T>())
        {
            yield return component;
        }
        foreach (GameObject child in go.EnumChildsDeep())
        {
            foreach (T component in child.GetComponents<T>())
            {
                yield return component;
            }
        }
    }

    /// <summary>
    /// True when the two rectangles overlap with an area; rectangles that only touch at an edge
    /// do not intersect.
    /// </summary>
    public static bool Intersects(this Rect a, Rect b)
    {
        return a.xMin < b.xMax && b.xMin < a.xMax && a.yMin < b.yMax && b.yMin < a.yMax;
    }

    /// <summary>
    /// Puts the transform at its parent's origin: local position zero, no local rotation, local
    /// scale one. Used after parenting a new object.
    /// </summary>
    public static void ResetTransformLocal(this Transform t)
    {
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }

    /// <summary>
    /// ResetTransformLocal on the object's transform.
    /// </summary>
    public static void ResetTransformLocal(this GameObject go)
    {
        go.transform.ResetTransformLocal();
    }

    /// <summary>
    /// A new empty object named name under go, at go's origin (local transform reset).
    /// </summary>
    public static GameObject CreateChild(this GameObject go, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(go.transform, false);
        child.ResetTransformLocal();
        return child;
    }

    /// <summary>
    /// The direct child of go named name, or a new one made with CreateChild when there is none.
    /// </summary>
    public static GameObject GetOrCreateChild(this GameObject go, string name)
    {
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            if (child.name == name)
            {
                return child.gameObject;
            }
        }
        return go.CreateChild(name);
    }

    /// <summary>
    /// The first descendant of go named name, searched depth first like EnumChildsDeep and
    /// including inactive objects; null when there is none.
    /// </summary>
    public static GameObject FindChildByNameDeep(this GameObject go, string name)
    {
        foreach (GameObject child in go.EnumChildsDeep())
        {
            if (child.name == name)
            {
                return child;
            }
        }
        return null;
    }

    /// <summary>
    /// The first descendant of go whose name contains text, e.g. "Pelvis" finds "HumanPelvis";
    /// searched like FindChildByNameDeep, null when there is none.
    /// </summary>
    public static GameObject FindChildBySubstringInName(this GameObject go, string text)
    {
        foreach (GameObject child in go.EnumChildsDeep())
        {
            if (child.name.Contains(text))
            {
                return child;
            }
        }
        return null;
    }

    /// <summary>
    /// Puts go and all its descendants on layer.
    /// </summary>
    public static void SetLayerRecursively(this GameObject go, int layer)
    {
        go.layer = layer;
        foreach (GameObject child in go.EnumChildsDeep())
        {
            child.layer = layer;
        }
    }

    /// <summary>
    /// The nearest ancestor of go named name, starting with go's parent; null when there is none.
    /// </summary>
    public static GameObject FindParentByName(this GameObject go, string name)
    {
        for (Transform t = go.transform.parent; t != null; t = t.parent)
        {
            if (t.name == name)
            {
                return t.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// The names of go and its ancestors from the root down, joined by '/', e.g. "Canvas/Inventory/Slot3",
    /// to tell where an object sits in the scene.
    /// </summary>
    public static string PrintPathToRoot(this GameObject go)
    {
        var names = new List<string>();
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            names.Add(t.name);
        }
        names.Reverse();
        return string.Join("/", names.ToArray());
    }

    /// <summary>
    /// The component T on go, added first when go has none.
    /// </summary>
    public static T EnsureComponent<T>(this GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component == null)
        {
            component = go.AddComponent<T>();
        }
        return component;
    }

    /// <summary>
    /// The items in brackets, separated by commas, e.g. "[head, torso]" (or "null"), for logs and
    /// keys made of a list's contents.
    /// </summary>
    public static string ContentToString<T>(this IEnumerable<T> items)
    {
        if (items == null)
        {
            return "null";
        }
        var texts = new List<string>();
        foreach (var item in items)
        {
            texts.Add(item == null ? "null" : item.ToString());
        }
        return "[" + string.Join(", ", texts.ToArray()) + "]";
    }

    /// <summary>
    /// Sets the sprite's colour unless it is already within epsilon of it (compared as RGBA
    /// vectors), like UnityUIHelper.SetColor.
    /// </summary>
    public static void SetColor(this SpriteRenderer sprite, Color color, float epsilon = 0.1f)
    {
        if (sprite == null)
        {
            return;
        }
        Vector4 a = sprite.color;
        Vector4 b = color;
        if (Vector4.Distance(a, b) > epsilon)
        {
            sprite.color = color;
        }
    }

    /// <summary>
    /// Calls action for each element in order, e.g. to add each triangle of a list to a mesh.
    /// </summary>
    public static void Foreach<T>(this IEnumerable<T> items, System.Action<T> action)
    {
        foreach (T item in items)
        {
            action(item);
        }
    }

    /// <summary>
    /// The name of the terrain's splat texture that weighs most at worldPos (the splat map cell
    /// under it, clamped to the terrain), each layer's weight first passed through
    /// weight(texture, splatWeight); null for a terrain without splat layers.
    /// </summary>
    public static string GetTerrainMainTextureAt(this Terrain terrain, Vector3 worldPos, System.Func<Texture2D, float, float> weight)
    {
        TerrainData data = terrain.terrainData;
        SplatPrototype[] layers = data.splatPrototypes;
        Vector3 local = worldPos - terrain.transform.position;
        int x = Mathf.Clamp((int)(local.x / data.size.x * data.alphamapWidth), 0, data.alphamapWidth - 1);
        int y = Mathf.Clamp((int)(local.z / data.size.z * data.alphamapHeight), 0, data.alphamapHeight - 1);
        float[,,] weights = data.GetAlphamaps(x, y, 1, 1);
        string best = null;
        float bestWeight = float.MinValue;
        for (int i = 0; i < layers.Length; i++)
        {
            float w = weight(layers[i].texture, weights[0, 0, i]);
            if (w > bestWeight)
            {
                bestWeight = w;
                best = layers[i].texture != null ? layers[i].texture.name : null;
            }
        }
        return best;
    }
}
