using log4net;
using UnityEngine;

/// <summary>
/// Resolves a component's dependency on a component of its surroundings, e.g. a table row on the
/// table that holds it, or a table on the screen it is shown on: the first component of the type
/// on the component's own GameObject or, going up, on its active parents.
///
/// An already filled field is kept, so a value set in the scene wins; callers that want it
/// resolved anew set it to null first.
/// </summary>
public static class UKDIResolve
{
    private static readonly ILog log = LogManager.GetLogger(typeof(UKDIResolve));

    /// <summary>
    /// Fills field when it is empty and such a component exists; true when field is filled.
    /// </summary>
    public static bool TryToFill<T>(Component self, ref T field) where T : Component
    {
        if (field == null)
        {
            field = self.GetComponentInParent<T>();
        }
        return field != null;
    }

    /// <summary>
    /// As TryToFill, for a dependency the component cannot do without: a missing one is logged
    /// as an error.
    /// </summary>
    public static void Fill<T>(Component self, ref T field) where T : Component
    {
        if (!TryToFill(self, ref field))
        {
            log.ErrorFormat("{0} on {1} needs a {2} on its GameObject or a parent", self.GetType().Name, self.name, typeof(T).Name);
        }
    }
}
