using UnityEngine;

/// <summary>
/// Holds the hero's action set. The first use of Instance finds the manager in the scene or
/// creates one, so panels that read it in their Awake find it ready.
/// </summary>
public class InputActionsManager : MonoBehaviour
{
	static InputActionsManager _instance;

	public HeroMerchantActions actions;

	public static InputActionsManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<InputActionsManager>();
			}
			if (_instance == null)
			{
				_instance = new GameObject("InputActionsManager").AddComponent<InputActionsManager>();
			}
			if (_instance.actions == null)
			{
				_instance.actions = new HeroMerchantActions();
			}
			return _instance;
		}
	}

	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(this);
			return;
		}
		_instance = this;

		if (actions == null)
		{
			actions = new HeroMerchantActions();
		}
	}
}
