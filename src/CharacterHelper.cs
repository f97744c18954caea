/*
 * Resolves an entity id for a GameObject. The nearest EntityInfo on it or a parent wins, otherwise
 * the main controlled entity of a parent LocalControlledManager is used. It returns 0 for null or
 * when neither exists.
 */
using UnityEngine;

public static class CharacterHelper
{
    public static int GetEntityId(GameObject go)
    {
        if (go == null)
        {
            return 0;
        }

        EntityInfo entityInfo = go.GetComponentInParent<EntityInfo>();

        if (entityInfo != null)
        {
            return entityInfo.EntityId;
        }
        else
        {
            LocalControlledManager lcm = go.GetComponentInParent<LocalControlledManager>();
            if (lcm)
            {
                return lcm.GetMainControlledEntityId();
            }
        }

        return 0;
    }

}
