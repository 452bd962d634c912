using UnityEngine;

/// <summary>
/// Completes when the player closes the line shown by the speech bubble on this object: the first
/// press of Action1 finishes the typing, the next one ends the line. A press in the frame that
/// created the checker is not counted, so the press that ended the last line does not end this one.
/// </summary>
public class DialogEndedChecker : TutorialChecker
{
	private CitizenDialog _dialog;
	private int _createdFrame;

	private void Awake()
	{
		_dialog = GetComponent<CitizenDialog>();
		_createdFrame = Time.frameCount;
	}

	private void Update()
	{
		if (Time.frameCount == _createdFrame || !GUIManager.Instance.input.Action1.WasPressed)
		{
			return;
		}
		if (_dialog && _dialog.IsAnimatingText())
		{
			_dialog.CompleteTextAnimation();
		}
		else
		{
			OnCompleted();
		}
	}
}
