// Stand-in for GoKit's GoTweenConfig and tween properties (global namespace): the properties the
// client tweens, each computing its value from the tween's progress t (0 to 1, linear).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GoTweenConfig
{
    internal readonly List<GoTweenProperty> Properties = new List<GoTweenProperty>();

    /// <summary>
    /// Shakes the target transform's local position by up to <paramref name="shakeMagnitude"/> on
    /// each axis, fading out toward the end; the position is back where it was when the tween ends.
    /// </summary>
    public GoTweenConfig shake(Vector3 shakeMagnitude)
    {
        Properties.Add(new ShakeTweenProperty(shakeMagnitude));
        return this;
    }

    /// <summary>
    /// Moves the target transform's local position to <paramref name="endValue"/>, or by it when
    /// <paramref name="isRelative"/>.
    /// </summary>
    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
    {
        Properties.Add(new LocalPositionTweenProperty(endValue, isRelative));
        return this;
    }

    /// <summary>
    /// Blends the target's Color property or field named <paramref name="propertyName"/> to
    /// <paramref name="endValue"/>.
    /// </summary>
    public GoTweenConfig colorProp(string propertyName, Color endValue)
    {
        Properties.Add(new ColorTweenProperty(propertyName, endValue));
        return this;
    }
}

abstract class GoTweenProperty
{
    /// <summary>
    /// Takes the start value from the target.
    /// </summary>
    public abstract void Prepare(object target);

    public abstract void Tick(object target, float t);
}

class ShakeTweenProperty : GoTweenProperty
{
    readonly Vector3 magnitude;
    Vector3 origin;

    public ShakeTweenProperty(Vector3 magnitude)
    {
        this.magnitude = magnitude;
    }

    public override void Prepare(object target)
    {
        origin = ((Transform)target).localPosition;
    }

    public override void Tick(object target, float t)
    {
        var strength = 1f - t;
        var offset = new Vector3(
            UnityEngine.Random.Range(-1f, 1f) * magnitude.x,
            UnityEngine.Random.Range(-1f, 1f) * magnitude.y,
            UnityEngine.Random.Range(-1f, 1f) * magnitude.z);
        ((Transform)target).localPosition = origin + offset * strength;
    }
}

class LocalPositionTweenProperty : GoTweenProperty
{
    readonly Vector3 endValue;
    readonly bool isRelative;
    Vector3 start;

    public LocalPositionTweenProperty(Vector3 endValue, bool isRelative)
    {
        this.endValue = endValue;
        this.isRelative = isRelative;
    }

    public override void Prepare(object target)
    {
        start = ((Transform)target).localPosition;
    }

    public override void Tick(object target, float t)
    {
        var end = isRelative ? start + endValue : endValue;
        ((Transform)target).localPosition = Vector3.Lerp(start, end, t);
    }
}

class ColorTweenProperty : GoTweenProperty
{
    readonly string propertyName;
    readonly Color endValue;
    Color start;

    public ColorTweenProperty(string propertyName, Color endValue)
    {
        this.propertyName = propertyName;
        this.endValue = endValue;
    }

    public override void Prepare(object target)
    {
        start = (Color)Get(target);
    }

    public override void Tick(object target, float t)
    {
        Set(target, Color.Lerp(start, endValue, t));
    }

    object Get(object target)
    {
        var property = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
        if (property != null)
        {
            return property.GetValue(target, null);
        }
        var field = target.GetType().GetField(propertyName, BindingFlags.Public | BindingFlags.Instance);
        if (field != null)
        {
            return field.GetValue(target);
        }
        throw new ArgumentException(string.Format("{0} has no property {1}", target.GetType().Name, propertyName));
    }

    void Set(object target, Color value)
    {
        var property = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
        if (property != null)
        {
            property.SetValue(target, value, null);
            return;
        }
        target.GetType().GetField(propertyName, BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);
    }
}
