using DG.Tweening;
using UnityEngine;

/// <summary>
/// Confusion that freezes the player's movement or an enemy's AI, animation and tweens for a set
/// time.
/// </summary>
public class ConfusedEffect : MoonlighterEffect
{
    public float confusedTime = 2f;

    [TestButton("ApplyToPlayer", "ApplyToPlayer", 1)]
    private HeroMerchant merchant;
    private Enemy enemy;
    /// <summary>
    /// Holds the animator speed from before the freeze so it can be restored when confusion ends.
    /// </summary>
    private float lastEnemyAnimatorSpeed;

    protected override void OnDestroy() 
    {
        base.OnDestroy();
        // Restoring is tied to destruction, so however the effect ends, the target is unfrozen.
        if (target == EffectDamageTarget.Enemy) {
            RestoreEnemy(); //Hay que destruir el efecto para saber que no esta confuso tb
        }
        else if (target == EffectDamageTarget.Player){
            RestorePlayer();
        }
        
        StopSound();
    }

    #region Effect control

    /// <summary>Time of confusion</summary>
    public override float GetDuration()
    {
        return confusedTime;
    }

    /// <summary>Resets the effect</summary>
    protected override void ResetEffect()
    {
        // Reapplying restarts the full timer instead of stacking it.
        CancelInvoke(nameof(DestroyAfterTime));
        Invoke(nameof(DestroyAfterTime), confusedTime);
    }
#endregion

#region Player effect

    [ContextMenu("Appley")]
    public void ApplyToPlayer()
    {
        ApplyToHeroMerchant(HeroMerchant.Instance);
    }
    /// <summary>Called when an effect geomDamager hits a hero merchant</summary>
    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        //if player has nullifing amulet, don't apply effect
        if (MoonlighterEffectRegistry.GetEffect<AntiConfusionAmuletEffect>(EffectDamageTarget.Player))
        {
            Destroy();
            return;
        }

        if (!merchant.heroMerchantStats.isDead)
        {
            //Desactivo el controller y el movimiento y lo restauro cuando acaba el efecto
            Invoke(nameof(DestroyAfterTime), confusedTime);
            base.ApplyToHeroMerchant(merchant);
            this.merchant = merchant;
            merchant.heroMerchantController.ForbidMovement();
            merchant.heroMerchantController.DisableMoveInput();

            PlaySound();
        }
    }


    /// <summary>Restores the player stats and controller</summary>
    private void RestorePlayer()
    {
        // If the secondary attack is ready, only movement is restored and move input is left as it
        // is.
        if (!merchant.heroMerchantStats.isDead && !merchant.heroMerchantController.secondaryAttackReady)
        {
            merchant.heroMerchantController.AllowMovement();
            merchant.heroMerchantController.EnableMoveInput();
        }

        if (merchant.heroMerchantController.secondaryAttackReady)
        {
            merchant.heroMerchantController.AllowMovement();
        }
    }
#endregion

#region Enemy Stuff

    /// <summary>Control the confusion on the enemy</summary>
    protected override void ApplyToEnemy(Enemy enemy)
    {
        //Only apply to entities that can get confused, otherwise, destroy the effect
        if (enemy.enemyBehaviour.CanGetConfused())
        {
            enemy.enemyBehaviour.OnAppliedConfusedEffect();
            //Desactivo la IA y el movimiento. Lo restauro cuando acaba el efecto
            Invoke(nameof(DestroyAfterTime), confusedTime);
            base.ApplyToEnemy(enemy);
            this.enemy = enemy;
            enemy.enemyBehaviour.ForbidEnemyMovement();
            if (enemy.navAgent)
            {
                enemy.navAgent.Stop();
            }

            if (enemy.enemyBehaviour.enemyAnimator)
            {
                lastEnemyAnimatorSpeed = enemy.enemyBehaviour.enemyAnimator.speed;
                // A speed of 0 would leave the enemy frozen after restoring, so 1 is stored
                // instead.
                if (lastEnemyAnimatorSpeed == 0)
                {
                    lastEnemyAnimatorSpeed = 1;
                }

                enemy.enemyBehaviour.enemyAnimator.speed = 0;
            }

            // Pausing DOTween tweens on the enemy and its transform stops scripted motion that
            // ignores the AI.
            enemy.DOPause();
            enemy.transform.DOPause();

            PlaySound();
        }
        else
        {
            DestroyAfterTime();
        }
    }


    /// <summary>Restores the enemy stats and controller</summary>
    private void RestoreEnemy()
    {
        // The enemy may already be destroyed when the effect ends.
        if (enemy && enemy.enemyBehaviour)
        {
            enemy.enemyBehaviour.OnCancelConfusedEffect();
            if (enemy.enemyBehaviour.enemyAnimator)
            {
                enemy.enemyBehaviour.enemyAnimator.speed = lastEnemyAnimatorSpeed;
            }

            enemy.enemyBehaviour.AllowEnemyMovement();

            enemy.DOPlay();
            enemy.transform.DOPlay();
        }
    }
#endregion

#region Time control

    private void DestroyAfterTime()
    {
        Destroy();
    }
#endregion
}
