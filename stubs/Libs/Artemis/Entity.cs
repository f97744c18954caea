// Stand-in for the Artemis entity system library (Artemis-CSharp): an entity, an id with at most one
// component of each type. Only the members the client calls.
using System;
using System.Collections.Generic;
using Artemis.Interface;

namespace Artemis
{
    /// <summary>
    /// An entity of an EntityWorld. The systems see a component from the next system run after it
    /// was added.
    /// </summary>
    public sealed class Entity
    {
        private readonly Dictionary<Type, IComponent> components = new Dictionary<Type, IComponent>();

        internal Entity(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Unique in its world, counting up from 0 in the order of creation.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Adds component, replacing a component of the same type.
        /// </summary>
        public void AddComponent(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            components[component.GetType()] = component;
        }

        /// <summary>
        /// The component of type T, or null when the entity has none.
        /// </summary>
        public T GetComponent<T>() where T : class, IComponent
        {
            IComponent component;
            return components.TryGetValue(typeof(T), out component) ? (T)component : null;
        }

        internal bool HasComponent(Type type)
        {
            return components.ContainsKey(type);
        }

        public override string ToString()
        {
            return "Entity " + Id;
        }
    }
}
