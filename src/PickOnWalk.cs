using System;
using UnityEngine;

/// <summary>
/// The pick-up trigger of an item lying on the ground: when the hero walks over it and CanPick is
/// on, the stack goes into his bag and OnPickItem reports the picked object.
/// isBeingAttracted marks an item being pulled somewhere else, which is not picked meanwhile.
/// </summary>
public class PickOnWalk : MonoBehaviour
{
	public static event Action<GameObject> OnPickItem;

	public bool CanPick = true;
	public bool isBeingAttracted;

	private ItemStack _stack;

	private void Awake()
	{
		_stack = GetComponentInParent<ItemStack>();
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		TryPick(other);
	}

	private void OnTriggerStay2D(Collider2D other)
	{
		TryPick(other);
	}

	private void TryPick(Collider2D other)
	{
		if (!CanPick || isBeingAttracted || !_stack || !other.CompareTag("Player") || !HeroMerchant.Instance)
		{
			return;
		}
		if (HeroMerchant.Instance.heroMerchantInventory.TryAddItem(_stack))
		{
			CanPick = false;
			if (OnPickItem != null)
			{
				OnPickItem(_stack.gameObject);
			}
			// A stack wholly merged into bag stacks is left empty and is not needed any more.
			if (_stack.Quantity == 0)
			{
				Destroy(_stack.gameObject);
			}
		}
	}
}
