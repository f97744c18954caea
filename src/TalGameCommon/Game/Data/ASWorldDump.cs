using System.Collections.Generic;
using System.IO;
using System.Linq;
using Artemis;
using Artemis.Attributes;
using Artemis.Manager;
using Artemis.System;
using ProtoBuf;
using TalGameCommon.Data;

namespace TalGameCommon.Game.Data
{
    /// <summary>
    /// After the other systems of a step, writes the world's state (the clock and every character)
    /// as protobuf to the blackboard's serialization file, replacing the previous step's.
    /// </summary>
    [ArtemisEntitySystem(GameLoopType = GameLoopType.Update, Layer = 1)]
    public class ASWorldDump : EntitySystem
    {
        /// <summary>
        /// The content of the serialization file.
        /// </summary>
        [ProtoContract]
        public class Snapshot
        {
            [ProtoMember(1)]
            public long Ticks;

            [ProtoMember(2)]
            public double Time;

            [ProtoMember(3)]
            public List<ACCharacter> Characters = new List<ACCharacter>();
        }

        public ASWorldDump() : base(Aspect.All(typeof(ACCharacter)))
        {
        }

        protected override void ProcessEntities(IList<Entity> entities)
        {
            string path = BlackBoard.GetSerializationFile();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            WorldClock clock = BlackBoard.GetWorld().Clock;
            var snapshot = new Snapshot
            {
                Ticks = clock.Ticks,
                Time = clock.Time,
                Characters = entities.Select(e => e.GetComponent<ACCharacter>()).ToList()
            };
            File.WriteAllBytes(path, snapshot.Serialize());
        }
    }
}
