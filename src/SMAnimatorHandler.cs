using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets code react to the states of the Animator on this object: callbacks registered per state
/// name run when that state is entered or left, and OnStateEnter/OnStateExit report every state.
/// The animator's state behaviours report the states through StateEntered and StateExited.
/// </summary>
public class SMAnimatorHandler : MonoBehaviour
{
	public event Action<string> OnStateEnter;
	public event Action<string> OnStateExit;

	private readonly Dictionary<string, Action> _onEnter = new Dictionary<string, Action>();
	private readonly Dictionary<string, Action> _onExit = new Dictionary<string, Action>();

	public void RegisterOnEnter(string stateName, Action callback)
	{
		Action current;
		_onEnter.TryGetValue(stateName, out current);
		_onEnter[stateName] = current + callback;
	}

	public void RegisterOnExit(string stateName, Action callback)
	{
		Action current;
		_onExit.TryGetValue(stateName, out current);
		_onExit[stateName] = current + callback;
	}

	/// <summary>
	/// Drops every exit callback of the state.
	/// </summary>
	public void RemoveOnExit(string stateName)
	{
		_onExit.Remove(stateName);
	}

	public void StateEntered(string stateName)
	{
		Action callback;
		if (_onEnter.TryGetValue(stateName, out callback) && callback != null)
		{
			callback();
		}
		if (OnStateEnter != null)
		{
			OnStateEnter(stateName);
		}
	}

	public void StateExited(string stateName)
	{
		Action callback;
		if (_onExit.TryGetValue(stateName, out callback) && callback != null)
		{
			callback();
		}
		if (OnStateExit != null)
		{
			OnStateExit(stateName);
		}
	}
}
