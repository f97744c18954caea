// Stand-in for the Artemis entity system library (Artemis-CSharp): the attributes by which
// EntityWorld.InitializeAll finds the systems and entity templates of an assembly.
using System;
using Artemis.Manager;

namespace Artemis.Attributes
{
    /// <summary>
    /// Registers a system (a class derived from EntitySystem with a constructor without arguments)
    /// when its assembly is scanned. Systems of a loop run by ascending Layer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ArtemisEntitySystem : Attribute
    {
        public ArtemisEntitySystem()
        {
            GameLoopType = GameLoopType.Update;
        }

        /// <summary>
        /// Whether the system runs in EntityWorld.Update or EntityWorld.Draw.
        /// </summary>
        public GameLoopType GameLoopType { get; set; }

        public int Layer { get; set; }
    }

    /// <summary>
    /// Registers an entity template (an IEntityTemplate with a constructor without arguments)
    /// under Name when its assembly is scanned.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ArtemisEntityTemplate : Attribute
    {
        public ArtemisEntityTemplate(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
