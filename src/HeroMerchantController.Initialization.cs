/*
 * Sets up the hero merchant controller and links its combat flow to the animator. Init caches
 * sibling components and named child objects, reads tuning values from Constants, and subscribes
 * to stat, inventory and world events. It also creates a hidden Bare Hands weapon to fall back on
 * when the active weapon set is empty. The equip and unequip handlers keep the current weapon and
 * ability in step with the active weapon set, 0 or 1. Start builds layer masks and registers
 * callbacks on named animator states, so that attack, block, charge, ability and movement phases
 * begin and end as the animator enters and leaves those states.
 */
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine.Video;
using Moonlighter;
using Moonlighter.Weapons;

/// <summary>
/// Main controller for the hero merchant, which manages visuals, attack and movement
/// </summary>
public partial class HeroMerchantController : MonoBehaviour
{
	#region Initialization

	/// <summary>
	/// main initializing function
	/// </summary>
	public void Init()
	{
		// Set before any lookup below, so the flag is already true even if a later Find or
		// GetComponent call throws partway through Init.
		_init = true;
		//create components
		heroMerchant = gameObject.GetComponent<HeroMerchant>();

		//get speed and subscribe to change
		currentPlayerMoveSpeed = heroMerchant.heroMerchantStats.speed.Value;
		// The current value is cached on the line above, so the speed is valid before any update
		// event fires. Each call to Init adds another subscription, because C# events keep
		// duplicate handlers.
		heroMerchant.heroMerchantStats.speed.OnStateUpdated += PlayerMoveSpeedUpdated;

		//allow movement and attacks
		_canMove = true;
		// All four gates start open and pendant charging starts off, so the character can move and
		// attack as soon as Init returns.
		_canAttack = true;
		_isMoveInputEnabled = true;
		_attackInputEnabled = true;
		_isChargingPendant = false;

		// Both delays are read once here by key, so a later change in Constants has no effect
		// until Init runs again.
		_quickConsumeItemDelay = Constants.GetFloat("quickConsumeFirstDelay");
		_quickConsumeUsePendantDelay = Constants.GetFloat("quickConsumeUsePendantDelay");

		// The combo starts from the first hit each time Init runs.
		comboCounter = 0;

		//start last teleported position in current position
		lastTeleportedPosition = transform.position;

		//dungeon speed factor
		speedFactor = Constants.GetFloat("willDungeonModeSpeedFactor");

		//by default the hero merchant is facing front
		heroDirection = Direction.Front;

		//acquire references and register to events
		heroMerchantArt = transform.Find("HeroMerchantArt").gameObject;
		// Transform.Find with a plain name searches only direct children. If the child is missing,
		// Find returns null and the .gameObject access throws.
		weapon = transform.Find("Weapon").gameObject;

		// Both events are reached through the type name, so they are static. Each subscription
		// keeps this controller referenced from the event until it is removed.
		HeroMerchantInventory.OnItemEquipped += HeroMerchantInventory_OnItemEquipped;
		HeroMerchantInventory.OnItemUnequipped += HeroMerchantInventory_OnItemUnequipped;

		// This is the body's Animator on the same GameObject, which is separate from
		// weaponAnimator, the weapon's own animator assigned further down.
		characterAnimator = gameObject.GetComponent<Animator>();

		// These must be direct children named exactly Head, Body and Boots, for the same Find rule
		// as the weapon above.
		helmetArmor = transform.Find("Head").gameObject;
		chestArmor = transform.Find("Body").gameObject;
		bootsArmor = transform.Find("Boots").gameObject;

		#region Attack to Attack Normalized Time

		// Ten window values are loaded once per Init. Each one is a plain float from Constants,
		// keyed by a name that pairs one action with the action that may follow it.
		shortSwordAttackToAttackNormalizedTimeWindow = Constants.GetFloat("shortSwordAttackToAttackNormalizedTimeWindow");
		bigSwordAttackToAttackNormalizedTimeWindow = Constants.GetFloat("bigSwordAttackToAttackNormalizedTimeWindow");
		spearAttackToAttackNormalizedTimeWindow = Constants.GetFloat("spearAttackToAttackNormalizedTimeWindow");
		glovesAttackToAttackNormalizedTimeWindow = Constants.GetFloat("glovesAttackToAttackNormalizedTimeWindow");
		bowAttackToAttackNormalizedTimeWindow = Constants.GetFloat("bowAttackToAttackNormalizedTimeWindow");
		mainAttackToSecondaryAttackNormalizedTimeWindow = Constants.GetFloat("mainAttackToSecondaryAttackNormalizedTimeWindow");
		mainAttackToTrickAbilityNormalizedTimeWindow = Constants.GetFloat("mainAttackToTrickAbilityNormalizedTimeWindow");
		trickAbilityToMainAttackNormalizedTimeWindow = Constants.GetFloat("trickAbilityToMainAttackNormalizedTimeWindow");
		rollToTrickAbilityNormalizedTimeWindow = Constants.GetFloat("rollToTrickAbilityNormalizedTimeWindow");
		trickAbilityToRollNormalizedTimeWindow = Constants.GetFloat("trickAbilityToRollNormalizedTimeWindow");
		#endregion

		// GetComponent returns null if the component is absent, so this GameObject must carry a
		// Rigidbody2D and a BoxCollider2D.
		characterRigidbody = gameObject.GetComponent<Rigidbody2D>();

		characterCollider = gameObject.GetComponent<BoxCollider2D>();

		// The ghost trail is looked up and then switched off at once, so it stays hidden until
		// something enables it.
		abilityTrail = transform.Find("AbilityGhostEffect").gameObject.GetComponent<GhostEffect>();
		DisableAbilityTrail();

		// subscriptions
		heroMerchant.heroMerchantStats.currentHealth.OnStateUpdated += OnHealthChanged;

		// Seeded with the current health so the field holds a real value before the first health
		// update arrives.
		previousHealth = heroMerchant.heroMerchantStats.currentHealth.Value;

		// heroDirection was already assigned Front above; this call also passes the direction
		// through SetDirection.
		SetDirection(Direction.Front);

		//find input object
		inputDevice = InputActionsManager.Instance.actions;

		#region Equipment
		// A fresh Bare Hands item stack is created from the database on every Init. It is hidden
		// and made unpickable, so it never shows in the world or gets collected.
		ItemStack bareHands = ItemStack.Create(ItemDatabase.GetItemByName("Bare Hands"));
		bareHands.Hide();
		bareHands.pickOnWalk.CanPick = false;

		// The bare-hands weapon is kept in its own field, so it can serve as the current weapon
		// whenever the active set has none.
		_bareHandsWeapon = bareHands.Weapon;
		// Parented under the inventory's weapon parent, next to any real weapon.
		bareHands.SetParent(heroMerchant.heroMerchantInventory.weaponParent.transform);

		// Asks the inventory whether the active weapon set holds a weapon; a null result means the
		// set is empty.
		bool thereIsEquippedWeaponInCurrentWeaponSet = heroMerchant.heroMerchantInventory.GetWeaponSetWeapon(heroMerchant.heroMerchantInventory.GetEquippedWeaponSet()) != null;

		// Only an empty set switches to bare hands here. When a real weapon exists,
		// _currentEquippedWeapon and weaponAnimator are not touched in this method.
		if (thereIsEquippedWeaponInCurrentWeaponSet == false)
		{
			_currentEquippedWeapon = _bareHandsWeapon;
			weaponAnimator = _bareHandsWeapon.Animator;
		}

		// Runs after the armour child objects above have been found.
		ShowHeroMerchantArmor();

		#endregion

		// Like the inventory events, these are static events reached through their type names.
		WorldDungeonDoor.OnDungeonPortalActivate += OnDungeonEnter;
		HeroMerchant.OnFloorChange += OnFloorChanged;
	}

	/// <summary>
	/// Clears the weapon or ability only when the slot belongs to the active weapon set, and the
	/// itemStack argument is not used. Example: with _currentWeaponSet 1, unequipping Weapon1
	/// changes nothing, while unequipping Weapon2 sets both weaponAnimator and
	/// currentEquippedWeapon to null. After a weapon is unequipped, currentEquippedWeapon is null
	/// rather than bare hands.
	/// </summary>
	private void HeroMerchantInventory_OnItemUnequipped(ItemStack itemStack, HeroMerchantInventory.EquipmentSlot slot)
	{
		if (_currentWeaponSet == 0 && slot == HeroMerchantInventory.EquipmentSlot.Weapon1)
		{
			weaponAnimator = null;
			currentEquippedWeapon = null;
		}
		else if (_currentWeaponSet == 0 && slot == HeroMerchantInventory.EquipmentSlot.Ability1)
		{
			currentEquipedAbility = null;
		}
		else if (_currentWeaponSet == 1 && slot == HeroMerchantInventory.EquipmentSlot.Weapon2)
		{
			weaponAnimator = null;
			currentEquippedWeapon = null;
		}
		else if (_currentWeaponSet == 1 && slot == HeroMerchantInventory.EquipmentSlot.Ability2)
		{
			currentEquipedAbility = null;
		}
	}

	/// <summary>
	/// Only ability slots are handled here; equipping into a weapon slot changes nothing in this
	/// method. Example: with _currentWeaponSet 0, equipping into Ability2 is ignored, while
	/// Ability1 sets the ability from the stack's Ability component.
	/// </summary>
	private void HeroMerchantInventory_OnItemEquipped(ItemStack itemStack, HeroMerchantInventory.EquipmentSlot slot)
	{
		if (_currentWeaponSet == 0 && slot == HeroMerchantInventory.EquipmentSlot.Ability1)
		{
			currentEquipedAbility = itemStack.GetComponent<Ability>();
		}
		else if (_currentWeaponSet == 1 && slot == HeroMerchantInventory.EquipmentSlot.Ability2)
		{
			currentEquipedAbility = itemStack.GetComponent<Ability>();
		}
	}

	#endregion

	#region Attack Casting
	/// <summary>
	/// Requires a non-null currentEquippedWeapon, which the unequip handler can leave null. A
	/// non-bow weapon makes this a no-op. The shot always goes through the Bow component, even when
	/// a TrickWeapon is present.
	/// </summary>
	public void ShootBow()
	{
		if (currentEquippedWeapon.weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.Bow)
		{
			currentEquippedWeapon.GetComponent<Bow>().ShootMainAttackArrow();
		}
	}

	/// <summary>
	/// Prefers the TrickWeapon component when the bow has one and falls back to Bow otherwise. This
	/// is the same dispatch StoreWillDirectionAndPositionToShootBow uses, so one component both
	/// stores and shoots.
	/// </summary>
	public void CreateAndShootMainAttackArrow()
	{
		if (currentEquippedWeapon.weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.Bow)
		{
			TrickWeapon trickWeapon = currentEquippedWeapon.GetComponent<TrickWeapon>();

			if (trickWeapon == null)
			{
				currentEquippedWeapon.GetComponent<Bow>().ShootMainAttackArrow();
			}
			else
			{
				trickWeapon.ShootMainAttackArrow();
			}
		}
	}

	/// <summary>
	/// The secondary arrow always goes through the Bow component, with no TrickWeapon check. A bow
	/// without a Bow component throws on this call.
	/// </summary>
	public void CreateAndShootSecondaryAttackArrow()
	{
		if (currentEquippedWeapon.weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.Bow)
		{
			currentEquippedWeapon.GetComponent<Bow>().ShootSecondarydAttackArrow();
		}
	}

	/// <summary>
	/// Uses the same TrickWeapon-first choice as CreateAndShootMainAttackArrow, so the stored
	/// direction and position sit on the component that method later shoots from.
	/// </summary>
	public void StoreWillDirectionAndPositionToShootBow()
	{
		if (currentEquippedWeapon.weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.Bow)
		{
			TrickWeapon trickWeapon = currentEquippedWeapon.GetComponent<TrickWeapon>();

			if(trickWeapon == null)
			{
				currentEquippedWeapon.GetComponent<Bow>().StoreCurrentHeroDirectionAndPositionToShoot();
			}
			else
			{
				trickWeapon.StoreCurrentHeroDirectionAndPositionToShoot();
			}
		}
	}

	#endregion
	#region Main Update


	/// <summary>
	/// Unity calls Start once, before the object's first frame update. Every callback below is a
	/// lambda that captures this controller.
	/// </summary>
	private void Start()
	{
		_lowerDeadZone = Constants.GetFloat("lowerDeadZone");

		// Each mask has one bit set at the layer's index; for example, layer 8 gives 1 << 8 = 256.
		// NameToLayer returns -1 for an unknown name, and C# masks the shift count to five bits,
		// so 1 << -1 yields int.MinValue.
		holesMask = 1 << LayerMask.NameToLayer("SunkenObstacle");
		items = 1 << LayerMask.NameToLayer("Item");

		// The trail starts with the Merchant culture look.
		UpdateTrailByCulture(ItemMaster.Culture.Merchant);

		// stuff for state machines
		SMAnimatorHandler animHandler = this.GetComponent<SMAnimatorHandler>();
		// Callbacks are keyed by animator state name, so each string here must match a state in
		// the animator controller. OnUsedPendant runs as the UsePendant state is left.
		animHandler.RegisterOnExit("UsePendant", () => OnUsedPendant());

		// Each melee weapon has twelve main-attack states, three combo hits in each of four
		// directions. Entering any of them calls MainAttackUseStart.
		animHandler.RegisterOnEnter("ShortSwordMainFirstDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("ShortSwordMainSecondDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("ShortSwordMainThirdDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("ShortSwordMainFirstRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("ShortSwordMainSecondRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("ShortSwordMainThirdRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("ShortSwordMainFirstLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("ShortSwordMainSecondLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("ShortSwordMainThirdLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("ShortSwordMainFirstUp", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("ShortSwordMainSecondUp", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("ShortSwordMainThirdUp", () => MainAttackUseStart());

		// Leaving any of the same twelve states calls MainAttackUseEnd. When hit one chains into
		// hit two, the end of one hit is reported around the start of the next.
		animHandler.RegisterOnExit("ShortSwordMainFirstDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("ShortSwordMainSecondDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("ShortSwordMainThirdDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("ShortSwordMainFirstRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("ShortSwordMainSecondRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("ShortSwordMainThirdRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("ShortSwordMainFirstLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("ShortSwordMainSecondLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("ShortSwordMainThirdLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("ShortSwordMainFirstUp", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("ShortSwordMainSecondUp", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("ShortSwordMainThirdUp", () => MainAttackUseEnd());

		// The big sword uses the same twelve-state enter/exit pairing as the short sword.
		animHandler.RegisterOnEnter("BigSwordMainFirstDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BigSwordMainSecondDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BigSwordMainThirdDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BigSwordMainFirstRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BigSwordMainSecondRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BigSwordMainThirdRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BigSwordMainFirstLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BigSwordMainSecondLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BigSwordMainThirdLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BigSwordMainFirstUp", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BigSwordMainSecondUp", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BigSwordMainThirdUp", () => MainAttackUseStart());

		animHandler.RegisterOnExit("BigSwordMainFirstDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BigSwordMainSecondDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BigSwordMainThirdDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BigSwordMainFirstRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BigSwordMainSecondRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BigSwordMainThirdRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BigSwordMainFirstLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BigSwordMainSecondLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BigSwordMainThirdLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BigSwordMainFirstUp", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BigSwordMainSecondUp", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BigSwordMainThirdUp", () => MainAttackUseEnd());

		// The spear uses the same twelve-state enter/exit pairing.
		animHandler.RegisterOnEnter("SpearMainFirstDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("SpearMainSecondDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("SpearMainThirdDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("SpearMainFirstRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("SpearMainSecondRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("SpearMainThirdRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("SpearMainFirstLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("SpearMainSecondLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("SpearMainThirdLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("SpearMainFirstUp", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("SpearMainSecondUp", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("SpearMainThirdUp", () => MainAttackUseStart());

		animHandler.RegisterOnExit("SpearMainFirstDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("SpearMainSecondDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("SpearMainThirdDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("SpearMainFirstRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("SpearMainSecondRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("SpearMainThirdRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("SpearMainFirstLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("SpearMainSecondLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("SpearMainThirdLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("SpearMainFirstUp", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("SpearMainSecondUp", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("SpearMainThirdUp", () => MainAttackUseEnd());

		// Gloves state names carry an extra Punch word. Each name must be written out in full,
		// since there is no pattern matching.
		animHandler.RegisterOnEnter("GlovesMainFirstPunchDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("GlovesMainSecondPunchDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("GlovesMainThirdPunchDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("GlovesMainFirstPunchRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("GlovesMainSecondPunchRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("GlovesMainThirdPunchRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("GlovesMainFirstPunchLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("GlovesMainSecondPunchLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("GlovesMainThirdPunchLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("GlovesMainFirstPunchUp", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("GlovesMainSecondPunchUp", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("GlovesMainThirdPunchUp", () => MainAttackUseStart());

		animHandler.RegisterOnExit("GlovesMainFirstPunchDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("GlovesMainSecondPunchDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("GlovesMainThirdPunchDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("GlovesMainFirstPunchRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("GlovesMainSecondPunchRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("GlovesMainThirdPunchRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("GlovesMainFirstPunchLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("GlovesMainSecondPunchLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("GlovesMainThirdPunchLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("GlovesMainFirstPunchUp", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("GlovesMainSecondPunchUp", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("GlovesMainThirdPunchUp", () => MainAttackUseEnd());

		// The bow has a single main-attack state per direction, so only four states are paired
		// here.
		animHandler.RegisterOnEnter("BowAttackAnimationDown", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BowAttackAnimationLeft", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BowAttackAnimationRight", () => MainAttackUseStart());
		animHandler.RegisterOnEnter("BowAttackAnimationUp", () => MainAttackUseStart());

		animHandler.RegisterOnExit("BowAttackAnimationDown", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BowAttackAnimationLeft", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BowAttackAnimationRight", () => MainAttackUseEnd());
		animHandler.RegisterOnExit("BowAttackAnimationUp", () => MainAttackUseEnd());

		// Idle and walk are hooked on enter only. Nothing runs when these states are left.
		animHandler.RegisterOnEnter("IdleDown", () => IdleStateStart());
		animHandler.RegisterOnEnter("IdleUp", () => IdleStateStart());
		animHandler.RegisterOnEnter("IdleRight", () => IdleStateStart());
		animHandler.RegisterOnEnter("IdleLeft", () => IdleStateStart());
		animHandler.RegisterOnEnter("WalkDown", () => WalkStateStart());
		animHandler.RegisterOnEnter("WalkUp", () => WalkStateStart());
		animHandler.RegisterOnEnter("WalkLeft", () => WalkStateStart());
		animHandler.RegisterOnEnter("WalkRight", () => WalkStateStart());

		//secondary attack start
		animHandler.RegisterOnEnter("BlockPunchRight", () => SecondaryAttackUseStart());
		// Entering a block state starts the secondary attack.
		animHandler.RegisterOnEnter("BlockPunchDown", () => SecondaryAttackUseStart());
		animHandler.RegisterOnEnter("BlockPunchLeft", () => SecondaryAttackUseStart());
		animHandler.RegisterOnEnter("BlockPunchUp", () => SecondaryAttackUseStart());

		//secondary attack end
		animHandler.RegisterOnEnter("StopBlockingRight", () => SecondaryAttackUseEnd());
		// Both entering and leaving a StopBlocking state call SecondaryAttackUseEnd. One pass
		// through the state therefore ends the secondary attack twice, so that method must
		// tolerate a repeat call.
		animHandler.RegisterOnEnter("StopBlockingDown", () => SecondaryAttackUseEnd());
		animHandler.RegisterOnEnter("StopBlockingLeft", () => SecondaryAttackUseEnd());
		animHandler.RegisterOnEnter("StopBlockingUp", () => SecondaryAttackUseEnd());

		// Exit half of the double end call described above.
		animHandler.RegisterOnExit("StopBlockingRight", () => SecondaryAttackUseEnd());
		animHandler.RegisterOnExit("StopBlockingDown", () => SecondaryAttackUseEnd());
		animHandler.RegisterOnExit("StopBlockingLeft", () => SecondaryAttackUseEnd());
		animHandler.RegisterOnExit("StopBlockingUp", () => SecondaryAttackUseEnd());

		//big sword spin start
		animHandler.RegisterOnEnter("PrepareBigSwordSpin", () => SecondaryAttackUseStart());

		//big sword spin prepared
		animHandler.RegisterOnEnter("BigSwordSpinPrepared", () => SecondaryAttackChargeReady());

		//big sword spin release
		animHandler.RegisterOnEnter("BigSwordSpinAttackDown", () => SecondaryAttackChargeRelease());

		//big sword spin end
		animHandler.RegisterOnEnter("EndBigSwordSpin", () => SecondaryAttackUseEnd());

		//charge used
		animHandler.RegisterOnEnter("PrepareChargeRight", () => SecondaryAttackUseStart());
		// The charge secondary follows the same four phases in each direction: prepare starts it,
		// ready marks the charge as ready, and the charging cycle releases it.
		animHandler.RegisterOnEnter("PrepareChargeLeft", () => SecondaryAttackUseStart());
		animHandler.RegisterOnEnter("PrepareChargeUp", () => SecondaryAttackUseStart());
		animHandler.RegisterOnEnter("PrepareChargeDown", () => SecondaryAttackUseStart());

		//charge ready for input
		animHandler.RegisterOnEnter("ChargeReadyRight", () => SecondaryAttackChargeReady());
		// Entering a ready state marks the charge as available for release.
		animHandler.RegisterOnEnter("ChargeReadyLeft", () => SecondaryAttackChargeReady());
		animHandler.RegisterOnEnter("ChargeReadyUp", () => SecondaryAttackChargeReady());
		animHandler.RegisterOnEnter("ChargeReadyDown", () => SecondaryAttackChargeReady());

		//charge release
		animHandler.RegisterOnEnter("ChargingCycleRight", () => SecondaryAttackChargeRelease());
		// Entering the charging cycle counts as the release.
		animHandler.RegisterOnEnter("ChargingCycleLeft", () => SecondaryAttackChargeRelease());
		animHandler.RegisterOnEnter("ChargingCycleUp", () => SecondaryAttackChargeRelease());
		animHandler.RegisterOnEnter("ChargingCycleDown", () => SecondaryAttackChargeRelease());


		// Leaving the charging cycle calls OnChargingCycleExit, kept apart from
		// SecondaryAttackUseEnd.
		animHandler.RegisterOnExit("ChargingCycleRight", () => OnChargingCycleExit());
		animHandler.RegisterOnExit("ChargingCycleLeft", () => OnChargingCycleExit());
		animHandler.RegisterOnExit("ChargingCycleUp", () => OnChargingCycleExit());
		animHandler.RegisterOnExit("ChargingCycleDown", () => OnChargingCycleExit());

		// EndBigSwordSpin is hooked twice: entering it ends the secondary attack, and leaving it
		// runs the same exit callback as the charging cycle.
		animHandler.RegisterOnExit("EndBigSwordSpin", () => OnChargingCycleExit());

		//spear secondary attack end
		animHandler.RegisterOnEnter("SpearFinishSecondaryAttackRight", () => SecondaryAttackUseEnd());
		// Only the finishing state of the spear secondary is hooked in this method, and it ends
		// the secondary attack.
		animHandler.RegisterOnEnter("SpearFinishSecondaryAttackLeft", () => SecondaryAttackUseEnd());
		animHandler.RegisterOnEnter("SpearFinishSecondaryAttackUp", () => SecondaryAttackUseEnd());
		animHandler.RegisterOnEnter("SpearFinishSecondaryAttackDown", () => SecondaryAttackUseEnd());

		//gloves charge used
		animHandler.RegisterOnEnter("GlovesSecondaryAttackChargeRight", () => SecondaryAttackUseStart());
		// Gloves secondary uses the four phases, start, ready, release and end, in each of four
		// directions.
		animHandler.RegisterOnEnter("GlovesSecondaryAttackChargeLeft", () => SecondaryAttackUseStart());
		animHandler.RegisterOnEnter("GlovesSecondaryAttackChargeUp", () => SecondaryAttackUseStart());
		animHandler.RegisterOnEnter("GlovesSecondaryAttackChargeDown", () => SecondaryAttackUseStart());

		//gloves attack ready to input
		animHandler.RegisterOnEnter("GlovesSecondaryAttackChargeReadyRight", () => SecondaryAttackChargeReady());
		// Ready phase of the gloves secondary.
		animHandler.RegisterOnEnter("GlovesSecondaryAttackChargeReadyLeft", () => SecondaryAttackChargeReady());
		animHandler.RegisterOnEnter("GlovesSecondaryAttackChargeReadyUp", () => SecondaryAttackChargeReady());
		animHandler.RegisterOnEnter("GlovesSecondaryAttackChargeReadyDown", () => SecondaryAttackChargeReady());

		//gloves release
		animHandler.RegisterOnEnter("GlovesSecondaryAttackPunchRight", () => SecondaryAttackChargeRelease());
		// Entering the punch state counts as the release.
		animHandler.RegisterOnEnter("GlovesSecondaryAttackPunchLeft", () => SecondaryAttackChargeRelease());
		animHandler.RegisterOnEnter("GlovesSecondaryAttackPunchUp", () => SecondaryAttackChargeRelease());
		animHandler.RegisterOnEnter("GlovesSecondaryAttackPunchDown", () => SecondaryAttackChargeRelease());

		//gloves end secondary
		animHandler.RegisterOnEnter("GlovesSecondaryAttackEndRight", () => SecondaryAttackUseEnd());
		// Entering the end state closes the gloves secondary.
		animHandler.RegisterOnEnter("GlovesSecondaryAttackEndLeft", () => SecondaryAttackUseEnd());
		animHandler.RegisterOnEnter("GlovesSecondaryAttackEndUp", () => SecondaryAttackUseEnd());
		animHandler.RegisterOnEnter("GlovesSecondaryAttackEndDown", () => SecondaryAttackUseEnd());

		//bow charge used
		animHandler.RegisterOnEnter("BowSecondaryAttackChargeRight", () => SecondaryAttackUseStart());
		// The bow secondary repeats the same four-phase pattern as the gloves.
		animHandler.RegisterOnEnter("BowSecondaryAttackChargeLeft", () => SecondaryAttackUseStart());
		animHandler.RegisterOnEnter("BowSecondaryAttackChargeUp", () => SecondaryAttackUseStart());
		animHandler.RegisterOnEnter("BowSecondaryAttackChargeDown", () => SecondaryAttackUseStart());

		//bow charge ready to release
		animHandler.RegisterOnEnter("BowSecondaryAttackChargeReadyRight", () => SecondaryAttackChargeReady());
		// Ready phase of the bow secondary.
		animHandler.RegisterOnEnter("BowSecondaryAttackChargeReadyLeft", () => SecondaryAttackChargeReady());
		animHandler.RegisterOnEnter("BowSecondaryAttackChargeReadyUp", () => SecondaryAttackChargeReady());
		animHandler.RegisterOnEnter("BowSecondaryAttackChargeReadyDown", () => SecondaryAttackChargeReady());

		//bow release (release or shoot)
		animHandler.RegisterOnEnter("BowSecondaryAttackShootRight", () => SecondaryAttackChargeRelease());
		// Entering the shoot state counts as the release.
		animHandler.RegisterOnEnter("BowSecondaryAttackShootLeft", () => SecondaryAttackChargeRelease());
		animHandler.RegisterOnEnter("BowSecondaryAttackShootUp", () => SecondaryAttackChargeRelease());
		animHandler.RegisterOnEnter("BowSecondaryAttackShootDown", () => SecondaryAttackChargeRelease());

		//bow end
		animHandler.RegisterOnEnter("BowSecondaryAttackEndRight", () => SecondaryAttackUseEnd());
		// Entering the end state closes the bow secondary.
		animHandler.RegisterOnEnter("BowSecondaryAttackEndLeft", () => SecondaryAttackUseEnd());
		animHandler.RegisterOnEnter("BowSecondaryAttackEndUp", () => SecondaryAttackUseEnd());
		animHandler.RegisterOnEnter("BowSecondaryAttackEndDown", () => SecondaryAttackUseEnd());

		// Each direction's ability state is paired, with start on enter and end on exit.
		animHandler.RegisterOnEnter("AbilityRight", () => AbilityUseStarted());
		animHandler.RegisterOnExit("AbilityRight", () => AbilityUseEnded());
		animHandler.RegisterOnEnter("AbilityLeft", () => AbilityUseStarted());
		animHandler.RegisterOnExit("AbilityLeft", () => AbilityUseEnded());
		animHandler.RegisterOnEnter("AbilityUp", () => AbilityUseStarted());
		animHandler.RegisterOnExit("AbilityUp", () => AbilityUseEnded());
		animHandler.RegisterOnEnter("AbilityDown", () => AbilityUseStarted());
		animHandler.RegisterOnExit("AbilityDown", () => AbilityUseEnded());

		// Only the exit of a missed attack is hooked, once the miss animation is over.
		animHandler.RegisterOnExit("MissAttackRight", () => OnFinishedMissedAttack());
		animHandler.RegisterOnExit("MissAttackLeft", () => OnFinishedMissedAttack());
		animHandler.RegisterOnExit("MissAttackUp", () => OnFinishedMissedAttack());
		animHandler.RegisterOnExit("MissAttackDown", () => OnFinishedMissedAttack());

		// The enable and disable trick states both call the same start and end methods. Which one
		// is playing makes no difference to these callbacks.
		animHandler.RegisterOnEnter("EnableTrickAbility", () => TrickAbilityStart());
		animHandler.RegisterOnExit("EnableTrickAbility", () => TrickAbilityEnd());
		animHandler.RegisterOnEnter("DisableTrickAbility", () => TrickAbilityStart());
		animHandler.RegisterOnExit("DisableTrickAbility", () => TrickAbilityEnd());

		// The hero merchant art is hidden once all the callbacks above are registered.
		DisableHeroMerchantArt();
	}
	#endregion
}
