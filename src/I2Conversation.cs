using System;
using EvsaLin.Languages.I2;
using UnityEngine;

/// <summary>
/// A localized conversation spoken by this object (a note, a character of a cinematic) in a speech
/// bubble over it. Init picks the term; its text is split into lines on "(n)". Each time the hero
/// interacts, a running typing is finished first, then the next line is shown, and after the last
/// line the bubble closes and the conversation starts over. While it is open the hero stands still.
/// </summary>
public class I2Conversation : MonoBehaviour
{
	private const string LINE_SEPARATOR = "(n)";
	private const string DIALOG_PREFAB = "Citizen/CitizenDialog";

	/// <summary>
	/// The bubble; when none is set, one is made from the citizen dialog prefab on first use.
	/// </summary>
	public CitizenDialog dialog;
	public Vector3 dialogOffset = new Vector3(0, 30);

	private string[] _lines = new string[0];
	private int _nextLine;
	private bool _heroHeld;

	/// <summary>
	/// The bubble follows the speaker while it is shown.
	/// </summary>
	private void LateUpdate()
	{
		if (dialog && dialog.Active)
		{
			dialog.transform.position = transform.position + dialogOffset;
		}
	}

	public void Init(string key)
	{
		_lines = Localization.Get(key).Split(new[] { LINE_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
		_nextLine = 0;
	}

	public void OnWillInteract()
	{
		if (CompleteTextAnimation())
		{
			return;
		}
		if (_nextLine < _lines.Length && SpawnOneShotDialog(_lines[_nextLine]))
		{
			_nextLine++;
			HoldHero();
			return;
		}
		HideDialog(true);
		_nextLine = 0;
	}

	/// <summary>
	/// Finishes a running typing at once; false when nothing was being typed.
	/// </summary>
	public bool CompleteTextAnimation()
	{
		if (dialog && dialog.Active && dialog.IsAnimatingText())
		{
			dialog.CompleteTextAnimation();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shows one text in the bubble, outside the conversation's lines. False when there is no bubble
	/// to show it in, so the caller can try again later.
	/// </summary>
	public bool SpawnOneShotDialog(string text)
	{
		if (!dialog)
		{
			var prefab = Resources.Load<GameObject>(DIALOG_PREFAB);
			if (!prefab)
			{
				return false;
			}
			dialog = Instantiate(prefab).GetComponent<CitizenDialog>();
		}
		dialog.transform.position = transform.position + dialogOffset;
		dialog.ShowDialog(text);
		return true;
	}

	public void ChangeFlippedHorizontallyState(bool flipped)
	{
		if (dialog)
		{
			dialog.IsFlippedHorizontal = flipped;
		}
	}

	/// <summary>
	/// Closes the bubble. releaseHero gives the hero back the movement the conversation took; a
	/// cinematic that moves the hero itself passes false.
	/// </summary>
	public void HideDialog(bool releaseHero)
	{
		if (dialog && dialog.Active)
		{
			dialog.HideDialog();
		}
		if (releaseHero && _heroHeld)
		{
			_heroHeld = false;
			HeroMerchant.Instance.heroMerchantController.AllowMovement();
			HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
		}
	}

	private void HoldHero()
	{
		if (!_heroHeld && HeroMerchant.Instance)
		{
			_heroHeld = true;
			HeroMerchant.Instance.heroMerchantController.StopMovement();
			HeroMerchant.Instance.heroMerchantController.ForbidMovement();
			HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
		}
	}
}
