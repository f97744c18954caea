/*
 * Holds the loaded item definitions and resolves items to them by numeric id, ini file id or a
 * readable id. Assigning ItemDefinitions rebuilds a dictionary keyed by numeric id. Every lookup
 * that finds nothing returns one shared "no item" definition with Id 0 instead of null.
 */
using TalGameCommon.Data.Item;
using System.Collections.Generic;
using System.Linq;


/*
 * Items is a higher level abstraction which should be used after parsing everything.
 */ 

public class Items: UKUnitySingletonManuallyCreated<Items>
{
    private ItemDefinition NoItem = new ItemDefinition() { Id = 0, Name = "no item" };

    /// <summary>
    /// Filled only by Prepare; when ids repeat, the later definition wins.
    /// </summary>
    private Dictionary<int, ItemDefinition> itemMap = new Dictionary<int, ItemDefinition>();

    private ItemDefinitions itemDefinitions;
    public ItemDefinitions ItemDefinitions
    {
        get
        {
            return itemDefinitions;
        }
        set
        {
            itemDefinitions = value;
            // Rebuilding here keeps the lookup in step with the definitions; a null value leaves
            // it empty.
            Prepare();
        }
    }

    private void Prepare()
    {
        itemMap.Clear();

        if ( (itemDefinitions != null) && (itemDefinitions.Definitions != null) )
        {
            foreach (ItemDefinition def in itemDefinitions.Definitions)
            {
                itemMap[def.Id] = def;
            }
        }
    }

    /// <summary>
    /// Tries IniFileId first, then the numeric id as text, so "42" matches Id 42 only when no
    /// definition has IniFileId "42". Both are linear scans and expect ItemDefinitions to be set
    /// with a non-null list.
    /// </summary>
    public ItemDefinition FindItemDefinitionByReadableId(string id)
    {
        ItemDefinition res;

        // try with inifile id
        res = itemDefinitions.Definitions.FirstOrDefault(it => it.IniFileId == id);

        if (res != null)
        {
            return res;
        }

        // try with id (old deprecated)
        res = itemDefinitions.Definitions.FirstOrDefault(it => it.Id.ToString() == id);

        if (res != null)
        {
            return res;
        }

        return NoItem;
    }

    public ItemDefinition GetDefinitionById(int id)
    {
        if(itemMap.ContainsKey(id))
        {
            return itemMap[id];
        }
        return NoItem;
    }

    public ItemDefinition GetDefinitionByIniFileId(string id)
    {
        ItemDefinition res = itemDefinitions.Definitions.FirstOrDefault(it => it.IniFileId == id);

        if (res == null)
        {
            return NoItem;
        }

        return res;
    }
}
