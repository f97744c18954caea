using System;
using Artemis;
using Artemis.Attributes;
using Artemis.Manager;
using Artemis.System;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Game.Data
{
    /// <summary>
    /// Moves the characters that have ACAiControlled by one step of the world's clock: a waiting
    /// character picks a random target in its area once its wait is over, a walking one goes
    /// Speed times Delta towards it and, on arrival, waits again for up to IdleTime.
    /// </summary>
    [ArtemisEntitySystem(GameLoopType = GameLoopType.Update, Layer = 0)]
    public class ASAiControlled : EntityProcessingSystem
    {
        private readonly Random random = new Random();

        public ASAiControlled() : base(Aspect.All(typeof(ACCharacter), typeof(ACAiControlled)))
        {
        }

        public override void Process(Entity entity)
        {
            WorldClock clock = BlackBoard.GetWorld().Clock;
            var character = entity.GetComponent<ACCharacter>();
            var ai = entity.GetComponent<ACAiControlled>();

            if (!ai.IsWalking)
            {
                if (clock.Time < ai.IdleUntil)
                {
                    return;
                }
                // The square root spreads the targets evenly over the disc instead of crowding
                // them at its centre.
                double angle = random.NextDouble() * 2.0 * Math.PI;
                double distance = ai.Radius * Math.Sqrt(random.NextDouble());
                ai.Target = ai.Center + new Vec2((float)(Math.Cos(angle) * distance), (float)(Math.Sin(angle) * distance));
                ai.IsWalking = true;
            }

            Vec2 toTarget = character.Position.To(ai.Target);
            float step = ai.Speed * clock.Delta;
            if (toTarget.Length <= step)
            {
                character.Position = ai.Target;
                ai.IsWalking = false;
                ai.IdleUntil = clock.Time + random.NextDouble() * ai.IdleTime;
            }
            else
            {
                character.Position += toTarget.NormalizeOrZero * step;
            }
        }
    }
}
