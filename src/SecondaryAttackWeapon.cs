/*
 * Deals secondary-attack damage for a weapon that has no special secondary behaviour. Init stores
 * the master, which supplies the damage multiplier. OnSecondaryAttackHit maps a tagged enemy, or
 * the owner named by an EnemyDamageReceiver, to one object, and DealSecondaryAttackDamage hits it
 * for strength times the multiplier.
 */
using UnityEngine;
public class SecondaryAttackWeapon : MonoBehaviour
{
    public WeaponEquipmentMaster weaponMaster;

    public void Init(WeaponEquipmentMaster master)
    {
        weaponMaster = master;
    }

    public void OnSecondaryAttackHit (GameObject other)
    {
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
		float weaponMasterSecondaryDmgMultiplier = weaponMaster.secondaryAttackDamageMultiplier;
		// An active EnergyFluxAmuletEffect overrides the master multiplier with 1, leaving plain
		// strength.
		if (MoonlighterEffectRegistry.GetEffect<EnergyFluxAmuletEffect>() != null) {
			weaponMasterSecondaryDmgMultiplier = 1;
		}
        Enemy enemy = other.GetComponent<Enemy>();
        // Objects without an Enemy component are skipped without damage.
        if (enemy)
		{
            enemy.DealDamageToEnemy(HeroMerchant.Instance.heroMerchantStats.strength.Value * weaponMasterSecondaryDmgMultiplier, damageReceiver: null, enemyDamageReceivedType: Enemy.EnemyDamageReceivedType.Normal);
		}
    }
}
