using Artemis;
using Artemis.Attributes;
using Artemis.Interface;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using UnityEngine;

namespace TalGameCommon.Game.Data
{
    /// <summary>
    /// The "Character" entity of a WorldRuntime. Its arguments are the radius (float), the position
    /// on the ground plane in game units (Vector2) and the colour (Color).
    /// </summary>
    [ArtemisEntityTemplate("Character")]
    public class CharacterTemplate : IEntityTemplate
    {
        public Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args)
        {
            var position = (Vector2)args[1];
            entity.AddComponent(new ACCharacter
            {
                Radius = (float)args[0],
                Position = new Vec2(position.x, position.y),
                Color = InGameUnits.UnityToInGame((Color)args[2])
            });
            return entity;
        }
    }
}
