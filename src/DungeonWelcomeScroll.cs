/*
 * Shows a dungeon-entry title card. A backdrop fades in, a scroll image and the title text slide
 * up to y 55, and a sprite-frame animation chosen by culture plays. The floor text and two side
 * points fade in, and after idleLength the frames play backwards, the scroll slides off below by
 * its own height, the backdrop fades out and Disable runs. Each Enable overload queues every tween
 * at once, so the whole sequence rests on the delays measured from the call. The boss-death hide
 * methods use SetUpdate(true), so they keep running even when Time.timeScale is zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using EvsaLin.Languages.I2;
using DarkTonic.MasterAudio;

public class DungeonWelcomeScroll : Panel
{
	[Header ("DungeonWelcomeScroll")]
	public float appearLength;
	/// <summary>
	/// Seconds the card is held fully shown before the roll-up frames, the fade-outs and the
	/// slide-out begin.
	/// </summary>
	public float idleLength;

	[Header ("Animation References")]
	public List<Sprite> golemScrollAnimation;
	public List<Sprite> forestScrollAnimation;
	public List<Sprite> desertScrollAnimation;
	public List<Sprite> technologyScrollAnimation;
	public List<Sprite> uknownScrollAnimation;
	public List<Sprite> wandererScrollAnimation;
	public List<Sprite> wandererBossScrollAnimation;

	[Header ("References")]
	public Image imageFade;
	public Image imageScroll;
	public Image imagePointLeft;
	public Image imagePointRight;
	public Text textDungeon;
	public Text textFloor;
	/// <summary>
	/// curve eases the upward slide-in, and reverseCurve eases each downward slide-out.
	/// </summary>
	public AnimationCurve curve;
	public AnimationCurve reverseCurve;

	/// <summary>
	/// Sets the title, floor text, backdrop and points to alpha 0 so the later DOFade(1f) calls
	/// fade in from invisible. The scroll image is hidden by disabling it in Enable instead.
	/// </summary>
	void Start ()
    {
		Color32 transparent = new Color32 (255, 255, 255, 0);
		textDungeon.color = transparent;
		textFloor.color = transparent;
		imageFade.color = transparent;
		imagePointLeft.color = transparent;
		imagePointRight.color = transparent;
	}

	/// <summary>
	/// Shows the card with a title looked up from a localization key. It has no floor number and no
	/// music change. The title tweens are not killed or faded here, so the title stays on screen at
	/// y 55.
	/// </summary>
	public void Enable (ItemMaster.Culture culture, string I2LocName)
    {
		base.Enable ();
		// Keeps the scroll image hidden until 0.8 × appearLength, when its frames begin, so the
		// scroll is not drawn before its animation starts.
		imageScroll.enabled = false;

		List<Sprite> currentScroll = null;

		// Merchant leaves currentScroll null, so DOSprite plays no frames and the Reverse calls
		// are skipped; any culture without a case of its own falls through to the golem artwork.
		switch (culture) {
		    case ItemMaster.Culture.Merchant:
			    break;
		    case ItemMaster.Culture.Golem:
		    default:
			    currentScroll = golemScrollAnimation;
			    break;
		    case ItemMaster.Culture.Forest:
			    currentScroll = forestScrollAnimation;
			    break;
		    case ItemMaster.Culture.Desert:
			    currentScroll = desertScrollAnimation;
			    break;
		    case ItemMaster.Culture.Tech:
			    currentScroll = technologyScrollAnimation;
			    break;
		    case ItemMaster.Culture.Unknown:
			    currentScroll = uknownScrollAnimation;
			    break;
			case ItemMaster.Culture.Wanderer:
				currentScroll = wandererScrollAnimation;
				break;
		}

		// Wanderer skips the roll-up frames and their sound and plays its own appear sound.
		// Otherwise both branches build the same timeline.
		if (culture != ItemMaster.Culture.Wanderer) {
			// Stops tweens left on the title from an earlier showing, so they don't fight the new
			// slide and fade.
			DOTween.Kill (textDungeon);
			DOTween.Kill (textDungeon.rectTransform);

			imageFade.DOFade (1f, appearLength)	
				.OnStart (() => {
					MasterAudio.PlaySound ("gui_dungeon_scroll");
				});

			imageScroll.rectTransform.DOAnchorPosY (55f, appearLength)
				.SetEase (curve);
			textDungeon.rectTransform.DOAnchorPosY (55f, appearLength)
				.SetEase (curve);
			// With appearLength 1 and idleLength 2 the frames start at 0.8 and the title fades in
			// from 1 to 2. The floor text and points fade in from 1.2 to 2.2. Roll-up and the
			// fade-outs start at 3, the slide-out runs from 3.7 to 4.7, and the backdrop fades
			// from 5 to 6.
			DOVirtual.DelayedCall (appearLength * 0.8f, () => {
				imageScroll.enabled = true;
			});
			// SetSpeedBased makes DOTween read 12 as a speed rather than a duration, so a longer
			// frame list plays for longer.
			imageScroll.DOSprite (currentScroll, 12f)
				.SetSpeedBased ()
				.SetDelay (appearLength * 0.8f);

			textDungeon.DOFade (1f, 1f).SetDelay (appearLength);
			textFloor.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);
			imagePointLeft.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);
			imagePointRight.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);

			textDungeon.text = Localization.Get (I2LocName);
			textFloor.text = string.Empty;
			textFloor.gameObject.SetActive (true);

			// Reverses the shared list so the second DOSprite walks the frames from last to first
			// and rolls the scroll back up.
			if (currentScroll != null) currentScroll.Reverse ();

			imageScroll.DOSprite (currentScroll, 12f)
				.SetSpeedBased ()
				.SetDelay (appearLength + idleLength)
				.OnStart (() => {
					MasterAudio.PlaySound ("gui_dungeon_scroll");
				});
			textFloor.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			imagePointLeft.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			imagePointRight.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			// Slides to minus the scroll's own height. It starts 0.7 s after the roll-up begins,
			// so the frames have time to play first.
			imageScroll.rectTransform.DOAnchorPosY (-imageScroll.rectTransform.sizeDelta.y, appearLength)
				.SetDelay (appearLength + idleLength + 0.7f)
				.SetEase (reverseCurve);
			imageFade.DOFade (0f, appearLength)	
				.SetDelay (appearLength * 2f + idleLength + 1f);

			// Puts the serialized list back in its inspector order, so the next call unrolls
			// forward again.
			if (currentScroll != null) currentScroll.Reverse ();

			// Fires at the same moment the backdrop fade-out starts, appearLength × 2 + idleLength
			// + 1 after the call.
			DOVirtual.DelayedCall (appearLength * 2f + idleLength + 1f, Disable);
		} else {
			DOTween.Kill (textDungeon);
			DOTween.Kill (textDungeon.rectTransform);

			imageFade.DOFade (1f, appearLength)	
				.OnStart (() => {
					MasterAudio.PlaySound ("WandererDungeonScroll");
				});

			imageScroll.rectTransform.DOAnchorPosY (55f, appearLength)
				.SetEase (curve);
			textDungeon.rectTransform.DOAnchorPosY (55f, appearLength)
				.SetEase (curve);
			DOVirtual.DelayedCall (appearLength * 0.8f, () => {
				imageScroll.enabled = true;
			});
			imageScroll.DOSprite (currentScroll, 12f)
				.SetSpeedBased ()
				.SetDelay (appearLength * 0.8f);

			textDungeon.DOFade (1f, 1f).SetDelay (appearLength);
			textFloor.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);
			imagePointLeft.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);
			imagePointRight.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);

			textDungeon.text = Localization.Get (I2LocName);
			textFloor.text = string.Empty;
			textFloor.gameObject.SetActive (true);

			textFloor.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			imagePointLeft.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			imagePointRight.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			imageScroll.rectTransform.DOAnchorPosY (-imageScroll.rectTransform.sizeDelta.y, appearLength)
				.SetDelay (appearLength + idleLength + 0.7f)
				.SetEase (reverseCurve);
			imageFade.DOFade (0f, appearLength)	
				.SetDelay (appearLength * 2f + idleLength + 1f);

			DOVirtual.DelayedCall (appearLength * 2f + idleLength + 1f, Disable);
		}
	}

	/// <summary>
	/// Builds the title from culture and the boss flags, shows the floor as a Roman numeral, and
	/// restarts the dungeon music for non-boss floors. For bosses the floor line is hidden, and the
	/// title is neither faded nor slid out, which is left to HideDungeonWelcomeScrollOnBossDeath.
	/// </summary>
	public void Enable (ItemMaster.Culture culture, int level, bool isBoss = false, bool isMiniBoss = false, bool isCorrupted = false)
    {
		base.Enable ();
		imageScroll.enabled = false;

		List<Sprite> currentScroll = null;
		// Stays empty for Merchant, which has no case that sets it.
		string description = string.Empty;

		switch (culture) {
		    case ItemMaster.Culture.Merchant:
			    break;
		    case ItemMaster.Culture.Golem:
		    default:
			    currentScroll = golemScrollAnimation;
				// isMiniBoss is checked before isBoss, so a call with both set shows the mini-boss
				// text. isCorrupted only picks between the two mini-boss keys here.
				description = isMiniBoss ? Localization.Get ("GUI/" + ((isCorrupted) ? "GOLEM_CORRUPTED_MINI_BOSS_SCROLL" : "GOLEM_NORMAL_MINI_BOSS_SCROLL")) : Localization.Get ("GUI/" + ((isBoss) ? "SCROLL_GOLEM_KING" : "SCROLL_GOLEM_DUNGEON"));
			    break;
		    case ItemMaster.Culture.Forest:
			    currentScroll = forestScrollAnimation;
				description = isMiniBoss ? Localization.Get ("GUI/" + ((isCorrupted) ? "FOREST_CORRUPTED_MINI_BOSS_SCROLL" : "FOREST_NORMAL_MINI_BOSS_SCROLL")) : Localization.Get ("GUI/" + ((isBoss) ? "SCROLL_CARNIVOROUS_MUTAE" : "SCROLL_FOREST_DUNGEON"));
			    break;
		    case ItemMaster.Culture.Desert:
			    currentScroll = desertScrollAnimation;
				description = isMiniBoss ? Localization.Get ("GUI/" + ((isCorrupted) ? "DESERT_CORRUPTED_MINI_BOSS_SCROLL" : "DESERT_NORMAL_MINI_BOSS_SCROLL")) : Localization.Get ("GUI/" + ((isBoss) ? "SCROLL_DESERT_BOSS" : "SCROLL_DESERT_DUNGEON"));
			    break;
		    case ItemMaster.Culture.Tech:
			    currentScroll = technologyScrollAnimation;
				description = isMiniBoss ? Localization.Get ("GUI/" + ((isCorrupted) ? "TECH_CORRUPTED_MINI_BOSS_SCROLL" : "TECH_NORMAL_MINI_BOSS_SCROLL")) : Localization.Get ("GUI/" + ((isBoss) ? "SCROLL_TECHNOLOGY_BOSS" : "SCROLL_TECHNOLOGY_DUNGEON"));
			    break;
		    case ItemMaster.Culture.Unknown:
			    currentScroll = uknownScrollAnimation;
				// Unknown ignores isMiniBoss and isCorrupted and only tells boss from dungeon.
				description = Localization.Get ("GUI/" + ((isBoss) ? "SCROLL_UKNOWN_BOSS" : "SCROLL_UKNOWN_DUNGEON"));
			    break;
			case ItemMaster.Culture.Wanderer:
				// Wanderer has a separate boss frame list as well as separate text keys taken from
				// the WANDERER_DLC group.
				currentScroll = isBoss ? wandererBossScrollAnimation : wandererScrollAnimation;
				description = Localization.Get (isBoss ? "WANDERER_DLC/WANDERER_PHASE_ONE_BOSS_SCROLL" : "GUI/SCROLL_WANDERER_DUNGEON");
				// isCorrupted replaces the Wanderer text whether or not isBoss is set.
				if (isCorrupted) {
					description = Localization.Get ("WANDERER_DLC/WANDERER_PHASE_TWO_BOSS_SCROLL");
				}
				break;
		}

		// Waits 0.45 s, then stops all music and starts the playlist for this level and culture.
		// Boss entries leave the current music as it is.
		if (!isBoss) {
			DOVirtual.DelayedCall (0.45f, () => {
				PlaylistManager.Instance.StopAllMusic (true);
				PlaylistManager.Instance.StartDungeonPlaylist (level, culture);
			});
		}

		if (culture != ItemMaster.Culture.Wanderer) {
			DOTween.Kill (textDungeon);
			DOTween.Kill (textDungeon.rectTransform);

			imageFade.DOFade (1f, appearLength)	
				.OnStart (() => {
					MasterAudio.PlaySound ("gui_dungeon_scroll");
				});

			imageScroll.rectTransform.DOAnchorPosY (55f, appearLength)
				.SetEase (curve);
			textDungeon.rectTransform.DOAnchorPosY (55f, appearLength)
				.SetEase (curve);
			DOVirtual.DelayedCall (appearLength * 0.8f, () => {
				imageScroll.enabled = true;
			});
			imageScroll.DOSprite (currentScroll, 12f)
				.SetSpeedBased ()
				.SetDelay (appearLength * 0.8f);

			textDungeon.DOFade (1f, 1f).SetDelay (appearLength);
			textFloor.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);
			imagePointLeft.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);
			imagePointRight.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);

			textDungeon.text = description;
			if (!isBoss) {
				// level is zero-based, so level 0 shows "I" and level 9 shows "X". From level 10
				// up, GetRomanNumber returns an empty string and only the label remains.
				textFloor.text = Localization.Get ("GUI/SCROLL_FLOOR ") + GetRomanNumber (level + 1);
			} else {
				textFloor.text = string.Empty;
			}
			// Hides the floor line for bosses, so its fade tweens run on an inactive object.
			textFloor.gameObject.SetActive (!isBoss);

			if (currentScroll != null) currentScroll.Reverse ();

			imageScroll.DOSprite (currentScroll, 12f)
				.SetSpeedBased ()
				.SetDelay (appearLength + idleLength)
				.OnStart (() => {
					MasterAudio.PlaySound ("gui_dungeon_scroll");
				});
			textFloor.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			imagePointLeft.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			imagePointRight.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			imageScroll.rectTransform.DOAnchorPosY (-imageScroll.rectTransform.sizeDelta.y, appearLength)
				.SetDelay (appearLength + idleLength + 0.7f)
				.SetEase (reverseCurve);
			// Only non-boss titles fade and slide out with the scroll. A boss title stays in place
			// for the boss-death hide.
			if (!isBoss) {
				textDungeon.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
				textDungeon.rectTransform.DOAnchorPosY (-imageScroll.rectTransform.sizeDelta.y, appearLength)
					.SetDelay (appearLength + idleLength + 0.7f)
					.SetEase (reverseCurve);
			}
			imageFade.DOFade (0f, appearLength)	
				.SetDelay (appearLength * 2f + idleLength + 1f);

			if (currentScroll != null) currentScroll.Reverse ();

			DOVirtual.DelayedCall (appearLength * 2f + idleLength + 1f, Disable);
		} else {
			DOTween.Kill (textDungeon);
			DOTween.Kill (textDungeon.rectTransform);

			imageFade.DOFade (1f, appearLength)	
				.OnStart (() => {
					MasterAudio.PlaySound ("WandererDungeonScroll");
				});

			imageScroll.rectTransform.DOAnchorPosY (55f, appearLength)
				.SetEase (curve);
			textDungeon.rectTransform.DOAnchorPosY (55f, appearLength)
				.SetEase (curve);
			DOVirtual.DelayedCall (appearLength * 0.8f, () => {
				imageScroll.enabled = true;
			});
			imageScroll.DOSprite (currentScroll, 12f)
				.SetSpeedBased ()
				.SetDelay (appearLength * 0.8f);

			textDungeon.DOFade (1f, 1f).SetDelay (appearLength);
			textFloor.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);
			imagePointLeft.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);
			imagePointRight.DOFade (1f, 1f).SetDelay (appearLength + 0.2f);

			textDungeon.text = description;
			if (!isBoss) {
				textFloor.text = Localization.Get ("GUI/SCROLL_FLOOR ") + GetRomanNumber (level + 1);
			} else {
				textFloor.text = string.Empty;
			}
			textFloor.gameObject.SetActive (!isBoss);

			textFloor.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			imagePointLeft.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			imagePointRight.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
			imageScroll.rectTransform.DOAnchorPosY (-imageScroll.rectTransform.sizeDelta.y, appearLength)
				.SetDelay (appearLength + idleLength + 0.7f)
				.SetEase (reverseCurve);
			if (!isBoss) {
				textDungeon.DOFade (0f, 1f).SetDelay (appearLength + idleLength);
				textDungeon.rectTransform.DOAnchorPosY (-imageScroll.rectTransform.sizeDelta.y, appearLength)
					.SetDelay (appearLength + idleLength + 0.7f)
					.SetEase (reverseCurve);
			}
			imageFade.DOFade (0f, appearLength)	
				.SetDelay (appearLength * 2f + idleLength + 1f);

			DOVirtual.DelayedCall (appearLength * 2f + idleLength + 1f, Disable);
		}
	}

	/// <summary>
	/// Fades the boss title over the given number of seconds. After a 0.7 s delay it slides both
	/// the scroll and the title down by the scroll's height, on unscaled time. It leaves the
	/// backdrop alone and does not call Disable.
	/// </summary>
	public void HideDungeonWelcomeScrollOnBossDeath (float time)
    {
		textDungeon.DOFade (0f, time).SetUpdate(true);
		imageScroll.rectTransform.DOAnchorPosY (-imageScroll.rectTransform.sizeDelta.y, appearLength)
			.SetDelay (0.7f)
            .SetUpdate(true)
            .SetEase (reverseCurve);
		textDungeon.rectTransform.DOAnchorPosY (-imageScroll.rectTransform.sizeDelta.y, appearLength)
			.SetDelay (0.7f)
            .SetUpdate(true)
            .SetEase (reverseCurve);
	}

	/// <summary>
	/// Same slide-out, but the title fade waits appearLength + idleLength. The title slide also
	/// waits that long plus 0.7, while the scroll slides after only 0.7 s.
	/// </summary>
	public void HideDungeonWelcomeScrollOnBossDeath ()
    {
		textDungeon.DOFade (0f, 1f)
			.SetDelay (appearLength + idleLength)
            .SetUpdate(true);
		imageScroll.rectTransform.DOAnchorPosY (-imageScroll.rectTransform.sizeDelta.y, appearLength)
			.SetDelay (0.7f)
            .SetUpdate(true)
            .SetEase (reverseCurve);
		textDungeon.rectTransform.DOAnchorPosY (-imageScroll.rectTransform.sizeDelta.y, appearLength)
			.SetDelay (appearLength + idleLength + 0.7f)
            .SetUpdate(true)
            .SetEase (reverseCurve);
	}

	/// <summary>
	/// Only forwards to Panel.Disable. The delayed calls in Enable pass this method as the
	/// callback.
	/// </summary>
	public override void Disable () 
    {
		base.Disable ();	
	}

	/// <summary>
	/// Maps 1 to 10 to Roman numerals. Zero, negative numbers and anything above 10 give an empty
	/// string.
	/// </summary>
	private string GetRomanNumber (int v)
    {
		switch (v) {
		case 1:
			return "I";
		case 2:
			return "II";
		case 3:
			return "III";
		case 4:
			return "IV";
		case 5:
			return "V";
		case 6:
			return "VI";
		case 7:
			return "VII";
		case 8:
			return "VIII";
		case 9:
			return "IX";
		case 10:
			return "X";
		default:
			return string.Empty;
		}
	}
}
