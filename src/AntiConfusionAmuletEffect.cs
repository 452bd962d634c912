/// <summary>
/// Flags itself active when applied to the hero and inactive when removed, raising the state-change
/// event each time; it changes no hero stats.
/// </summary>
public class AntiConfusionAmuletEffect : AmuletMoonlighterEffect {

    private HeroMerchant heroMerchant;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant) {
        heroMerchant = merchant;
        OnEffectEnabled();

        base.ApplyToHeroMerchant(merchant);
    }

    protected override void RemoveFromHeroMerchant() {
        OnEffectDisabled();

        base.RemoveFromHeroMerchant();
    }
}
