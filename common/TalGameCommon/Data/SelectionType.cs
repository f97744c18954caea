namespace TalGameCommon.Data
{
    /// <summary>
    /// How a hovered or selected entity is marked. The names by purpose (Selection, Use) stand
    /// for the way of marking (Mesh, Object) used for it.
    /// </summary>
    public enum SelectionType
    {
        /// <summary>Not marked.</summary>
        None = 0,

        /// <summary>Marked by a selection mesh laid over the entity.</summary>
        Mesh = 1,

        /// <summary>Marked by highlighting the entity's own renderer.</summary>
        Object = 2,

        /// <summary>Something to select or talk to: marked with the selection mesh.</summary>
        Selection = Mesh,

        /// <summary>Something to use: its own renderer is highlighted.</summary>
        Use = Object,
    }
}
