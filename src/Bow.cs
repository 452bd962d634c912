/*
 * Spawns the hero's bow arrows for main and secondary attacks and applies the bow's
 * secondary-attack damage. Init must run first: it loads the arrow prefab from the master's name
 * and subscribes to the enchant event. Each shoot method first snapshots the hero's facing and
 * position into fields. CreateAndLaunchProjectile then reads that snapshot to place the arrow, set
 * it up, tune its trail, optionally attach enchantment particles and start its movement.
 * OnSecondaryAttackHit resolves the enemy object and scales the hero's strength by the master's
 * multiplier.
 */
using UnityEngine;
using System;
using Sirenix.OdinInspector;

public class Bow : MonoBehaviour
{
    public BowWeaponMaster bowMaster;

	/// <summary>
	/// Looked up lazily from this GameObject on first use and cached afterwards.
	/// </summary>
	private Equipment _equipment;
	public Equipment equipment {
		get {
			if (!_equipment) {
				_equipment = GetComponent<Equipment>();
			}
			return _equipment;
		}
	}

    [HideInInspector]
    public GameObject _attackArrowPrefab;
	
	/// <summary>
	/// Snapshot filled by StoreCurrentHeroDirectionAndPositionToShoot and read by
	/// CreateAndLaunchProjectile instead of the live hero. If it was never stored, the enum's
	/// default value and a zero position are used.
	/// </summary>
	private HeroMerchantController.Direction originalHeroDirection;
	private Vector3 originalHeroPosition;

    /// <summary>
    /// Set by OnEnchanted and never cleared here, so every later arrow gets enchantment particles.
    /// </summary>
    private bool _isEnchanted;

    public void Init(BowWeaponMaster master)
    {
        bowMaster = master;
        _attackArrowPrefab = ItemDatabase.GetPrefab(master.arrowPrefabName);

        // Removing before adding leaves exactly one subscription when Init is called again.
        equipment.onEquipmentEnchanted -= OnEnchanted;
        equipment.onEquipmentEnchanted += OnEnchanted;
    }

    public void OnEnchanted()
    {
        _isEnchanted = true;
    }

    public void ShootMainAttackArrow()
    {
        StoreCurrentHeroDirectionAndPositionToShoot();

        GameObject createdArrow = CreateAndLaunchMainAttackProjectile();
        // Gives the arrow's hit detection the Weapon on this bow's GameObject, so its hits report
        // to this weapon.
        createdArrow.GetComponent<WeaponCollisionDetection>().SetWeapon(GetComponent<Weapon>());
    }

    public void ShootSecondarydAttackArrow()
    {
        StoreCurrentHeroDirectionAndPositionToShoot();

        GameObject createdArrow = CreateAndLaunchSecondaryAttackProjectile();
        WeaponCollisionDetection collisionDetection = createdArrow.GetComponent<WeaponCollisionDetection>();
        collisionDetection.SetWeapon(GetComponent<Weapon>());
        // The secondary builder also marks the BowArrow itself as secondary, so both components
        // carry the attack type.
        collisionDetection.weaponAttackType = WeaponCollisionDetection.WeaponAttackType.SECONDARYATTACK;
    }

    public void StoreCurrentHeroDirectionAndPositionToShoot()
    {
		originalHeroDirection = HeroMerchant.Instance.heroMerchantController.heroDirection;
		originalHeroPosition = HeroMerchant.Instance.transform.position;
    }

    public GameObject CreateAndLaunchProjectile(GameObject arrowAttackPrefab, float timeToReachDestiny = 1, bool isMainAttack = true)
    {
		GameObject attackArrow;
		// The int overload of Random.Range excludes the maximum, so the sideways jitter is -6 to
		// 5.
		int distColl = UnityEngine.Random.Range(-6, 6);

		// The offset follows the stored facing, with jitter across the flight line. Facing Right
		// from (100, 50) with jitter 3 spawns at (110, 53). Back uses +25 upward where Front uses
		// -10, and an unlisted direction spawns at the hero's position.
		switch (originalHeroDirection)
		{
		case HeroMerchantController.Direction.Right:
			attackArrow = Instantiate(arrowAttackPrefab, originalHeroPosition + new Vector3(10, distColl), Quaternion.identity) as GameObject;
			break;
		case HeroMerchantController.Direction.Left:
			attackArrow = Instantiate(arrowAttackPrefab, originalHeroPosition + new Vector3(-10, distColl), Quaternion.identity) as GameObject;
			break;
		case HeroMerchantController.Direction.Front:
			attackArrow = Instantiate(arrowAttackPrefab, originalHeroPosition + new Vector3(distColl, -10), Quaternion.identity) as GameObject;
			break;
		case HeroMerchantController.Direction.Back:
			attackArrow = Instantiate(arrowAttackPrefab, originalHeroPosition + new Vector3(distColl, 25), Quaternion.identity) as GameObject;
			break;
		default:
			attackArrow = Instantiate(arrowAttackPrefab, originalHeroPosition, Quaternion.identity) as GameObject;
			break;
		}
        

		BowArrow mercProjectile = attackArrow.GetComponent<BowArrow>();
		// The third argument is true only for secondary arrows.
		mercProjectile.InitializeProjectile (HeroMerchant.Instance, originalHeroDirection, !isMainAttack);

        if (isMainAttack)
        {
            ParticleSystem arrowTrail = mercProjectile.GetComponentInChildren<ParticleSystem>();
            if (arrowTrail)
            {
                // rateOverDistance returns a curve struct, so the scaled copy must be assigned
                // back. For example, 20 particles per unit becomes 2.
                var emissionModule = arrowTrail.emission;
                var emissionRate = emissionModule.rateOverDistance;
                emissionRate.constant *= 0.1f;
                emissionModule.rateOverDistance = emissionRate;
            }
        }

        Transform arrowTransform = mercProjectile.transform;

        ParticleSystem enchantedArrow = mercProjectile.GetComponent<ParticleSystem>();
        // Particles are added only when the bow is enchanted and the arrow root has a
        // ParticleSystem. The helper check stops a second set if the prefab already carries one.
        if (_isEnchanted && enchantedArrow && arrowTransform &&
            arrowTransform.GetComponentInChildren<EnchantedParticlesHelper>() == null)
        {
            // Parented to the arrow so the effect travels with it; the helper gets the arrow's
            // particle system and the current enchantment level.
            GameObject particles = Instantiate(Resources.Load<GameObject>("WeaponEffects/EnchantedWeaponParticles"),
                parent: arrowTransform) as GameObject;

            particles.GetComponent<EnchantedParticlesHelper>().Initialize(enchantedArrow, equipment.enchantmentLevel);
        }

        // The arrow copies the bow's local scale, including any sign flip.
        attackArrow.transform.localScale = transform.localScale;
		attackArrow.GetComponent<HeroMerchantProjectile> ().StartMove (timeToReachDestiny);

        // userBow is assigned only after StartMove has been called.
        mercProjectile.userBow = this;

		return attackArrow;
    }

	public GameObject CreateAndLaunchMainAttackProjectile ()
	{
		return CreateAndLaunchProjectile(_attackArrowPrefab, 1, isMainAttack: true);
	}

	public GameObject CreateAndLaunchSecondaryAttackProjectile ()
	{
		// Both callers use a travel time of 1.
		GameObject attackArrow = CreateAndLaunchProjectile(_attackArrowPrefab, 1, isMainAttack: false);
		attackArrow.GetComponent<BowArrow> ().SetArrowAttackType (WeaponCollisionDetection.WeaponAttackType.SECONDARYATTACK);
		return attackArrow;
	}

    public void OnSecondaryAttackHit (GameObject other)
    {
        // Other tags are ignored, as is a receiver-tagged object without the component. A receiver
        // forwards damage to the object it names.
        if (other.CompareTag("HardEnemy") || other.CompareTag("SoftEnemy"))
        {
            DealSecondaryAttackDamage(other);
        }
        else if (other.CompareTag("EnemyDamageReceiver"))
        {
            EnemyDamageReceiver damageReceiver = other.GetComponent<EnemyDamageReceiver>();
            if (damageReceiver)
            {
                DealSecondaryAttackDamage(damageReceiver.gameObjectToAdvise.gameObject);
            }
        }
    }

    protected void DealSecondaryAttackDamage (GameObject other)
    {
		float weaponMasterSecondaryDmgMultiplier = bowMaster.secondaryAttackDamageMultiplier;
		// While an EnergyFluxAmuletEffect is registered, the multiplier is forced to 1. With
		// strength 20 and multiplier 1.5 the damage is 30, and 20 with the amulet.
		if (MoonlighterEffectRegistry.GetEffect<EnergyFluxAmuletEffect>() != null) {
			weaponMasterSecondaryDmgMultiplier = 1;
		}
		// Damage is dealt as Normal with no damage receiver, and the target must have an Enemy
		// component.
		other.GetComponent<Enemy>().DealDamageToEnemy(HeroMerchant.Instance.heroMerchantStats.strength.Value * weaponMasterSecondaryDmgMultiplier, damageReceiver: null, enemyDamageReceivedType: Enemy.EnemyDamageReceivedType.Normal);
    }
}
