/*
 * Switches the hero between shop and dungeon mode and hides or shows the placed bag sprite to
 * match. SwapBagAndCharacterMode picks dungeon mode only when no visitor is in the shop, the shop
 * is not open and the hero is in shop mode; in every other case it shows the bag and picks shop
 * mode.
 */
using UnityEngine;

public class BagPlaceHolder : MonoBehaviour
{
    #region Instance Fields
    public SpriteRenderer placedBag;
    [HideInInspector]
    public bool isBagPlaced = true;
    #endregion

    #region Methods
    public void Start()
    {
    }

    public void SwapBagAndCharacterMode()
    {
        if (!ShopManager.Instance.IsThereAnyVisitorInTheShop() && !ShopManager.Instance.IsShopOpen() && HeroMerchant.Instance.currentMode == HeroMerchant.HeroMerchantMode.ShopMode)
        {
            placedBag.enabled = false;
            isBagPlaced = false;
            HeroMerchant.Instance.ChangeToDungeonMode();
            // Clears any pending Damaged trigger so the animator does not consume it after the
            // switch.
            HeroMerchant.Instance.heroMerchantController.characterAnimator.ResetTrigger("Damaged");
        }
        else
        {
            placedBag.enabled = true;
            isBagPlaced = true;
            HeroMerchant.Instance.ChangeToShopMode();
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other.CompareTag("ActionArea"))
        {
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("ActionArea"))
        {
        }
    }
    #endregion

}
