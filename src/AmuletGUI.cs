/*
 * Shows an icon for each of the two equipped amulet slots while that amulet's effect is active. It
 * listens to static notices of effects being created and destroyed. When an amulet effect appears,
 * it resolves the effect of each equipped amulet through the effect registry and, on a match,
 * binds that slot's image, visibility and active-state handler to the new effect. Leaving for the
 * main menu hides both icons, and destroying this component removes its subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmuletGUI : MonoBehaviour
{
    public Image amulet1Image;
    public Image amulet2Image;
    public GameObject amulet1GO;
    public GameObject amulet2GO;

    private AmuletMoonlighterEffect effectAmulet1;
    private AmuletMoonlighterEffect effectAmulet2;
    /// <summary>
    /// Scratch holder reused for slot 1 and then for slot 2 inside the creation handler.
    /// </summary>
    private ItemStack equipedItem;

    private void Awake()
    {
        MoonlighterEffect.OnEffectCreated += MoonlighterEffect_OnEffectCreated;
        MoonlighterEffect.OnEffectDestroyed += MoonlighterEffect_OnEffectDestroyed;
        amulet1GO.SetActive(false);
        amulet2GO.SetActive(false);
        // The main-menu hook is made only if the game manager exists when Awake runs; otherwise
        // exiting to the menu does not hide the icons.
        if (GameManager.Instance)
        {
            GameManager.Instance.OnExitToMainMenu += GameManager_OnExitToMainMenu;
        }
    }

    private void GameManager_OnExitToMainMenu()
    {
        amulet1GO.SetActive(false);
        amulet2GO.SetActive(false);
    }

    private void OnDestroy()
    {
        if (effectAmulet1)
        {
            effectAmulet1.OnActiveStateChanged -= Effect_OnActiveStateChanged;
        }

        if (effectAmulet2)
        {
            effectAmulet2.OnActiveStateChanged -= Effect_OnActiveStateChanged;
        }

        MoonlighterEffect.OnEffectCreated -= MoonlighterEffect_OnEffectCreated;
        MoonlighterEffect.OnEffectDestroyed -= MoonlighterEffect_OnEffectDestroyed;
        if (GameManager.Instance)
        {
            GameManager.Instance.OnExitToMainMenu -= GameManager_OnExitToMainMenu;
        }
    }

    private void MoonlighterEffect_OnEffectCreated(MoonlighterEffect newEffect)
    {
        if (newEffect is AmuletMoonlighterEffect)
        {
            equipedItem =
                HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(
                    HeroMerchantInventory.EquipmentSlot.Amulet1);
            if (equipedItem)
            {
                // The effect is looked up first by resolving the stored name as a type. If that
                // finds nothing, the lookup uses an object named with the name plus "(Clone)", the
                // suffix Unity gives instantiated copies, so a stored name X is looked up as
                // X(Clone).
                MoonlighterEffect effectFromType =
                    MoonlighterEffectRegistry.GetEffect(System.Type.GetType(equipedItem.Amulet.amuletMaster
                        .amuletEffectName));

                if (effectFromType == null)
                {
                    effectFromType =
                        MoonlighterEffectRegistry.GetEffectByName(equipedItem.Amulet.amuletMaster.amuletEffectName +
                                                                  "(Clone)");
                }

                // Only an effect matching this slot's equipped amulet is bound; a new amulet
                // effect that matches neither slot leaves both icons unchanged.
                if (effectFromType == newEffect)
                {
                    amulet1Image.sprite = ItemDatabase.GetSprite(equipedItem.master);
                    effectAmulet1 = newEffect as AmuletMoonlighterEffect;
                    // The icon starts in the effect's current active state, then follows it
                    // through the handler.
                    amulet1GO.SetActive(effectAmulet1.IsEffectActive());
                    effectAmulet1.OnActiveStateChanged += Effect_OnActiveStateChanged;
                }
            }

            equipedItem =
                HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(
                    HeroMerchantInventory.EquipmentSlot.Amulet2);
            if (equipedItem)
            {
                MoonlighterEffect effectFromType =
                    MoonlighterEffectRegistry.GetEffect(System.Type.GetType(equipedItem.Amulet.amuletMaster
                        .amuletEffectName));

                if (effectFromType == null)
                {
                    effectFromType =
                        MoonlighterEffectRegistry.GetEffectByName(equipedItem.Amulet.amuletMaster.amuletEffectName +
                                                                  "(Clone)");
                }

                if (effectFromType == newEffect)
                {
                    amulet2Image.sprite = ItemDatabase.GetSprite(equipedItem.master);
                    effectAmulet2 = newEffect as AmuletMoonlighterEffect;
                    amulet2GO.SetActive(effectAmulet2.IsEffectActive());
                    effectAmulet2.OnActiveStateChanged += Effect_OnActiveStateChanged;
                }
            }
        }
    }

    private void Effect_OnActiveStateChanged(bool isActive, AmuletMoonlighterEffect amuletEffect)
    {
        // The two checks are independent, so an effect bound to both slots toggles both icons.
        if (amuletEffect == effectAmulet1)
        {
            amulet1GO.SetActive(isActive);
        }

        if (amuletEffect == effectAmulet2)
        {
            amulet2GO.SetActive(isActive);
        }
    }

    private void MoonlighterEffect_OnEffectDestroyed(MoonlighterEffect effectDestroyed)
    {
        if (effectDestroyed is AmuletMoonlighterEffect)
        {
            // Only a slot whose stored effect now compares equal to null is hidden. The destroyed
            // effect itself is not compared, and a slot still holding a live effect keeps its
            // icon.
            if (effectAmulet1 == null)
            {
                amulet1GO.SetActive(false);
            }

            if (effectAmulet2 == null)
            {
                amulet2GO.SetActive(false);
            }
        }
    }
}
