/*
 * Changes movement for the duration of the effect: on the hero it multiplies the speed factor, and
 * on an enemy it stops the enemy targeting the player. With hasTimer set, a delayed call destroys
 * the effect after time seconds, and Restart starts that countdown again. The change is undone
 * once, in OnDestroy, guarded by the destroyed flag.
 */
using DG.Tweening;

/// <summary>
/// "Movement Speed" spell effect.
/// </summary>
public class SpeedEffect : MoonlighterEffect
{
    public float time = 20f, multiplier = 1;
    public bool hasTimer = true;

    private HeroMerchant merchant;
    private Enemy enemy;

    private DG.Tweening.Tween destroyCall;

    private bool destroyed;

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if(destroyCall != null)
            destroyCall.Kill(false);

        destroyCall = null;

        // The change is undone here, when the GameObject is actually destroyed; any target other
        // than Enemy is treated as the player.
        if (!destroyed)
        {
            destroyed = true;
            if (target == EffectDamageTarget.Enemy)
                RestoreEnemy();
            else RestorePlayer();
        }
    }

    public void Restart()
    {
        if (destroyed)
            return;

        if (destroyCall != null)
            destroyCall.Kill(false);

        destroyCall = null;

        if (hasTimer)
        {
            // Countdown starts from zero, so a restarted effect lasts the full time again.
            destroyCall = DOVirtual.DelayedCall(time, DestroyAfterTime, false);
        }
    }

    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        if (hasTimer)
        {
            destroyCall = DOVirtual.DelayedCall(time, DestroyAfterTime, false);
        }

        base.ApplyToHeroMerchant(merchant);
        this.merchant = merchant;

        merchant.heroMerchantController.AddSpeedFactorMultiplier(multiplier);
    }

    private void RestorePlayer()
    {
        if (!merchant)
            merchant = HeroMerchant.Instance;

        if (merchant)
        {
            // Passes the reciprocal to cancel the earlier multiplier, for example 2 then 0.5.
            merchant.heroMerchantController.AddSpeedFactorMultiplier(1f / multiplier);
        }
    }

    protected override void ApplyToEnemy(Enemy enemy)
    {
        if (hasTimer)
        {
            destroyCall = DOVirtual.DelayedCall(time, DestroyAfterTime, false);
        }

        base.ApplyToEnemy(enemy);
        this.enemy = enemy;
        enemy.enemyBehaviour.StopTargetingPlayer();
    }

    private void RestoreEnemy()
    {
        enemy.enemyBehaviour.StartTargetingPlayer();
    }

    private void DestroyAfterTime()
    {
        if (!destroyed)
            Destroy();
    }

    public override void Destroy()
    {
        base.Destroy();
        CancelInvoke("DestroyAfterTime");
    }
}
