/*
 * Listed component that tags a GameObject with an entity id, a kind and a radius.
 */
using UnityEngine;

public class EntityInfo : UKListedBehaviour<EntityInfo>
{
    public enum EntityType
    {
        Body,

        Static,

        // like bullets, missiles
        Projectile,
    }

    public int EntityId;

    public EntityType Type;

    public float Radius;
}
