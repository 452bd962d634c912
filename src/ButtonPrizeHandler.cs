using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One digit of a price entry: while this button is selected and enabled, moving up adds amount
/// (its place value: 1, 10, 100...) and moving down subtracts it, through OnAdd and OnSubtract.
/// </summary>
public class ButtonPrizeHandler : MonoBehaviour, IMoveHandler
{
	public int amount = 1;

	public event Action<int> OnAdd;
	public event Action<int> OnSubtract;

	private bool _enabled = true;

	public void Enable()
	{
		_enabled = true;
	}

	public void Disable()
	{
		_enabled = false;
	}

	public void OnMove(AxisEventData eventData)
	{
		if (!_enabled)
		{
			return;
		}
		if (eventData.moveVector.y > 0f)
		{
			if (OnAdd != null)
			{
				OnAdd(amount);
			}
		}
		else if (eventData.moveVector.y < 0f)
		{
			if (OnSubtract != null)
			{
				OnSubtract(amount);
			}
		}
	}
}
