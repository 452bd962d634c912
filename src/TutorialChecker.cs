using System;
using UnityEngine;

/// <summary>
/// A one-shot watch that a tutorial or cinematic step adds to an object: the subclass tests its
/// condition every frame and calls OnCompleted, which removes the checker and runs the step's
/// callback once. With a time limit above zero the checker gives up after that many seconds,
/// removes itself and runs onTimeout instead.
/// </summary>
public abstract class TutorialChecker : MonoBehaviour
{
	private Action _onCompleted;
	private Action _onTimeout;
	private bool _finished;

	public static T Create<T>(GameObject target, Action onCompleted, Action onTimeout = null, float timeout = 0f) where T : TutorialChecker
	{
		T checker = target.AddComponent<T>();
		checker._onCompleted = onCompleted;
		checker._onTimeout = onTimeout;
		if (timeout > 0f)
		{
			checker.Invoke("TimeOut", timeout);
		}
		return checker;
	}

	/// <summary>
	/// The checker is removed before the callback runs, so the callback may add the next checker to
	/// the same object.
	/// </summary>
	protected void OnCompleted()
	{
		if (Finish())
		{
			_onCompleted?.Invoke();
		}
	}

	private void TimeOut()
	{
		if (Finish())
		{
			_onTimeout?.Invoke();
		}
	}

	private bool Finish()
	{
		if (_finished)
		{
			return false;
		}
		_finished = true;
		CancelInvoke();
		enabled = false;
		Destroy(this);
		return true;
	}
}
