using System.Collections.Generic;

/// <summary>
/// Maps entityId to entity name
/// </summary>
public class DataServiceEntityName : UKUnitySingletonManuallyCreated<DataServiceEntityName>
{
    /// <summary>
    /// Entries are never removed here, so names of entities that have left remain available.
    /// </summary>
    Dictionary<int, string> entityIdNameCache = new Dictionary<int, string>();

    /// <summary>
    /// A system attempting to set this should call this method.
    /// We maintain this list as opposed to simply calling to <c>Entity.Name</c> 
    /// on <c>GameInstance.Instance.Player</c> and <c>GameInstance.Instance.World</c>
    /// because remote entities come and go while remaining in the entityIdNameCache.
    /// </summary>
    /// <param name="entityId">The entityId part of the key.</param>
    /// <param name="name">The name to set for the entityId key.</param>
    public static void SetName(int entityId, string name)
    {
        // Calls made while no instance exists are ignored.
        if (UKUnitySingletonManuallyCreated<DataServiceEntityName>.Instance != null)
        {
            // The indexer overwrites an existing name for the same id instead of throwing.
            UKUnitySingletonManuallyCreated<DataServiceEntityName>.Instance.entityIdNameCache[entityId] = name;
        }
    }

    /// <summary>
    /// Determines if the entityId exists in the cache.
    /// </summary>
    /// <param name="entityId">The entityId to check if it exists as a key.</param>
    public static bool HasName(int entityId)
    {
        // False whenever no instance exists.
        return UKUnitySingletonManuallyCreated<DataServiceEntityName>.Instance != null && UKUnitySingletonManuallyCreated<DataServiceEntityName>.Instance.entityIdNameCache.ContainsKey(entityId);
    }

    /// <summary>
    /// Gets the name if in cache, otherwise returns a string version of the entityId.
    /// </summary>
    /// <param name="entityId">The entityId part of the key to get the name of.</param>
    /// <returns>The value for the entityId key.</returns>
    public static string GetName(int entityId)
    {
        string result;

        if (
            UKUnitySingletonManuallyCreated<DataServiceEntityName>.Instance != null 
            && UKUnitySingletonManuallyCreated<DataServiceEntityName>.Instance.entityIdNameCache.TryGetValue(entityId, out result)
            )
        {
            return result;
        }
        else
        {
            // Fallback is the id in angle brackets, e.g. 42 gives "<42>". This also applies when
            // no instance exists.
            return "<" + entityId.ToString() + ">";
        }
    }
} // DataServiceEntityName
