using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Turns the UI events of a selectable object into plain C# events: selected, deselected,
/// clicked or submitted, and moved with a direction. isSelected is up to date when the select
/// and deselect events run.
/// </summary>
public class SelectableEvents : MonoBehaviour, ISelectHandler, IDeselectHandler, IMoveHandler, ISubmitHandler, IPointerClickHandler
{
	public event Action OnSelectEvent;
	public event Action OnDeselectEvent;
	public event Action OnClickEvent;
	public event Action<Vector2> OnMoveEvent;

	public bool isSelected;

	/// <summary>
	/// Replaces every handler with the ones given, so calling it again on the same object does not
	/// stack handlers.
	/// </summary>
	public void Init(Action onSelect, Action onDeselect, Action onClick = null, Action<Vector2> onMove = null)
	{
		OnSelectEvent = onSelect;
		OnDeselectEvent = onDeselect;
		OnClickEvent = onClick;
		OnMoveEvent = onMove;
	}

	public void OnSelect(BaseEventData eventData)
	{
		isSelected = true;
		if (OnSelectEvent != null)
		{
			OnSelectEvent();
		}
	}

	public void OnDeselect(BaseEventData eventData)
	{
		isSelected = false;
		if (OnDeselectEvent != null)
		{
			OnDeselectEvent();
		}
	}

	public void OnMove(AxisEventData eventData)
	{
		if (OnMoveEvent != null)
		{
			OnMoveEvent(eventData.moveVector);
		}
	}

	public void OnSubmit(BaseEventData eventData)
	{
		Click();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		Click();
	}

	private void Click()
	{
		if (OnClickEvent != null)
		{
			OnClickEvent();
		}
	}
}
