using System;
using UnityEngine;

/// <summary>
/// Town-wide events: the hero went into the shop, or went out to the dungeon entrances.
/// </summary>
public class TownManager : MonoBehaviour
{
	public static TownManager Instance;

	public event Action OnGoToShop;
	public event Action OnGoToDungeonsEntrances;

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void ThrowOnGoToShopEvent()
	{
		if (OnGoToShop != null)
		{
			OnGoToShop();
		}
	}

	public void ThrowOnGoToDungeonsEntrancesEvent()
	{
		if (OnGoToDungeonsEntrances != null)
		{
			OnGoToDungeonsEntrances();
		}
	}
}
