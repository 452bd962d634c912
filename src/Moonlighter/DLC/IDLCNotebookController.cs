using System.Collections.Generic;

namespace Moonlighter.DLC
{
    /// <summary>
    /// A DLC controller that decides which of its items the notebook tab of a culture shows.
    /// </summary>
    public interface IDLCNotebookController
    {
        bool HasItemsToShow(ItemMaster.Culture culture);
        List<ItemMaster> GetAvailableItemsToShow(ItemMaster.Culture culture);
    }
}
