/*
 * Fills one row of a sale result: the item's sprite, the quantity, the gold with millions
 * abbreviated, and the name. The quest overload differs in naming generated items by their quest
 * target's localized key.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class ShopResultItemSold : MonoBehaviour
{

    public Image imageItem;
    public Text textQuantity;
    public Text textGold;
    public Text textName;

    public void Init(ItemMaster master, int quantity, int gold)
    {
        imageItem.overrideSprite = ItemDatabase.GetSprite(master);

        if (quantity > 0)
        {
            textQuantity.text = quantity.ToString("0.");
        }
        else
        {
            // A quantity of zero or less hides the quantity's parent object instead of printing 0.
            textQuantity.transform.parent.gameObject.SetActive(false);
        }

        if (gold <= 999999)
        {
            textGold.text = gold.ToString("0.");
        }
        else
        {
            // Integer division truncates to tenths of a million before scaling: 2,399,999 gives
            // 23,999,990 / 1,000,000 = 23, then 2.3, shown as "2.3M"; 1,000,000 shows as "1M".
            float goldInMillions = ((gold * 10 / 1000000) * 0.1f);
            textGold.text = string.Format("{0}M", goldInMillions.ToString("0.#"));
        }
        
        textName.text = master.displayName;
    }

    public void Init(Quest quest, ItemMaster master, int quantity, int gold)
    {
        imageItem.overrideSprite = ItemDatabase.GetSprite(master);

        if (quantity > 0)
        {
            textQuantity.text = quantity.ToString("0.");
        }
        else
        {
            textQuantity.transform.parent.gameObject.SetActive(false);
        }

        textGold.text = gold.ToString("0.");
        if (gold <= 999999)
        {
            textGold.text = gold.ToString("0.");
        }
        else
        {
            float goldInMillions = ((gold * 10 / 1000000) * 0.1f);
            textGold.text = string.Format("{0}M", goldInMillions.ToString("0.#"));
        }
        
        if (ItemDatabase.IsGenerated(master))
        {
            // Generated items take their name from the quest's target key under the QUESTS
            // category rather than from the item.
            textName.text = ScriptLocalization.Get("QUESTS/" + quest.killQuestTargetKey);
        }
        else
        {
            textName.text = master.displayName;
        }
    }
}
