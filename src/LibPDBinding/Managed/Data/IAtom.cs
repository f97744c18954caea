/*
 * Atom interface that exposes its value as a plain object.
 */
namespace LibPDBinding.Managed.Data
{
    public interface IAtom
    {
        object Value { get; }
    }
}
