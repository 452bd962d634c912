// Stand-in for the DOTween plug-in (DG.Tweening.TweenParams): a set of settings given to many
// tweens at once with SetAs.
namespace DG.Tweening
{
	/// <summary>
	/// The plug-in's TweenParams also carries delay, auto-kill, speed-based and callback settings.
	/// This stub's holds only id, update type, loops, relative and ease, so SetAs passes on only
	/// those.
	/// </summary>
	public class TweenParams
	{
		/// <summary>A shared instance to reuse (Clear it before use).</summary>
		public static readonly TweenParams Params = new TweenParams();

		internal object id;
		internal UpdateType updateType;
		internal bool isIndependentUpdate;
		internal int loops;
		internal LoopType loopType;
		internal bool isRelative;
		internal Ease easeType;
		internal float easeOvershootOrAmplitude;
		internal float easePeriod;

		public TweenParams()
		{
			Clear();
		}

		public TweenParams Clear()
		{
			id = null;
			updateType = UpdateType.Normal;
			isIndependentUpdate = false;
			loops = 1;
			loopType = LoopType.Restart;
			isRelative = false;
			easeType = Ease.Unset;
			easeOvershootOrAmplitude = DOTween.DefaultEaseOvershootOrAmplitude;
			easePeriod = 0f;
			return this;
		}

		public TweenParams SetId(object id)
		{
			this.id = id;
			return this;
		}

		public TweenParams SetLoops(int loops, LoopType? loopType = null)
		{
			if (loops < -1)
			{
				loops = -1;
			}
			else if (loops == 0)
			{
				loops = 1;
			}
			this.loops = loops;
			if (loopType != null)
			{
				this.loopType = loopType.Value;
			}
			return this;
		}

		public TweenParams SetEase(Ease ease, float? overshootOrAmplitude = null, float? period = null)
		{
			easeType = ease;
			easeOvershootOrAmplitude = overshootOrAmplitude ?? DOTween.DefaultEaseOvershootOrAmplitude;
			easePeriod = period ?? 0f;
			return this;
		}

		public TweenParams SetUpdate(bool isIndependentUpdate)
		{
			updateType = UpdateType.Normal;
			this.isIndependentUpdate = isIndependentUpdate;
			return this;
		}

		public TweenParams SetRelative(bool isRelative = true)
		{
			this.isRelative = isRelative;
			return this;
		}

		/// <summary>Gives the settings to a tween (SetAs); an unset ease keeps the tween's own.</summary>
		internal void ApplyTo(Tween t)
		{
			t.id = id;
			t.updateType = updateType;
			t.isIndependentUpdate = isIndependentUpdate;
			t.loops = loops;
			t.loopType = loopType;
			t.isRelative = isRelative;
			if (easeType != Ease.Unset)
			{
				t.easeType = easeType;
				t.easeCurve = null;
				t.customEase = null;
				t.easeOvershootOrAmplitude = easeOvershootOrAmplitude;
				t.easePeriod = easePeriod;
			}
		}
	}
}
