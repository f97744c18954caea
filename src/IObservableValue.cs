using UnityEngine;

/// <summary>
/// Base interface for observable values.
/// </summary>
public interface IObservableValue
{
    /// <summary>
    /// Current observed value.
    /// </summary>
    object Value { get; }

    /// <summary>
    /// Has this value changed? 
    /// </summary>
    bool HasChanged { get; }
}
