// Stand-in for the DOTween plug-in (DG.Tweening): the enums and delegate types of its public API.
namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate void TweenCallback<in T>(T value);
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
	/// <summary>Custom ease: returns the eased fraction for an elapsed time.</summary>
	public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

	public enum Ease
	{
		Unset,
		Linear,
		InSine,
		OutSine,
		InOutSine,
		InQuad,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InQuart,
		OutQuart,
		InOutQuart,
		InQuint,
		OutQuint,
		InOutQuint,
		InExpo,
		OutExpo,
		InOutExpo,
		InCirc,
		OutCirc,
		InOutCirc,
		InElastic,
		OutElastic,
		InOutElastic,
		InBack,
		OutBack,
		InOutBack,
		InBounce,
		OutBounce,
		InOutBounce,
		Flash,
		InFlash,
		OutFlash,
		InOutFlash
	}

	public enum LoopType
	{
		Restart,
		Yoyo,
		Incremental
	}

	public enum RotateMode
	{
		Fast,
		FastBeyond360,
	}

	public enum UpdateType
	{
		Normal,
		Late,
		Fixed,
	}

	public enum ScrambleMode
	{
		None,
		All,
	}
}
