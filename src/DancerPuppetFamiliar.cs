/*
 * Runs a puppet familiar that heals the hero instead of attacking. Each enemy defeated in the
 * current room adds a healing charge, kept in the base class's data store under
 * HEALING_CHARGES_KEY. Entering a room clears that data and zeroes the charges, and the defeat
 * event is moved to the new room. While charges remain, no cooldown runs and the hero is below
 * maximum health, the state machine switches to AssistWill, which heals once, spends a charge and
 * starts the attack cooldown.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using UnityEngine;

public class DancerPuppetFamiliar : FamiliarBase
{
    //====================================================================
    // Inspector
    //====================================================================
    [Header("(Specific) Particles")]
    public ParticleSystem healingParticles;

    [Header("(Specific) Healing")] 
    public float healingModifier;

    /// <summary>
    /// Shows the current charge count in the inspector; Update refreshes it every frame.
    /// </summary>
    public int debugCharges;

    //====================================================================
    // System
    //====================================================================
    #region System
    
    protected const string HEALING_CHARGES_KEY = "healingCharges";

    /// <summary>
    /// Kept so the defeat handler can be removed from the last room before subscribing to the new
    /// one.
    /// </summary>
    private DungeonRoom _previousRoom;

    protected override void Start()
    {
        FamiliarMovement.SetAcceleration(regularAcceleration);
    }

    protected override void Update()
    {
        base.Update();
        debugCharges = GetData<int>(HEALING_CHARGES_KEY);
    }

    #endregion
    
    /// <summary>
    /// Unsubscribing before subscribing leaves exactly one handler even when the room entered is
    /// the same as the previous one, so each defeat adds one charge.
    /// </summary>
    protected override void OnRoomEnter(float delta)
    {
        DeleteAllData();
        
        if (_previousRoom != null)
        {
            _previousRoom.OnEnemyDefeated -= OnEnemyKilled;
        }
        
        CurrentDungeonRoom.OnEnemyDefeated += OnEnemyKilled;
        _previousRoom = CurrentDungeonRoom;
        
        // Sets an explicit 0 after DeleteAllData, so the charge count begins each room at zero.
        ConsumeAllCharges();
        base.OnRoomEnter(delta);
    }


    #region Decide State & Follow Will
    
    protected override void Decide(float delta)
    {
        if (ShouldAttack())
        {
            SetState(AssistWill);
        }
        else
        {
            SetState(FollowWill);
        }
    }
    
    /// <summary>
    /// On switching to AssistWill it does not return, so this frame still finishes with a follow
    /// move.
    /// </summary>
    protected override void FollowWill(float delta)
    {
        if (ShouldAttack())
        {
            SetState(AssistWill);
        }
        
        SetStoppingDistance(stoppingDistance_followWill);
        SetMaxSpeed(followWillSpeed);
        
        MoveFollowWill();
    }
    
    #endregion
    
    /// <summary>
    /// All three conditions must hold. For example, with 2 charges and no cooldown, a hero at full
    /// health is not healed.
    /// </summary>
    protected override bool ShouldAttack()
    {
        return HasCharges() && !IsCooldown() && IsWillDamaged();
    }

    protected override bool ShouldFollowWill()
    {
        return !ShouldAttack();
    }

    private bool IsWillDamaged()
    {
        return HeroMerchant.Instance.heroMerchantStats.currentHealth.Value < HeroMerchant.Instance.heroMerchantStats.currentHealth.maxValue;
    }
    
    private void HealWill()
    {
        // Heals a fixed fraction of maximum health. For example, a maximum of 100 with
        // healingModifier 0.2 adds 20.
        float healAmount = HeroMerchant.Instance.heroMerchantStats.currentHealth.maxValue * healingModifier;
        HeroMerchant.Instance.heroMerchantStats.currentHealth.Value += healAmount;
        healingParticles.Play();
        MasterAudio.PlaySound("familiar_puppet_heal");
    }


    #region Charges

    private void OnEnemyKilled(Enemy enemy)
    {
        GenerateCharge();
    }

    private void GenerateCharge()
    {
        int currentCharges = GetData(HEALING_CHARGES_KEY, 0);
        SetData(HEALING_CHARGES_KEY, currentCharges + 1);
    }

    private void ConsumeCharge()
    {
        int currentCharges = GetData(HEALING_CHARGES_KEY, 0);
        // The count is clamped at zero, so consuming with 0 charges left keeps it at 0.
        SetData(HEALING_CHARGES_KEY, Mathf.Max(currentCharges - 1, 0));
    }

    private void ConsumeAllCharges()
    {
        SetData(HEALING_CHARGES_KEY, 0);
    }

    private bool HasCharges()
    {
        int currentCharges = GetData(HEALING_CHARGES_KEY, 0);
        return currentCharges > 0;
    }

    #endregion




    /// <summary>
    /// Each call that passes the check heals once. Setting ATTACK_COOLDOWN_KEY afterwards makes
    /// IsCooldown block ShouldAttack, which stops a heal every frame and lets later frames drop
    /// back to FollowWill.
    /// </summary>
    private void AssistWill(float delta)
    {
        if (ShouldFollowWill())
        {
            SetState(FollowWill);
            return;
        }
        
        HealWill();
        ConsumeCharge();
        SetData(ATTACK_COOLDOWN_KEY, attackCooldown);

        SetStoppingDistance(stoppingDistance_followWill);
        SetMaxSpeed(followWillSpeed);
        
        MoveFollowWill();
    }
}
