// Stand-in for the Artemis entity system library (Artemis-CSharp): the component types a system is
// interested in.
using System;
using System.Linq;

namespace Artemis
{
    /// <summary>
    /// Selects the entities that hold every one of a set of component types.
    /// </summary>
    public class Aspect
    {
        private readonly Type[] allTypes;

        private Aspect(Type[] allTypes)
        {
            this.allTypes = allTypes;
        }

        /// <summary>
        /// Entities holding all of types; with no types, every entity.
        /// </summary>
        public static Aspect All(params Type[] types)
        {
            return new Aspect(types ?? new Type[0]);
        }

        public bool Interests(Entity entity)
        {
            return allTypes.All(entity.HasComponent);
        }
    }
}
