/*
 * Shows a floating GUI prompt for this object while a Player- or ActionArea-tagged collider is
 * inside, the trigger is active and it is not blocked, and runs onExecuteAction when asked.
 * Trigger callbacks and the public setters only change state flags and schedule CheckState 0.1 s
 * later with a DOTween delayed call that carries this component as its id. CheckState compares
 * those flags with the prompt's shown and animating state, then plays the show or hide path and
 * raises the selected or deselected event. Show writes the text through an AutomaticTyper, whose
 * completion schedules another check, so the state settles through chained delayed checks.
 * Long-press triggers also drive a charge fill bar, and starting or stopping a charge updates
 * every ActionTrigger on the same GameObject.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using DG.Tweening;
using UnityEngine.UI;

public class ActionTrigger : MonoBehaviour {
	/// <summary>
	/// Selects which prefab SetActionable builds and which IActionable blocked/text methods the
	/// show and polling code query.
	/// </summary>
	public enum ActionTriggerType {
		instantActionTrigger,
		longPressedActionTrigger,
	};

	private event Action _onOnTriggerSelected;
	/// <summary>
	/// Raised by CheckState when the prompt starts showing; the add/remove accessors keep raising
	/// inside this class.
	/// </summary>
	public event Action OnTriggerSelected {
		add { _onOnTriggerSelected += value; } remove { _onOnTriggerSelected -= value; }
	}

	private event Action _onOnTriggerDeselected;
	/// <summary>
	/// Raised by CheckState when a shown or still-typing prompt is hidden because the trigger left,
	/// was deactivated or was blocked.
	/// </summary>
	public event Action OnTriggerDeselected {
		add { _onOnTriggerDeselected += value; } remove { _onOnTriggerDeselected -= value; }
	}
	
	public ActionTriggerType type;
	/// <summary>
	/// Searched for an IActionable in Awake; if it is unset or has none, _actionable stays null and
	/// every trigger callback ignores colliders.
	/// </summary>
	public GameObject actionableHolder;
	
	public UnityEvent onExecuteAction;
	
	private IActionable _actionable;
	
	// State
	private bool _isActive;
	private bool _isInside;
	private bool _isBlocked;
	/// <summary>
	/// True from a Show call until the typer's completion callback runs; cleared again by the hide
	/// path.
	/// </summary>
	private bool _isAnimating;
	private bool _isShown;	

	// Resources
	private static GameObject _instantActionPrefab;
	/// <summary>
	/// Static, so each prefab is loaded from Resources once and then shared by all triggers.
	/// </summary>
	private static GameObject _chargedActionPrefab;
	private static GameObject _chargeActionPrefab;
	
	private const string ACTIONABLE_FOLDER = "Actionable/";
	/// <summary>
	/// Suffixed with the instance id so that killing tweens by this id touches only this trigger's
	/// tweens.
	/// </summary>
	private const string ACTIONABLE_TWEEN_ID_PREFIX = "Actionable_";
	
	// Instances
	private GameObject _actionInstance;
	private GameObject _chargeActionInstance;
	private AutomaticTyper _instantActionTyper;
	private Image _instantActionButtonImage;
	private AutomaticTyper _chargedActionTyper;
	private Image _chargedActionButtonImage;
	private Image _chargeActionFillImage;
	public Collider2D triggerCollider;
	
	/// <summary>
	/// Alpha given to the prompt button while the actionable reports its action as blocked; both
	/// trigger types use it.
	/// </summary>
	const float _instantActionBlockedAlpha = 0.35f;
	
	float _showDelay = 0.2f;
	/// <summary>
	/// World-space offsets added to this transform's position each Update to place the
	/// canvas-parented prompt and charge bar.
	/// </summary>
	public Vector3 _worldOffset = new Vector3(0, 15);
	public Vector3 _chargedActionOffset = new Vector3(0, 15);
	private bool _isCharging;

	public bool IsActive {
		get { return _isActive; }
	}

	public bool IsInside {
		get { return _isInside; }
	}

	public bool IsBlocked {
		get { return _isBlocked; }
	}

	public bool IsCharging {
		get { return _isCharging; }
	}

	private string ACTIONABLE_TWEEN_ID {
		get { return ACTIONABLE_TWEEN_ID_PREFIX+GetInstanceID(); }
	}
	
	/// <summary>
	/// Resources must load before CheckActionable, because SetActionable instantiates the prefabs.
	/// </summary>
	void Awake() {
		CheckResources();

		CheckActionable();

		_isActive = false;

		triggerCollider = GetComponent<Collider2D>();
	}

	private void OnTriggerEnter2D(Collider2D other) {
		if( _actionable == null ) {
			return;
		}
		
		if (other.CompareTag("Player") || other.CompareTag("ActionArea")) {
			SetInside(true);
		}
	}
	
	private void OnTriggerExit2D(Collider2D other) {
		if( _actionable == null ) {
			return;
		}
		
		if (other.CompareTag("Player") || other.CompareTag("ActionArea")) {
			SetInside(false);
		}
	}
	
	/// <summary>
	/// A collider that keeps overlapping restores _isInside if it was cleared, for example after a
	/// second overlapping tagged collider exited.
	/// </summary>
	private void OnTriggerStay2D(Collider2D other) {
		if( _actionable == null ) {
			return;
		}
		
		if (other.CompareTag("Player") || other.CompareTag("ActionArea")) {
			if (!_isInside) {
				SetInside(true);
			}
		}
	}
	
	void OnDestroy() {
		// Kills the delayed CheckState calls tagged with this component. The prompt instances are
		// parented to the GUI canvas, not to this object, so they must be destroyed explicitly.
		DOTween.Kill(this);

		if (_actionInstance) {
			Destroy(_actionInstance);
		}

		if (_chargeActionInstance) {
			Destroy(_chargeActionInstance);
		}
	}

	void CheckResources() {
		if (!_instantActionPrefab) {
			_instantActionPrefab = Resources.Load(ACTIONABLE_FOLDER+"InstantAction") as GameObject;
		}

		if (!_chargedActionPrefab) {
			_chargedActionPrefab = Resources.Load(ACTIONABLE_FOLDER+"ChargedAction") as GameObject;
		}
		
		if (!_chargeActionPrefab) {
			_chargeActionPrefab = Resources.Load(ACTIONABLE_FOLDER+"ChargeAction") as GameObject;
		}
	}
	
	void CheckActionable() {
		if (actionableHolder) {
			IActionable actionable = actionableHolder.GetInterface<IActionable>();
			if (actionable!=null)
			
			SetActionable(actionable);
		}
	}
	
	void CheckState() {
		if (_isCharging) {
			PlayHideActionAnimation();
		}
		else {
			// Example: inside, active and unblocked while hidden starts the show path. When typing
			// completes, _isShown becomes true and later checks change nothing until a flag
			// changes.
			if (!_isShown && !_isAnimating && _isInside && _isActive && !_isBlocked) {
				PlayShowActionAnimation();
				if (_onOnTriggerSelected != null) {
               	     _onOnTriggerSelected();
				}
			}
			else if (_isAnimating || _isShown) {
				if (!_isInside || !_isActive || _isBlocked) {
					PlayHideActionAnimation();
					if (_onOnTriggerDeselected != null) {
               	     _onOnTriggerDeselected();
				}
				}
			}
		}

		// The charge bar is visible only while charging and while the inside, active and unblocked
		// conditions all hold. If any of them breaks during a charge, charging is cancelled.
		if (type==ActionTriggerType.longPressedActionTrigger) {
			bool toActivate = _isCharging && _isInside && _isActive && !_isBlocked;
			if (_chargeActionInstance) {
				_chargeActionInstance.SetActive(toActivate);
			}
			
			if (_isCharging && !toActivate) {
				_isCharging = false;
			}
		}
	}

	void DelayedCheckState(float time) {
		// The false argument makes the delay follow scaled time. Several calls may queue up, but
		// each one only reapplies CheckState to the flags as they are when it runs.
		DOVirtual.DelayedCall(time, CheckState, false).SetId(this);
	}
	
	// Actionable stuff
	public void SetActionable(IActionable actionable) {
		this._actionable = actionable;

		if (type==ActionTriggerType.instantActionTrigger) {
			_actionInstance = Instantiate(_instantActionPrefab) as GameObject;
			if (_actionInstance) {
				_instantActionTyper = _actionInstance.GetComponentInChildren<AutomaticTyper>();
				_instantActionButtonImage = _actionInstance.transform.GetChild(2).GetComponent<Image>();
				HideActionButton();
			}
		}
		else {
			_actionInstance = Instantiate(_chargedActionPrefab) as GameObject;
			if (_actionInstance) {
				_chargedActionTyper = _actionInstance.GetComponentInChildren<AutomaticTyper>();
				_chargedActionButtonImage = _actionInstance.transform.GetChild(2).GetComponent<Image>();
				
				_chargeActionInstance = Instantiate(_chargeActionPrefab) as GameObject;
				if (_chargeActionInstance) {
					_chargeActionFillImage = _chargeActionInstance.transform.GetChild(2).GetComponent<Image>();
					
					// Placed under the GUI canvas with local values kept; SetAsFirstSibling draws
					// it behind the other GUI elements.
					_chargeActionInstance.transform.SetParent(GameObject.Find("Canvas - GUI").transform, false);
					_chargeActionInstance.GetRectTransform().SetAsFirstSibling();
				}

				HideChargedAction();
			}
		}
		
		_actionInstance.transform.SetParent(GameObject.Find("Canvas - GUI").transform, false);
		_actionInstance.GetRectTransform().SetAsFirstSibling();
	}
	
	/// <summary>
	/// Only stores the interface; no prompt instances are created here.
	/// </summary>
	public void SetActionable(GameObject actionable) {
		this._actionable = actionable.GetInterface<IActionable>();
	}
	
	// Block interactions public methods
	public void BlockInteraction() {
		_isBlocked = true;
		DelayedCheckState(0.1f);
	}
	
	public void UnblockInteraction() {
		_isBlocked = false;
		DelayedCheckState(0.1f);
	}
	
	public void SetBlocked(bool blocked) {
		_isBlocked = blocked;
		DelayedCheckState(0.1f);
	}
	
	/// <summary>
	/// Re-enables the collider as well, so the trigger callbacks can update _isInside again.
	/// </summary>
	public void ActivateWithCollider() {
		if (triggerCollider) {
			triggerCollider.enabled = true;
		}

		_isActive = true;
		DelayedCheckState(0.1f);
	}
	
	public void DeactivateWithCollider() {
		if (triggerCollider) {
			triggerCollider.enabled = false;
		}

		_isActive = false;
		DelayedCheckState(0.1f);
	}
	
	// Activate interactions public methods
	public void Activate() {
		_isActive = true;
		DelayedCheckState(0.1f);
	}
	
	public void Deactivate() {
		_isActive = false;
		DelayedCheckState(0.1f);
	}
	
	public void SetActive(bool active) {
		_isActive = active;
		DelayedCheckState(0.1f);
	}
	
	private void SetInside(bool inside) {
		_isInside = inside;
		DelayedCheckState(0.1f);
	}
	
	/// <summary>
	/// Mirrors the prompt by negating the root's x scale, then counter-flips the background (child
	/// 1, first child) and the button (child 2) in scale and pivot so their content reads normally.
	/// Their anchoredPosition.x is put back afterwards. For example, a pivot.x of 0.2 becomes 0.8,
	/// and calling this twice restores the original.
	/// </summary>
	public void FlipActionable() {
		RectTransform actionInstanceRect = _actionInstance.GetRectTransform();
		RectTransform actionBackgroundRect = actionInstanceRect.GetChild(1).GetChild(0).GetRectTransform();
		RectTransform actionButtonRect = actionInstanceRect.GetChild(2).GetRectTransform();
		
		actionInstanceRect.localScale = new Vector3(-1.0f * ((RectTransform)actionInstanceRect.transform).localScale.x, 1, 1f);
		
		float xPos = actionBackgroundRect.anchoredPosition.x;
		actionBackgroundRect.localScale = new Vector3(-1.0f * actionBackgroundRect.localScale.x, 1, 1f);
		actionBackgroundRect.pivot = new Vector2( 1f - actionBackgroundRect.pivot.x, actionBackgroundRect.pivot.y);
		actionBackgroundRect.anchoredPosition = new Vector2(xPos, actionBackgroundRect.anchoredPosition.y);
		
		xPos = actionButtonRect.anchoredPosition.x;
		actionButtonRect.localScale = new Vector3(-1.0f * actionButtonRect.localScale.x, 1, 1f);
		actionButtonRect.pivot = new Vector2( 1f - actionButtonRect.pivot.x, actionButtonRect.pivot.y);
		actionButtonRect.anchoredPosition = new Vector2(xPos, actionButtonRect.anchoredPosition.y);
	}
	
	public GameObject GetActionInstance() {
		return _actionInstance;
	}

	// Execute actions
	public void executeAction() {
		// Does nothing while an inventory is open or while the actionable blocks the action for
		// this trigger type.
		if (GUIManager.Instance.CurrentInventory == null) {
			if (_actionable != null) {
				if (type==ActionTriggerType.instantActionTrigger && _actionable.IsInstantActionBlocked()) {
					return;
				}
				else if (type==ActionTriggerType.longPressedActionTrigger && _actionable.IsLongPressedActionBlocked()) {
					return;
				}
			}

			if (_isActive && _isInside && !_isBlocked) {
				onExecuteAction.Invoke();

				if (!_isBlocked) {
					// After running the action, the trigger blocks itself (hiding the prompt on
					// the next check) and unblocks after 1 s, which limits repeated execution.
					BlockInteraction();
					Invoke("UnblockInteraction", 1);
				}
			}
		}
	}

	// Show / Hide when is blocked
	private void CheckIfInstantActionIsStillBlocked() {
		if (!_actionable.IsInstantActionBlocked()) {
			ShowActionButton(_actionable.GetInstantActionText(), _actionable.IsInstantActionBlocked());
			CancelInvoke("CheckIfInstantActionIsStillBlocked");
			InvokeRepeating("CheckIfInstantActionIsBlocked", 0.1f, 0.1f);
		}
	}
	
	private void CheckIfLongPressedActionIsStillBlocked() {
		if (!_actionable.IsLongPressedActionBlocked()) {
			ShowChargedAction(_actionable.GetLongPressedActionText(), _actionable.IsLongPressedActionBlocked());
			CancelInvoke("CheckIfLongPressedActionIsStillBlocked");
			InvokeRepeating("CheckIfLongPressedActionIsBlocked", 0.1f, 0.1f);
		}
	}
	
	private void CheckIfInstantActionIsBlocked() {
		if (_actionable.IsInstantActionBlocked()) {
			ShowActionButton(_actionable.GetInstantActionText(), _actionable.IsInstantActionBlocked());				
			CancelInvoke("CheckIfInstantActionIsBlocked");
			InvokeRepeating("CheckIfInstantActionIsStillBlocked", 0.1f, 0.1f);
		}
	}
	
	private void CheckIfLongPressedActionIsBlocked() {
		if (_actionable.IsLongPressedActionBlocked()) {
			ShowChargedAction(_actionable.GetLongPressedActionText(), _actionable.IsLongPressedActionBlocked());
			CancelInvoke("CheckIfLongPressedActionIsBlocked");
			InvokeRepeating("CheckIfLongPressedActionIsStillBlocked", 0.1f, 0.1f);
		}
	}
	
	// Show / Hide animations
	void PlayShowActionAnimation() {
		// No prompt is shown while charging, since the charge bar takes its place.
		if (_isCharging) {
			return;
		}

		switch (type) {
			case ActionTriggerType.instantActionTrigger:
				// Polling starts only when the action is already blocked, and only if that poll is
				// not already running.
				if (_actionable.IsInstantActionBlocked()) {
				if (!IsInvoking("CheckIfInstantActionIsStillBlocked")) {
						InvokeRepeating("CheckIfInstantActionIsStillBlocked", 0.1f, 0.1f);
					}
				}

				ShowActionButton(_actionable.GetInstantActionText(), _actionable.IsInstantActionBlocked());
				break;
			case ActionTriggerType.longPressedActionTrigger:
				if (_actionable.IsLongPressedActionBlocked()) {
					if (!IsInvoking("CheckIfLongPressedActionIsStillBlocked")) {
						InvokeRepeating("CheckIfLongPressedActionIsStillBlocked", 0.1f, 0.1f);
					}
				}

				ShowChargedAction(_actionable.GetLongPressedActionText(), _actionable.IsLongPressedActionBlocked());
				
				break;
		}
	}

	void PlayHideActionAnimation() {
		// Kills the tweens that carry this trigger's tween id before hiding.
		DOTween.Kill(ACTIONABLE_TWEEN_ID);
		
		switch (type) {
			case ActionTriggerType.instantActionTrigger:
				HideActionButton();
				CancelInvoke("CheckIfInstantActionIsBlocked");
				CancelInvoke("CheckIfInstantActionIsStillBlocked");
				break;
			case ActionTriggerType.longPressedActionTrigger:
				HideChargedAction();
				CancelInvoke("CheckIfLongPressedActionIsBlocked");
				CancelInvoke("CheckIfLongPressedActionIsStillBlocked");
				break;
		}
	}
	
	void Update() {
		// The instances live in the canvas rather than under this object, so they are repositioned
		// every frame with z forced to 0.
		if (_actionInstance && _actionInstance.activeInHierarchy) {
			Vector3 pos = transform.position + _worldOffset;
			pos.z = 0;
			_actionInstance.transform.position = pos;
		}

		if (_chargeActionInstance && _chargeActionInstance.activeInHierarchy) {
			Vector3 pos = transform.position + _chargedActionOffset;
			pos.z = 0;
			_chargeActionInstance.transform.position = pos;
		}
	}

	public void StopChargedAction() {
		if (type!=ActionTriggerType.longPressedActionTrigger) {
			return;
		}

		// Clears charging on every ActionTrigger on this GameObject, so the instant-trigger
		// prompts there can show again.
		ActionTrigger[] triggers = gameObject.GetComponents<ActionTrigger>();
		foreach (ActionTrigger trigger in triggers){
			trigger._isCharging = false;
			trigger.CheckState();
		}
		
		_chargeActionFillImage.fillAmount = 0;
		// Resets the bar and kills its fill tween, which is targeted at the image, so the
		// completion handler below does not run.
		DOTween.Kill(_chargeActionFillImage);
	}

	public void StartChargedAction(float chargeTime) {
		// Needs a long-press trigger that is active and an actionable whose long press is not
		// blocked.
		if (type!=ActionTriggerType.longPressedActionTrigger || !_isActive || _actionable.IsLongPressedActionBlocked()) {
			return;
		}

		ActionTrigger[] triggers = gameObject.GetComponents<ActionTrigger>();
		foreach (ActionTrigger trigger in triggers){
			trigger._isCharging = true;
			trigger.CheckState();
		}
		
		_chargeActionFillImage.fillAmount = 0;
		// The fill goes linearly from 0 to 1 over chargeTime; for example, with chargeTime 2 it is
		// at 0.5 after 1 s. On completion, charging is cleared on all sibling triggers, which
		// hides the bar.
		_chargeActionFillImage.DOFillAmount(1,chargeTime).SetEase(Ease.Linear).OnComplete(()=>{
			triggers = gameObject.GetComponents<ActionTrigger>();
			foreach (ActionTrigger trigger in triggers){
				trigger._isCharging = false;
				trigger.CheckState();
			}
		});
	}

	void ShowActionButton(string instantText, bool isBlocked) {
		_actionInstance.SetActive(true);
		_isAnimating = true;
		
		// Writing starts only if the typer is idle, so repeated show calls during typing do not
		// restart the text.
		if (_instantActionTyper && !_instantActionTyper.IsWriting) {
			_instantActionTyper.Write(instantText, OnShowActionButtonCompleted);
		}

		Color actionColor = _instantActionButtonImage.color;
		// Full alpha when the action is usable, 0.35 when it is blocked.
		actionColor.a = !isBlocked ? 1 : _instantActionBlockedAlpha;
		_instantActionButtonImage.color = actionColor;
	}
	
	void ShowChargedAction(string chargedText, bool isBlocked) {
		_actionInstance.SetActive(true);
		_isAnimating = true;

		if (!_chargedActionTyper.IsWriting) {
			_chargedActionTyper.Write(chargedText, OnShowActionButtonCompleted);
		}
		
		Color buttonImageColor = _chargedActionButtonImage.color;
		
		buttonImageColor.a = !isBlocked ? 1 : _instantActionBlockedAlpha;
		// The button alpha is applied through a 0.05 s delayed call instead of directly.
		DOVirtual.DelayedCall(0.05f, () => {
			_chargedActionButtonImage.color = buttonImageColor;
		});
	}
	
	void HideChargedAction() {
		if (_actionInstance) {
			_actionInstance.SetActive(false);
		
			// Deactivating the prompt and clearing its typer both happen only if the prompt
			// instance exists; the flags are reset either way.
			_chargedActionTyper.Clear();
		}

		OnHideActionButtonCompleted();
	}
	
	void HideActionButton() {
		if (_actionInstance) {
			_actionInstance.SetActive(false);
		
			_instantActionTyper.Clear();
		}
		
		OnHideActionButtonCompleted();
	}
		
	void OnHideActionButtonCompleted() {	
		_isShown = false;
		_isAnimating = false;
		// The 0.2 s recheck lets flag changes made while the prompt was showing or hiding take
		// effect.
		DelayedCheckState(0.2f);
	}
	
	void OnShowActionButtonCompleted() {	
		_isShown = true;
		_isAnimating = false;
		DelayedCheckState(0.2f);
	}
}
