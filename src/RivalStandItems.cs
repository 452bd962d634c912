/*
 * Fills each showcase slot with a random item drawn from the discovered items of four cultures.
 * When nothing is discovered, it falls back to the named default items. Each item is display-only:
 * it cannot be picked up, has no collision and sits at its slot's origin.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RivalStandItems : MonoBehaviour
{
    public List<Transform> ShowcasePositions;

    public List<string> defaultItems = new List<string> { "Vine", "Root", "Teethstone" };

    private void Start()
    {
        List<ItemMaster> list = CultureManager.Instance.GetCultureInfo(ItemMaster.Culture.Golem).GetDiscoveredItems() as List<ItemMaster>;
        list.AddRange(CultureManager.Instance.GetCultureInfo(ItemMaster.Culture.Forest).GetDiscoveredItems());
        list.AddRange(CultureManager.Instance.GetCultureInfo(ItemMaster.Culture.Desert).GetDiscoveredItems());
        list.AddRange(CultureManager.Instance.GetCultureInfo(ItemMaster.Culture.Tech).GetDiscoveredItems());
        // The defaults are used only when all four cultures together have no discovered items.
        if (list.Count == 0)
        {
            foreach (string defaultItem in defaultItems)
            {
                list.Add(ItemDatabase.GetItemByName(defaultItem));
            }
        }
        foreach (Transform showcasePosition in ShowcasePositions)
        {
            ItemStack itemStack = ItemStack.Create(list.GetRandom());
            // Draws again up to ten times while the item's name contains "egg" or "Egg"; after ten
            // tries an egg can still be shown.
            for (int i = 0; (itemStack.name.Contains("egg") || itemStack.name.Contains("Egg")) && i < 10; i++)
            {
                itemStack = ItemStack.Create(list.GetRandom());
            }
            // Disabling pickup and collision keeps walking over the stand from taking or pushing
            // the displayed item.
            itemStack.pickOnWalk.CanPick = false;
            itemStack.Show();
            itemStack.DisableCollision();
            itemStack.transform.SetParent(showcasePosition);
            itemStack.transform.localPosition = Vector2.zero;
        }
    }
}
