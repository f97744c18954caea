// Stand-in for the Artemis entity system library (Artemis-CSharp): systems, which process the
// entities holding the components of their aspect, and the blackboard they share.
using System.Collections.Generic;
using System.Linq;
using Artemis.Blackboard;

namespace Artemis.System
{
    /// <summary>
    /// A system of an EntityWorld. Each run hands it the world's entities that its aspect selects,
    /// in the order they were created.
    /// </summary>
    public abstract class EntitySystem
    {
        private static readonly BlackBoard blackBoard = new BlackBoard();

        protected EntitySystem(Aspect aspect)
        {
            Aspect = aspect;
        }

        /// <summary>
        /// Shared by all systems of all worlds.
        /// </summary>
        public static BlackBoard BlackBoard
        {
            get { return blackBoard; }
        }

        public Aspect Aspect { get; private set; }

        /// <summary>
        /// The world the system was registered in.
        /// </summary>
        public EntityWorld EntityWorld { get; internal set; }

        internal void Process()
        {
            List<Entity> entities = EntityWorld.EntityManager.ActiveEntities.Where(Aspect.Interests).ToList();
            ProcessEntities(entities);
        }

        protected abstract void ProcessEntities(IList<Entity> entities);
    }

    /// <summary>
    /// A system that handles its entities one by one.
    /// </summary>
    public abstract class EntityProcessingSystem : EntitySystem
    {
        protected EntityProcessingSystem(Aspect aspect) : base(aspect)
        {
        }

        protected override void ProcessEntities(IList<Entity> entities)
        {
            foreach (Entity entity in entities)
            {
                Process(entity);
            }
        }

        public abstract void Process(Entity entity);
    }
}
