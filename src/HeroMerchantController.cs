/*
 * Holds the player character's movement, speed and attack state, plus the calls other systems use
 * to change it. Movement is kept as two axis values, velX and velY, which the Start and Stop
 * methods set to -1, 0 or 1. Nudges, attack lunges and bow recoil set an axis and schedule a
 * DOTween delayed call that zeroes it again. They share one tween field, so each new nudge first
 * completes the one before it. Speed changes are SpeedEffect components on child objects, and the
 * move speed goes to the character and armor animators as a ratio to the base speed. Setting
 * canMove also rewrites the attack permission, and setting the weapon falls back to bare hands and
 * raises OnChangedWeapon.
 */
using DG.Tweening;
using Moonlighter;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class HeroMerchantController : MonoBehaviour
{
    #region Constants
    /// <summary>
    /// Facing direction read by AddKnockbackForce, which pushes the body the opposite way.
    /// </summary>
    public Direction heroDirection = Direction.Front;

    //Test variables
    [HideInInspector] public int maxComboCounter = 3;
    [HideInInspector] public float lastComboHitDamageMultiplier = 2f;

    public string stepSound = "will_step_town_wood";
    /// <summary>
    /// Cleared by ResetSpeedFactor, which passes null to SetStepTemporalSound each time it removes
    /// the speed effects.
    /// </summary>
    public string stepTemporalSound = string.Empty;

    private float checkForHolesTimerStep = 0.2f;
    private float itemAttrackRadius = 30.0f;

    private float maxTimePushingHoles = 0.6f;
    private float maxTimePushingDoors = 0.15f;

    private float holesCheckOffset = 10.0f;

    private float defensiveFieldOfVisionAngle = 60f;

    //Variables de configuracion del HeroMerchant.
    public HeroMerchantActions inputDevice;
    private string lastGameControllerTypeName;
    #endregion

    #region Private properties
    /// <summary>
    /// NonSerialized keeps Unity from persisting this flag, so every new instance starts with it
    /// false.
    /// </summary>
    [NonSerialized] private bool _init;

    private HeroMerchant heroMerchant;
    //Variables de estado
    //Movimiento
    private Rigidbody2D characterRigidbody;
    private float _lowerDeadZone;
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
    [HideInInspector] public BoxCollider2D characterCollider;  //!< This is public because we need to change it's size and offset as the player changes direction.
    public GameObject heroMerchantArt;
    //Invulnerabilidad
    private bool _isAction1Blocked   = false; //!< To avoid that player move to detect holes while a damage is taking place
    public bool  isTrapped = false; //!< To avoid that player enter in god mode when trapped in divine fortune room
    //Invencibilidad por telepant
    private bool ismovedExternally = false;
    //FX
    private bool _isPlayingPendantAnimation;
    //Movimiento visual
    private float checkForHolesTimer;
    private LayerMask holesMask;
    private Vector3 lastHolesFreePosition;
    //Items
    private LayerMask items;
    private Action OnUsedPendantCallback;         //!< For running an action when the potion ends.
    //NPCs
    public Animator bubble; //!< The animator of the speech bubble of the current NPC.
    //notification system
    //button hide for wrong click
    public bool isMissed = false;
    //collisions
    private RaycastHit2D moveCollisionInfo;
    public LayerMask collisionDetectionLayers;
    public LayerMask godModeCollisionDetectionLayers;
    public LayerMask slideCollisionDetectionLayers;

    /// <summary>
    /// Raw speed last passed to PlayerMoveSpeedUpdated, stored before speedFactor and the
    /// base-speed ratio are applied.
    /// </summary>
    private float currentPlayerMoveSpeed = 0.0f;
    public Vector3 move = Vector3.zero;
    /// <summary>
    /// Written by both TeleportTo and TeleportToKeepingMomentum, so it holds the destination of
    /// whichever teleport ran last.
    /// </summary>
    private Vector3 lastTeleportedPosition = Vector2.zero;

    private float timePushingHoles = 0f;
    private float timePushingDoors = 0f;

    private bool isFalling = false;
    private float timeAction1IsPressed = 0f;
    private bool playingDamagedEffect = false;

    private bool _isChargingPendant = false;

    private float _quickConsumeItemDelay = 0;
    private float _quickConsumeUsePendantDelay = 0;
    private int _quickConsumeLastIndex = -1;

    //Tweens
    public Material fallMaterial;

    //timeline prelude hack
    public bool stopActionableFromAnimatic = false;

    private float previousHealth = 0f;
    private Tween _tweenColorWhite;
    private Tween _tweenColorRed;
    private Tween _tweenColorDefault;
    private Tween _tweenDelayedHide;
    private Tween _tweenHidePlayerFromInvincible;
    private Tween _tweenShowPlayerFromInvincible;
    private Tween _tweenSetPlayerDamagedEffectToFalse;
    private bool previousHealthVariability = false;

    private bool isIntangible = false;
    private bool isHolesIntangible = false;

    [Header("Trail")]
    public ParticleSystem MerchantHeroMerchantTrail;
    public ParticleSystem foresHeroMerchantTrail;
    private ParticleSystem currentHeroMerchantTrail;

    private ActionArea lastActionArea;
    public ParticleSystem abilityEffect;
    private int currentAbilityEffect = 0;

    private Ability OnGrassEnteredAbility;

    public bool isInGrass = false;
    [HideInInspector] public string grassTag;

    public bool canUseMirrorShortcut;
    #endregion

    #region Events
    /// <summary>
    /// Static, so handlers attach to the class instead of one controller and stay attached until
    /// they are removed.
    /// </summary>
    public static event Action OnSpecialHoleFall = null;
    /// <summary>
    /// Raised by the currentEquippedWeapon setter on every assignment, including one that sets the
    /// same weapon again.
    /// </summary>
    public event Action OnChangedWeapon = null;
    #endregion

    /// <summary>
    /// Turns a raw move speed into an animator rate, where 1 means standard speed. For example,
    /// with a base speed of 5, newValue 5 and speedFactor 0.5 give 5 * 0.5 / 5 = 0.5.
    /// </summary>
    public void PlayerMoveSpeedUpdated(float newValue)
    {
        currentPlayerMoveSpeed = newValue;
        //El speed vale 1 cuando la velocidad es estandard. Si no es estandard calculamos la relacion.
        float speed = currentPlayerMoveSpeed * this.speedFactor / Constants.GetFloat("kBaseSpeed");
        //La asignamos al parámetro de control de la velocidad del animator.
        characterAnimator.SetFloat("PlayerTotalMoveSpeed", speed);
        // The armor animators get the same value as the character animator so that both stay in
        // step.
        SetArmorAnimatorFloat("PlayerTotalMoveSpeed", speed);
    }

    #region public properties
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
    public bool canMove
    {
        get
        {
            return this._canMove;
        }

        set
        {
            this._canMove = value;

            // In shop mode, or before heroMerchant is set, attack permission is always cleared.
            // Elsewhere it copies movement, so an earlier AllowAttack or ForbidAttack lasts only
            // until canMove is set again.
            if(heroMerchant == null || heroMerchant.currentMode == HeroMerchant.HeroMerchantMode.ShopMode)
            {
                this._canAttack = false;
            }
            else
            {
                this._canAttack = this._canMove;
            }
        }
    }

    /// <summary>
    /// Writing this public backing field directly skips the attack sync that the canMove setter
    /// performs.
    /// </summary>
    public bool _canMove;

    public bool attackInputEnabled
    {
        get
        {
            return this._attackInputEnabled;
        }

        set
        {
            // The HUD is told only when the value changes, and it gets the inverted flag:
            // disabling attack input passes true to HideAttack.
            if (_attackInputEnabled != value)
            {
                HUDManager.Instance.HideAttack(!value);
            }
            this._attackInputEnabled = value;
        }
    }

    /// <summary>
    /// Attack input starts disabled, and move input starts disabled on both axes until
    /// EnableMoveInput runs.
    /// </summary>
    bool _attackInputEnabled;
    bool _isMoveInputEnabled = false;
    bool _isHorizontalMoveInputEnabled = false;
    bool _isVerticalMoveInputEnabled = false;

    /// <summary>
    /// Besides blocking input, this zeroes both axes so any motion already in progress stops.
    /// DisableMoveInputWithoutResettingSpeed leaves velX and velY as they are.
    /// </summary>
    public void DisableMoveInput()
    {
        _isMoveInputEnabled = false;
        //Reset los valores del eje
        velX = 0f;
        velY = 0f;
    }

    public void DisableMoveInputWithoutResettingSpeed()
    {
        _isMoveInputEnabled = false;
    }

    /// <summary>
    /// Also re-enables both axis flags, which undoes any earlier DisableHorizontalMoveInput or
    /// DisableVerticalMoveInput.
    /// </summary>
    public void EnableMoveInput()
    {
        _isMoveInputEnabled = true;
        _isHorizontalMoveInputEnabled = true;
        _isVerticalMoveInputEnabled = true;
    }

    /// <summary>
    /// Reports only the general flag; the per-axis flags are not included in the result.
    /// </summary>
    public bool IsMoveInputEnabled()
    {
        return _isMoveInputEnabled;
    }

    public void EnableAttackInput()
    {
        attackInputEnabled = true;
    }

    public void DisableAttackInput()
    {
        attackInputEnabled = false;
    }
    public GameObject potionGameObjectEffect;

    public Animator trickEnabledAnimator;
    public bool trickWeaponActivated = false;

    public void DisableHorizontalMoveInput()
    {
        _isHorizontalMoveInputEnabled = false;
    }

    public void EnableHorizontalMoveInput()
    {
        _isHorizontalMoveInputEnabled = true;
    }

    public void DisableVerticalMoveInput()
    {
        _isVerticalMoveInputEnabled = false;
    }

    public void EnableVerticalMoveInput()
    {
        _isVerticalMoveInputEnabled = true;
    }
    
    /// <summary>
    /// Calls UseSecondaryAttack on the equipped trick weapon only while its trick effect is active.
    /// It then clears the trick flag on the character, weapon and armor animators. The Change
    /// trigger fires only if the trick was marked active, so the indicator animates only on a real
    /// change.
    /// </summary>
    public void DisableTrickWeaponEffect()
    {
        if (_currentTrickEquippedWeapon && _currentTrickEquippedWeapon._isTrickEffectActive)
        {
            _currentTrickEquippedWeapon.UseSecondaryAttack();
        }

        characterAnimator.SetBool("IsTrickAbilityEnabled", false);
        weaponAnimator.SetBool("IsTrickAbilityEnabled", false);
        SetArmorAnimatorBool("IsTrickAbilityEnabled", false);
        
        if (trickWeaponActivated)
        {
            trickEnabledAnimator.SetTrigger("Change");
        }

        trickWeaponActivated = false;
    }

    /// <summary>
    /// Entering a dungeon and changing floor both end the trick effect; the culture, floor and test
    /// arguments are not used.
    /// </summary>
    public void OnDungeonEnter(ItemMaster.Culture culture, bool istest = false)
    {
        DisableTrickWeaponEffect();
    }

    public void OnFloorChanged(ItemMaster.Culture culture, int floor)
    {
        DisableTrickWeaponEffect();
    }
    #endregion

    private float velX;
    private float velY;
    public float _velX { get { return velX; } }
    public float _velY { get { return velY; } }
    /// <summary>
    /// Changed only by multiplication, so factors compound: two calls with 0.5 leave it at 0.25.
    /// ResetSpeedFactor removes effect objects but does not touch this value.
    /// </summary>
    public float speedFactor;
    public SpeedEffect shieldedSpeedEffect;

    public void AddSpeedFactorMultiplier(float multiplier)
    {
        speedFactor *= multiplier;
    }

    /// <summary>
    /// A call with a single argument resolves to this overload rather than the optional-parameter
    /// one, so it always passes 20 as the time and never uses the default of 1.
    /// </summary>
    public void AddSpeedEffectModifier(float multiplier)
    {
        AddSpeedEffectModifier(multiplier, 20f);
    }

    /// <summary>
    /// Destroys every registered player SpeedEffect first, so a new timed modifier replaces earlier
    /// ones instead of stacking with them. The effect lives on a child object named speedEffect,
    /// and its fields are set before Init runs.
    /// </summary>
    public SpeedEffect AddSpeedEffectModifier(float multiplier, float time = 1f)
    {
        this.ResetSpeedFactor();

        var speedGameObject = new GameObject("speedEffect");
        speedGameObject.transform.SetParent(this.transform);
        var speedEffect = speedGameObject.AddComponent<SpeedEffect>();
        speedEffect.multiplier = multiplier;
        speedEffect.time = time;
        speedEffect.Init();

        return speedEffect;
    }

    public void ResetSpeedFactor()
    {
        var speedFactors = MoonlighterEffectRegistry.GetEffects<SpeedEffect>(MoonlighterEffect.EffectDamageTarget.Player);
        // The null test uses Unity's object comparison, so entries whose objects are already
        // destroyed are skipped.
        speedFactors.ForEach(effect => { if (effect) effect.Destroy(); });
        this.SetStepTemporalSound(null);
    }

    /// <summary>
    /// Does nothing while the equipped ability is in use. Otherwise it restarts the existing shield
    /// effect, or creates an untimed 0.4 multiplier on a child object and parents it before calling
    /// Init.
    /// </summary>
    public void ApplyShieldSpeedFactor()
    {
        if (!this.currentEquipedAbility.isInUse)
        {
            if (shieldedSpeedEffect != null)
            {
                shieldedSpeedEffect.Restart();
            }
            else
            {
                var shieldSpeedObject = new GameObject("shieldSpeedEffect");
                this.shieldedSpeedEffect = shieldSpeedObject.AddComponent<SpeedEffect>();
                this.shieldedSpeedEffect.hasTimer = false;
                this.shieldedSpeedEffect.multiplier = 0.4f;
                this.shieldedSpeedEffect.transform.SetParent(this.transform);
                this.shieldedSpeedEffect.Init();
            }            
        }
    }

    /// <summary>
    /// Destroys the game object that holds the shield speed effect, if one exists.
    /// </summary>
    public void UnapplyShieldSpeedFactor()
    {
        if (shieldedSpeedEffect != null)
        {
            GameObject.Destroy(shieldedSpeedEffect.gameObject);
        }
    }

    #region private methods

    #region ACTIONS
    //ACTIONS! THE HERO MERCHANT WAS BORN TO PERFORM ACTIONS!

    #region SIMPLE METHODS
    public void AllowMovement()
    {
        // Fetches the rigidbody lazily, because this can run before anything else has cached it.
        if(this.characterRigidbody == null)
        {
            this.characterRigidbody = this.GetComponent<Rigidbody2D>();
        }
        this.canMove = true;
    }

    public void ForbidMovement()
    {
        this.canMove = false;
    }

    /// <summary>
    /// Zeroes both axes and blocks movement through canMove, so attack permission follows the
    /// canMove rule.
    /// </summary>
    public void StopMovement()
    {
        this.velX = 0f;
        this.velY = 0f;
        this.canMove = false;
    }

    /// <summary>
    /// Sets the flag directly; the next assignment to canMove overwrites it.
    /// </summary>
    public void AllowAttack()
    {
        this.canAttack = true;
    }

    public void ForbidAttack()
    {
        this.canAttack = false;
    }
    #endregion
    #endregion

    #endregion

    /// <summary>
    /// Also stores the weapon cast as a trick weapon, which is null for other weapons. A null or
    /// destroyed weapon falls back to bare hands and switches weaponAnimator to that weapon's
    /// animator. A real weapon leaves weaponAnimator unchanged.
    /// </summary>
    public Weapon currentEquippedWeapon
    {
        get
        {
            return _currentEquippedWeapon;
        }

        set
        {
            _currentEquippedWeapon = value;
            _currentTrickEquippedWeapon = value as Moonlighter.Weapons.TrickWeapon;
            if (!_currentEquippedWeapon)
            {
                _currentEquippedWeapon = _bareHandsWeapon;
                weaponAnimator = _bareHandsWeapon.Animator;
            }

            if (OnChangedWeapon != null)
            {
                OnChangedWeapon();
            }
        }
    }

    /// <summary>
    /// Fallback used whenever currentEquippedWeapon is set to nothing.
    /// </summary>
    Weapon _bareHandsWeapon;
    Weapon _currentEquippedWeapon;
    Ability _currentEquipedAbility;
    int _currentWeaponSet;

    public Ability currentEquipedAbility
    {
        get {
            return _currentEquipedAbility;
        }
        
        set
        {
            _currentEquipedAbility = value;
        }
    }

    #region Colliders
    public GameObject leftActionArea;
    public GameObject rightActionArea;
    public GameObject frontActionArea;
    public GameObject backActionArea;

    public ActionTrigger _activatedTrigger;
    #endregion

    #region public methods

    #region Movement
    public void StartMovingLeft()//Conmutamos el eje X de izquierda a derecha.
    {
        this.velX = -1;
    }

    public void StartMovingRight()
    {
        this.velX = 1;
    }

    /// <summary>
    /// Leaves velX alone while a roll animation plays, so delayed stops scheduled by nudges cannot
    /// cut a roll short.
    /// </summary>
    public void StopMovingHorizontaly()
    {
        if (this.IsPlayingRollAnimation() == false)
        {
            this.velX = 0;
        }
    }

    public void StartMovingUp()//Conmutamos el eje Y.
    {
        this.velY = 1;
    }

    public void StartMovingDown()
    {
        this.velY = -1;
    }

    public void StopMovingVerticaly()
    {
        if (this.IsPlayingRollAnimation() == false)
        {
            this.velY = 0;
        }
    }

    /// <summary>
    /// Acts only when the facing input is Left and the stick is off centre on either axis. It then
    /// sets velX for about 0.1 before a delayed stop clears it again.
    /// </summary>
    public void StartMovingLeftIfInputDirection()
    {
        if (this.inputDirection == Direction.Left)
        {
            if(!Mathf.Approximately(inputDevice.LeftStick.X, 0f) || !Mathf.Approximately(inputDevice.LeftStick.Y, 0f))
            {
                this.velX = -1;
                DOVirtual.DelayedCall(0.1f, new TweenCallback(this.StopMovingHorizontaly));
            }
        }
    }

    public void StartMovingRightIfInputDirection()
    {
        if (this.inputDirection == Direction.Right)
        {
            if (!Mathf.Approximately(inputDevice.LeftStick.X, 0f) || !Mathf.Approximately(inputDevice.LeftStick.Y, 0f))
            {
                this.velX = 1;
                DOVirtual.DelayedCall(0.1f, new TweenCallback(this.StopMovingHorizontaly));
            }
        }
    }

    public void StartMovingUpIfInputDirection()
    {
        if (this.inputDirection == Direction.Back)
        {
            if (!Mathf.Approximately(inputDevice.LeftStick.X, 0f) || !Mathf.Approximately(inputDevice.LeftStick.Y, 0f))
            {
                this.velY = 1;
                DOVirtual.DelayedCall(0.1f, new TweenCallback(this.StopMovingVerticaly));
            }
        }
    }

    public void StartMovingDownIfInputDirection()
    {
        if (this.inputDirection == Direction.Front)
        {
            if (!Mathf.Approximately(inputDevice.LeftStick.X, 0f) || !Mathf.Approximately(inputDevice.LeftStick.Y, 0f))
            {
                this.velY = -1;
                DOVirtual.DelayedCall(0.1f, new TweenCallback(this.StopMovingVerticaly));
            }
        }
    }

    private Tween moveWillWhileAttackingTween;
    /// <summary>
    /// Completes any running nudge tween before starting a new one. The inner call may set velY and
    /// schedules its own 0.1 stop, and this method adds a second stop after time, 0.33 by default.
    /// OnKill clears the field once the tween ends or is killed.
    /// </summary>
    public void MoveUpWithAttackIfInputDirection(float time = 0.33f)
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.StartMovingUpIfInputDirection();
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(time, new TweenCallback(this.StopMovingVerticaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
    }

    public void MoveDownWithAttackIfInputDirection(float time = 0.33f)
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.StartMovingDownIfInputDirection();
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(time, new TweenCallback(this.StopMovingVerticaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
    }

    public void MoveRightWithAttackIfInputDirection(float time = 0.33f)
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.StartMovingRightIfInputDirection();
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(time, new TweenCallback(this.StopMovingHorizontaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
    }

    public void MoveLeftWithAttackIfInputDirection(float time = 0.33f)
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.StartMovingLeftIfInputDirection();
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(time, new TweenCallback(this.StopMovingHorizontaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
    }

    /// <summary>
    /// Unconditional nudge: it does not check input direction, and it shares the tween field with
    /// the attack lunges.
    /// </summary>
    public void MoveRightABit()
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.velX = 1;
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(0.1f, new TweenCallback(this.StopMovingHorizontaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
    }

    public void MoveLeftABit()
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.velX = -1;
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(0.1f, new TweenCallback(this.StopMovingHorizontaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
                
    }

    public void MoveUpABit()
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.velY = 1;
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(0.1f, new TweenCallback(this.StopMovingVerticaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
    }

    public void MoveDownABit()
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.velY = -1;
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(0.1f, new TweenCallback(this.StopMovingVerticaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
    }

    /// <summary>
    /// The recoil duration is read from the knockbackTimeWithBow constant on every call, so changes
    /// to that constant apply to the next shot.
    /// </summary>
    public void BowKnockbackRight()
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.velX = 1;
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(Constants.GetFloat("knockbackTimeWithBow"), new TweenCallback(this.StopMovingHorizontaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
    }

    public void BowKnockbackLeft()
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.velX = -1;
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(Constants.GetFloat("knockbackTimeWithBow"), new TweenCallback(this.StopMovingHorizontaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
    }

    public void BowKnockbackUp()
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.velY = 1;
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(Constants.GetFloat("knockbackTimeWithBow"), new TweenCallback(this.StopMovingVerticaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
    }

    public void BowKnockbackDown()
    {
        if (this.moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying() == true)
        {
            moveWillWhileAttackingTween.Complete();
        }
        this.velY = -1;
        this.moveWillWhileAttackingTween = DOVirtual.DelayedCall(Constants.GetFloat("knockbackTimeWithBow"), new TweenCallback(this.StopMovingVerticaly)).OnKill(() => this.moveWillWhileAttackingTween = null);
    }

    /// <summary>
    /// Zeroes both axes even during a roll, unlike the per-axis stop methods.
    /// </summary>
    public void StopMovingVerticalyAndHorizontaly()
    {
        this.velX = 0;
        this.velY = 0;
    }

    public void AddForce(Vector2 force)
    {
        // Impulse mode applies the whole force at once, scaled by the body's mass.
        this.characterRigidbody.AddForce(force, ForceMode2D.Impulse);
    }

    /// <summary>
    /// Pushes opposite to facing: facing Left with force 3 adds (3, 0). Any other direction value
    /// logs an error and applies no force.
    /// </summary>
    public void AddKnockbackForce(float force)
    {
        switch(this.heroDirection)
        {
            case Direction.Back: 
                this.AddForce(new Vector2(0,-1) * (force));
                break;
            case Direction.Left: 
                this.AddForce(new Vector2(1,0) * (force));
                break;
            case Direction.Right: 
                this.AddForce(new Vector2(-1,0) * (force));
                break;
            case Direction.Front:
                this.AddForce( new Vector2(0,1) * (force));
                break;
            default:
                Debug.LogError("Not supported direction for hero merchant");
                break;
        }
    }

    #endregion

    /// <summary>
    /// Clears rigidbody velocity and both input axes so the character arrives at rest. Calling
    /// Sleep and then WakeUp leaves the body awake at the new position.
    /// </summary>
    public void TeleportTo(Vector3 newPosition)
    {		
        this.characterRigidbody.velocity = Vector3.zero;
		this.characterRigidbody.Sleep();
		this.characterRigidbody.WakeUp();
		this.velX = 0;
        this.velY = 0;
		transform.position = newPosition;
		lastTeleportedPosition = newPosition;	
    }

    /// <summary>
    /// Moves only the transform, keeping rigidbody velocity and the input axes.
    /// </summary>
    public void TeleportToKeepingMomentum(Vector3 newPosition)
    {      
        this.transform.position = newPosition;
        lastTeleportedPosition = newPosition;
    }
    #region Attack
    public bool canAttack { get { return this._canAttack; } set { this._canAttack = value; } }
    private bool _canAttack;

    /// <summary>
    /// The setter clamps only the upper end: with a maximum of 3 and a counter at 3, an increment
    /// gives 4, which is stored as 3. Negative values pass through.
    /// </summary>
    public int comboCounter { get { return this._comboCounter; } set { this._comboCounter = Mathf.Min(value, this.maxComboCounter); } }
    private int _comboCounter = 0;

    public void IncreaseComboCounter()
    {
        this.comboCounter++;
    }

    public void ResetComboCounter()
    {
        this.comboCounter = 0;
    }

    /// <summary>
    /// Mirrors the flag into the weapon animator when one is assigned. Writing the public
    /// _secondaryAttackReady field directly skips this mirror.
    /// </summary>
    public bool secondaryAttackReady { get { return this._secondaryAttackReady; } set { this._secondaryAttackReady = value; if(this.weaponAnimator != null){ this.weaponAnimator.SetBool("SecondaryAttackReady", value); } } }
    public bool _secondaryAttackReady;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
    [HideInInspector] public GameObject weapon;
    public Animator weaponAnimator;

    private Moonlighter.Weapons.TrickWeapon _currentTrickEquippedWeapon;
    #endregion

    /// <summary>
    /// Compared by the IfInputDirection methods, so a lunge in one direction moves the character
    /// only when this matches it.
    /// </summary>
    public Direction inputDirection;
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
    [HideInInspector] public Animator characterAnimator;  //!< This is public because we need to change it's state from outside.

    private GhostEffect abilityTrail;

    private bool _canToggleWeapon = true;

    #region Animation Times
    float shortSwordAttackToAttackNormalizedTimeWindow;
    float bigSwordAttackToAttackNormalizedTimeWindow;
    float spearAttackToAttackNormalizedTimeWindow;
    float glovesAttackToAttackNormalizedTimeWindow;
    float bowAttackToAttackNormalizedTimeWindow;
    float mainAttackToSecondaryAttackNormalizedTimeWindow;
    float mainAttackToTrickAbilityNormalizedTimeWindow;
    float trickAbilityToMainAttackNormalizedTimeWindow;
    float rollToTrickAbilityNormalizedTimeWindow;
    float trickAbilityToRollNormalizedTimeWindow;
    #endregion

    #region Armor Animator handling

    [HideInInspector] public GameObject helmetArmor;
    [HideInInspector] public Equipment equipedHelmetArmor;
    [HideInInspector] public Animator helmetArmorAnimator;
    [HideInInspector] public Animator helmetArmorExtraAnimator;
    [HideInInspector] public GameObject chestArmor;
    [HideInInspector] public Equipment equipedChestArmor;
    [HideInInspector] public Animator chestArmorAnimator;
    [HideInInspector] public Animator chestArmorExtraAnimator;
    [HideInInspector] public GameObject bootsArmor;
    [HideInInspector] public Equipment equipedBootsArmor;
    [HideInInspector] public Animator bootsArmorAnimator;
    [HideInInspector] public Animator bootsArmorExtraAnimator;

    #endregion

    #endregion
}
