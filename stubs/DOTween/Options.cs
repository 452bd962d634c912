// Stand-in for the DOTween plug-in (DG.Tweening.Plugins.Options): the per-value options of a
// tweener (snapping to whole numbers, rich text, rotation mode).
namespace DG.Tweening.Plugins.Options
{
	public struct NoOptions
	{
	}

	public struct FloatOptions
	{
		public bool snapping;
	}

	public struct VectorOptions
	{
		public bool snapping;
	}

	public struct StringOptions
	{
		public bool richTextEnabled;
	}

	public struct QuaternionOptions
	{
		public RotateMode rotateMode;
	}
}
