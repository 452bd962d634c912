/*
 * Keeps a hand-filled list of Unity objects on a scene component and finds entries by type and by
 * name. Instance finds the component in the scene on first use and removes null and repeated
 * entries from its list. Get strips spaces before comparing names. The component also runs in edit
 * mode.
 */
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
public class PrefabRegister : MonoBehaviour
{
    private static PrefabRegister _instance;
    public static PrefabRegister Instance
    {
        get
        {
            // Unity's == null is also true once the cached component is destroyed, so the search
            // runs again in that case.
            if (_instance == null)
            {
                _instance = FindObjectOfType<PrefabRegister>();
                _instance.RemoveNullReferences();
            }
            return _instance;
        }
        private set
        {
            _instance = value;
        }
    }

    public List<Object> prefabs;

    public GameObject GetPrefabByName(string prefabName)
    {
        return Get<GameObject>(prefabName);
    }

    public T Get<T>(string name) where T : Object
    {
        if (string.IsNullOrEmpty(name))
            return default;

        // Spaces are stripped on both sides, so "Big Rock" matches an asset named BigRock. The
        // first entry of type T with a matching name wins.
        name = name.Replace(" ", string.Empty);
        var result = prefabs.Find(x => (x is T) && x.name.Replace(" ", string.Empty) == name) as T;

        if (result == null)
        {
            Debug.LogWarning("Prefab with name " + name + " not registered. Returning NULL.");
        }

        return result;
    }

    [ContextMenu("Remove Null References And Repeated")]
    public void RemoveNullReferences()
    {
        // Removes null and destroyed entries, then keeps only the first occurrence of each object
        // and logs the repeats.
        prefabs.RemoveAll(x => x == null);
        List<Object> removedRepeated = new List<Object>();
        foreach (var prefab in prefabs)
        {
            var registered = removedRepeated.Find(x => x == prefab);
            if (registered == null)
                removedRepeated.Add(prefab);
            else
                Debug.Log($"{prefab.name} was repeated.");
        }

        prefabs = removedRepeated;
    }

    private void OnDestroy()
    {
        // Clears the shared reference only when the registered instance is destroyed, so
        // destroying another copy leaves it in place.
        if (this == _instance)
        {
            _instance = null;
        }
    }
}
