/*
 * Picks random effect prefabs for chests, weighted by how evil each effect is. On first access,
 * Instance finds the scene's manager and runs Init, which builds one weighted list per chest type.
 * Row e of that list holds the prefabs whose InventorySlotAction has evil equal to e, weighted by
 * that chest's probability array. GetRandomEffect picks a row by weight, then a prefab from that
 * row.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemEffectManager : MonoBehaviour
{

    static ItemEffectManager _instance;

    public List<Effect> effectPrefabs;
    List<WeightedList<List<Effect>>> _prefabsByChestAndEvilness;
    public Effect trickEffectPrefab;

    /// <summary>
    /// The first access needs a manager in the scene; Init runs only when the cache is filled.
    /// </summary>
    public static ItemEffectManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ItemEffectManager>();
                _instance.Init();
            }
            return _instance;
        }
        private set
        {
        }
    }

    public void Init()
    {
        _prefabsByChestAndEvilness = new List<WeightedList<List<Effect>>>();
        // Chest types 0 to 4 are built in enum order, so list position equals the type's value.
        // BLUE reuses the gold chest probabilities.
        for (int i = 0; i <= 4; i++)
        {
            float[] probabilities;
            Chest.chestType type = (Chest.chestType)i;
            switch (type)
            {
                case Chest.chestType.WOOD:
                    probabilities = Constants.GetFloatArray("woodChestItemEffectProbabilities");
                    break;
                case Chest.chestType.IRON:
                    probabilities = Constants.GetFloatArray("ironChestItemEffectProbabilities");
                    break;
                case Chest.chestType.GOLD:
                    probabilities = Constants.GetFloatArray("goldChestItemEffectProbabilities");
                    break;
                case Chest.chestType.BLUE:
                    probabilities = Constants.GetFloatArray("goldChestItemEffectProbabilities");
                    break;
                case Chest.chestType.PURPLE:
                    probabilities = Constants.GetFloatArray("magicChestItemEffectProbabilities");
                    break;
                default:
                    probabilities = new float[1];
                    break;
            }
            WeightedList<List<Effect>> prefabsByEvilness = new WeightedList<List<Effect>>();
            // Zero-weight rows are still added so that row index keeps matching the evil value.
            // For example, [0.7, 0, 0.3] gives evil 0 weight 0.7, an empty row with weight 0, and
            // evil 2 weight 0.3.
            for (int e = 0; e < probabilities.Length; e++)
            {
                if (probabilities[e] > 0)
                {
                    var effects = effectPrefabs.FindAll(x => x != null && x.GetComponent<InventorySlotAction>() && x.GetComponent<InventorySlotAction>().evil == e);
                    prefabsByEvilness.AddItem(effects, probabilities[e]);
                }
                else
                {
                    prefabsByEvilness.AddItem(new List<Effect>(), 0); //insert a 0 probability row for this evilness that is ignored
                }
            }
            _prefabsByChestAndEvilness.Add(prefabsByEvilness);
        }
    }

    public GameObject GetRandomEffect(Chest.chestType type)
    {
        var prefab = _prefabsByChestAndEvilness[(int)type].GetRandom().GetRandom();
        return prefab == null ? null : prefab.gameObject;
    }

    /// <summary>
    /// The trick prefab is matched by name before the list is searched; only list prefabs with an
    /// InventorySlotAction are matched.
    /// </summary>
    public GameObject GetEffectByName(string name)
    {
        if (name == trickEffectPrefab.name)
        {
            return trickEffectPrefab.gameObject;
        }
        return effectPrefabs.Find(x => x != null && x.GetComponent<InventorySlotAction>() && x.name == name).gameObject;
    }

    /// <summary>
    /// Returns the prefab's GameObject itself; no copy is created.
    /// </summary>
    public GameObject InstantiateTrickEffect()
    {
        return trickEffectPrefab.gameObject;
    }
}
