// Stand-in for the Artemis entity system library (Artemis-CSharp): its interfaces for components
// and entity templates. Only the members the client calls.
namespace Artemis.Interface
{
    /// <summary>
    /// Marks a class as a component that an entity can hold, one of each type.
    /// </summary>
    public interface IComponent
    {
    }

    /// <summary>
    /// Builds an entity of one kind: EntityWorld.CreateEntityFromTemplate hands it a new entity and
    /// the caller's arguments, and it adds the components.
    /// </summary>
    public interface IEntityTemplate
    {
        Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args);
    }
}
