/*
 * Collects lines, wire spheres and polygons added at runtime and draws them as gizmos, either on
 * every editor repaint or only while the object is selected. Callers add shapes through the Add
 * methods and must call Clear themselves, since nothing is removed otherwise and the lists keep
 * growing. Draw renders lines, then spheres, then polygons, and polygons go through
 * Polygon2DCollider.DrawPolygonHelper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GizmoDrawer : MonoBehaviour
{
    /// <summary>
    /// True draws from OnDrawGizmos every time; false draws only from OnDrawGizmosSelected, so
    /// exactly one of the two paths runs.
    /// </summary>
    public bool AlwaysDraw;

    /// <summary>
    /// NonSerialized, so the collected shapes are not saved with the scene or object.
    /// </summary>
    [NonSerialized]
    public List<Sphere> _spheres = new List<Sphere>();

    [NonSerialized]
    public List<Polygon> _polygons = new List<Polygon>();

    [NonSerialized]
    public List<Line> _lines = new List<Line>();

    public void Clear()
    {
        _spheres.Clear();
        _polygons.Clear();
        _lines.Clear();
    }

    private void OnDrawGizmos()
    {
        if (AlwaysDraw)
            Draw();
    }

    private void OnDrawGizmosSelected()
    {
        if (!AlwaysDraw)
            Draw();
    }

    private void Draw()
    {
        foreach (var s in _lines)
        {
            Gizmos.color = s.Color;
            Gizmos.DrawLine(s.From, s.To);
        }

        foreach (var s in _spheres)
        {
            Gizmos.color = s.Color;
            Gizmos.DrawWireSphere(s.Position, s.Radius);
        }

        for (var i = 0; i < _polygons.Count; i++)
        {
            var p = _polygons[i];
            Polygon2DCollider.DrawPolygonHelper(p.ParentTransform, p.StartHeight, p.Height, p.Points, p.Color, false);
        }
    }

    public void AddSphere(Vector3 pos, float radius, Color color)
    {
        _spheres.Add(new Sphere
        {
            Position = pos,
            Radius = radius,
            Color = color
        });
    }

    public void AddLine(Vector3 from, Vector3 to, Color color)
    {
        _lines.Add(new Line
        {
            From = from,
            To = to,
            Color = color
        });
    }

    /// <summary>
    /// Stores the list reference, not a copy, so later changes to the caller's list show up in the
    /// next draw.
    /// </summary>
    public void AddPolygon(Transform parentTransform, float startHeight, float height, List<Vector2> polygon, Color color)
    {
        _polygons.Add(new Polygon
        {
            ParentTransform = parentTransform,
            StartHeight = startHeight,
            Height = height,
            Points = polygon,
            Color = color
        });
    }

    [Serializable]
    public struct Line
    {
        public Vector3 From;
        public Vector3 To;
        public Color Color;
    }

    [Serializable]
    public struct Polygon
    {
        public Transform ParentTransform;
        public float StartHeight;
        public float Height;
        public List<Vector2> Points;
        public Color Color;
    }

    [Serializable]
    public struct Sphere
    {
        public Vector3 Position;
        public float Radius;
        public Color Color;
    }
}
