/*
 * Typed atom interface whose Value is exposed as T rather than object.
 */
namespace LibPDBinding.Managed.Data
{
    public interface IAtom<T>
    {
        T Value { get; }
    }
}
