// Stand-in for the Artemis entity system library (Artemis-CSharp): the world of entities, its
// systems and entity templates. Only the members the client calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Artemis.Attributes;
using Artemis.Interface;
using Artemis.Manager;
using Artemis.System;

namespace Artemis
{
    /// <summary>
    /// Holds the entities and runs the systems over them: Update runs the systems of the update
    /// loop, Draw those of the draw loop, each loop by ascending layer.
    /// </summary>
    public sealed class EntityWorld
    {
        private readonly bool processAttributes;
        private readonly List<KeyValuePair<ArtemisEntitySystem, EntitySystem>> systems = new List<KeyValuePair<ArtemisEntitySystem, EntitySystem>>();
        private readonly Dictionary<string, IEntityTemplate> templates = new Dictionary<string, IEntityTemplate>();

        /// <summary>
        /// Entities are always kept in the order they were created, so isSortedEntities changes
        /// nothing. With processAttributes, InitializeAll registers the systems and templates marked
        /// with the Artemis attributes in the scanned assemblies; with initializeAll, that happens
        /// at once for the calling assembly.
        /// </summary>
        public EntityWorld(bool isSortedEntities = false, bool processAttributes = true, bool initializeAll = false)
        {
            this.processAttributes = processAttributes;
            EntityManager = new EntityManager();
            if (initializeAll)
            {
                InitializeAll(Assembly.GetCallingAssembly());
            }
        }

        public EntityManager EntityManager { get; private set; }

        /// <summary>
        /// Registers the attributed systems (each created once) and entity templates of assemblies.
        /// </summary>
        public void InitializeAll(params Assembly[] assemblies)
        {
            if (!processAttributes || assemblies == null)
            {
                return;
            }
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract))
            {
                var systemAttribute = type.GetCustomAttribute<ArtemisEntitySystem>();
                if (systemAttribute != null && typeof(EntitySystem).IsAssignableFrom(type))
                {
                    var system = (EntitySystem)Activator.CreateInstance(type);
                    system.EntityWorld = this;
                    systems.Add(new KeyValuePair<ArtemisEntitySystem, EntitySystem>(systemAttribute, system));
                }
                var templateAttribute = type.GetCustomAttribute<ArtemisEntityTemplate>();
                if (templateAttribute != null && typeof(IEntityTemplate).IsAssignableFrom(type))
                {
                    templates[templateAttribute.Name] = (IEntityTemplate)Activator.CreateInstance(type);
                }
            }
            // a stable sort: systems of one layer keep their registration order
            var sorted = systems.OrderBy(s => s.Key.Layer).ToList();
            systems.Clear();
            systems.AddRange(sorted);
        }

        public Entity CreateEntity()
        {
            return EntityManager.Create();
        }

        /// <summary>
        /// A new entity built by the template registered under entityTemplateTag from args.
        /// </summary>
        public Entity CreateEntityFromTemplate(string entityTemplateTag, params object[] args)
        {
            IEntityTemplate template;
            if (!templates.TryGetValue(entityTemplateTag, out template))
            {
                throw new ArgumentException("no entity template " + entityTemplateTag, "entityTemplateTag");
            }
            return template.BuildEntity(CreateEntity(), this, args);
        }

        /// <summary>
        /// Runs the systems of the update loop.
        /// </summary>
        public void Update()
        {
            Run(GameLoopType.Update);
        }

        /// <summary>
        /// Runs the systems of the draw loop.
        /// </summary>
        public void Draw()
        {
            Run(GameLoopType.Draw);
        }

        /// <summary>
        /// Removes every entity.
        /// </summary>
        public void Clear()
        {
            EntityManager.RemoveAll();
        }

        private void Run(GameLoopType loop)
        {
            foreach (var system in systems.Where(s => s.Key.GameLoopType == loop).ToList())
            {
                system.Value.Process();
            }
        }
    }
}
