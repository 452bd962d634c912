/*
 * Forwards damage to the linked EnemyBehaviour's Enemy, passing itself as source; does nothing
 * when either link is missing.
 */
using UnityEngine;

public class EnemyDamageReceiver : MonoBehaviour {
    public EnemyBehaviour gameObjectToAdvise;

    public virtual void DealDamageToEnemy(float damage, Enemy.EnemyDamageReceivedType type = Enemy.EnemyDamageReceivedType.Normal) {
        if (gameObjectToAdvise == null || gameObjectToAdvise.enemy == null)
            return;

        gameObjectToAdvise.enemy.DealDamageToEnemy(damage, this, type);
    }
}
