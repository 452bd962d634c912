/*
 * Controls a giant slime mini-boss that jumps at the hero, knocks him back on contact and shows a
 * boss health bar and fight music. The jump cycle runs as a loop: ChooseAndApplyAction fires the
 * Jump trigger, DoJumpAttack tweens toward a clamped point near the hero, OnJumpFinished schedules
 * EnableJump, and EnableJump clears isJumping so the next frame can jump again. Movement starts
 * only after SetBossHealthBar's two-second delay switches the state to PursuingPlayer.
 * isAttacking, set by SlimeCanAttack, allows at most one contact hit per jump.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class GiantSlimeBehaviour : SlimeBossBehaviour
{

    [Header("General Behaviour")]
    public Animator enemyAnim;
    /// <summary>
    /// Base delay between jumps; the offset widens it to a random range.
    /// </summary>
    public float jumpDisabledTime, jumpDisabledTimeOffset = .2f;

    
    public float timeToStartChasingWill = 2f, timeToStartChasingWillOffset = 0.2f;

    [Header("Jump Attack")]
	public float maxJumpHeight;
    public float verticalJumpReduction;
    public float backPushForce;
    public ParticleSystem jumpEffect;
    public float jumpMaxDistance = 100f, jumpPositionOffset = 1f;
    public float shakeTime, shakeForce;

    private bool isJumping;
    private bool jumpingAnimation;
    private bool isAttacking;
    private Vector2 jumpPosition;
    private float attackRadius = 30f;
    
    public override void Init()
    {
        base.Init();

        enemy.IsMiniBoss = true;
        // Unsubscribed in OnHeroDie so a second hero death does not call it again.
        HeroMerchant.OnDie += OnHeroDie;


    }

    private void OnHeroDie()
    {
        HeroMerchant.OnDie -= OnHeroDie;
        HUDManager.Instance.DisableBossHealthBar();
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        PlaylistManager.Instance.FadeOutAllMusic(.5f);
        // Music hook is cleared before the base handler runs.
        enemy.enemyRoom.OnMustPlayMusic = null;
        base.EnemyRoom_OnRoomEnter();
    }

    public override void StartTargetingPlayer()
    {
        base.StartTargetingPlayer();

        // Only the Giant type starts the mini-boss playlist and health bar.
        if (slimeType == SlimeType.Giant)
        {
            PlaylistManager.Instance.StartMinibossFightPlaylist();
            SetBossHealthBar();
        }

    }

    private void SetBossHealthBar()
    {
        // Health changes from here on push the new value to the HUD bar.
        enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, "WANDERER_DLC/GIGANT_SLIME_MINI_BOSS_SCROLL");
        // Two seconds later EnableMovement switches to pursuit; until then ChooseAndApplyAction
        // does nothing.
        DOVirtual.DelayedCall(2.0f, EnableMovement);
    }

    public void EnableMovement()
    {
        bounds = GetCurrentRoomBounds();
        enemyState = EnemyState.PursuingPlayer;
    }

    public void UpdateBossHealthBar(float currentHealth)
    {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }

    public override void ChooseAndApplyAction()
    {
        if (!isJumping && enemyState == EnemyState.PursuingPlayer)
        {
            // isJumping stays true until EnableJump runs after OnJumpFinished, so only one Jump
            // trigger is set per cycle.
            isJumping = true;
            enemyAnim.SetTrigger("Jump");
        }
    }

    public override void AttackHit(GameObject other)
    {
        // Contact counts only while isAttacking; clearing it limits each jump to one hit and one
        // knockback.
        if (other.CompareTag("Player") && isAttacking)
        {
            base.AttackHit(other);
            isAttacking = false;

            PushPlayerBack();
        }
    }

    public void DoJumpAttack()
    {
        // No jump while splitting; jumpingAnimation also blocks confusion during the jump.
        if (isSplitting) return;
        jumpingAnimation = true;
        Vector3 playerPosition = HeroMerchant.Instance.transform.position - transform.position;

        if(playerPosition.magnitude > jumpMaxDistance)
        {
            // The offset to the hero is capped at jumpMaxDistance, so a hero 250 units away with
            // the 100 default gives a 100-unit jump.
            playerPosition = playerPosition.normalized * jumpMaxDistance;
        }

        // Each axis then gets random jitter of up to jumpPositionOffset either way.
        playerPosition = new Vector2(UnityEngine.Random.Range(playerPosition.x - jumpPositionOffset, playerPosition.x + jumpPositionOffset), UnityEngine.Random.Range(playerPosition.y - jumpPositionOffset, playerPosition.y + jumpPositionOffset));

        Vector3 targetPosition = transform.position + playerPosition;


        float xMax = bounds.width / 2f;
        float yMax = bounds.height / 2f;

        // Clamps inside bounds shrunk by fractions of half the size: bounds x 0, width 200 and
        // xBoundOffset 0.2 give x in [20, 180]; y also gets yBoundDownOffset and yBoundUpOffset
        // margins.
        targetPosition = new Vector3(
    Mathf.Clamp(targetPosition.x, bounds.position.x + xMax * xBoundOffset, bounds.position.x + bounds.width - xBoundOffset * xMax),
    Mathf.Clamp(targetPosition.y, yBoundDownOffset + bounds.position.y + yBoundOffset * yMax, bounds.position.y + bounds.height - yBoundOffset * yMax - yBoundUpOffset));

        transform.DOMove(targetPosition, 0.6f).SetEase(Ease.Linear);
        jumpPosition = targetPosition;
        // Ends the jump after 2 s even if nothing calls OnJumpFinished sooner.
        Invoke("OnJumpFinished", 2.0f);
    }

    public void OnJumpFinished()
    {
        // Drops the pending 2-second invoke so a direct call does not finish the jump twice.
        CancelInvoke("OnJumpFinished");

        // With jumpDisabledTime 1 and the 0.2 offset the next jump is allowed after 0.8 to 1.2 s.
        Invoke("EnableJump", UnityEngine.Random.Range(jumpDisabledTime - jumpDisabledTimeOffset, jumpDisabledTime + jumpDisabledTimeOffset));
        isAttacking = false;
        jumpingAnimation = false;
    }

    public void PlayJumpEffect()
    {
        jumpEffect.Play();
    }

    public void SlimeCanAttack()
    {
        isAttacking = true;
    }

    private float ReturnJumpHeight(Vector2 normalizedDirection)
    {
        float jumpHeight = 0f;

        float magnitude = Mathf.Abs(normalizedDirection.x);
        // Height grows with the horizontal share: maxJumpHeight 10 and reduction 0.5 give 5 for a
        // vertical direction and 20 for a horizontal one.
        jumpHeight = maxJumpHeight * (verticalJumpReduction + verticalJumpReduction * magnitude + magnitude);

        return jumpHeight;
    }

    private void EnableJump()
    {
        isJumping = false;
    }

    public void PushPlayerBack()
    {
        // Pushes the hero along the line from the slime to him, scaled by backPushForce.
        HeroMerchant.Instance.heroMerchantController.AddForce((heroMerchantTransform.position - transform.position).normalized * backPushForce);
        Coroutine coroutine = StartCoroutine("WaitAndCheckForHoles");
        // The hole check polls each physics step until it reports a hole and is stopped after
        // stopCheckingHolesDelay regardless; the true argument ignores time scale.
        DOVirtual.DelayedCall(stopCheckingHolesDelay, () => StopCoroutine(coroutine), true);
    }

    private System.Collections.IEnumerator WaitAndCheckForHoles()
    {
        while (true)
        {
            yield return new WaitForFixedUpdate();
            if (HeroMerchant.Instance.heroMerchantController.CheckForHolesAfterPush()) break;
        }
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            AttackHit(other.gameObject);
        }
    }

    public void DoScreenShake()
    {
        CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultStrongtAttackScreenShakeValue"), Random.insideUnitSphere.normalized * 2f, 5);
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultStrongEnemyVibrationIntensity"), Constants.GetFloat("defaultStrongEnemyVibrationDuration"));
    }

    public override bool CanGetConfused()
    {
        return !isSplitting && !jumpingAnimation;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(jumpPosition, 30f);

        Gizmos.color = Color.green;

        Vector2 pos = bounds.position;

        // Green box centred on the room and shrunk by the bound offsets; red sphere marks the last
        // jump target.
        Gizmos.DrawWireCube(new Vector2(pos.x + bounds.width * 0.5f, bounds.position.y + bounds.height * 0.5f), new Vector2(bounds.width * (1f - xBoundOffset), bounds.height * (1f - yBoundOffset)));
    }

    protected override void OnDeath()
    {
        base.OnDeath();		
    }

    private void OnDisable()
    {
        // Hides the scroll and boss bar whenever the slime is disabled.
        GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath(0f);
        HUDManager.Instance.DisableBossHealthBarAndName();
    }
}
