using UnityEngine;

/// <summary>
/// What an item effect does. It sits beside its Effect and its EffectTriggers on the effect
/// object; the triggers call Apply and Undo through the Effect.
/// </summary>
public class EffectAction : MonoBehaviour
{
	/// <summary>
	/// Called once by Effect.Init when the effect is created, before any trigger fires.
	/// </summary>
	public virtual void OnCreate()
	{
	}

	public virtual void Apply()
	{
	}

	public virtual void Undo()
	{
	}

	/// <summary>
	/// Called when the effect stops working where it is (its item left the bag, or the effect is
	/// destroyed).
	/// </summary>
	public virtual void OnRelease()
	{
	}

	/// <summary>
	/// Two actions are equal when they are of the same kind; subclasses compare their settings.
	/// </summary>
	public virtual bool IsEqualTo(EffectAction other)
	{
		return other != null && other.GetType() == GetType();
	}

	/// <summary>
	/// Copies the runtime settings of other (e.g. a random choice made in OnCreate) onto this
	/// copy, which belongs to item.
	/// </summary>
	public virtual void CopyFrom(EffectAction other, ItemStack item)
	{
	}
}
