/*
 * Crossfades the town music toward a location theme while the hero is within radius of this object
 * in the morning. It checks twice a second. When the hero is inside, this type's playlist fades to
 * full and the main town playlist to silence over 0.5 s, and leaving reverses both. The static
 * insideVariation records the last instance that claimed the hero, so only that instance fades
 * back out.
 */
using DG.Tweening;
using UnityEngine;

public class RadiusTownMusicVariation : MonoBehaviour
{
	private void Start()
	{
		base.InvokeRepeating("CheckVariationVolume", 0f, 0.5f);
	}

	private void CheckVariationVolume()
	{
		// Outside the morning nothing runs, so volumes stay where they were.
		if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning)
		{
			if (HeroMerchant.Instance && Vector3.Distance(base.transform.position, HeroMerchant.Instance.transform.position) < this.radius)
			{
				// Runs on every check while the hero is inside, repeating the same fade target.
				this.PlayVariationAtVolume(1f);
				RadiusTownMusicVariation.insideVariation = this;
			}
			else if (RadiusTownMusicVariation.insideVariation == this)
			{
				RadiusTownMusicVariation.insideVariation = null;
				this.PlayVariationAtVolume(0f);
			}
		}
	}

	private void PlayVariationAtVolume(float volume = 0f)
	{
		switch (this.type)
		{
		case RadiusTownMusicVariation.VariationType.Blacksmith:
			PlaylistManager.Instance.townBlacksmithPlaylistController.FadeToVolume(volume, 0.5f, null);
			break;
		case RadiusTownMusicVariation.VariationType.Witch:
			PlaylistManager.Instance.townWitchPlaylistController.FadeToVolume(volume, 0.5f, null);
			break;
		case RadiusTownMusicVariation.VariationType.Rival:
			PlaylistManager.Instance.townRivalPlaylistController.FadeToVolume(volume, 0.5f, null);
			break;
		case RadiusTownMusicVariation.VariationType.Hawker:
			PlaylistManager.Instance.townHawkerPlaylistController.FadeToVolume(volume, 0.5f, null);
			break;
		case RadiusTownMusicVariation.VariationType.Banker:
			PlaylistManager.Instance.townBankerPlaylistController.FadeToVolume(volume, 0.5f, null);
			break;
		}
		// The main town volume is the complement, so a variation volume of 1 gives 0 here.
		PlaylistManager.Instance.townPlaylistController.FadeToVolume(1f - volume, 0.5f, null);
	}

	public RadiusTownMusicVariation.VariationType type;

	public float radius;

	public float outterRadius;

	public static RadiusTownMusicVariation insideVariation;

	public enum VariationType
	{
		Blacksmith,
		Witch,
		Rival,
		Hawker,
		Banker
	}
}
