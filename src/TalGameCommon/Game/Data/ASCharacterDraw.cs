using Artemis;
using Artemis.Attributes;
using Artemis.Manager;
using Artemis.System;
using TalGameCommon.Data;
using UnityEngine;

namespace TalGameCommon.Game.Data
{
    /// <summary>
    /// Draws each character of a WorldRuntime as a gizmo sphere of its radius and colour, on the
    /// ground plane.
    /// </summary>
    [ArtemisEntitySystem(GameLoopType = GameLoopType.Draw, Layer = 0)]
    public class ASCharacterDraw : EntityProcessingSystem
    {
        public ASCharacterDraw() : base(Aspect.All(typeof(ACCharacter)))
        {
        }

        public override void Process(Entity entity)
        {
            var character = entity.GetComponent<ACCharacter>();
            Gizmos.color = InGameUnits.InGameToUnity(character.Color);
            Gizmos.DrawSphere(character.Position.InGameToUnity(), character.Radius);
        }
    }
}
