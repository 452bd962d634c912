using UnityEngine;

/// <summary>
/// A vertical scrollbar that moves in whole steps: with maxStep steps the handle covers
/// 1/maxStep of the track and step 0 puts it at the top.
/// </summary>
public class CustomScrollbar : MonoBehaviour
{
	public RectTransform handle;

	private int _maxStep = 1;
	private int _step;

	public void SetMaxStep(int maxStep)
	{
		_maxStep = Mathf.Max(1, maxStep);
		SetStep(_step);
	}

	public void SetStep(int step)
	{
		_step = Mathf.Clamp(step, 0, _maxStep - 1);
		if (handle == null)
		{
			return;
		}
		float size = 1f / _maxStep;
		handle.anchorMin = new Vector2(handle.anchorMin.x, 1f - size * (_step + 1));
		handle.anchorMax = new Vector2(handle.anchorMax.x, 1f - size * _step);
	}
}
