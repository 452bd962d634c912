/*
 * Runs a training-dummy enemy that does nothing on room entry, never chooses an action, and
 * returns to full health after being hit. It also has helpers that pick a random obstacle-free
 * point inside the room bounds and turn the sprite and animator toward a target point.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

public class DummyBehaviour : EnemyBehaviour
{
	[Header("Dummy")]
	public LayerMask mask;

	public ParticleSystem ghostDashParticles;
	public ParticleSystem ghostTangibleParticles;
	public Animator flamesAnimator;
	public AnimationClip idleClipDown;
	public AnimationClip idleBreakClipDown;

	private SpriteRenderer ghostSpriteRenderer;

	const string MOVING_UP_BOOL_KEY = "MovingUp";

	const string START_DASH_UP_TRIGG_KEY = "StartDash";

	const string GHOST_WAS_ROLLED_TRIGG_KEY = "GhostWasRolled";

	const string RECOVER_TRIGG_kKEY = "Recover";

	const string FINISH_DASH_TRIGG_KEY = "FinishDash";

	const string IDLE_UP_STATE_NAME = "IdleUp";

	const string IDLE_DOWN_STATE_NAME = "IdleDown";

	const string FLAMES_HIDE = "Hide";

	private UnityEngine.Rect bounds;

	private AnimatorOverrideController mAnimatorOverride;

	/// <summary>
	/// Margin kept from every room edge by ClampPosition.
	/// </summary>
	private float objectOffset = 20f;

	private Tween recoverHealthTween;

	public override void Init()
	{
		base.Init();
	}

	public override void EnemyRoom_OnRoomEnter()
	{
	}

	public override void OnPlayerLeaveRoom()
	{
		transform.DOKill();
		base.OnPlayerLeaveRoom();
	}

	public override void ChooseAndApplyAction()
	{
	}

	protected override void OnDeath()
	{
		base.OnDeath();
	}

	public override void HealthDecreasedWhenHit(float newValue)
	{
		// Every hit restarts a one-second timer, so health refills one second after the last hit.
		// If health drops below 100, it refills at once, before the base handler runs.
		if (recoverHealthTween != null) recoverHealthTween.Kill();

		recoverHealthTween = DOVirtual.DelayedCall(1f, RecoverFullHealth);

		if (newValue < 100) RecoverFullHealth();

		base.HealthDecreasedWhenHit(newValue);
	}

	public void RecoverFullHealth()
	{
		enemy.enemyStats.CurrentHealth = enemy.enemyStats.maxHealth;
	}

	private void GetAndClampNewPosition(ref UnityEngine.Vector2 pos)
	{
		// Obstacles are risen obstacles, sunken obstacles and level boundaries.
		LayerMask main = (1 << LayerMask.NameToLayer("RisenObstacle")) | (1 << LayerMask.NameToLayer("SunkenObstacle")) | (1 << LayerMask.NameToLayer("LevelBoundary"));
		bool freeSpotFound = false;
		// Makes up to five random tries. A 9x9 box cast with zero distance checks for overlap at
		// the point. If every try is blocked, the last random point is kept and still clamped.
		for (int i = 5; !freeSpotFound && i > 0; i--)
		{
			pos.x = UnityEngine.Random.Range(bounds.xMin, bounds.xMax);
			pos.y = UnityEngine.Random.Range(bounds.yMin, bounds.yMax);
			var raycastHit2D = Physics2D.BoxCast(pos, UnityEngine.Vector2.one * 9f, 0f, UnityEngine.Vector2.zero, Mathf.Infinity, main);
			if (raycastHit2D.collider == null)
			{
				freeSpotFound = true;
			}
		}
		ClampPosition(ref pos);
	}

	private void ClampPosition(ref UnityEngine.Vector2 pos)
	{
		// Room bounds are loaded the first time they are needed, detected by a zero height.
		if (bounds.height == 0f)
		{
			bounds = enemy.enemyRoom.GetRoomBounds();
		}
		// Keeps the point objectOffset inside each edge. For example, xMin 0 and xMax 200 give x
		// within [20,180].
		pos.x = Mathf.Clamp(pos.x, bounds.xMin + objectOffset, bounds.xMax - objectOffset);
		pos.y = Mathf.Clamp(pos.y, bounds.yMin + objectOffset, bounds.yMax - objectOffset);
	}

	private void LookToDirection(UnityEngine.Vector2 newPosition)
	{
		// Flips the sprite when the target is to the left and sets MovingUp when the target is
		// level with or above the dummy.
		if (newPosition.x < base.transform.position.x)
		{
			ghostSpriteRenderer.flipX = true;
		}
		else
		{
			ghostSpriteRenderer.flipX = false;
		}
		if (newPosition.y < base.transform.position.y)
		{
			enemyAnimator.SetBool(MOVING_UP_BOOL_KEY, false);
		}
		else
		{
			enemyAnimator.SetBool(MOVING_UP_BOOL_KEY, true);
		}
	}
}
