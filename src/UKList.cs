using System.Collections.Generic;

/// <summary>
/// List used for buffers that are cleared and refilled often (mesh building, sample histories).
/// Adds removal of a run of entries by index to List&lt;T&gt;.
/// </summary>
public class UKList<T> : List<T>
{
    public UKList()
    {
    }

    public UKList(int capacity) : base(capacity)
    {
    }

    public UKList(IEnumerable<T> collection) : base(collection)
    {
    }

    /// <summary>
    /// Removes count entries starting at index, e.g. RemoveManyAt(0, 3) drops the first three.
    /// </summary>
    public void RemoveManyAt(int index, int count)
    {
        RemoveRange(index, count);
    }
}
