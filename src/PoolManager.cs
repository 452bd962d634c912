using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named pools of inactive copies of a prefab. GetObject hands a copy out (active) and
/// ReturnObject takes it back (inactive, under the pool's container), so projectiles and spawns
/// are reused instead of being created and destroyed.
/// </summary>
public class PoolManager : MonoBehaviour
{
	public class GameObjectPool
	{
		public GameObject prefab;
		public bool amountCanGrow;
		public Transform container;
		public readonly List<GameObject> available = new List<GameObject>();
	}

	public Dictionary<string, GameObjectPool> poolsCollection = new Dictionary<string, GameObjectPool>();

	private readonly Dictionary<GameObject, string> _poolOfObject = new Dictionary<GameObject, string>();

	/// <summary>
	/// Creates the pool if it does not exist yet, then fills it until it holds at least amount
	/// objects ready to hand out. A pool that cannot grow hands out nothing once those are all in
	/// use; one that can grows by one copy whenever it runs out.
	/// </summary>
	public void CreateOrFillGameObjectPool(string poolName, GameObject prefab, int amount = 1, bool amountCanGrow = true)
	{
		GameObjectPool pool;
		if (!poolsCollection.TryGetValue(poolName, out pool))
		{
			GameObject container = new GameObject("[Pool] " + poolName);
			container.transform.SetParent(transform, false);
			pool = new GameObjectPool();
			pool.container = container.transform;
			poolsCollection.Add(poolName, pool);
		}
		pool.prefab = prefab;
		pool.amountCanGrow = amountCanGrow;
		pool.available.RemoveAll(x => x == null);
		while (pool.available.Count < amount)
		{
			pool.available.Add(CreateObject(poolName, pool));
		}
	}

	/// <summary>
	/// Same as the other overload, for a pool that may grow.
	/// </summary>
	public void CreateOrFillGameObjectPool(string poolName, GameObject prefab, int poolSize)
	{
		CreateOrFillGameObjectPool(poolName, prefab, poolSize, true);
	}

	/// <summary>
	/// An object of the pool, taken out of it and active unless asked otherwise. Null when the pool
	/// does not exist, or when it cannot grow and every object is in use.
	/// </summary>
	public GameObject GetObject(string poolName, bool setActive = true)
	{
		GameObjectPool pool;
		if (!poolsCollection.TryGetValue(poolName, out pool))
		{
			return null;
		}
		// Objects destroyed together with a parent they were moved under are dropped.
		pool.available.RemoveAll(x => x == null);
		GameObject obj;
		if (pool.available.Count > 0)
		{
			obj = pool.available[pool.available.Count - 1];
			pool.available.RemoveAt(pool.available.Count - 1);
		}
		else if (pool.amountCanGrow && pool.prefab != null)
		{
			obj = CreateObject(poolName, pool);
		}
		else
		{
			return null;
		}
		if (setActive)
		{
			obj.SetActive(true);
		}
		return obj;
	}

	/// <summary>
	/// Deactivates the object and puts it back in its pool. An object that came from no pool is
	/// destroyed instead; one already back in its pool is left as it is.
	/// </summary>
	public void ReturnObject(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		string poolName;
		GameObjectPool pool;
		if (!_poolOfObject.TryGetValue(obj, out poolName) || !poolsCollection.TryGetValue(poolName, out pool))
		{
			Destroy(obj);
			return;
		}
		obj.SetActive(false);
		if (pool.available.Contains(obj))
		{
			return;
		}
		if (pool.container != null)
		{
			obj.transform.SetParent(pool.container, false);
		}
		pool.available.Add(obj);
	}

	private GameObject CreateObject(string poolName, GameObjectPool pool)
	{
		GameObject obj = Instantiate(pool.prefab, pool.container, false);
		obj.name = pool.prefab.name;
		obj.SetActive(false);
		_poolOfObject[obj] = poolName;
		return obj;
	}
}
