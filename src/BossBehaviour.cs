/*
 * Boss specialisation of enemy behaviour. It keeps the boss invincible until its intro animation
 * ends, then joins it to the room's enemies and raises OnBossEndedStartAnimation. It drives the
 * HUD boss health bar from health-change events and speeds up the animator as health falls below a
 * configured fraction. It also offers screen fades, camera rumble and scene or music hooks for
 * animation events, and on death it notifies the room and raises OnBossDeath once the die
 * animation ends.
 */
using UnityEngine;

public class BossBehaviour : EnemyBehaviour
{
    public DungeonBossRoom.OnPlayerAction OnBossEndedStartAnimation;

    public DungeonBossRoom.OnPlayerAction OnBossDeath;

    public override void Init()
    {
        base.Init();
        // Invincible during the wake animation; EndedBossStartAnimation turns this off.
        enemy.enemyStats.Invencible = true;
        enemy.enemyStats.OnHealthChanged += UpdateBossHealtBar;
    }

    public virtual void StartWakeAnimation()
    {
    }

    public virtual void StartMovingEnemy()
    {
    }

    public virtual void DealDamageToPlayer()
    {
        if (enemy.enemyStats.isAlive)
        {
            HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
        }
    }

    public virtual void SetBossHealthBar()
    {
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
    }

    public virtual void UpdateBossHealtBar(float currentHealth)
    {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
        float speedIncreaseHealthPercent = Constants.GetFloat("bossHealthPercentToApplySpeedIncrease");
        float speedIncreaseThreshold = enemy.enemyStats.maxHealth * speedIncreaseHealthPercent;
        if (newValue > 0f && newValue <= speedIncreaseThreshold)
        {
            // Example with a percent of 0.3 and a limit of 0.5: maxHealth 1000 gives a threshold
            // of 300; at health 150, (150-300)/(1-300) ≈ 0.50, times 0.5 ≈ 0.25, so the speed is
            // about 1.25. At the threshold itself the speed is exactly 1.
            float animatorSpeed = (newValue - speedIncreaseThreshold) / (1f - speedIncreaseThreshold) * Constants.GetFloat("bossSpeedIncreaseLimit");
            animatorSpeed += 1f;
            // The scaled speed is applied only while isAlive is true; a dead boss gets speed 1.
            enemyAnimator.speed = ((enemy.enemyStats.isAlive) ? animatorSpeed : 1f);
        }
    }

    private void OnDestroy()
    {
        GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath();
        HUDManager.Instance.DisableBossHealthBarAndName();
    }

    public void RumbleCamera()
    {
        CameraManager.Instance.Rumble(Constants.GetFloat("golemKingRockShakeTime"), Constants.GetFloat("golemKingRockShakeForce"), UnityEngine.Random.insideUnitSphere.normalized, Constants.GetInt("golemKingAttacksShakeVibration"));
    }

    public void FadeWhite(float duration = 0.6f)
    {
        GUIManager.Instance.fade.color = Color.white;
        // RestartFadeColor is passed to FadeBoth so that the shared fade overlay goes back to
        // black; FadeOutColor below leaves its colour as set.
        GUIManager.Instance.FadeBoth(null, RestartFadeColor, duration);
    }

    private void RestartFadeColor()
    {
        GUIManager.Instance.fade.color = Color.black;
    }

    protected void FadeColor(Color color, float duration = 0.3f)
    {
        GUIManager.Instance.fade.color = color;
        GUIManager.Instance.FadeBoth(null, RestartFadeColor, duration);
    }

    protected void FadeOutColor(Color color, float duration = 0.3f)
    {
        GUIManager.Instance.fade.color = color;
        GUIManager.Instance.FadeOut(null, duration);
    }

    public virtual void ShowBossGUI()
    {
        GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, 2);
        HUDManager.Instance.OnBossBattleStart(this);
        SetBossHealthBar();
    }

    public virtual void EndedBossStartAnimation()
    {
        enemy.enemyStats.Invencible = false;
        // The boss only enters the room's enemy list once the intro ends.
        enemy.enemyRoom.roomEnemies.Add(enemy);
        if (OnBossEndedStartAnimation != null)
        {
            OnBossEndedStartAnimation();
        }
    }

    public virtual void EndedBossDieAnimation()
    {
        if (OnBossDeath != null)
        {
            OnBossDeath();
        }
    }

    public void LoadTown()
    {
        GameManager.Instance.LoadTownSceneFromDungeon();
    }

    public void StartBossPlaylist()
    {
        DungeonManager.Instance.bossRoom.StartBossPlaylist();
    }

    protected override void OnDeath()
    {
        // The room is notified before the health-bar handler is removed and before the base death
        // logic runs.
        enemy.enemyRoom.EnemyDefeated(enemy);
        enemy.enemyStats.OnHealthChanged -= UpdateBossHealtBar;
        base.OnDeath();
    }
}
