using UnityEngine;

/// <summary>
/// Sorts the renderer on this object by depth: the lower on screen (the smaller its y), the
/// later it is drawn. An object set over another is drawn just above that one (overOffset
/// orders higher) wherever it is; a forced order overrides both.
/// </summary>
public class SpriteDepthOrderRender : MonoBehaviour
{
	/// <summary>When set, this renderer is ordered relative to that one instead of by its y.</summary>
	public SpriteDepthOrderRender over;
	/// <summary>How many orders above the one it is over this renderer is drawn.</summary>
	public int overOffset = 1;
	/// <summary>Added to the order computed from the position.</summary>
	public int offset;
	public bool forceOrderValue;
	public int forcedOrderValue;

	private Renderer _renderer;

	public void SetOver(SpriteDepthOrderRender other)
	{
		over = other;
	}

	public void Start()
	{
		_renderer = GetComponent<Renderer>();
	}

	public void Update()
	{
		if (_renderer == null)
		{
			return;
		}
		_renderer.sortingOrder = GetOrder(0);
	}

	private int GetOrder(int depth)
	{
		if (forceOrderValue)
		{
			return forcedOrderValue;
		}
		// A chain of orderers set over one another is followed, with a bound against loops.
		if (over != null && over != this && depth < 32)
		{
			return over.GetOrder(depth + 1) + overOffset;
		}
		return -Mathf.RoundToInt(transform.position.y) + offset;
	}
}
