/*
 * Drives an enemy that dances, can boost the stats of one other enemy in its room, and keeps
 * teleporting away from the player. ChooseAndApplyAction starts the dance once the player is
 * within 200 units. After that it starts a teleport whenever the player comes within 100 units and
 * no teleport is running. A teleport has three steps: StartTeleport sets the animator flag,
 * Teleport moves the enemy to a random point in the room bounds, and EndTeleport clears the state
 * and schedules the next teleport. EndDance, room exit, disabling and the boosted enemy's death
 * all lead to DisableEnemyBoostEffect, which takes the boost back and returns the effect to this
 * enemy.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using DG.Tweening;




public class BardPuppetBehaviour : EnemyBehaviour
{

    [Header("Bard Puppet")]
    public ParticleSystem boosteffect;
    public ParticleSystem boostMyEffect;
    private bool isTeleporting = false;
    private bool hasStarted = false;
    private bool isDancing = false;
    private bool teleportLastMovemment = false;

    /// <summary>
    /// Key the boost is registered under in the boosted enemy's stats, so RemoveModificator in
    /// DisableEnemyBoostEffect takes back exactly this boost.
    /// </summary>
    private const String BARD_PUPPET_KEY = "BARD_PUPPET_BOOST";

    /// <summary>
    /// Room rectangle cached on the first Teleport; a zero height marks it as not yet fetched.
    /// </summary>
    Rect bounds;

    private Enemy affectedEnemy;
    /// <summary>
    /// Boost multipliers: with 1.2, a target with maxHealth 100 and strength 10 gets a modificator
    /// holding 120 and 12.
    /// </summary>
    private float healthPercent = 1.2f;
    private float strengthPercent = 1.2f;
    private float distanceToPlayerTeleport = 100f;
    private float distanceToPlayerDance = 200f;

    private EnemyStatModificator _modificator = new EnemyStatModificator();

    public override void Init()
    {
        base.Init();
        this.isTeleporting = false;
        this.hasStarted = false;
        // Registered here so that leaving the room releases the boosted enemy and stops both
        // effects.
        this.enemy.enemyRoom.OnRoomExit += this.DisableEnemyBoostEffect;
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        base.EnemyRoom_OnRoomEnter();
        this.isDancing = false;
        this.isTeleporting = false;
        // Clearing hasStarted lets the dance trigger again on each room entry.
        this.hasStarted = false;
    }

    public override void ChooseAndApplyAction()
    {
        // Until the dance has started, only the 200-unit dance check runs; afterwards only the
        // 100-unit teleport check runs, so no teleport happens before the first dance.
        if (this.hasStarted)
        {
            if (!this.isTeleporting)
            {
                if (Vector3.Distance(transform.position, this.heroMerchantTransform.position) < this.distanceToPlayerTeleport)
                {
                    StartTeleport();
                }
            }
        }
        else
        {
            if (Vector3.Distance(transform.position, this.heroMerchantTransform.position) < this.distanceToPlayerDance)
            {
                this.StartDance();
            }
        }

    }

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterBardPuppetsDeath();
    }

    #region Teleport Process

    private void StartTeleport()
    {
        this.CancelInvoke("StartTeleport"); //avoid calling it from other calls
        // Ending the dance first drops any boost before the enemy vanishes.
        this.EndDance();
        this.isTeleporting = true;
        this.enemyAnimator.SetBool("disappear", true);
        
    }

    public void Teleport()
    {
        if(bounds.height == 0)
        {
            bounds = enemy.enemyRoom.GetRoomBounds();
        }

        // Random.Range with ints excludes its upper bound, so for a bounds width of 300.7 the x
        // offset runs from 0 to 299 from the bounds' corner.
        transform.position = bounds.position + new Vector2(UnityEngine.Random.Range(0, (int)bounds.width), UnityEngine.Random.Range(0, (int)bounds.height));
        this.enemyAnimator.SetBool("disappear", false);
    }

    public void EndTeleport()
    {
        this.isTeleporting = false;
        this.teleportLastMovemment = !teleportLastMovemment;

        // Each finished teleport schedules another one after 10 seconds; if the player gets close
        // first, StartTeleport cancels the queued call and runs at once.
        Invoke("StartTeleport", 10f);
    }

    #endregion

    #region Enabling dance

    private void StartDance()
    {

        this.isDancing = true;
        this.enemyAnimator.SetTrigger("dance");
        // Because hasStarted is set here, the dance starts once per room visit.
        this.hasStarted = true;
        boostMyEffect.Play();

    }

    void OnDestroy()
    {
        // OnDestroy and OnDisable both end the dance so a removed puppet does not leave its boost
        // on another enemy.
        this.EndDance();
    }

    void OnDisable()
    {
        this.EndDance();
    }

    void EndDance()
    {
        boostMyEffect.Stop();
        this.isDancing = false;
        this.DisableEnemyBoostEffect();
    }
    #endregion

    public override void AttackHit(GameObject other)
    {
        if (other.CompareTag("Player") && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(this.gameObject))
        {
            if (enemy.enemyStats.isAlive)
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, this.enemy.name, HeroMerchant.DamageType.Normal, enemy);

            // The vector is normalized, so the push always has length attackPushBackwardsForce,
            // and it is applied even when this enemy is no longer alive.
            Vector2 forceToAdd = (transform.position - this.heroMerchantTransform.position).normalized * this.attackPushBackwardsForce;
            other.gameObject.GetComponent<HeroMerchantController>().AddForce(forceToAdd);

        }
    }

    private void InternalOnDeath()
    {
        if (this.isDancing)
            this.DisableEnemyBoostEffect();
    }


    //Some Boost effect

    public void EnableEnemyBoostEffect()
    {
        // Only one enemy is boosted at a time; while affectedEnemy is set, further calls do
        // nothing.
        if (this.affectedEnemy == null)
        {
            var possibleAffectedEnemies = new List<Enemy>();
            foreach (var item in this.enemy.enemyRoom.roomEnemies)
            {
                if (item != this.enemy)
                {
                    possibleAffectedEnemies.Add(item);
                }
            }

            this.affectedEnemy = possibleAffectedEnemies.GetRandom(); //we select an enemy to enhace it


            // Nothing is started if no enemy was selected.
            if (this.affectedEnemy != null)
            {

                this.boosteffect.transform.position = transform.position;
                this.boosteffect.Play();
                this.boostMyEffect.Play();
                // X and Y are tweened separately over 1.5 seconds; only the Y tween's completion
                // reparents the effect onto the target.
                this.boosteffect.transform.DOMoveX(this.affectedEnemy.transform.position.x, 1.5f).SetUpdate(false);
                this.boosteffect.transform.DOMoveY(this.affectedEnemy.transform.position.y, 1.5f).OnComplete(OnBoostEffectReachesTarget).SetUpdate(false);

                EnemyStats st = this.affectedEnemy.enemyStats;

                st.Invencible = false;
                this._modificator.maxHealth = st.maxHealth * this.healthPercent;
                this._modificator.strength = st.strength * this.strengthPercent;

                //avoid double boost
                var added = st.AddModificator(BARD_PUPPET_KEY, this._modificator); //if there is no modidificator already, it could add

                if (!added) //If it could not be added, it should be reverted to not become invencible
                {
                    //return to original vaues
                    this._modificator.maxHealth = st.maxHealth / this.healthPercent;
                    this._modificator.strength = st.strength / this.strengthPercent;
                }

                st.Invencible = false;

                // Subscribing to the target's death lets OnBoostedEnemyDead release the boost;
                // DisableEnemyBoostEffect removes this handler again.
                st.OnDeath += this.OnBoostedEnemyDead;
            }
        }
    }

    void OnBoostEffectReachesTarget()
    {
        // From here the effect follows the boosted enemy as its child.
        this.boosteffect.transform.parent = this.affectedEnemy.transform;
        this.boosteffect.transform.localPosition = Vector2.zero;
    }

    void OnBoostedEnemyDead()
    {
        this.affectedEnemy = null;
        this.DisableEnemyBoostEffect();
    }

    void DisableEnemyBoostEffect()
    {
        if(boostMyEffect)
            this.boostMyEffect.Stop();

        if (this.boosteffect != null)
        {
            // Killing the tweens first keeps a late OnBoostEffectReachesTarget from reparenting
            // the effect onto an enemy that has already been released.
            this.boosteffect.transform.DOKill();
            this.boosteffect.Stop();
            this.boosteffect.transform.parent = transform;
            this.boosteffect.transform.localPosition = Vector2.zero;
        }

        if (this.affectedEnemy != null)
        {
            // Invencible is held true only while the modificator is removed, so the drop in
            // maxHealth happens while the enemy is flagged invincible.
            this.affectedEnemy.enemyStats.Invencible = true;
            this.affectedEnemy.enemyStats.RemoveModificator(BARD_PUPPET_KEY);
            this.affectedEnemy.enemyStats.Invencible = false;
            this.affectedEnemy.enemyStats.OnDeath -= this.OnBoostedEnemyDead;
        }

        this.affectedEnemy = null;
    }

}
