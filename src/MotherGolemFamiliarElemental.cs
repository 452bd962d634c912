/*
 * Drives a short-lived elemental summoned by a MotherGolemFamiliar. Init parents it to the current
 * dungeon room, stores the room bounds, and plays a DOTween arc jump to a landing point. When the
 * jump lands, the "Born" trigger fires. Movement stays off until EnableMovemment turns it on after
 * a random delay. From then on, Update picks a random room enemy whenever it has no target. It
 * then alternates between raising the "Attack" trigger and steering its Rigidbody2D velocity
 * toward that enemy while the charge flag is set. MakeChargeAttack tweens it across the room.
 * AttackHit ends the run on a boundary or enemy hit, and Die notifies the mother before handing
 * off or destroying the object.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MotherGolemFamiliarElemental : MonoBehaviour
{
    [Header("Tweakable params")]
    public float spawnMinDistance = 12f;

    public float spawnMaxDistance = 32f;

    public float chargeDistance = 200f;

    public float speed;

    public Action<GameObject> onShouldBeDestroyed;

    /// <summary>
    /// Room rectangle captured at Init; MakeChargeAttack clamps every charge destination inside it.
    /// </summary>
    private Rect _bounds;

    private Rigidbody2D _body;

    private Collider2D _myCollider;

    private Animator _animator;

    private MotherGolemFamiliar _motherGolemFamiliar;

    /// <summary>
    /// Stays false from spawn until InternalEnableMovemment runs, and is cleared again on a hit, so
    /// Update does nothing but retarget until then.
    /// </summary>
    private bool _canMove;

    /// <summary>
    /// Set when a charge starts and cleared only by EnableCharge, 1–5 s after the charge tween
    /// ends, so MoveEnemy keeps steering during that cooldown as well as during the charge.
    /// </summary>
    private bool _isCharging;

    private Vector3 _chargePosition;

    private Enemy _targetedEnemy;

    private Vector3 jumpEndPosition;

    private float jumpTime;

    private Action jumpCallback;

    private DungeonRoom _currentDungeonRoom
    {
        get { return DungeonManager.Instance.currentDungeonRoom; }
    }

    private void Awake()
    {
        this._body = base.GetComponent<Rigidbody2D>();
        this._myCollider = base.GetComponent<Collider2D>();
        this._animator = base.GetComponent<Animator>();
    }

    private void Update()
    {
        this.ChooseAndApplyAction();
    }

    public void Init(MotherGolemFamiliar motherGolemFamiliar)
    {
        this._motherGolemFamiliar = motherGolemFamiliar;
        base.transform.SetParent(DungeonManager.Instance.currentDungeonRoom.transform, true);
        this._bounds = DungeonManager.Instance.currentDungeonRoom.GetRoomBounds();
        this.ResetAnimator();
        this.MakeJump(GetValidLandPosition(), 50f, 1f, new Action(this.OnWakeUpFinished), Ease.Linear);
        this.SetEnemyTarget(GetRandomEnemyTarget());
    }

    /// <summary>
    /// Runs every frame. If _isCharging is false it only raises the "Attack" trigger and sets the
    /// flag. Every later frame with the flag set goes to MoveEnemy instead.
    /// </summary>
    public void ChooseAndApplyAction()
    {
        if (this.GetEnemyTarget() == null)
        {
            this.SetEnemyTarget(this.GetRandomEnemyTarget());
        }
        if (this._canMove)
        {
            if (!this._isCharging)
            {
                this.StartChargeAttack();
            }
            else
            {
                this.MoveEnemy();
            }
        }
    }

    /// <summary>
    /// The hit object may carry the Enemy directly or through an EnemyDamageReceiver pointing at
    /// one. BreakableObject instances never count as enemies. Hits are ignored unless a charge is
    /// in progress.
    /// </summary>
    public void AttackHit(GameObject other)
    {
        Enemy enemy = other.GetComponent<Enemy>();
        if (enemy == null)
        {
            var damageReceiver = other.GetComponent<EnemyDamageReceiver>();
            if (damageReceiver != null)
            {
                enemy = damageReceiver.gameObjectToAdvise.enemy;
            }
        }

        var validEnemy = enemy != null && !(enemy is BreakableObject);
        if (this._isCharging && (other.CompareTag("LevelBoundary") || validEnemy))
        {
            if (validEnemy)
            {
                this._motherGolemFamiliar.OnElementalHitEnemy(enemy);
            }
            this._canMove = false;
            this._body.velocity = Vector2.zero;
            this._animator.SetTrigger("Crash");
            // Cancelling first restarts the 1 s countdown, so repeated hits schedule only one
            // pending Die.
            base.CancelInvoke("Die");
            base.Invoke("Die", 1f);
        }
    }

    public void Die()
    {
        if (this._motherGolemFamiliar != null)
        {
            this._motherGolemFamiliar.OnElementalDeath(this);
        }
        if (onShouldBeDestroyed != null)
        {
            onShouldBeDestroyed(this.gameObject);
        }
        else
        {
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }

    private void OnWakeUpFinished()
    {
        this._animator.SetTrigger("Born");
    }

    public void BornAnimation()
    {
        this._myCollider.enabled = false;
    }

    public void EnableMovemment()
    {
        base.Invoke("InternalEnableMovemment", UnityEngine.Random.Range(0f, 1.5f));
    }

    private void InternalEnableMovemment()
    {
        this._canMove = true;
        this._isCharging = false;
        this._myCollider.enabled = true;
    }

    public void MoveEnemy()
    {
        if (this._targetedEnemy == null)
        {
            // With no target the velocity halves every frame, so the elemental coasts to a stop.
            _body.velocity = 0.5f * _body.velocity;
        }
        else
        {
            var direction = (_targetedEnemy.GetEnemyDamageablePosition() - transform.position).normalized;
            // Speed*2*0.5 equals speed, so the new velocity is the target direction times speed
            // plus half the old velocity. For example, speed 10, old velocity (4,0) and direction
            // (0,1) give (2,10).
            _body.velocity = direction * speed * 2 * 0.5f + (Vector3)(0.5f * _body.velocity);
        }
    }

    private Enemy GetRandomEnemyTarget()
    {
        if (this._motherGolemFamiliar.CurrentDungeonRoom == null)
        {
            return null;
        }

        List<Enemy> list = this._motherGolemFamiliar.GetRoomEnemies(null);
        return list.GetRandom(null);
    }

    private Enemy GetEnemyTarget()
    {
        return this._targetedEnemy;
    }

    private void SetEnemyTarget(Enemy enemy)
    {
        this._targetedEnemy = enemy;
    }

    private void ResetAnimator()
    {
        this._animator.ResetTrigger("Attack");
        this._animator.ResetTrigger("EndAttack");
        this._animator.ResetTrigger("Born");
        this._animator.ResetTrigger("Crash");
    }

    /// <summary>
    /// Skips when Die is already scheduled, for example by AttackHit, so the crash and death are
    /// not queued twice.
    /// </summary>
    public void RequestDeath()
    {
        if (!IsInvoking("Die"))
        {
            this._animator.SetTrigger("Crash");
            Invoke("Die", 1f);
        }
    }

    /// <summary>
    /// Y rises to the midpoint of the start and end heights plus height during the first half of
    /// time, then ContinueJump descends for the second half. X moves over the whole time. For start
    /// y 0, end y 20, height 50 and time 1, the apex is 60, reached after 0.5 s.
    /// </summary>
    public virtual void MakeJump(Vector3 endPosition, float height, float time, Action callback, Ease xEase = Ease.Linear)
    {
        this.jumpTime = time;
        this.jumpEndPosition = endPosition;
        this.jumpCallback = callback;
        transform.DOMoveY((endPosition.y + transform.position.y) / 2f + height, time * 0.5f, false).SetEase(Ease.OutCubic).OnComplete(ContinueJump).SetUpdate(false);
        transform.DOMoveX(endPosition.x, time, false).SetEase(xEase).SetUpdate(false);
    }

    protected virtual void ContinueJump()
    {
        transform.DOMoveY(this.jumpEndPosition.y, this.jumpTime * 0.5f, false).SetEase(Ease.InCubic).OnComplete(this.EndJump).SetUpdate(false);
    }

    protected virtual void EndJump()
    {
        if (this.jumpCallback != null)
        {
            this.jumpCallback();
        }
    }

    /// <summary>
    /// Picks a random walkable neighbour of the current tile, or the current tile when none is
    /// walkable. It adds a random offset of up to one tile, then rescales the offset from the
    /// current position into [spawnMinDistance, spawnMaxDistance]. For example, a 5-unit offset
    /// becomes 12 units in the same direction. A zero offset stays zero because its normalized
    /// vector is zero.
    /// </summary>
    private Vector2 GetValidLandPosition()
    {
        int tileIndex = _currentDungeonRoom.TranslatePositionToTile(transform.position);
        var tiles = _currentDungeonRoom.GetNeighbourTiles(tileIndex);
        tiles.RemoveAll(x => !_currentDungeonRoom.IsWalkable(x));
        if (tiles.Count == 0) tiles.Add(tileIndex);

        float tileSize = Constants.GetFloat("tileSize");
        var randomTile = tiles.GetRandom(null);
        Vector2 position = _currentDungeonRoom.TranslateTileToPosition(randomTile) + (UnityEngine.Random.insideUnitCircle - Vector2.one * 0.5f) * tileSize;
        var dif = position - (Vector2)transform.position;
        if (dif.magnitude < spawnMinDistance)
        {
            dif = dif.normalized * spawnMinDistance;
        }
        else if (dif.magnitude > spawnMaxDistance)
        {
            dif = dif.normalized * spawnMaxDistance;
        }

        position = (Vector2)transform.position + dif;
        return position;
    }

    private void StartChargeAttack()
    {
        this._isCharging = true;
        this._animator.SetTrigger("Attack");
    }

    /// <summary>
    /// With no target, the aim falls back to the world origin.
    /// </summary>
    public void MakeChargeAttack()
    {
        var enemyTargetPosition = this.GetEnemyTarget() != null ? this.GetEnemyTarget().transform.position : Vector3.zero;

        this._myCollider.enabled = false;
        this._body.velocity = Vector3.zero;
        const float MAX_ANGLE_NOISE = 20;
        this._chargePosition = transform.position;
        Vector3 vector = (enemyTargetPosition - transform.position).normalized;
        // The integer Random.Range excludes its upper bound, so the angle is a whole number of
        // degrees from -20 to 20 inclusive. The next lines rotate the direction by that angle.
        float d = UnityEngine.Random.Range(-(int)MAX_ANGLE_NOISE, (int)MAX_ANGLE_NOISE + 1) * Mathf.Deg2Rad;
        float originalX = vector.x;
        vector.x = originalX * Mathf.Cos(d) - vector.y * Mathf.Sin(d);
        vector.y = originalX * Mathf.Sin(d) + vector.y * Mathf.Cos(d);

        this._chargePosition += vector * this.chargeDistance;
        this._chargePosition = new Vector3(Mathf.Clamp(this._chargePosition.x, this._bounds.x, this._bounds.x + this._bounds.width), Mathf.Clamp(this._chargePosition.y, this._bounds.y, this._bounds.y + this._bounds.height));
        transform.localRotation = Quaternion.Euler(0f, 0f, Extensions.GetAngleFromVector(Vector3.right, this._chargePosition - transform.position));
        // Tween duration scales with distance at 0.005 s per unit, so a full 200-unit charge lasts
        // 1 s. EndCharge runs when it completes.
        transform.DOMove(this._chargePosition, (this._chargePosition - transform.position).magnitude * 0.005f, true).SetUpdate(false).SetEase(Ease.InOutQuad).OnComplete(this.EndCharge);
    }

    private void EndCharge()
    {
        this._myCollider.enabled = true;
        transform.localRotation = Quaternion.identity;
        Invoke("EnableCharge", UnityEngine.Random.Range(1f, 5f));
        this._animator.SetTrigger("EndAttack");
    }

    private void EnableCharge()
    {
        this._isCharging = false;
    }
}
