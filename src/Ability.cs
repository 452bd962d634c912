/*
 * Ability tracks an equipped ability's cooldown and in-use state and announces its use, start and
 * end through events; Dash is the movement component Init attaches next to it. The Send methods
 * use SendMessage on the shared GameObject, so one call reaches the same-named method on both
 * Ability and Dash. Dash applies a speed effect kept in a static field, steers the hero from stick
 * input, stops an axis when a box cast finds an obstacle ahead, and removes the effect when use
 * ends.
 */
using UnityEngine;
using DG.Tweening;
using System;
using Object = UnityEngine.Object;

public class Ability : MonoBehaviour
{
    public static float abilityRechargeParts = 100;
	public static event Action<Ability> OnAbilityUsed;
	public static event Action<Ability> OnAbilityUsedStarted;
	public static event Action<Ability> OnAbilityUsedEnded;
	public event Action OnAbilityUsedStart;
	public event Action OnAbilityUsedEnd;

	[Header("Ability")]
    public Sprite guiSprite;
    public float coolDownTime;
	public float PercentageRecharged
	{ 
		get {return percentageRecharged;} 
	}
	private float percentageRecharged = 1.0f;
	private bool abilityAvailable = false;
	public bool isInUse = false;
	
	/// <summary>
	/// Adds a Dash to this same GameObject, which is what lets the SendMessage calls below reach
	/// it; calling Init twice adds a second Dash.
	/// </summary>
	public void Init(AbilityItemMaster master)
	{
		// Initializing properties
		guiSprite = ItemDatabase.LoadFromBundle<Sprite>(master.guiSpriteName);
		coolDownTime = master.cooldown;
		gameObject.AddComponent<Dash>();
	}

	public void Awake()
	{
		MakeAbilityAvailable ();
	}

	/// <summary>
	/// Both the cooldown flag and GUIManager's CheckAbility must be true.
	/// </summary>
	public bool CanUseAbility()
	{		
		return abilityAvailable && GUIManager.Instance.CheckAbility();
	}

	/// <summary>
	/// Every component here with a UseAbility method runs, so one call starts this cooldown and
	/// Dash's movement; having no receiver is not an error.
	/// </summary>
	public void SendUseAbility()
	{
        gameObject.SendMessage("UseAbility", SendMessageOptions.DontRequireReceiver);
	}

	public void UseAbility()
	{
		if (OnAbilityUsed != null)
			OnAbilityUsed(this);
        
        // Cooldown: with coolDownTime 3 the ability becomes unavailable now, and
        // MakeAbilityAvailable runs by name 3 seconds later.
        MakeAbilityUnavailable();
        Invoke("MakeAbilityAvailable", coolDownTime);

		// The vibration waits 0.2 seconds, and its Constants values are read when the delay ends.
		float vibrationDelay = 0.2f;
		DOVirtual.DelayedCall(vibrationDelay, () => HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("abilityUsedVibrationIntensity"), Constants.GetFloat("abilityUsedVibrationDuration")));
	}
        
    public void MakeAbilityAvailable()
    {
        abilityAvailable = true;
    }
    public void MakeAbilityUnavailable()
    {
        abilityAvailable = false;
	}

	/// <summary>
	/// isInUse is set directly, and SendMessage then reaches this AbilityUseStart again plus
	/// Dash's, which disables input and makes the hero intangible; the per-instance event fires
	/// before the static one.
	/// </summary>
	public void SendAbilityUseStart()
	{
		AbilityUseStart ();
		gameObject.SendMessage ("AbilityUseStart", SendMessageOptions.DontRequireReceiver);
		if (OnAbilityUsedStart != null)
			OnAbilityUsedStart ();
		if (OnAbilityUsedStarted != null)
			OnAbilityUsedStarted (this);
		
	}

	/// <summary>
	/// Mirror of SendAbilityUseStart: clears isInUse and lets Dash remove its speed effect before
	/// the end events fire.
	/// </summary>
	public void SendAbilityUseEnd()
	{
		AbilityUseEnd ();
		gameObject.SendMessage ("AbilityUseEnd", SendMessageOptions.DontRequireReceiver);
		if (OnAbilityUsedEnd != null)
			OnAbilityUsedEnd ();
		if (OnAbilityUsedEnded != null)
			OnAbilityUsedEnded (this);
	}

    public void AbilityUseEnd()
    {
        isInUse = false;
    }

    public void AbilityUseStart()
    {
        isInUse = true;
    }

    /// <summary>
    /// Clears the controller's ability without checking that this is the registered one.
    /// </summary>
    public void OnUnequipped() {
        HeroMerchant.Instance.heroMerchantController.currentEquipedAbility = null;
    }

    public void OnEquipped() {
        HeroMerchant.Instance.heroMerchantController.currentEquipedAbility = this;
    }
}


public class Dash : MonoBehaviour {

	private HeroMerchant _heroMerchantUser;

	/// <summary>
	/// Shared by all Dash instances: AbilityUseEnd destroys whichever effect the latest dash
	/// stored.
	/// </summary>
	private static SpeedEffect speedEffect;
	private const float DASHFORCE = 0f;

	private LayerMask rollCollisionLayers;
	private LayerMask previousHeroMerchantLayer;

	void Start () {

		_heroMerchantUser = GetComponentInParent<HeroMerchant>();

		// Each NameToLayer index n contributes bit 1 << n, e.g. index 8 adds 256; only these
		// layers stop a dash.
		rollCollisionLayers = (1 << LayerMask.NameToLayer("RisenObstacle")
								| 1 <<  LayerMask.NameToLayer("LevelBoundary")
								| 1 << LayerMask.NameToLayer("PlayerSpecificShopCollider"));

	}

	/// <summary>
	/// AbilityUseStart runs first to lock input and make the hero intangible; the boost, direction
	/// and obstacle casts follow.
	/// </summary>
	public void UseAbility() {
	    AbilityUseStart();
        PlayDashSound();
		// The multiplier shrinks as the speed stat grows: with kBaseSpeed 4, speed 4 gives 1.5 and
		// speed 8 gives 0.75.
		speedEffect = _heroMerchantUser.heroMerchantController.AddSpeedEffectModifier(1.5f * (Constants.GetFloat("kBaseSpeed") / _heroMerchantUser.heroMerchantStats.speed.Value), 2f);

		Vector2 dashDirection;
		// Cardinal directions move on one axis and stop the other, diagonals start both, and any
		// other value leaves movement as it was.
		var direction = _heroMerchantUser.heroMerchantController.ParseInputToEightDirection(_heroMerchantUser.heroMerchantController.inputDevice.LeftStick.X, _heroMerchantUser.heroMerchantController.inputDevice.LeftStick.Y);
		switch (direction)
		{
			case HeroMerchantController.EightDirection.Front:
				_heroMerchantUser.heroMerchantController.StartMovingDown();
				_heroMerchantUser.heroMerchantController.StopMovingHorizontaly();
				dashDirection = Vector2.up * -1;
				break;
			
			case HeroMerchantController.EightDirection.Back:
				_heroMerchantUser.heroMerchantController.StartMovingUp();
				_heroMerchantUser.heroMerchantController.StopMovingHorizontaly();
				dashDirection = Vector2.up * 1;
				break;
			
			case HeroMerchantController.EightDirection.Left:
				_heroMerchantUser.heroMerchantController.StartMovingLeft();
				_heroMerchantUser.heroMerchantController.StopMovingVerticaly();
				dashDirection = Vector2.right * -1;
				break;
			
			case HeroMerchantController.EightDirection.Right:
				_heroMerchantUser.heroMerchantController.StartMovingRight();
				_heroMerchantUser.heroMerchantController.StopMovingVerticaly();
				dashDirection = Vector2.right * 1;
				break;
			case HeroMerchantController.EightDirection.LeftUp:
				_heroMerchantUser.heroMerchantController.StartMovingLeft();
				_heroMerchantUser.heroMerchantController.StartMovingUp();
				dashDirection = Vector2.right * -1;
				break;
			
			case HeroMerchantController.EightDirection.LeftDown:
				_heroMerchantUser.heroMerchantController.StartMovingLeft();
				_heroMerchantUser.heroMerchantController.StartMovingDown();
				dashDirection = Vector2.right * -1;
				break;
			
			case HeroMerchantController.EightDirection.RightUp:
				_heroMerchantUser.heroMerchantController.StartMovingRight();
				_heroMerchantUser.heroMerchantController.StartMovingUp();
				dashDirection = Vector2.right * 1;
				break;
			
			case HeroMerchantController.EightDirection.RightDown:
				_heroMerchantUser.heroMerchantController.StartMovingRight();
				_heroMerchantUser.heroMerchantController.StartMovingDown();
				dashDirection = Vector2.right * 1;
				break;
			
			default:
				dashDirection = Vector2.zero;
				break;
		}

		// Casts the collider's box up to 4 units along the horizontal velocity against the dash
		// layers; a hit on the side the hero is heading resets the speed factor and stops
		// horizontal movement, so the dash doesn't carry the hero into it.
		RaycastHit2D raycast = Physics2D.BoxCast(_heroMerchantUser.heroMerchantController.characterCollider.offset + (Vector2)transform.position, _heroMerchantUser.heroMerchantController.characterCollider.size, 0, new Vector2(_heroMerchantUser.heroMerchantController._velX, 0), 4f, rollCollisionLayers);
		if (raycast.transform != null)
		{
			Vector2 distance = raycast.point - (Vector2)transform.position;
			if (Mathf.Sign(distance.x) == Mathf.Sign(_heroMerchantUser.heroMerchantController._velX))
			{
				_heroMerchantUser.heroMerchantController.ResetSpeedFactor();
				_heroMerchantUser.heroMerchantController.StopMovingHorizontaly();
			}
		}
		
		// Same check for the vertical axis; the magenta ray is an editor-only aid.
		raycast = Physics2D.BoxCast(_heroMerchantUser.heroMerchantController.characterCollider.offset + (Vector2)transform.position, _heroMerchantUser.heroMerchantController.characterCollider.size, 0, new Vector2(0, _heroMerchantUser.heroMerchantController._velY), 4f, rollCollisionLayers);
		if (raycast.transform != null)
		{
			Debug.DrawRay(transform.position, new Vector2(0, _heroMerchantUser.heroMerchantController._velY)*28, Color.magenta);
			Vector2 distance = raycast.point - (Vector2)transform.position;
			
			if (Mathf.Sign(distance.y) == Mathf.Sign(_heroMerchantUser.heroMerchantController._velY))
			{
				_heroMerchantUser.heroMerchantController.ResetSpeedFactor();
				_heroMerchantUser.heroMerchantController.StopMovingVerticaly();
			}
		}

		_heroMerchantUser.heroMerchantController.StartVibrationFromAbilityAnimation();
	}

	public void AbilityUseStart()
	{
		// Move input is disabled with speed kept, and each listed facing also disables both axes;
		// the layer is saved before SetIntangibleMode(0).
		_heroMerchantUser.heroMerchantController.UnapplyShieldSpeedFactor();
		_heroMerchantUser.heroMerchantController.DisableMoveInputWithoutResettingSpeed();
		switch (_heroMerchantUser.heroMerchantController.inputDirection)
		{
			case HeroMerchantController.Direction.Front:
                _heroMerchantUser.heroMerchantController.DisableHorizontalMoveInput();
                _heroMerchantUser.heroMerchantController.DisableVerticalMoveInput();
                break;
			
			case HeroMerchantController.Direction.Back:
                _heroMerchantUser.heroMerchantController.DisableHorizontalMoveInput();
                _heroMerchantUser.heroMerchantController.DisableVerticalMoveInput();
                break;
			
			case HeroMerchantController.Direction.Left:
                _heroMerchantUser.heroMerchantController.DisableVerticalMoveInput();
                _heroMerchantUser.heroMerchantController.DisableHorizontalMoveInput();
                break;
			
			case HeroMerchantController.Direction.Right:
                _heroMerchantUser.heroMerchantController.DisableVerticalMoveInput();
                _heroMerchantUser.heroMerchantController.DisableHorizontalMoveInput();
                break;
		}
		previousHeroMerchantLayer = _heroMerchantUser.gameObject.layer;
		_heroMerchantUser.heroMerchantController.SetIntangibleMode(0);
	}

	public void AbilityUseEnd()
	{
		if (speedEffect != null)
		speedEffect.Destroy();

		// Attack input comes back only when the tutorial weapon flag is set.
		if (TutorialScene1.isWeaponActive == true) {
			_heroMerchantUser.heroMerchantController.EnableAttackInput ();
		}
	}

    public void PlayDashSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("will_roll");
    }
}
