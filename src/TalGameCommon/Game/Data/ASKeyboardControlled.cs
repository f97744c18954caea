using Artemis;
using Artemis.Attributes;
using Artemis.Manager;
using Artemis.System;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using UnityEngine;

namespace TalGameCommon.Game.Data
{
    /// <summary>
    /// Moves the characters that have ACKeyboardControlled by one step of the world's clock in the
    /// direction of the Horizontal and Vertical axes (arrow or WASD keys); a diagonal is no faster
    /// than a straight move.
    /// </summary>
    [ArtemisEntitySystem(GameLoopType = GameLoopType.Update, Layer = 0)]
    public class ASKeyboardControlled : EntityProcessingSystem
    {
        public ASKeyboardControlled() : base(Aspect.All(typeof(ACCharacter), typeof(ACKeyboardControlled)))
        {
        }

        public override void Process(Entity entity)
        {
            WorldClock clock = BlackBoard.GetWorld().Clock;
            var character = entity.GetComponent<ACCharacter>();
            var keyboard = entity.GetComponent<ACKeyboardControlled>();

            Vec2 direction = new Vec2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical")).ClampToLength(1.0f);
            character.Position += direction * (keyboard.Speed * clock.Delta);
        }
    }
}
