/// <summary>
/// Contract with a single Release method for objects kept in a pool.
/// </summary>
public interface IPoolable
{
    void Release();
}
