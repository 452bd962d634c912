using EvsaLin.Languages.I2;
using UnityEngine;

/// <summary>
/// The handyman of the town cinematics. The hero can talk to him only while a cinematic has made
/// him active (isActive); the ActionTrigger beside it calls TownCinematics.OnWorkerInteract.
/// </summary>
public class WorkerCinematicActionable : MonoBehaviour, IActionable
{
	public bool isActive;

	public string GetInstantActionText()
	{
		return Localization.Get("GUI/ACTION_TRIGGER_TALK");
	}

	public string GetLongPressedActionText()
	{
		return string.Empty;
	}

	public bool IsInstantActionBlocked()
	{
		return !isActive;
	}

	public bool IsLongPressedActionBlocked()
	{
		return true;
	}
}
