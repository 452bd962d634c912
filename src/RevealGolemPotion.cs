/*
 * Potion usable only in a loaded dungeon scene of Golem culture; consuming clears hero effects,
 * plays the potion sound and switches panels.
 */
using UnityEngine;
using DG.Tweening;

public class RevealGolemPotion : MonoBehaviour
{
    public void OnEquipped()
    {
        HUDManager.Instance.SetPotionConsumableIcon();
    }

    public void CanConsume(ConsumableChecker checker)
    {
        checker.canConsume = GameManager.Instance.IsDungeonSceneLoaded() && DungeonManager.Instance.culture == ItemMaster.Culture.Golem;
    }

    public void Consume()
    {
        HeroMerchant.Instance.DestroyEffects();
        // After 0.2 s the current panel closes, and 0.2 s after that the minimap detail panel
        // opens.
        DOVirtual.DelayedCall(0.2f, () => {
            GUIManager.Instance.DisableCurrentPanel();
            DOVirtual.DelayedCall(0.2f, () => GUIManager.Instance.GoToMinimapDetailPanel(true));
        });

        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
    }
}
