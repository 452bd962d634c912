/*
 * Amulet effect that enables itself and spawns its configured familiar through FamiliarsManager
 * when applied to the hero merchant, and on removal despawns that familiar type and disables
 * itself.
 */
using UnityEngine;

public class AddFamiliarAmuletEffect : AmuletMoonlighterEffect
{
    [Range(0, 1)]
    public float probabilityOfEffect;

    [Header("Familiar type -- aavoid mimics")]
    public FamiliarBase.Familiars familiar;

    private HeroMerchant hero;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        hero = merchant;        
        OnEffectEnabled();
        base.ApplyToHeroMerchant(merchant);
        // Runs after the base apply, and OnAmuletSpawn is called on the familiar object that
        // AddFamiliar returns.
        FamiliarsManager.AddFamiliar(familiar).OnAmuletSpawn();
    }

    protected override void RemoveFromHeroMerchant()
    {
        FamiliarsManager.DespawnRequestedFamiliar(familiar, false);
        OnEffectDisabled();
        base.RemoveFromHeroMerchant();
    }
}
