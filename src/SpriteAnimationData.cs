using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A frame animation: its sprites, shown in order at fps frames per second. Playing it runs a
/// linear tween over the frames on a sprite renderer or a UI image; the tween's target is that
/// renderer or image, so killing the target's tweens stops the animation.
/// </summary>
[CreateAssetMenu(fileName = "SpriteAnimationData", menuName = "Scriptables/SpriteAnimationData")]
public class SpriteAnimationData : ScriptableObject
{
	public List<Sprite> sprites = new List<Sprite>();
	public float fps = 12f;

	/// <summary>
	/// Seconds for one pass over all the frames.
	/// </summary>
	public float GetAnimationDuration()
	{
		return fps > 0f ? sprites.Count / fps : 0f;
	}

	/// <summary>
	/// Plays the frames on the renderer, starting at startFrame; each pass (and each loop) shows
	/// every frame once, wrapping round to the start.
	/// </summary>
	public Tweener PlayOnSpriteRenderer(SpriteRenderer spriteRenderer, int startFrame = 0)
	{
		return Play(startFrame, sprite => spriteRenderer.sprite = sprite).SetTarget(spriteRenderer);
	}

	/// <summary>
	/// Plays the frames on the image; setNativeSize resizes the image to each frame's sprite.
	/// </summary>
	public Tweener PlayOnImage(Image image, bool setNativeSize = false)
	{
		return Play(0, sprite =>
		{
			image.sprite = sprite;
			if (setNativeSize)
			{
				image.SetNativeSize();
			}
		}).SetTarget(image);
	}

	private Tweener Play(int startFrame, Action<Sprite> show)
	{
		int count = sprites.Count;
		Action<float> showFrame = frame =>
		{
			if (count > 0)
			{
				show(sprites[Mathf.FloorToInt(frame) % count]);
			}
		};
		float current = startFrame;
		// A whole pass over the frames (at least one frame long, so a loop never takes no time).
		float duration = Mathf.Max(count, 1) / (fps > 0f ? fps : 1f);
		return DOTween.To(() => current, x =>
		{
			current = x;
			showFrame(Mathf.Min(x, startFrame + count - 0.001f));
		}, startFrame + count, duration).SetEase(Ease.Linear);
	}
}
