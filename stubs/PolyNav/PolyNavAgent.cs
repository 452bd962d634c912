// Stand-in for the PolyNav 2D navigation plug-in (PolyNavAgent): a body that walks to a destination
// on the map. Plain movement: each frame it goes straight toward the next point of its path at
// maxSpeed, and on coming within stoppingDistance of the destination it stops and reports arrival.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PolyNavAgent : MonoBehaviour
{
	/// <summary>The map to walk on; PolyNav2D.current when unset.</summary>
	public PolyNav2D map;

	public float maxSpeed = 3.5f;
	public float stoppingDistance = 0.1f;
	// Steering settings of the plug-in (mass, speed-up, slow-down); the plain movement here keeps maxSpeed.
	public float mass = 20f;
	public float slowingDistance = 1f;
	public float accelerationRate = 2f;
	/// <summary>Keeps the agent on valid points of the map.</summary>
	public bool restrict;

	public event Action OnNavigationStarted;
	public event Action<Vector2> OnNavigationPointReached;
	public event Action OnDestinationReached;

	private readonly List<Vector2> activePath = new List<Vector2>();
	private Action<bool> reachedCallback;
	private Vector2 _primeGoal;

	public PolyNav2D polyNav
	{
		get { return map != null ? map : PolyNav2D.current; }
		set { map = value; }
	}

	public Vector2 velocity { get; set; }

	public float currentSpeed
	{
		get { return velocity.magnitude; }
	}

	private Vector2 position
	{
		get { return transform.position; }
	}

	public bool hasPath
	{
		get { return activePath.Count > 0; }
	}

	public Vector2 nextPoint
	{
		get { return hasPath ? activePath[0] : position; }
	}

	/// <summary>The way the agent is going (zero when it stands).</summary>
	public Vector2 movingDirection
	{
		get { return hasPath ? velocity.normalized : Vector2.zero; }
	}

	/// <summary>
	/// Sets out for goal; callback gets true on arrival, false when no valid point can be reached.
	/// An invalid goal is moved to the nearest valid point.
	/// </summary>
	public bool SetDestination(Vector2 goal, Action<bool> callback = null)
	{
		if (hasPath && (goal - _primeGoal).sqrMagnitude < Mathf.Epsilon)
		{
			reachedCallback = callback;
			return true;
		}
		reachedCallback = callback;
		_primeGoal = goal;
		if ((goal - position).magnitude <= stoppingDistance)
		{
			OnArrived();
			return true;
		}
		PolyNav2D navMap = polyNav;
		if (navMap != null && !navMap.PointIsValid(goal))
		{
			goal = navMap.GetCloserEdgePoint(goal);
			_primeGoal = goal;
		}
		if (navMap == null)
		{
			SetPath(new[] { position, goal });
		}
		else
		{
			navMap.FindPath(position, goal, SetPath);
		}
		return true;
	}

	/// <summary>Stops where it is and forgets the path (no callback or event).</summary>
	public void Stop()
	{
		activePath.Clear();
		velocity = Vector2.zero;
		_primeGoal = position;
		reachedCallback = null;
	}

	private void SetPath(Vector2[] path)
	{
		if (path == null || path.Length == 0)
		{
			OnInvalid();
			return;
		}
		activePath.Clear();
		activePath.AddRange(path);
		// The path starts where the agent stands.
		if (activePath.Count > 1 && (activePath[0] - position).sqrMagnitude < 1e-6f)
		{
			activePath.RemoveAt(0);
		}
		if (OnNavigationStarted != null)
		{
			OnNavigationStarted();
		}
	}

	private void Update()
	{
		if (!hasPath)
		{
			return;
		}
		float step = maxSpeed * Time.deltaTime;
		Vector2 here = position;
		while (hasPath)
		{
			Vector2 target = activePath[0];
			bool last = activePath.Count == 1;
			float distance = Vector2.Distance(here, target);
			if (last && distance <= stoppingDistance)
			{
				MoveTo(here);
				OnArrived();
				return;
			}
			if (!last && distance <= step)
			{
				// A corner is passed this frame; the rest of the step goes on to the next point.
				here = target;
				step -= distance;
				activePath.RemoveAt(0);
				if (OnNavigationPointReached != null)
				{
					OnNavigationPointReached(target);
				}
				continue;
			}
			Vector2 direction = (target - here) / distance;
			velocity = direction * maxSpeed;
			float move = last ? Mathf.Min(step, distance) : step;
			here += direction * move;
			MoveTo(here);
			if (last && Vector2.Distance(here, target) <= stoppingDistance)
			{
				OnArrived();
			}
			return;
		}
	}

	private void MoveTo(Vector2 point)
	{
		PolyNav2D navMap = polyNav;
		if (restrict && navMap != null && !navMap.PointIsValid(point))
		{
			point = navMap.GetCloserEdgePoint(point);
		}
		transform.position = new Vector3(point.x, point.y, transform.position.z);
	}

	private void OnArrived()
	{
		Action<bool> callback = reachedCallback;
		Stop();
		if (callback != null)
		{
			callback(true);
		}
		if (OnDestinationReached != null)
		{
			OnDestinationReached();
		}
	}

	private void OnInvalid()
	{
		Action<bool> callback = reachedCallback;
		Stop();
		if (callback != null)
		{
			callback(false);
		}
	}
}
