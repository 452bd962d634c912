using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD of the escape shortcut (holding Action2 in the dungeon): the hint shown on entering a
/// dungeon, the pendant's charge while the button is held, and the mirror that swallows bag items
/// for gold when the pendant can't be paid.
/// </summary>
public class PendantShortcutHUD : MonoBehaviour
{
	public CanvasGroup adviceGroup;
	public Image pendantChargeFill;
	public GameObject mirror;
	public Image thrownItemImage;
	public float fadeDuration = 0.2f;
	public float throwDuration = 0.5f;

	private Tween _chargeTween;

	/// <summary>
	/// True from StartChargingPendant until the charge is full (the pendant fires) or stopped.
	/// </summary>
	public bool IsChargingPendant { get; private set; }

	public bool IsMirrorPrepared { get; private set; }

	/// <summary>
	/// Fills the charge over the time the hero controller waits before using the pendant.
	/// </summary>
	public void StartChargingPendant()
	{
		IsChargingPendant = true;
		if (_chargeTween != null)
		{
			_chargeTween.Kill();
		}

		float charge = 0f;
		SetCharge(charge);
		_chargeTween = DOTween.To(() => charge, value => { charge = value; SetCharge(value); }, 1f, Constants.GetFloat("quickConsumeUsePendantDelay"))
			.SetEase(Ease.Linear)
			.SetUpdate(false)
			.OnComplete(() =>
			{
				IsChargingPendant = false;
				SetCharge(0f);
			});
	}

	public void StopChargingPendant()
	{
		IsChargingPendant = false;
		if (_chargeTween != null)
		{
			_chargeTween.Kill();
			_chargeTween = null;
		}
		SetCharge(0f);
	}

	public void ActiveMirror()
	{
		IsMirrorPrepared = true;
		if (mirror)
		{
			mirror.SetActive(true);
		}
	}

	public void DeactiveMirror()
	{
		IsMirrorPrepared = false;
		if (mirror)
		{
			mirror.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the item falling into the mirror. The item itself is destroyed a second later by the
	/// controller, so only its sprite is taken.
	/// </summary>
	public void ThrowItemIntoMirror(ItemStack item)
	{
		MasterAudio.PlaySoundAndForget("gui_inventory_mirror_action");
		if (!thrownItemImage)
		{
			return;
		}

		thrownItemImage.sprite = item.itemImage ? item.itemImage.sprite : null;
		thrownItemImage.transform.DOKill();
		thrownItemImage.transform.localScale = Vector3.one;
		thrownItemImage.gameObject.SetActive(true);
		thrownItemImage.transform.DOScale(0f, throwDuration).SetUpdate(false).OnComplete(() => thrownItemImage.gameObject.SetActive(false));
	}

	/// <summary>
	/// The hint shown once a dungeon floor is ready.
	/// </summary>
	public void ActiveAdvice()
	{
		if (adviceGroup)
		{
			adviceGroup.DOKill();
			adviceGroup.DOFade(1f, fadeDuration);
		}
	}

	public void DeactiveAdvice()
	{
		if (adviceGroup)
		{
			adviceGroup.DOKill();
			adviceGroup.DOFade(0f, fadeDuration);
		}
	}

	private void SetCharge(float value)
	{
		if (pendantChargeFill)
		{
			pendantChargeFill.fillAmount = value;
		}
	}
}
