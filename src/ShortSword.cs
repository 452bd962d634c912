/*
 * Runs the short sword's shield-style secondary attack. Enemies it touches are pushed away, and
 * incoming enemy attacks or projectiles count as shield hits. AddShieldHit debounces repeated
 * contacts and vibrates the controller. Once the count reaches the master's shieldHits limit, it
 * breaks the shield: missed-attack state, a knockback and a sound, then a reset. Otherwise it
 * schedules ResetNumberOfShieldHits through Invoke, so the count clears when hits stop. The count,
 * last hit time and last object are shared across calls.
 */
using UnityEngine;

public class ShortSword : MonoBehaviour
{
    public WeaponEquipmentMaster weaponMaster;
    [HideInInspector]
    public float currentNumberOfShieldHits = 0;
    private GameObject lastEnemyHit;
    /// <summary>
    /// Seconds during which the same object cannot add another hit.
    /// </summary>
    float invulnerabilityTimeBetweenHits = 0.2f;
    float lastShieldhitTime = 0;

    public void Init(WeaponEquipmentMaster master)
    {
        weaponMaster = master;
        currentNumberOfShieldHits = 0;
        lastShieldhitTime = 0;
        lastEnemyHit = null;
    }

    public void OnSecondaryAttackHit (GameObject other)
    {
        if (other.CompareTag("HardEnemy") || other.CompareTag("SoftEnemy"))
        {
			// Pushes along the line from the hero to the enemy, with strength 1.
			other.GetComponent<EnemyBehaviour>().ShieldPushEnemy(other.gameObject.transform.position - HeroMerchant.Instance.transform.position, 1f);
        }
        else if (other.CompareTag("EnemyAttack") || other.CompareTag("EnemyProjectile"))
        {
            AddShieldHit(other);
            // An enemy melee attack also pushes its owner back with strength 1.2. The hit sound
            // plays even when AddShieldHit ignores the contact.
            if (other.CompareTag("EnemyAttack"))
            {
                EnemyAttackCollisionDetection collisionDetection = other.GetComponent<EnemyAttackCollisionDetection>();
                if (collisionDetection && collisionDetection.gameObjectToAdvise)
                    collisionDetection.gameObjectToAdvise.GetComponent<EnemyBehaviour>().ShieldPushEnemy(other.gameObject.transform.position - HeroMerchant.Instance.transform.position, 1.2f);
            }
            
            PlayShieldHit();
        }
    }

    public void ResetNumberOfShieldHits()
    {
        currentNumberOfShieldHits = 0;
        lastShieldhitTime = 0;
        lastEnemyHit = null;
    }

    public void AddShieldHit(GameObject enemy)
    {
        // A hit counts when the window has passed or the object differs. With the last hit at 5.0,
        // the same object at 5.1 is ignored (5.2 < 5.1 is false) and counts at 5.25. A different
        // object counts at 5.1.
        if (lastShieldhitTime + invulnerabilityTimeBetweenHits < Time.time 
            ||
            enemy != lastEnemyHit)
        {
            lastShieldhitTime = Time.time;
            lastEnemyHit = enemy;
            currentNumberOfShieldHits += 1;

            HeroMerchant.Instance.heroMerchantController.VibrateForTime(
                Constants.GetFloat("attackHitVibrationDuration"),
                Constants.GetFloat("shieldhitVibrationIntensity")
            );

            // weaponMaster must be a ShortSwordWeaponMaster, or the cast yields null and this line
            // throws.
            if (currentNumberOfShieldHits >= (weaponMaster as ShortSwordWeaponMaster).shieldHits)
            {
                HeroMerchant.Instance.heroMerchantController.ApplyMissedAttack();
                PushPlayerBackwards();
                PlayShieldBroke();
                ResetNumberOfShieldHits();
                // Cancelling also drops the reset scheduled by an earlier hit.
                CancelInvoke("ResetNumberOfShieldHits");
            }
            else
            {
                // Cancelling before Invoke keeps one pending reset, timed from the latest hit.
                CancelInvoke("ResetNumberOfShieldHits");
                Invoke("ResetNumberOfShieldHits", Constants.GetFloat("timeBetweenShieldHitsToReset"));
            }
        }
    }

    public void PushPlayerBackwards()
    {
		// The push points opposite the facing. An unlisted facing leaves a zero vector, which
		// stays zero after normalizing, so there is no push.
		Vector2 backDirection = Vector2.zero;
		switch (HeroMerchant.Instance.heroMerchantController.heroDirection)
		{
			case HeroMerchantController.Direction.Back:
				backDirection = new Vector2(0, -1);
				break;
			case HeroMerchantController.Direction.Front:
				backDirection = new Vector2(0, 1);
				break;
			case HeroMerchantController.Direction.Left:
				backDirection = new Vector2(1, 0);
				break;
			case HeroMerchantController.Direction.Right:
				backDirection = new Vector2(-1, 0);
				break;
			default:

				break;
		}
		backDirection.Normalize();

		// Force is 250 along the unit back direction.
		HeroMerchant.Instance.gameObject.GetComponent<HeroMerchantController>().AddForce(backDirection * 250);
    }

    public void PlayShieldBroke()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("short_sword_secondary_attack_shieldbreak");
    }

    public void PlayShieldHit()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("short_sword_secondary_attack_hit");
    }
}
