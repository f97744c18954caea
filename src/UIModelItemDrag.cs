/// <summary>
///     Класс описывающий иконку которая перетаскивается
/// </summary>
public class UIModelItemDrag
{
    /// <summary>
    /// Plain data carried while an item icon is dragged, naming the item, its definition and the
    /// container it came from.
    /// </summary>
    public int ItemId;
    public int ItemDefinitionId;
    public int ContainingItemContainerId;
}
