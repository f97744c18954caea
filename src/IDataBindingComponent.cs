using UnityEngine;

/// <summary>
///     Basic interface for data binding components.
/// </summary>
public interface IDataBindingComponent
{
    /// <summary>
    ///     Is the component currently bound and working?
    /// </summary>
    bool IsBound { get; }

    /// <summary>
    ///     Start binding.
    /// </summary>
    void Bind();

    /// <summary>
    ///     Stop binding.
    /// </summary>
    void Unbind();
}
