/*
 * A temporary enemy buff. It attaches itself to the enemy, registers a stat modificator under a
 * fixed key with scaled maxHealth and strength, removes it after lifetime seconds and destroys
 * itself. The enemy's hasBoost flag prevents stacking.
 */
using UnityEngine;

public class BoostEffect : MonoBehaviour
{
    private Enemy targetEnemy;

    public float lifetime;

    public float healthMultiplier = 1.2f;

    public float strengthMultiplier = 1.2f;

    private EnemyStatModificator _modificator;

    private const string BOOST_EFFECT_KEY = "ENEMY_BOOST_EFFECT";

    public void ApplyBoostEffect(Enemy target)
    {
        targetEnemy = target;
        // An enemy that already carries a boost gets no second one; the new object simply removes
        // itself.
        if (targetEnemy.hasBoost)
        {
            Destroy();
            return;
        }

        targetEnemy.hasBoost = true;
        base.transform.SetParent(targetEnemy.transform);
        base.transform.localPosition = Vector2.zero;
        EnemyStats enemyStats = targetEnemy.enemyStats;
        if (enemyStats != null)
        {
            // With the default multipliers, maxHealth 100 and strength 10 give modificator values
            // of 120 and 12.
            _modificator.maxHealth = enemyStats.maxHealth * healthMultiplier;
            _modificator.strength = enemyStats.strength * strengthMultiplier;
            enemyStats.AddModificator("ENEMY_BOOST_EFFECT", _modificator);
            Invoke("DisableBoostEffect", lifetime);
        }
        else
        {
            Destroy();
        }
    }

    private void DisableBoostEffect()
    {
        EnemyStats enemyStats = targetEnemy.enemyStats;
        enemyStats.RemoveModificator("ENEMY_BOOST_EFFECT");
        targetEnemy.hasBoost = false;
        Destroy();
    }

    private void Destroy()
    {
        Object.Destroy(base.gameObject);
    }
}
