/*
 * Shows two looping hologram sprites that open as the hero comes near and collapse as the hero
 * leaves. Update only calls ToggleHologram when the hero crosses activationDistance, tracked by
 * willIsNear, so the sound and tweens fire once per crossing.
 */
using DG.Tweening;
using UnityEngine;

public class WandererHologramAnimation : MonoBehaviour
{
	#region Inspector Variables [ Exposed ]
	
	public SpriteRenderer hologram01;
	public SpriteRenderer hologram02;
	
	
	
	public SpriteAnimationData hologram01Animation;
	public SpriteAnimationData hologram02Animation;

	public float activationDistance = 512f;

	
	
	#endregion
	
	private bool willIsNear;
	
	// Use this for initialization
	void Start ()
	{
		hologram01Animation.PlayOnSpriteRenderer(hologram01).SetLoops(-1);
		hologram02Animation.PlayOnSpriteRenderer(hologram02).SetLoops(-1);
	}
	
	void Update ()
	{
		Vector3 heroMerchantPosition = HeroMerchant.Instance.transform.position;
		float distanceToHeroMerchant = Vector3.Distance(heroMerchantPosition, transform.position);
		// With the default 512, a hero 500 units away opens the holograms and one 600 away closes
		// them. A hero at exactly 512 counts as far.
		if (distanceToHeroMerchant < activationDistance)
		{
			if (!willIsNear)
			{
				willIsNear = true;
				ToggleHologram(true);
			}
		}
		else
		{
			if (willIsNear)
			{
				willIsNear = false;
				ToggleHologram(false);
			}
		}
	}

	private void ToggleHologram(bool toggleOn)
	{
		// Running tweens are killed without completing, so a reverse toggle starts from the
		// current scale rather than jumping to the end.
		DOTween.Kill(hologram01.transform, false);
		DOTween.Kill(hologram02.transform, false);
		
		if (toggleOn)
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound("wandererhologram_on");
			hologram01.transform.DOScale(	new Vector3(1, 1, 1), 	0.2f)
				.SetEase(Ease.InOutElastic);
			hologram02.transform.DOScale(	new Vector3(1, 1, 1), 0.2f)
				.SetEase(Ease.InOutElastic).SetDelay(0.1f);
		}
		else
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound("wandererhologram_off");
			hologram01.transform.DOScale(	new Vector3(0, 1, 1), 	0.2f)
				.SetEase(Ease.InOutElastic);
			hologram02.transform.DOScale(	new Vector3(0, 1, 1), 0.2f)
				.SetEase(Ease.InOutElastic).SetDelay(0.1f);
		}
	}

	private void OnDrawGizmosSelected()
	{
		
	}
}
