using System.Linq;
using ProtoBuf;

namespace TalGameCommon.Data.Item
{
    /// <summary>
    /// All crafting recipes of the game.
    /// </summary>
    [ProtoContract]
    public class ItemRecipes
    {
        [ProtoMember(1, OverwriteList = true)]
        public ItemRecipe[] Recipes = new ItemRecipe[0];

        /// <summary>
        /// The recipe with the given id, or null.
        /// </summary>
        public ItemRecipe FindById(int id)
        {
            return Recipes == null ? null : Recipes.FirstOrDefault(it => it != null && it.Id == id);
        }
    }
}
