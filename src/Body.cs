/*
 * Base movement component whose Tick, MoveTo, Stop, Jump and OnKill do nothing here; Agent ticks
 * it after the Mind.
 */
using UnityEngine;

public class Body : MonoBehaviour
{
	public virtual bool IsMoving { get; protected set; }
	public virtual float Speed { get; set; }
	public virtual Vector3 Direction { get; protected set; }
	public virtual Vector3 Objective { get; protected set; }
	public virtual bool ReachedObjective { get; protected set; }

	public event System.Action<Vector3> OnObjectiveChange;

	public virtual void Tick(float delta)
	{

	}

	public virtual void MoveTo(Vector3 pos)
	{

	}

	public virtual void Stop()
	{

	}

	public virtual void OnKill()
	{

	}

	/// <summary>
	/// Lets subclasses raise OnObjectiveChange; nothing happens when no handler is attached.
	/// </summary>
	protected void ThrowOnObjectiveChange(Vector3 newObjective)
	{
		if (OnObjectiveChange != null)
		{
			OnObjectiveChange.Invoke(newObjective);
		}
	}

	public virtual void Jump(float v) { }
}
