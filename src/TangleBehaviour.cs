/*
 * Adds a side-to-side sway to an enemy's navigation velocity while it targets the hero and is more
 * than 1.5 tiles, in diamond distance, from the hero's collider center. On death it records Golem
 * and Forest tangle kills in hero statistics.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class TangleBehaviour : EnemyBehaviour
{
	public EnemyBehaviour.CommonEnemyCulture tangleCulture;

	private float index;

	private float originalAmplitudeX = 50f;

	private float originalAmplitudeY = 50f;

	private float amplitudeX = 50f;

	private float amplitudeY = 50f;

	private float omegaX = 2f;

	private float omegaY = 2f;

	/// <summary>
	/// Empty override, so no death sound plays.
	/// </summary>
	public override void PlayDeathSound()
	{
	}

	public override void Init()
	{
		base.Init();
		// Random.Range(-1, 2) yields -1, 0 or 1, so each amplitude stays positive with chance 2/3
		// and flips sign otherwise.
		this.originalAmplitudeX *= (float)((UnityEngine.Random.Range(-1, 2) >= 0) ? 1 : -1);
		this.originalAmplitudeY *= (float)((UnityEngine.Random.Range(-1, 2) >= 0) ? 1 : -1);
	}

	public void LateUpdate()
	{
		if (this.targetPlayer)
		{
			Vector3 heroColliderCenter = (Vector3)((Vector2)this.heroMerchantTransform.position + HeroMerchant.Instance.heroMerchantController.GetColliderOffsset());
			float distanceToHero = Extensions.DiamondDistance(heroColliderCenter, base.transform.position);
			if (distanceToHero > Constants.GetFloat("tileSize") * 1.5f)
			{
				Vector2 toHero = this.heroMerchantTransform.position - base.transform.position;
				// The sway runs across the approach: a mainly horizontal offset to the hero gets
				// vertical sway, and the reverse.
				if (Mathf.Abs(toHero.x) > Mathf.Abs(toHero.y))
				{
					this.amplitudeY = this.originalAmplitudeY;
					this.amplitudeX = 0f;
				}
				else
				{
					this.amplitudeY = 0f;
					this.amplitudeX = this.originalAmplitudeX;
				}
				// index is accumulated time; with omega 2 the cosine repeats every pi seconds
				// (about 3.14), with a peak magnitude of 50.
				this.index += Time.deltaTime;
				float swayX = this.amplitudeX * Mathf.Cos(this.omegaX * this.index);
				float swayY = this.amplitudeY * Mathf.Cos(this.omegaY * this.index);
				LayerMask layerMask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("EnemyBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle");
				RaycastHit2D raycastHit2D = Physics2D.Raycast(base.transform.position, new Vector2(swayX, swayY), 30f, layerMask);
				// Sway is added only when nothing blocks the 30 units along it.
				if (raycastHit2D.collider == null)
				{
					this.enemy.navAgent.velocity += new Vector2(swayX, swayY) * ((!(raycastHit2D.collider == null)) ? (Vector2.Distance(raycastHit2D.point, base.transform.position) / 30f) : 1f);
				}
			}
		}
	}

	protected override void OnDeath()
	{
		base.OnDeath();
	switch (this.tangleCulture)
		{
		case EnemyBehaviour.CommonEnemyCulture.Golem:
			HeroStatistics.Instance.RegisterGolemTangleDeath();
			break;
		case EnemyBehaviour.CommonEnemyCulture.Forest:
			HeroStatistics.Instance.RegisterForestTangleDeath();
			break;
		}
	}
}
