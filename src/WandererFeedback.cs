using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD warning of the wanderer in the dungeon: it starts seeking shortly before the wanderer
/// comes and turns angry when it appears. A hide that keeps the status (a panel covering the HUD)
/// is undone by RestoreStatus(); any other hide ends the warning.
/// </summary>
public class WandererFeedback : MonoBehaviour
{
	public enum Status { None, Seeking, Angry }

	public Status status;

	[Header("Art")]
	public CanvasGroup canvasGroup;
	public Image image;
	public List<Sprite> seekAnimation = new List<Sprite>();
	public List<Sprite> angryAnimation = new List<Sprite>();
	public float framesPerSecond = 12f;
	public float fadeDuration = 0.3f;

	private Status _statusToRestore;
	private Tween _spriteAnimation;

	private void Awake()
	{
		if (!canvasGroup)
		{
			canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
		}
		canvasGroup.alpha = 0f;
	}

	public void PlaySeekAnimation()
	{
		Show(Status.Seeking, seekAnimation);
	}

	public void PlayAngryAnimation()
	{
		Show(Status.Angry, angryAnimation);
	}

	/// <summary>
	/// Fades the warning out. With keepStatus the status shown is kept for RestoreStatus(); a second
	/// such hide keeps the first one's.
	/// </summary>
	public Tween PlayHideAnimation(bool keepStatus)
	{
		if (!keepStatus)
		{
			_statusToRestore = Status.None;
		}
		else if (status != Status.None)
		{
			_statusToRestore = status;
		}
		status = Status.None;
		StopSpriteAnimation();
		return canvasGroup.DOFade(0f, fadeDuration).SetUpdate(true);
	}

	public void RestoreStatus()
	{
		RestoreStatus(_statusToRestore);
	}

	public void RestoreStatus(Status previous)
	{
		switch (previous)
		{
			case Status.Seeking:
				PlaySeekAnimation();
				break;
			case Status.Angry:
				PlayAngryAnimation();
				break;
			default:
				PlayHideAnimation(false);
				break;
		}
	}

	private void Show(Status newStatus, List<Sprite> frames)
	{
		status = newStatus;
		_statusToRestore = Status.None;
		StopSpriteAnimation();
		if (image && frames.Count > 0)
		{
			image.sprite = frames[0];
			_spriteAnimation = image.DOSprite(frames, framesPerSecond).SetSpeedBased().SetLoops(-1, LoopType.Restart).SetUpdate(true);
		}
		canvasGroup.DOFade(1f, fadeDuration).SetUpdate(true);
	}

	private void StopSpriteAnimation()
	{
		if (_spriteAnimation != null)
		{
			_spriteAnimation.Kill();
			_spriteAnimation = null;
		}
	}
}
