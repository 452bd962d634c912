// Stand-in for the DOTween plug-in (DG.Tweening.DOVirtual): tweens with no target, a value sent to
// a callback and a call after a delay.
namespace DG.Tweening
{
	public static class DOVirtual
	{
		/// <summary>Tweens a float from one value to another, sending it to the callback on every update.</summary>
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			float value = from;
			return DOTween.To(() => value, x => value = x, to, duration).OnUpdate(() => onVirtualUpdate(value));
		}

		/// <summary>Calls the callback after the delay (not slowed by the time scale unless asked).</summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			Sequence s = DOTween.Sequence();
			s.InsertInterval(0f, delay);
			s.onStepComplete = callback;
			s.updateType = UpdateType.Normal;
			s.isIndependentUpdate = ignoreTimeScale;
			s.autoKill = true;
			return s;
		}
	}
}
