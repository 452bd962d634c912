/*
 * Test spawner that keeps one enemy alive in the current room. Start hooks Despawn to room entry
 * and spawns an enemy; each death unhooks the old enemy and spawns a new one. Spawn wires the
 * enemy's components, room and player targeting by hand before placing it under a new holder.
 */
using UnityEngine;

public class DungeonTestEnemySpawn : MonoBehaviour
{
    public Enemy enemy;

    public GameObject enemyPrefab;

    public DungeonRoom room;

    public void Start()
    {
        room = DungeonManager.Instance.currentDungeonRoom;
        room.OnRoomEnter += Despawn;
        Spawn();
    }

    private void Spawn()
    {
        // Each Spawn call creates a new holder under this spawner.
        GameObject holder = new GameObject("EnemySpawn");
        holder.transform.SetParent(transform);
        holder.transform.localPosition = Vector3.zero;
        GameObject enemyObject = UnityEngine.Object.Instantiate(enemyPrefab);
        enemyObject.SetActive(true);
        enemyObject.transform.localRotation = Quaternion.identity;
        enemyObject.transform.localScale = Vector3.one;
        enemyObject.transform.localPosition = Vector3.zero;
        enemy = enemyObject.GetComponent<Enemy>();
        if (!(enemy == null))
        {
            enemy.enemyStats = enemy.gameObject.GetOrAddComponent<EnemyStats>();
            enemy.enemyBehaviour = enemy.gameObject.GetComponent<EnemyBehaviour>();
            enemy.navAgent = enemy.gameObject.GetComponent<PolyNavAgent>();
            enemy.enemySprite = enemy.gameObject.GetComponentInChildren<SpriteRenderer>();
            enemy.enemyRoom = room;
            enemy.Init(enemyPrefab.name);
            enemy.enemyBehaviour.StartTargetingPlayer();
            enemy.enemyStats.OnDeath += OnDeath;
            // Clears the room's enemy list after Init.
            room.roomEnemies.Clear();
            // Parenting to the holder and zeroing the position places the enemy at the spawner.
            enemyObject.transform.SetParent(holder.transform);
            enemyObject.transform.localPosition = Vector3.zero;
        }
    }

    private void OnDeath()
    {
        enemy.enemyStats.OnDeath -= OnDeath;
        enemy = null;
        Spawn();
    }

    private void Despawn()
    {
        enemy.DealDamageToEnemy(float.PositiveInfinity, null, Enemy.EnemyDamageReceivedType.Normal);
    }
}
