// Stand-in for the Artemis entity system library (Artemis-CSharp): the entities of a world, and the
// loop a system runs in.
using System.Collections.Generic;

namespace Artemis.Manager
{
    /// <summary>
    /// The two loops of an EntityWorld: Update (the step) and Draw.
    /// </summary>
    public enum GameLoopType
    {
        Update,
        Draw
    }

    /// <summary>
    /// Keeps the live entities of a world, in the order they were created.
    /// </summary>
    public class EntityManager
    {
        private readonly List<Entity> activeEntities = new List<Entity>();
        private int nextId;

        public IReadOnlyList<Entity> ActiveEntities
        {
            get { return activeEntities; }
        }

        internal Entity Create()
        {
            var entity = new Entity(nextId++);
            activeEntities.Add(entity);
            return entity;
        }

        internal void RemoveAll()
        {
            activeEntities.Clear();
        }
    }
}
