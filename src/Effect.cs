using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item effect (a curse) or a hero effect: the object holding it carries one EffectAction and
/// any number of EffectTriggers. An item's effect is a child of its ItemStack (ItemStack.effect).
/// </summary>
public class Effect : MonoBehaviour
{
	/// <summary>
	/// Localization key of the tooltip text.
	/// </summary>
	public string description;
	public Sprite spriteEffect;

	private EffectAction _action;
	private List<EffectTrigger> _triggers = new List<EffectTrigger>();
	private bool _active;
	private bool _destroyed;

	public void Init()
	{
		_action = GetComponent<EffectAction>();
		_triggers = new List<EffectTrigger>(GetComponents<EffectTrigger>());
		if (_action)
		{
			_action.OnCreate();
		}
	}

	public EffectAction GetAction()
	{
		if (!_action)
		{
			_action = GetComponent<EffectAction>();
		}
		return _action;
	}

	/// <summary>
	/// Turns the triggers on or off. Turning off also releases the action, so its marks on the
	/// bag are undone until it is placed and turned on again.
	/// </summary>
	public void SetActive(bool active)
	{
		if (active == _active || _destroyed)
		{
			return;
		}
		_active = active;
		if (_triggers.Count == 0)
		{
			_triggers.AddRange(GetComponents<EffectTrigger>());
		}

		EffectAction action = GetAction();
		foreach (EffectTrigger trigger in _triggers)
		{
			if (active)
			{
				trigger.Enable();
			}
			else
			{
				trigger.Disable();
			}
		}

		if (active)
		{
			InventorySlotAction slotAction = action as InventorySlotAction;
			if (slotAction)
			{
				slotAction.Apply();
			}
		}
		else if (action)
		{
			action.OnRelease();
		}
	}

	public bool IsEqualTo(Effect other)
	{
		if (other == null)
		{
			return false;
		}
		EffectAction action = GetAction();
		EffectAction otherAction = other.GetAction();
		if (action == null || otherAction == null)
		{
			return action == otherAction;
		}
		if (!action.IsEqualTo(otherAction))
		{
			return false;
		}
		EffectTrigger[] triggers = GetComponents<EffectTrigger>();
		EffectTrigger[] otherTriggers = other.GetComponents<EffectTrigger>();
		if (triggers.Length != otherTriggers.Length)
		{
			return false;
		}
		for (int i = 0; i < triggers.Length; i++)
		{
			if (!triggers[i].IsEqualTo(otherTriggers[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A copy of this effect for owner, with the same runtime settings.
	/// </summary>
	public Effect Clone(ItemStack owner)
	{
		Effect copy = owner.gameObject.AddChild(gameObject, true).GetComponent<Effect>();
		copy.name = name;
		copy._active = false;
		copy._destroyed = false;
		copy.Init();
		EffectAction copyAction = copy.GetAction();
		if (copyAction)
		{
			copyAction.CopyFrom(GetAction(), owner);
		}
		return copy;
	}

	/// <summary>
	/// Removes the effect: the triggers stop, the action is released, the owner stack forgets it
	/// and the object is destroyed at the end of the frame.
	/// </summary>
	public void Destroy()
	{
		if (_destroyed)
		{
			return;
		}
		SetActive(false);
		EffectAction action = GetAction();
		if (action)
		{
			action.OnRelease();
		}
		_destroyed = true;

		ItemStack owner = GetComponentInParent<ItemStack>();
		if (owner && owner.effect == this)
		{
			owner.effect = null;
		}
		UnityEngine.Object.Destroy(gameObject);
	}
}
