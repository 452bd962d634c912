/*
 * Drives an invincible enemy that follows the player from room to room and smashes chests and
 * dropped items. When the player leaves a room, the enemy hides its sprite, leaves the room's
 * hierarchy, and each ChooseAndApplyAction moves it at 50 units per second toward the current
 * room. Once a 24-unit box around it fits inside that room's floor, and the room is not a boss,
 * secret or healing room and holds no CrazyPeteNotes, EnterCurrentRoom reparents it and runs the
 * room-enter setup. Inside a room, ChooseTarget picks the first active chest, else a random
 * dropped item, else the player, and the enemy walks there and attacks once within attackRadius.
 * Room events are subscribed per room and removed when it moves on or is destroyed.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using DG.Tweening;
using DarkTonic.MasterAudio;



public class Wanderer : EnemyBehaviour
{
    [HideInInspector]
    public Transform target;
    public float attackRadius;

    public BoxCollider2D willAttackBox;
    public BoxCollider2D chestAttackBox;
    public Rigidbody2D body;
    public bool isMovingThoughtRooms;


    /// <summary>
    /// Half the size of the box checked around the enemy before it enters a room.
    /// </summary>
    private float checkRoomRadius = 24f;
    private ItemStack targetItem;
    private bool isTargetItem;
    public ParticleSystem chestDestruction;
    public ParticleSystem itemDestruction;


    public override void Init()
    {
        base.Init();

        this.body = this.GetComponent<Rigidbody2D>();
        // Flagged invincible from initialisation on; nothing in this class clears the flag.
        this.enemy.enemyStats.Invencible = true;
    }

    private void Start() {
        // Runs on Start as well as on each room entry, so the enemy does not begin on or right
        // next to the player's tile.
        this.TeleportToNearestSafePosition();
    }

    private void OnEnable()
    {
        this.enemyState = EnemyBehaviour.EnemyState.Idle;
    }

    private void OnDestroy()
    {
        if (this.enemy.enemyRoom) this.enemy.enemyRoom.OnDropListChanged -= this.OnItemDroppedInRoom;
    }

    public override void ChooseAndApplyAction()
    {
        if (!this.isMovingThoughtRooms)
        {
            if (this.canMove && this.enemyState != EnemyState.Attacking)
            {
                // A new target is sought when there is none or when a targeted item is no longer
                // active and enabled.
                if(this.target == null || (this.isTargetItem && !this.targetItem.isActiveAndEnabled))
                {
                    this.ChooseTarget();
                }

                if (this.target != null && Vector2.Distance(this.target.position, transform.position) < attackRadius)
                {
                    this.LookAtTarget();
                    this.AttackPlayer();
                }
                else
                {
                    this.MoveEnemy();
                }
            }
            else
            {
                // While it cannot move or is mid-attack, the rigidbody is held still.
                this.body.velocity = Vector2.zero;
            }
        }
        else
        {
            // The direction is normalized, so the speed stays 50 units per second whatever the
            // distance.
            Vector2 direction = (DungeonManager.Instance.currentDungeonRoom.transform.position - transform.position).normalized;
            this.body.velocity = direction * 50f;
            
            // Eval if it should enter to current room
            CrazyPeteNotes n = DungeonManager.Instance.currentDungeonRoom.GetComponentInChildren<CrazyPeteNotes>();
            // Both corners of the ±24 box must lie inside the room floor, so the enemy enters only
            // when it is fully over the floor.
            if (!(DungeonManager.Instance.currentDungeonRoom is DungeonBossRoom) && this.PointIsValid(transform.position + Vector3.one * this.checkRoomRadius) && this.PointIsValid(transform.position + Vector3.one * -this.checkRoomRadius)
                && !DungeonManager.Instance.currentDungeonRoom.isSecret && DungeonManager.Instance.currentDungeonRoom != DungeonManager.Instance.healingDungeonRoom && n == null)
            {
                this.EnterCurrentRoom();
            }
        }
    }

    private bool PointIsValid(Vector3 position)
    {
        DungeonRoom r = DungeonManager.Instance.currentDungeonRoom;
        // Strict test against a rectangle centred on the room transform: a room at (0,0) with
        // floor width 400 accepts x from just above -200 to just below 200; z is ignored.
        return position.x > r.transform.position.x - r.roomFloorWidth * 0.5f && position.x < r.transform.position.x + r.roomFloorWidth * 0.5f && position.y > r.transform.position.y - r.roomFloorHeight * 0.5f && position.y < r.transform.position.y + r.roomFloorHeight * 0.5f;
    }

    public void EnterCurrentRoom() {

        // Reparents first so the enemy is already under the new room when the room-enter setup
        // switches enemyRoom.
        this.transform.SetParent(DungeonManager.Instance.currentDungeonRoom.transform);
        this.EnemyRoom_OnRoomEnter();
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        CrazyPeteNotes n = DungeonManager.Instance.currentDungeonRoom.GetComponentInChildren<CrazyPeteNotes>();
        // The healing room and rooms containing CrazyPeteNotes are skipped, and the enemy stays in
        // transit mode.
        if (DungeonManager.Instance.currentDungeonRoom != DungeonManager.Instance.healingDungeonRoom && n == null)
        {
            this.TeleportToNearestSafePosition();

            this.target = null;
            
            // Faces the player; Mathf.Sign returns 1 for zero, so a player straight above or below
            // counts as being to the right.
            this.transform.localScale = new Vector3(Mathf.Sign(this.heroMerchantTransform.position.x - this.transform.position.x), 1, 1);
            GUIManager.Instance.DisableCurrentPanel();

            this.enemyAnimator.SetTrigger("Appear");

            // The previous room's exit handler is removed before enemyRoom changes, so only the
            // new room's exit triggers OnPlayerLeaveRoom.
            if(this.enemy.enemyRoom) this.enemy.enemyRoom.OnRoomExit -= OnPlayerLeaveRoom;
            this.enemy.enemyRoom = DungeonManager.Instance.currentDungeonRoom;
            this.enemy.enemyRoom.OnDropListChanged += this.OnItemDroppedInRoom;
            this.enemy.enemyRoom.OnRoomExit += this.OnPlayerLeaveRoom;
            this.enemy.enemySprite.enabled = true;
            this.isMovingThoughtRooms = false;
            // Restores the layer from TransparentFX, which was set for transit.
            this.gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");
            this.ChooseTarget();

        }
    }

    private void TeleportToNearestSafePosition()
    {
        DungeonRoom r = DungeonManager.Instance.currentDungeonRoom;
        Vector3 wandererPos = this.transform.position;
        Vector3 heroMerchantPos = HeroMerchant.Instance.transform.position;


        


        int wandererTile = r.TranslatePositionToTile(wandererPos);
        int heroTile = r.TranslatePositionToTile(heroMerchantPos);
        // Tiles are single indices: a difference of 1 is the neighbouring index and a difference
        // of gridSlicesX is one row apart. These cases, and the same tile, count as too close.
        int diff = Mathf.Abs(wandererTile - heroTile);
        
        if(wandererTile == heroTile || diff ==1 || diff == r.gridSlicesX)
        {
            //Teleport
            float tilesDis = Constants.GetFloat("tileSize");

            Vector3 destinyPosition = Vector3.zero;

            // The direction from the room centre to the hero decides which axis the two candidate
            // tiles are offset on.
            Vector2 diffVec = (heroMerchantPos - r.transform.position).normalized;
            Debug.LogFormat("Wanderer.TeleportToNearestSafePosition - diff({0}, {1})",diffVec.x, diffVec.y);
            Vector2 pos1 = Vector2.zero;
            Vector2 pos2 = Vector2.zero;

            if (Mathf.Abs(diffVec.x) > Mathf.Abs(diffVec.y)) //change X
            {
                // Example with gridSlicesX 10 and heroTile 55: this branch tries tiles 35 and 75,
                // and the other branch tries 53 and 57.
                pos1 = (Vector2)r.transform.position + r.TranslateTileToPosition(heroTile - r.gridSlicesX*2);
                pos2 = (Vector2)r.transform.position + r.TranslateTileToPosition(heroTile + r.gridSlicesX * 2);
            }
            else
            {
                pos1 = (Vector2)r.transform.position + r.TranslateTileToPosition(heroTile - 2);
                pos2 = (Vector2)r.transform.position + r.TranslateTileToPosition(heroTile + 2 );
            }

            // The candidate closer to the wanderer wins; on a tie pos2 is used.
            if (Vector2.Distance(pos1, (Vector2)wandererPos) < Vector2.Distance(pos2,(Vector2)wandererPos))
            {
                destinyPosition = pos1;
            }
            else
            {
                destinyPosition = pos2;
            }
            
            // Tile positions are offsets from the room transform, which was added above; z becomes
            // 0.
            this.transform.position = destinyPosition;
        }   
        
    }

    public void VibrateFromWandererAwakeAnimation() {

        // Intensity and duration come from Constants; the start variant below uses a fixed 2
        // seconds unless StopVibrationFromWandererAnimation ends it sooner.
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("wandererAppearVibrationIntensity"), Constants.GetFloat("wandererAppearVibrationDuration"));
    }

    public void StartVibrationFromWandererAnimation()
    {        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("wandererAppearVibrationIntensity"), 2f);
    }

    public void StopVibrationFromWandererAnimation()
    {
        HeroMerchant.Instance.heroMerchantController.StopVibration();
    }

    public override void OnEnemyDestroyed()
    {
        base.OnEnemyDestroyed();
        // The room exit handler is removed here; the drop-list handler is removed in OnDestroy and
        // when leaving a room.
        this.enemy.enemyRoom.OnRoomExit -= OnPlayerLeaveRoom;
    }

    public void OnItemDroppedInRoom(List<ItemStack> itemsInRoom)
    {
        // Every change to the room's drop list runs target selection again.
        this.ChooseTarget();
    }

    public override void OnPlayerLeaveRoom() {
        this.enemy.enemySprite.enabled = false;
        this.isMovingThoughtRooms = true;

        // Moving it under DungeonManager takes it out of the room it is leaving.
        this.transform.SetParent(DungeonManager.Instance.transform);
        this.gameObject.layer = LayerMask.NameToLayer("TransparentFX");

        // Only the drop-list handler is removed here; the old room's OnRoomExit handler is removed
        // on the next room entry.
        this.enemy.enemyRoom.OnDropListChanged -= this.OnItemDroppedInRoom;
        base.OnPlayerLeaveRoom();
    }

    public void DoScreenShake() {
        CameraManager.Instance.Rumble(Constants.GetFloat("wandererShakeTime"), Constants.GetFloat("wandererShakeForce"), Vector3.right * transform.localScale.x);
    }

    #region AttackEnemy
    public override void AttackPlayer()
    {
        this.body.velocity = Vector2.zero;
        this.enemyState = EnemyState.Attacking;

        this.enemyAnimator.SetTrigger("Attack");

        // Captured once, so both tweens scale from the same original size.
        Vector2 originalSize = this.willAttackBox.size; 
        float sizeMultiplier = 1;

        // The multiplier grows from 1 to 10 in 0.5 seconds, then shrinks back to 1 in 0.5 seconds
        // after a vibration. With an original 10×10 box, the will-attack box peaks at 100×100 and
        // the chest box, always 1.2 times it, at 120×120.
        DOTween.To(() => sizeMultiplier, (size) =>
        {
            sizeMultiplier = size;
            this.willAttackBox.size = originalSize * size;
            this.chestAttackBox.size = this.willAttackBox.size * 1.2f;
        }, 10, 0.5f).OnComplete(() =>
        {
            HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("wandererAttackVibrationIntensity"), Constants.GetFloat("wandererAttackVibrationDuration"));
            DOTween.To(() => sizeMultiplier, (size) =>
                {
                    sizeMultiplier = size;
                    this.willAttackBox.size = originalSize * size;
                    this.chestAttackBox.size = this.willAttackBox.size * 1.2f;
                }, 1, 0.5f);

        });
    }

    private void FinishAttack()
    {
        // Clearing target makes the next ChooseAndApplyAction choose again.
        this.enemyState = EnemyState.Idle;
        this.target = null;
    }

    public override void MoveEnemy()
    {
        // Speed is scaled by 10, so a speed of 5 gives 50 units per second toward the target.
        this.body.velocity = (this.target.position - transform.position).normalized * enemy.enemyStats.speed * 10;
        this.LookAtTarget();
    }

    private void LookAtTarget()
    {
        // Without a target, the enemy faces along its current velocity.
        Vector2 targetPos = this.body.velocity;
        if (this.target != null)
        {
            targetPos = this.target.position - transform.position;
        }
        this.transform.localScale = new Vector3(Mathf.Sign(targetPos.x), 1, 1);
        // IsUp is true only for a strictly positive vertical component.
        bool isUp = targetPos.normalized.y > 0;
        this.enemyAnimator.SetBool("IsUp", isUp);
    }

    private void ChooseTarget()
    {
        // The first active chest in the list becomes the target.
        foreach (Chest chest in this.enemy.enemyRoom.roomChests)
        {
            if (chest.gameObject.activeInHierarchy)
            {
                this.target = chest.transform;
                this.isTargetItem = false;
                break;
            }
        }

        // ChooseTarget never clears target, so items are only considered when no active chest was
        // found and no target was already set, and the player is the fallback only when both fail.
        if (this.target == null && this.enemy.enemyRoom != null)
        {

            this.targetItem = this.enemy.enemyRoom.GetDropList().GetRandom();
            if (this.targetItem != null)
            {
                this.isTargetItem = true;
                this.target = this.targetItem.transform;
            }
        }

        if (this.target == null)
        {
            this.target = this.heroMerchantTransform;
            this.isTargetItem = false;
        }
    }

    #endregion

    public override void AttackHit(GameObject other)
    {
        // Hits while in transit are ignored.
        if (!this.isMovingThoughtRooms)
        {
            if (this.targetPlayer)
            {
                base.AttackHit(other);
            }

            var chest = other.GetComponent<Chest>();
            if (chest != null)
            {

                // Removing the chest from roomChests keeps ChooseTarget from picking it again.
                this.enemy.enemyRoom.roomChests.Remove(chest);

                // Each destruction effect is a new instance under the room at the chest's
                // position, so it keeps playing after the chest is destroyed.
                GameObject destruction = Instantiate(chestDestruction.gameObject, enemy.enemyRoom.transform);
                destruction.transform.position = chest.transform.position;
                destruction.GetComponent<ParticleSystem>().Play();

                Destroy(other.gameObject);
            }

            var item = other.GetComponent<ItemStack>();
            if (item != null)
            {
                GameObject destruction = Instantiate(itemDestruction.gameObject, enemy.enemyRoom.transform);
                destruction.transform.position = item.transform.position;
                destruction.GetComponent<ParticleSystem>().Play();

                Destroy(item.gameObject);
            }
        }
    }

    public void PlayAwakeWandererSound()
    {
        // Sounds are played by name through MasterAudio.
        MasterAudio.PlaySound("dungeon_wanderer_appears");
    }

    public void PlayAttackWandererSound()
    {
        MasterAudio.PlaySound("dungeon_wanderer_attack");
    }
}
