/*
 * Drives customer arrival in the shop. Spawners come from the inspector list plus any found under
 * Shop/VisitorSpawners in loaded DLC asset bundles. EnableSpawn sorts them into conditional, timed
 * and weighted groups, links each back here, rebuilds their pools for the shop level and scales
 * the weighted ones so thieves get a stat-adjusted share of the odds. A coroutine then makes one
 * spawn attempt per random cooldown until DisableSpawn. Spawners call SpawnVisitor, which
 * instantiates at the Init spawn point and counts the visitor; RemoveVisitor reverses the count
 * and raises OnVisitorLeft.
 */
using System.Collections;
using System.Collections.Generic;
using Moonlighter.Shop;
using UnityEngine;

public class VisitorGenerator : MonoBehaviour
{
    public AgentSystem agentSystem;

    [HideInInspector]
    public List<GameObject> generatedGameObjects = new List<GameObject>();

    public List<Agent> generatedVisitors = new List<Agent>();
    private int _visitorsInShop;
    public bool isLoadingDLCSpawners;
    public List<VisitorSpawner> visitorSpawners;

    private List<WeightedVisitorSpawner> _weigthtedVisitorSpawners;
    private List<TimedVisitorSpawner> _timedVisitorSpawners;
    private List<ConditionalVisitorSpawner> _conditionalVisitorSpawners;

    private Transform _shopSpawnPoint;

    /// <summary>
    /// Raised when a spawner with id THIEF spawns, and lowered when a removed visitor is a Thief.
    /// </summary>
    private int _thiefsInShop;

    private bool _canSpawn;

    [Header("Platform Visitors")]
    public List<VisitorGenerationParams> ps4SpecialVisitors = new List<VisitorGenerationParams> ();
    public List<VisitorGenerationParams> xboxSpecialVisitors = new List<VisitorGenerationParams> ();
    public List<VisitorGenerationParams> nintendoSpecialVisitors = new List<VisitorGenerationParams> ();

    public int VisitorsInShop => _visitorsInShop;
    public int MaxVisitors => _maxNumberOfVisitors;
    /// <summary>
    /// Before EnableSpawn sets _maxNumberOfVisitors it is 0, so this float division gives NaN or
    /// infinity instead of a fraction.
    /// </summary>
    public float OccupationPercentage => (float)_visitorsInShop / (float)_maxNumberOfVisitors;

    // shop modifiers cache
    private int _maxNumberOfVisitors;
    private int _maxNumberOfThiefs;
    private float _thiefsProb;
    private int _maxQuests;
    private List<float> _questProbArray;

    // Last spawn register
    private float _time;
    private int _shopLevel;

    private int _maxDungeonVisited;
    private float _maxAssignedWeight;
    private Coroutine _spawnCoroutine;

    public static event System.Action<Agent> OnVisitorLeft;

    /// <summary>
    /// The flag is set here, before Start runs, so other code can tell DLC spawners are still
    /// loading from the very first frame.
    /// </summary>
    private void Awake()
    {
        isLoadingDLCSpawners = true;
        ShopManager.OnShopClose += NotifyShopClosed;
    }

    private void OnDestroy()
    {
        ShopManager.OnShopClose -= NotifyShopClosed;
    }

    private void NotifyShopClosed()
    {
        visitorSpawners.ForEach(x => x.ShopClosed());
    }

    /// <summary>
    /// As a coroutine, Start clears isLoadingDLCSpawners only after every DLC bundle's spawners
    /// have been added to visitorSpawners.
    /// </summary>
    private IEnumerator Start()
    {
        yield return StartCoroutine(LoadDLCSpawners());
        isLoadingDLCSpawners = false;
    }

    /// <summary>
    /// For each loaded DLC, loads every GameObject asset in its bundle that matches
    /// Shop/VisitorSpawners. It instantiates each one under this object and appends all
    /// VisitorSpawner components found in it. EnableSpawn reads visitorSpawners only once, so
    /// spawners added after it runs are ignored until the next enable.
    /// </summary>
    public IEnumerator LoadDLCSpawners()
    {
        var handles = EvsaLin.Platforms.Platform.DLC.GetLoadedDLCs(null);
        foreach (var handle in handles)
        {
            var requests = AssetBundleUtils.LoadAllAssetAsyncContaining<GameObject>(handle.bundle, "Shop/VisitorSpawners");
            if (requests != null && requests.Length > 0)
            {
                // Yields one frame at a time while any non-null request is still loading, so all
                // results are ready before any is instantiated.
                while (System.Array.Find(requests, x => x != null && !x.isDone) != null)
                {
                    yield return null;
                }

                foreach (var result in requests)
                {
                    if (result != null && result.asset)
                    {
                        var g = Instantiate(result.asset as GameObject, transform);
                        visitorSpawners.AddRange(g.GetComponentsInChildren<VisitorSpawner>());
                    }
                }
            }
        }
    }

    [ContextMenu("Reset Weight Lists")]
    private void ResetWeightLists()
    {
        var slot = GameManager.Instance.currentGameSlot;
        var shopLevel = slot.townboardSaveInfo.GetShopLevel();
    }

    /// <summary>
    /// Must run before the first spawn, since SpawnVisitor places every visitor at _shopSpawnPoint.
    /// It also resets _canSpawn, so EnableSpawn can run again.
    /// </summary>
    public void Init(Transform spawnPoint)
    {
        _canSpawn = false;
        _shopSpawnPoint = spawnPoint;
    }

    /// <summary>
    /// Does the one-time setup for a shop session and starts the spawn loop. A second call while
    /// spawning is ignored.
    /// </summary>
    [ContextMenu("EnableSpawn")]
    public void EnableSpawn(int shopLevel)
    {
        if (_canSpawn)
        {
            return;
        }

        agentSystem = FindObjectOfType<AgentSystem>();
        _canSpawn = true;
        _shopLevel = shopLevel;
        _weigthtedVisitorSpawners = new List<WeightedVisitorSpawner>();
        _timedVisitorSpawners = new List<TimedVisitorSpawner>();
        _conditionalVisitorSpawners = new List<ConditionalVisitorSpawner>();

        // Each spawner lands in the list for the types it matches. Only these lists, not
        // visitorSpawners, are used by the spawn loop.
        _weigthtedVisitorSpawners.AddRange(visitorSpawners.FindAll(x => x is WeightedVisitorSpawner).ConvertAll(x => x as WeightedVisitorSpawner));
        _timedVisitorSpawners.AddRange(visitorSpawners.FindAll(x => x is TimedVisitorSpawner).ConvertAll(x => x as TimedVisitorSpawner));
        _conditionalVisitorSpawners.AddRange(visitorSpawners.FindAll(x => x is ConditionalVisitorSpawner).ConvertAll(x => x as ConditionalVisitorSpawner));

        _weigthtedVisitorSpawners.ForEach(x => x.SetVisitorGenerator(this));
        _timedVisitorSpawners.ForEach(x => x.SetVisitorGenerator(this));
        _conditionalVisitorSpawners.ForEach(x => x.SetVisitorGenerator(this));

        // Each spawner rebuilds its pool for the current level only after SetVisitorGenerator, so
        // any spawn it makes can reach this generator.
        _weigthtedVisitorSpawners.ForEach(x => x.CalculateSpawns(_shopLevel));
        _timedVisitorSpawners.ForEach(x => x.CalculateSpawns(_shopLevel));
        _conditionalVisitorSpawners.ForEach(x => x.CalculateSpawns(_shopLevel));

        var thiefProbPerShopMax = Constants.GetFloatArray("maxThiefProbPerShop");
        var configThiefProb = Constants.GetFloatArray("thiefProbPerShop");
        var thiefSpawners = _weigthtedVisitorSpawners.FindAll(x => x.id == "THIEF");
        var otherSpawners = _weigthtedVisitorSpawners.FindAll(x => x.id != "THIEF");

        var thiefMaxWeight = SumAllWeights(thiefSpawners);
        var othersMaxWeight = SumAllWeights(otherSpawners);

        var inverseThiefMaxWeight = 1f / thiefMaxWeight;
        var inverseOthersMaxWeight = 1f / othersMaxWeight;

        // Levels beyond the end of a config array reuse its last value. For example, with 3
        // entries, level 5 reads index 2.
        var thiefProbMax = _shopLevel >= thiefProbPerShopMax.Length ? thiefProbPerShopMax[thiefProbPerShopMax.Length - 1] : thiefProbPerShopMax[_shopLevel];
        var configProb = _shopLevel >= configThiefProb.Length ? configThiefProb[configThiefProb.Length - 1] : configThiefProb[_shopLevel];

        // Calculate thief probability
        _thiefsProb = Mathf.Clamp(configProb + ShopManager.Instance.shopStats["repelThieves"] * configProb, 0f, thiefProbMax);
        // The thief probability just computed is configProb times (1 + repelThieves), clamped to
        // [0, thiefProbMax]. For example, configProb 0.1 with repelThieves -0.5 gives 0.05, and
        // everyone else gets the remaining 0.95.
        var othersProb = 1f - _thiefsProb;

        // Each group's weights are normalised so its spawners share that group's probability. For
        // example, with thief weights 1 and 3 and _thiefsProb 0.2, they get 0.05 and 0.15.
        thiefSpawners.ForEach(x => x.AssignedWeight = _thiefsProb * x.weight * inverseThiefMaxWeight);
        otherSpawners.ForEach(x => x.AssignedWeight = othersProb * x.weight * inverseOthersMaxWeight);

        // The total is the range for the roulette draw in SpawnCoroutine. It is about 1 when both
        // groups have spawners, and about 1 - _thiefsProb when there is no thief spawner.
        _maxAssignedWeight = 0f;

        for (var i = 0; i < _weigthtedVisitorSpawners.Count; i++)
        {
            _maxAssignedWeight += _weigthtedVisitorSpawners[i].AssignedWeight;
        }

        // The overcapacity stat is truncated to a whole visitor count. For example, 4.7 gives 4.
        _maxNumberOfVisitors = (int)ShopManager.Instance.shopStats["overcapacity"];
        _spawnCoroutine = StartCoroutine(SpawnCoroutine());
    }

    /// <summary>
    /// Lowers the weight of every high-budget visitor entry in the DEFAULT spawner. Each weight
    /// drops by richProbDecrement but never below the level's minimum plus the luxury stat. For
    /// example, weight 0.5, decrement 0.1 and floor 0.45 give 0.45. The spawner's own pool is then
    /// rebuilt, while its AssignedWeight share stays unchanged.
    /// </summary>
    public void DecrementRichProbability(float v)
    {
        var defaultSpawner = _weigthtedVisitorSpawners.Find(x => x.id == "DEFAULT");
        var visitors = defaultSpawner.visitorGeneration;
        var minRichProbPerShop = Constants.GetFloatArray("minRichProbPerShop");
        var minRichWeight = minRichProbPerShop[_shopLevel < minRichProbPerShop.Length ? _shopLevel : minRichProbPerShop.Length - 1] + ShopManager.Instance.shopStats["luxury"];
        var dec = Constants.GetFloat("richProbDecrement");

        for (var i = 0; i < visitors.Count; i++)
        {
            if (visitors[i].agent.GetComponent<VisitorMind>().hasHighBudget)
            {
                visitors[i].weight = Mathf.Max(visitors[i].weight - dec, minRichWeight);
            }
        }

        // The new entry weights only affect picks once the pool is rebuilt from visitorGeneration.
        defaultSpawner.CalculateSpawns(_shopLevel);
    }

    /// <summary>
    /// Shifts the thief share by v from its current value instead of from config, then renormalises
    /// both groups exactly as EnableSpawn does.
    /// </summary>
    public void IncrementThiefProbability(float v)
    {
        var thiefProbPerShopMax = Constants.GetFloatArray("maxThiefProbPerShop");
        var thiefSpawners = _weigthtedVisitorSpawners.FindAll(x => x.id == "THIEF");
        var otherSpawners = _weigthtedVisitorSpawners.FindAll(x => x.id != "THIEF");

        var thiefMaxWeight = SumAllWeights(thiefSpawners);
        var othersMaxWeight = SumAllWeights(otherSpawners);

        var inverseThiefMaxWeight = 1f / thiefMaxWeight;
        var inverseOthersMaxWeight = 1f / othersMaxWeight;

        var thiefProbMax = _shopLevel >= thiefProbPerShopMax.Length ? thiefProbPerShopMax[thiefProbPerShopMax.Length - 1] : thiefProbPerShopMax[_shopLevel];

        // Calculate thief probability
        _thiefsProb = Mathf.Clamp(_thiefsProb + v, 0, thiefProbMax);
        // The result is clamped to [0, thiefProbMax], so a negative v can lower the share but
        // never below zero.
        var othersProb = 1f - _thiefsProb;

        thiefSpawners.ForEach(x => x.AssignedWeight = _thiefsProb * x.weight * inverseThiefMaxWeight);
        otherSpawners.ForEach(x => x.AssignedWeight = othersProb * x.weight * inverseOthersMaxWeight);
    }

    /// <summary>
    /// Spawning stops when the loop next checks the flag, after its current cooldown wait.
    /// </summary>
    [ContextMenu("DisableSpawn")]
    public void DisableSpawn()
    {
        _canSpawn = false;
    }

    /// <summary>
    /// Each cycle makes at most one spawn attempt chain and stops at the first success. Conditional
    /// spawners whose condition holds go first, and they ignore the capacity limit. Below capacity,
    /// timed spawners follow, then a weighted roulette draw, then every non-thief weighted spawner
    /// as a fallback. After that the loop waits a random cooldown.
    /// </summary>
    private IEnumerator SpawnCoroutine()
    {
        // Waiting one frame means the loop starts after EnableSpawn has returned.
        yield return null;

        _time = 0f;
        float minCooldown = Constants.GetFloat("minCooldownBetweenVisitors");
        float maxCooldown = Constants.GetFloat("maxCooldownBetweenVisitors");
        // _time is the elapsed seconds since this point, and it is the time passed to every
        // TrySpawn call.
        var start = Time.time;

        while (_canSpawn)
        {
            EvsaLin.Utils.Debug.AddLine("VisitorGenerator.SpawnCoroutine()");
            EvsaLin.Utils.Debug.AddTab();
            EvsaLin.Utils.Debug.AddLine("minCooldown is {0}".FormatAs(minCooldown.ToString()));
            EvsaLin.Utils.Debug.AddLine("maxCooldown is {0}".FormatAs(maxCooldown.ToString()));
            EvsaLin.Utils.Debug.AddLine();

            var spawned = false;
            for (var i = 0; i < _conditionalVisitorSpawners.Count && !spawned; i++)
            {
                EvsaLin.Utils.Debug.AddTab();
                if (_conditionalVisitorSpawners[i].CheckCondition())
                    spawned = _conditionalVisitorSpawners[i].TrySpawn(_time);
                EvsaLin.Utils.Debug.RemoveTab();
                EvsaLin.Utils.Debug.AddLine("spawned is {0}".FormatAs(spawned.ToString()));
                EvsaLin.Utils.Debug.AddLine();
            }

            EvsaLin.Utils.Debug.AddLine("visitorsInShop is {0}".FormatAs(_visitorsInShop.ToString()));
            EvsaLin.Utils.Debug.AddLine("maxNumberOfVisitors is {0}".FormatAs(_maxNumberOfVisitors.ToString()));

            if (_visitorsInShop < _maxNumberOfVisitors)
            {
                for (var i = 0; i < _timedVisitorSpawners.Count && !spawned; i++)
                {
                    EvsaLin.Utils.Debug.AddTab();
                    spawned = _timedVisitorSpawners[i].TrySpawn(_time);
                    EvsaLin.Utils.Debug.RemoveTab();
                    EvsaLin.Utils.Debug.AddLine("spawned is {0}".FormatAs(spawned.ToString()));
                    EvsaLin.Utils.Debug.AddLine();
                }

                // Roulette pick: subtract each share from a draw in [0, _maxAssignedWeight]; the
                // first spawner that takes it to zero or below tries. For example, with thief 0.2
                // and default 0.8, a draw of 0.5 leaves 0.3 after thief and -0.5 after default, so
                // default tries. If that spawner fails, rand stays below zero, so each later
                // spawner also tries in turn.
                var rand = UnityEngine.Random.value * _maxAssignedWeight;
                for (var i = 0; i < _weigthtedVisitorSpawners.Count && !spawned; i++)
                {
                    rand -= _weigthtedVisitorSpawners[i].AssignedWeight;
                    if (rand <= 0f)
                    {
                        EvsaLin.Utils.Debug.AddTab();
                        spawned = _weigthtedVisitorSpawners[i].TrySpawn(_time);
                        EvsaLin.Utils.Debug.RemoveTab();
                        EvsaLin.Utils.Debug.AddLine("spawned is {0}".FormatAs(spawned.ToString()));
                        EvsaLin.Utils.Debug.AddLine();
                        if (spawned)
                        {
                            // Only successes from a spawner with id THIEF raise the thief count.
                            if (_weigthtedVisitorSpawners[i].id == "THIEF")
                            {
                                _thiefsInShop++;
                            }
                        }
                    }
                }

                // Fallback so a failed roulette pick can still bring a non-thief customer. Thief
                // spawners are skipped here.
                if (!spawned)
                {
                    for (var i = 0; i < _weigthtedVisitorSpawners.Count && !spawned; i++)
                    {
                        if (_weigthtedVisitorSpawners[i].id != "THIEF")
                        {
                            EvsaLin.Utils.Debug.AddTab();
                            spawned = _weigthtedVisitorSpawners[i].TrySpawn(_time);
                            EvsaLin.Utils.Debug.RemoveTab();
                            EvsaLin.Utils.Debug.AddLine("spawned is {0}".FormatAs(spawned.ToString()));
                            EvsaLin.Utils.Debug.AddLine();
                        }
                    }
                }
            }

            EvsaLin.Utils.Debug.Print();
            // The wait length is chosen uniformly between the configured minimum and maximum
            // cooldowns.
            yield return new WaitForSeconds(Random.Range(minCooldown, maxCooldown));

            // Adding the difference sets _time to Time.time minus start, the total elapsed time
            // since the loop began.
            var delta = ((Time.time - start) - _time);
            _time += delta;
        }
    }

    private float SumAllWeights(List<WeightedVisitorSpawner> weigthtedVisitorSpawners)
    {
        // Starting just above zero keeps the reciprocals in EnableSpawn and
        // IncrementThiefProbability finite when a group is empty or its weights sum to zero.
        float sum = 0.000000001f;

        for (var j = 0; j < weigthtedVisitorSpawners.Count; j++)
        {
            sum += weigthtedVisitorSpawners[j].weight;
        }

        return sum;
    }

    /// <summary>
    /// Called by spawners to create a visitor. It parents the new object to this generator, records
    /// it for RemoveVisitor, and wires in the agent system and this generator before agent.Init
    /// runs. Every spawn is counted, including conditional ones made at capacity.
    /// </summary>
    public Agent SpawnVisitor(GameObject prefab, bool affectedByStats = false)
    {
        var g = Instantiate(prefab, _shopSpawnPoint.transform.position, Quaternion.identity);
        g.transform.parent = transform;

        var agent = g.GetComponent<Agent>();

        generatedVisitors.Add(agent);
        generatedGameObjects.Add(g);

        agent.SetAgentSystem(agentSystem);

        (agent as IVisitor).SetVisitorGenerator(this);

        // Speed and patience are multiplied by the fasterWalkers and patientCustomers stats. For
        // example, 1.2 makes the visitor walk 20% faster.
        if (affectedByStats)
        {
            agent.GetComponent<PolyNavAgent>().maxSpeed *= ShopManager.Instance.shopStats["fasterWalkers"];

            var mind = agent.GetComponent<VisitorMind>();
            if (mind)
            {
                mind.maxWaitingTime *= ShopManager.Instance.shopStats["patientCustomers"];
            }
        }

        agent.Init();

        _visitorsInShop++;

        return agent;
    }

    /// <summary>
    /// Only a visitor still tracked in generatedVisitors changes the counts and raises
    /// OnVisitorLeft. A repeated or unknown removal does nothing, and the GameObject itself is not
    /// destroyed here.
    /// </summary>
    public void RemoveVisitor(Agent visitor)
    {
        if (generatedVisitors.Remove(visitor))
        {
            generatedGameObjects.Remove(visitor.gameObject);
            if (visitor is Thief)
            {
                _thiefsInShop--;
            }

            _visitorsInShop--;
            OnVisitorLeft?.Invoke(visitor);
        }
    }
}
