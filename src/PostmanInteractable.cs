/*
 * A postman character is shown only while the current save slot lacks a record of at least one
 * backer-category DLC item. Interacting runs a coroutine that walks the hero below the postman and
 * plays a conversation. When the conversation ends, a Gold Bow is spawned, every backer DLC entry
 * is recorded in the save slot, and the postman walks off and destroys itself. `_coroutine` stops
 * a second conversation from starting while one runs. `workerMind` is set in `Awake` and later
 * drives the walk-off.
 */
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PostmanInteractable : MonoBehaviour, IActionable
{
	public GameObject warningSignal;

	public GameObject particlesPrefab;

	public ActionTrigger actionTrigger;

	private const string BACKER_ITEMS_ID = "BACKER_ITEMS";

	private Mind workerMind;

	private Coroutine _coroutine;

	/// <summary>
	/// True as soon as any DLC handle in the backer category has no save-slot entry with a matching
	/// internal id; false when the category is empty or every id is recorded. Example: two backer
	/// handles with one recorded gives true.
	/// </summary>
	private bool HasToGiveBackerItems
	{
		get
		{
			DLCHandle[] byCategory = Platform.DLC.GetByCategory("BACKER_ITEMS");
			DLCHandle[] array = byCategory;
			foreach (DLCHandle dLCHandle in array)
			{
				if (GameManager.Instance.currentGameSlot.dlc.Find((DLCSaveInfo x) => x.id == dLCHandle.info.internalId) == null)
				{
					return true;
				}
			}
			return false;
		}
	}

	private void Awake()
	{
		bool hasToGiveBackerItems = HasToGiveBackerItems;
		// Deactivating the whole object when nothing is owed keeps the postman out of the scene,
		// so the agent setup below runs only when it will be used.
		base.gameObject.SetActive(hasToGiveBackerItems);
		warningSignal.gameObject.SetActive(HasToGiveBackerItems);
		if (hasToGiveBackerItems)
		{
			// Kept for `GiveWillBackerWeapon`, which hands this mind to the walk-away move.
			workerMind = GetComponent<DummyMind>();
			DummyAgent dummyAgent = workerMind.GetComponent<Agent>() as DummyAgent;
			dummyAgent.Init(Object.FindObjectOfType<AgentSystem>(), null, null);
			(dummyAgent.Body() as DummyBody).speed = 45f;
		}
	}

	public void OnWillInteract()
	{
		// A non-null coroutine means a conversation is in progress, so repeated interactions do
		// nothing; it is cleared only in the callback after the gift is given.
		if (_coroutine == null)
		{
			warningSignal.gameObject.SetActive(false);
			if (actionTrigger != null)
			{
				actionTrigger.BlockInteraction();
			}
			if (HasToGiveBackerItems)
			{
				_coroutine = StartCoroutine(StartConversation(delegate
				{
					GiveWillBackerWeapon();
					_coroutine = null;
				}));
			}
		}
	}

	/// <summary>
	/// The hero is sent 30 units below the postman, and the wait lasts distance / 20 seconds.
	/// Example: 60 units away gives a 3 second walk. Attacks and the HUD stay off until the
	/// conversation and callback finish.
	/// </summary>
	private IEnumerator StartConversation(System.Action callback)
	{
		HUDManager.Instance.HideAll();
		HeroMerchant.Instance.heroMerchantController.canAttack = false;
		Vector3 postmanPosition = base.transform.position;
		float postmanX = postmanPosition.x;
		postmanPosition = base.transform.position;
		Vector3 destination = new Vector3(postmanX, postmanPosition.y - 30f, 0f);
		float time = Vector3.Distance(HeroMerchant.Instance.transform.position, destination) / 20f;
		HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(destination, time, true, false);
		yield return new WaitForSeconds(time);
		HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Back);
		yield return new WaitForSeconds(0.5f);
		string text = Localization.Get("GUI/POSTMAN_DLC_BACKERS_WEAPON");
		string citizenName = Localization.Get(string.Empty);
		// Yielding on the nested coroutine delays the callback until the dialogue has fully ended.
		yield return StartCoroutine(ConversationUtils.StartConversation(text, GetComponent<ActionTrigger>(), citizenName));
		if (callback != null)
		{
			callback();
		}
		HUDManager.Instance.ShowAll(false);
		HeroMerchant.Instance.heroMerchantController.canAttack = true;
	}

	/// <summary>
	/// The bow is fetched at the current game-plus level and placed 30 units right of the postman.
	/// `AddUnique` records each backer DLC without duplicates, which makes `HasToGiveBackerItems`
	/// false afterwards. Hero movement and panels stay frozen until the postman has walked 300
	/// units down and `DestroyAndContinue` runs.
	/// </summary>
	private void GiveWillBackerWeapon()
	{
		HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
		GameObject worldCanvas = GameObject.Find("@WorldCanvas");
		int currentGamePlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
		ItemStack itemStack = ItemStack.Create(ItemDatabase.GetItemByName("Gold Bow", currentGamePlusLevel), 1);
		// The item is only reparented when a world canvas object exists; otherwise it keeps its
		// default parent.
		if ((bool)worldCanvas)
		{
			itemStack.transform.SetParent(worldCanvas.transform);
		}
		itemStack.transform.position = new Vector3(base.transform.position.x + 30f, base.transform.position.y, 0f);
		itemStack.Show();
		Object.Instantiate(particlesPrefab, itemStack.transform.position, Quaternion.identity);
		DLCHandle[] byCategory = Platform.DLC.GetByCategory("BACKER_ITEMS");
		for (int i = 0; i < byCategory.Length; i++)
		{
			GameManager.Instance.currentGameSlot.dlc.AddUnique(new DLCSaveInfo(byCategory[i].info));
		}
		HeroMerchant.Instance.heroMerchantController.StopMovement();
		GUIManager.Instance.canOpenPanels = false;
		TutorialUtils.MoveAgentToNoPathfinding(base.transform.position - new Vector3(0f, 300f), workerMind as DummyMind, DestroyAndContinue);
	}

	/// <summary>
	/// Reverses the movement and panel freeze set in `GiveWillBackerWeapon` once the postman has
	/// left.
	/// </summary>
	private void DestroyAndContinue()
	{
		Object.Destroy(base.gameObject);
		HeroMerchant.Instance.heroMerchantController.AllowMovement();
		GUIManager.Instance.canOpenPanels = true;
	}

	public bool IsInstantActionBlocked()
	{
		// Talking is blocked while any dialog is active, or once there are no backer items left to
		// give.
		return (bool)ConversationUtils.Dialog && ConversationUtils.Dialog.Active || !HasToGiveBackerItems;
	}

	public string GetInstantActionText()
	{
		return Localization.Get("GUI/ACTION_TRIGGER_TALK");
	}

	public string GetLongPressedActionText()
	{
		return string.Empty;
	}

	/// <summary>
	/// Only the instant talk action is offered; long presses never act.
	/// </summary>
	public bool IsLongPressedActionBlocked()
	{
		return true;
	}
}
