/*
 * Runs a puppet enemy that alternates between a series of dashes and a firing phase, toggled by
 * dashLastMovemment. StartDash triggers the dash animation and calls Dash after 0.6 s. Each Dash
 * tweens toward a random in-bounds direction not used yet in the series, and its completion calls
 * EndDash, which chains the next Dash until fireAfterMoves dashes are done. The flag then flips so
 * the next ChooseAndApplyAction starts firing. Fire spawns numberOfShoots pooled projectiles at
 * evenly spaced angles under a shared pack object, and EndFiring flips the flag back. isDashing
 * and isFiring block new actions while a phase runs.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class MagicianPuppetBehaviour : EnemyBehaviour
{

    [Header("Magician Puppet")]
    public GameObject proyectilePrefab;
    public GameObject turnExplosion;

    bool isDashing = false;
    bool isFiring = false;
    /// <summary>
    /// True means the next phase is firing; EndDash and EndFiring each flip it.
    /// </summary>
    bool dashLastMovemment = false;
    Rect bounds;

    int timesMoved = 0;
    int fireAfterMoves = 3;
    int numberOfShoots = 2;

    List<Vector3> posibleMoves = new List<Vector3>
                {
                    Vector3.right,
                    Vector3.up,
                    -Vector3.right,
                    -Vector3.up,
                };

    float moveDistance = 100;
    /// <summary>
    /// Directions already used in the current series, so no direction repeats within one series of
    /// dashes.
    /// </summary>
    List<Vector3> positionToAvoidIndex;

    GameObject proyectilePack;

    string projectilePooledName
    {
        get
        {
            return $"{enemy.name}_{proyectilePrefab.name}";
        }
    }

    public override void Init()
    {
        base.Init();

        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, proyectilePrefab, 5);

        timesMoved = 0;
        isDashing = false;
        isFiring = false;
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        base.EnemyRoom_OnRoomEnter();

        canMove = true;
        timesMoved = 0;
        isDashing = false;
        isFiring = false;
    }

    public override void ChooseAndApplyAction()
    {

        if (!isDashing && !isFiring)
        {

            if (dashLastMovemment) { StartFiring(); }
            else { StartDash(); }

        }

    }

    void StartDash()
    {
        isDashing = true;
        enemyAnimator.ResetTrigger("endDash");
        enemyAnimator.SetTrigger("dash");
        DOVirtual.DelayedCall(0.6f, Dash, false);
    }

    public void Dash()
    {
        // A new series starts when timesMoved is 0, so the used-direction list is cleared only
        // then.
        if (timesMoved == 0) positionToAvoidIndex = new List<Vector3>();
        if (bounds.height == 0) bounds = enemy.enemyRoom.GetRoomBounds();

        posibleMoves.Shuffle();

        Vector3 targetPos = transform.position;

        for (int i = 0; i < posibleMoves.Count; i++)
        {

            // A direction qualifies only if a full moveDistance (100) step stays in bounds, though
            // the dash itself covers only 50–100 units.
            if (positionToAvoidIndex.IndexOf(posibleMoves[i]) == -1 && bounds.Contains(transform.position + posibleMoves[i] * moveDistance))
            {
                targetPos = transform.position + posibleMoves[i] * Random.Range(moveDistance * 0.5f, moveDistance);
                targetPos = new Vector3(Mathf.Clamp(targetPos.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(targetPos.y, bounds.y, bounds.y + bounds.height));
                positionToAvoidIndex.Add(posibleMoves[i]);
                break;
            }

        }

        // If no direction qualified, the puppet stays put, but EndDash still runs after 0.4 s and
        // the dash still counts.
        if (targetPos != transform.position)
        {
            LookToDirection(targetPos - transform.position);
            // With three dashes, the first eases in, the last (timesMoved 2) eases out and the
            // middle is linear, so the 0.4 s tweens read as one accelerate-cruise-decelerate run.
            transform.DOMove(targetPos, 0.4f).SetEase(timesMoved == 0 ? Ease.InQuad : timesMoved == fireAfterMoves - 1 ? Ease.OutQuad : Ease.Linear).OnComplete(EndDash).SetUpdate(false);

            MasterAudio.PlaySound("desert_dungeon_magician_puppet_move");
        }
        else DOVirtual.DelayedCall(0.4f, EndDash, false);

        if (timesMoved == fireAfterMoves - 1) enemyAnimator.SetTrigger("endDash");

        // Every dash after the first leaves an explosion at its start point, with a random
        // rotation.
        if (timesMoved > 0 && turnExplosion)
        {
            var vfx = Instantiate(turnExplosion.gameObject, transform.parent);
            vfx.transform.position = transform.position;
            vfx.transform.eulerAngles = Vector3.forward * Random.Range(0, 360);
        }
        timesMoved++;
    }

    public void EndDash()
    {
        // After the third dash timesMoved is 3, so the series ends; otherwise the next dash
        // follows at once.
        if (timesMoved >= fireAfterMoves)
        {
            dashLastMovemment = !dashLastMovemment;
            isDashing = false;
            timesMoved = 0;
        }

        else Dash();
    }

    void StartFiring()
    {
        isFiring = true;
        enemyAnimator.SetTrigger("attack");
    }

    void Fire()
    {
        // The step is integer degrees: 2 shots give angles 0 and 180; 3 would give 0, 120 and 240.
        int ngAngle = (360 / numberOfShoots);
        int angle = 0;

        if (proyectilePack == null)
        {
            // The pack is created once per puppet and moved to the puppet at each volley.
            // Projectiles are parented to it, so the spiral they trace is centred on it.
            proyectilePack = new GameObject();
            proyectilePack.name = "proyectilePack";
            proyectilePack.transform.parent = enemy.enemyRoom.transform;
        }

        proyectilePack.transform.position = transform.position;

        for (int i = 0; i < numberOfShoots; i++)
        {
            GameObject proyectile = DungeonManager.Instance.poolManager.GetObject(projectilePooledName, true);

            proyectile.transform.SetParent(enemy.enemyRoom.transform);
            proyectile.transform.position = transform.position;
            proyectile.transform.rotation = Quaternion.identity;

            MagicianPuppetProyectile proyectileScript = proyectile.GetComponent<MagicianPuppetProyectile>();
            proyectileScript.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;

            proyectileScript.transform.parent = proyectilePack.transform;

            // The owner is set so the projectile can report hits to this puppet's AttackHit.
            proyectileScript.projectileOwner = this.gameObject;
            proyectileScript.angle = angle;
            proyectileScript.StartMove();


            angle += ngAngle;
        }
    }

    public void EndFiring()
    {
        isFiring = false;
        // Flips back so the next ChooseAndApplyAction starts a dash series.
        dashLastMovemment = !dashLastMovemment;
    }

    public override void AttackHit(GameObject other)
    {
        if (other.CompareTag("Player"))
        {
            if (enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }
        }
    }

    void LookToDirection(Vector3 direction)
    {

        // Normalised components go to the animator, so only the direction matters, not the
        // distance.
        direction = direction.normalized;

        enemyAnimator.SetFloat("directionX", direction.x);
        enemyAnimator.SetFloat("directionY", direction.y);


    }

    protected override void OnDeath()
    {

        HeroStatistics.Instance.RegisterMagicianPuppetsDeath();
        base.OnDeath();
    }

}
