/*
 * Slows the player, and optionally sticks items, while they are inside a trigger area of a given
 * type. A single static speed effect is shared by all areas: the first area to touch the player
 * creates it, and each stay event while it exists restarts it, which keeps the slow active. When
 * the effect is destroyed the shared reference is cleared and, if the area's step sound is still
 * set, the sound is reset.
 */
using UnityEngine;

public class SlimeArea : MonoBehaviour
{
    private Collider2D myCollider;
    public SpeedEffect speedEffectPrefab;
    public float speedFactor = 0.5f;
    private bool isPlayerInside;
    private string areaSound = string.Empty;
    public SlowAreaType areaType;

    public bool isStickyForItems = false;

    public enum SlowAreaType
    {
        None,
        Slime,
        Stairs,
        Healing,
        Acid,
        Lava,
        Electric
    }
    /// <summary>
    /// Static, so overlapping areas keep only one speed effect on the player.
    /// </summary>
    private static SpeedEffect speedEffect;
    private int count;

    protected virtual void Start()
    {
        myCollider = GetComponent<Collider2D>();
    }

    /// <summary>
    /// Runs on every stay event, not only on entry. Nothing happens while the equipped ability is
    /// in use; type None never creates an effect.
    /// </summary>
    protected virtual void OnPlayerEnter()
    {
        if (!HeroMerchant.Instance.heroMerchantController.currentEquipedAbility.isInUse)
        {
            PlayStepSound();
            if (speedEffect == null)
            {
                // Slime, Acid, Lava and Electric areas slow only when no BlackCatAmuletEffect is
                // registered; Stairs and Healing always slow.
                if (((areaType == SlowAreaType.Slime ||
                     areaType == SlowAreaType.Acid ||
                     areaType == SlowAreaType.Lava ||
                     areaType == SlowAreaType.Electric) && MoonlighterEffectRegistry.GetEffect<BlackCatAmuletEffect>() == null)
                    || areaType == SlowAreaType.Stairs || areaType == SlowAreaType.Healing)
                {
                    speedEffect = MoonlighterEffect.Create(speedEffectPrefab, HeroMerchant.Instance.gameObject) as SpeedEffect;
                    speedEffect.OnEffectInstanceDestroyed += OnEffectDestroyed;
                }
             
            }
            else
            {
                speedEffect.Restart();
            }
        }
    }

    protected virtual void OnItemEnter(ItemStack itemStack)
    {
        if (isStickyForItems)
        {
            itemStack.ApplyStuckEffect();
            // Items in a sticky area stay stuck until they enter a container; RemoveStuckEffect
            // then unsubscribes itself, so it runs once.
            itemStack.onAddedToContainer += RemoveStuckEffect;
        }
    }

    void RemoveStuckEffect(ItemStack itemStack)
    {
        itemStack.onAddedToContainer -= RemoveStuckEffect;
        itemStack.RemoveStuckEffect();
    }

    private void PlayStepSound()
    {
        areaSound = string.Empty;
        // Only Slime has a step sound; other types leave it empty, and no sound is set.
        switch (areaType)
        {
            case SlowAreaType.Slime:
                areaSound = "will_step_dungeon_slime";
                break;
        }

        if (!string.IsNullOrEmpty(areaSound))
        {
            HeroMerchant.Instance.heroMerchantController.SetStepTemporalSound(areaSound);
        }
    }

    protected virtual void OnEffectDestroyed()
    {
        speedEffect.OnEffectInstanceDestroyed -= OnEffectDestroyed;
        // Clears the step sound only if it is still this area's, so one set by another source is
        // kept.
        if (areaSound == HeroMerchant.Instance.heroMerchantController.stepTemporalSound)
        {
            HeroMerchant.Instance.heroMerchantController.SetStepTemporalSound(null);
        }
        speedEffect = null;
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Item"))
        {
            var itemStack = other.GetComponent<ItemStack>();
            if (itemStack != null)
            {
                OnItemEnter(itemStack);
            }
        }
    }

    protected virtual void OnTriggerStay2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            OnPlayerEnter();
        }
    }
}
