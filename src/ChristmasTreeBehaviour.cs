/*
 * Reacts to a weapon or player-projectile contact on a tree, at most once per attack tick. It
 * shakes the cup image, rumbles the camera along the hit direction, vibrates the controller and
 * spawns a falling-leaves effect parented to the tree. It may also drop coins, and then it
 * notifies the OnTreeBeingHit listeners.
 */
using DG.Tweening;
using UnityEngine;
using EvsaLin.Platforms;

public class ChristmasTreeBehaviour : TreeBehaviour
{
    public Transform cupImageTransform;

    public override void OnTriggerEnter2D(Collider2D other)
    {
        // A hit that comes within attackTickTime seconds of the last accepted hit is ignored.
        // lastTimeHit is updated only at the end of an accepted hit.
        if (lastTimeHit + Constants.GetFloat("attackTickTime") > Time.time)
            return;

        if (other.gameObject.tag.Equals("BigSword") || other.gameObject.tag.Equals("ShortSword") || other.gameObject.tag.Equals("PlayerProjectile") || other.gameObject.tag.Equals("Spear") || other.gameObject.tag.Equals("Gloves"))
        {
            // Kills tweens whose target is this component, completing them first, before the new
            // shakes start.
            this.DOKill(true);

            cupImageTransform.DOShakeRotation(0.3f, Vector3.forward * 20, 90, 90).SetUpdate(false).SetRecyclable(true);
            cupImageTransform.DOShakePosition(0.3f, Vector3.right * 2.5f, 10, 90, false, true).SetUpdate(false).SetRecyclable(true);

            // The rumble direction points from the hitting collider toward the tree.
            CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultAttackScreenShakeValue"), (transform.position - other.transform.position).normalized);
            HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyVibrationIntensity"), Constants.GetFloat("defaultEnemyVibrationDuration"));

            GameObject leaves = GameObject.Instantiate(fallingLeaves, this.transform.position, Quaternion.identity);
            leaves.transform.SetParent(transform);

            if (UnityEngine.Random.value > 0.5f)
            {
                leaves.GetComponent<SpriteRenderer>().flipX = true;
            }

            leaves.transform.Reset();
            // timesTreeHitDropped grows by one per coin, not per hit, so the cap counts coins: a
            // three-coin drop uses three of maxTimesTreeHitDropped.
            if (timesTreeHitDropped < Constants.GetFloat("maxTimesTreeHitDropped") && Random.value < Constants.GetFloat("treeDropItemProbability"))
            {
                //Drop only coins
                int randomCoinAmount = UnityEngine.Random.Range(1, 6);
                // Range(1, 6) on ints excludes 6, so 1 to 5 coins drop, each scattered within
                // radius of the tree.
                for (int i = 0; i < randomCoinAmount; i++)
                {
                    var master = ItemDatabase.GetItemByName("Coin");
                    ItemStack.Create(master, 1).Drop(transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * radius);
                    timesTreeHitDropped++;
                }
                Platform.Achievements.AddToStatValue("MONEY_TREE_NUM", 1);

            }

            if (OnTreeBeingHit != null)
            {
                OnTreeBeingHit(this);
            }

            lastTimeHit = Time.time;
        }
    }

}
