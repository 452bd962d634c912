using UnityEngine;

/// <summary>
/// When an item effect works: a trigger sits beside the Effect and calls TriggerApply and
/// TriggerUndo as its event happens. Enable and Disable follow Effect.SetActive.
/// </summary>
public class EffectTrigger : MonoBehaviour
{
	private Effect _effect;

	protected Effect OwnerEffect
	{
		get
		{
			if (!_effect)
			{
				_effect = GetComponent<Effect>();
			}
			return _effect;
		}
	}

	public virtual void Enable()
	{
	}

	public virtual void Disable()
	{
	}

	public virtual bool IsEqualTo(EffectTrigger other)
	{
		return other != null && other.GetType() == GetType();
	}

	protected void TriggerApply()
	{
		EffectAction action = OwnerEffect ? OwnerEffect.GetAction() : null;
		if (action)
		{
			action.Apply();
		}
	}

	protected void TriggerUndo()
	{
		EffectAction action = OwnerEffect ? OwnerEffect.GetAction() : null;
		if (action)
		{
			action.Undo();
		}
	}

	/// <summary>
	/// The trigger has run its course: the effect is removed.
	/// </summary>
	protected void TriggerFinish()
	{
		if (OwnerEffect)
		{
			OwnerEffect.Destroy();
		}
	}
}
