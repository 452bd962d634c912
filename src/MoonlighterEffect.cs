/*
 * Base component for status effects attached under a hero or enemy, plus a registry that tracks
 * live effects. Create instantiates a prefab under a target GameObject and runs InternalInit.
 * InternalInit finds the hero or enemy among the object's parents, applies the uniqueness rule
 * against registered effects, calls the virtual ApplyTo hook, then registers the effect and raises
 * OnEffectCreated. Destroy runs the matching RemoveFrom hook, unregisters, raises the destroyed
 * events and destroys the GameObject, while OnDestroy covers objects removed without Destroy.
 * Subclasses override the apply, remove, reset and duration hooks.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

public class MoonlighterEffect : MonoBehaviour
{
    /// <summary>
    /// Which kind of object the effect is applied to; on success InternalInit sets it to Player or
    /// Enemy, and RemoveEffect and the registry lookups filter by it.
    /// </summary>
    public enum EffectDamageTarget
    {
        None,
        Player,
        Enemy
    }

    /// <summary>
    /// How InternalInit treats a new effect when one of the same exact type is already on the same
    /// target: None lets both coexist, EraseThis discards the new one, and ResetOther resets the
    /// existing one and then discards the new one.
    /// </summary>
    public enum UniqueAction
    {
        None,
        ResetOther,
        EraseThis
    }

    [Header("MoonlighterEffect")]
    public EffectDamageTarget target;
    
    [Space]
    public ParticleSystem particleSystem;
    public string soundName;
    /// <summary>
    /// Vertical offset of the spawned particle instance, in the effect object's local space.
    /// </summary>
    public float _yOffset;

    [Space]
    public UniqueAction unique;

    [Space]
    public Sprite sprite;
    /// <summary>
    /// Raised when an effect is created.
    /// </summary>
    public static event System.Action<MoonlighterEffect> OnEffectCreated;
    /// <summary>
    /// Raised when an effect is reset.
    /// </summary>
    public static event System.Action<MoonlighterEffect> OnEffectReset;
    /// <summary>
    /// Raised when an effect is destroyed.
    /// </summary>
    public static event System.Action<MoonlighterEffect> OnEffectDestroyed;
    /// <summary>
    /// Raised when this effect instance is destroyed.
    /// </summary>
    public event System.Action OnEffectInstanceDestroyed;

    private ParticleSystem _particleSystemInstance;

    private GameObject _target;
    /// <summary>
    /// Handle of the last sound started by PlaySound, faded before a replay and stopped by
    /// StopSound.
    /// </summary>
    private MasterAudio.PlaySoundResult result;

    /// <summary>
    /// Room that was current when the effect was applied to an enemy; its OnRoomExit destroys the
    /// effect, and Destroy and OnDestroy remove that handler.
    /// </summary>
    private DungeonRoom enemyDungeonRoom;

    /// <summary>
    /// Set by Destroy so teardown runs once, and checked by InternalInit to skip registration after
    /// an early Destroy.
    /// </summary>
    protected bool _destroyed;

    protected HeroMerchantStats _heroMerchantStats;
    protected EnemyStats _enemyStats;

    public string effectName;

    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init()
    {
        InternalInit();
    }

    /// <summary>
    /// Init the specified stats.
    /// </summary>
    /// <param name="stats">Stats.</param>
    public void Init(HeroMerchantStats stats)
    {
        _heroMerchantStats = stats;
        InternalInit();
    }

    /// <summary>
    /// Init the specified stats.
    /// </summary>
    /// <param name="stats">Stats.</param>
    public void Init(EnemyStats stats)
    {
        _enemyStats = stats;
        InternalInit();
    }

    /// <summary>
    /// Creates a new instance of this effect to be targetted to the specified matching gameobject.
    /// </summary>
    /// <returns>The create.</returns>
    /// <param name="prefab">Prefab.</param>
    /// <param name="target">Target.</param>
    public static MoonlighterEffect Create(MoonlighterEffect prefab, GameObject target)
    {
        // The enemy path in InternalInit destroys effects whose effectName is empty, so the name
        // is set before init runs.
        MoonlighterEffect effect = target.AddChild(prefab.gameObject).GetComponent<MoonlighterEffect>();
        effect.effectName = prefab.effectName;
        effect.InternalInit();
        return effect;
    }

    /// <summary>
    /// Creates a new instance of this effect to be targetted to the specified matching gameobject.
    /// </summary>
    /// <returns>The create.</returns>
    /// <param name="prefab">Prefab.</param>
    /// <param name="target">Target.</param>
    public static MoonlighterEffect Create(MoonlighterEffect prefab, GameObject target, HeroMerchantStats stats)
    {
        MoonlighterEffect effect = target.AddChild(prefab.gameObject).GetComponent<MoonlighterEffect>();
        effect.effectName = prefab.effectName;
        effect._heroMerchantStats = stats;
        effect.InternalInit();
        return effect;
    }

    /// <summary>
    /// Creates a new instance of this effect to be targetted to the specified matching gameobject.
    /// </summary>
    /// <returns>The create.</returns>
    /// <param name="prefab">Prefab.</param>
    /// <param name="target">Target.</param>
    public static MoonlighterEffect Create(MoonlighterEffect prefab, GameObject target, EnemyStats stats)
    {
        MoonlighterEffect effect = target.AddChild(prefab.gameObject).GetComponent<MoonlighterEffect>();
        effect.effectName = prefab.effectName;
        effect._enemyStats = stats;
        effect.InternalInit();
        return effect;
    }

    /// <summary>
    /// Internals the init.
    /// </summary>
    protected virtual void InternalInit()
    {
        HeroMerchant merchant = GetMerchant();
        if (merchant)
        {
            // Lookup matches the exact runtime type among Player effects, so a subclass or base
            // class instance does not count as a duplicate.
            MoonlighterEffect merchantEffect = MoonlighterEffectRegistry.GetEffect(GetType(), EffectDamageTarget.Player);
            if (merchantEffect && merchantEffect != this)
            {
                if(unique == UniqueAction.EraseThis)
                {
                    Destroy();
                    return;
                }

                if (unique == UniqueAction.ResetOther)
                {
                    merchantEffect.ResetEffect();
                    Destroy();
                    return;
                }
            }

            ApplyToHeroMerchant(merchant);
            _target = merchant.gameObject;
            target = EffectDamageTarget.Player;
        }
        else
        {
            // Enemy effects need an effectName; without one, or without a non-breakable Enemy
            // among the parents, the effect destroys itself.
            if (string.IsNullOrEmpty(effectName) == false)
            {
                Enemy enemy = GetEnemy();
                if (enemy && (enemy is BreakableObject) == false)
                {
                    // On enemies, a duplicate must have the same exact type and the same parent
                    // transform, so each enemy can carry its own copy.
                    MoonlighterEffect enemyEffect = MoonlighterEffectRegistry.GetEffects(GetType(), EffectDamageTarget.Enemy).Find(x => x && x != this && x.transform.parent == transform.parent);
                    if (enemyEffect)
                    {
                        if (unique == UniqueAction.EraseThis)
                        {
                            Destroy();
                            return;
                        }

                        if (unique == UniqueAction.ResetOther)
                        {
                            enemyEffect.ResetEffect();
                            Destroy();
                            return;
                        }
                    }

                    // Ties the effect's lifetime to the current room only when a dungeon room is
                    // active.
                    if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom) {
                        enemyDungeonRoom = DungeonManager.Instance.currentDungeonRoom;
                        enemyDungeonRoom.OnRoomExit += Destroy;
                    }

                    ApplyToEnemy(enemy);
                    _target = enemy.gameObject;
                    target = EffectDamageTarget.Enemy;
                }
                else
                {
                    Destroy();
                    return;
                }
            }
            else
            {
                Destroy();
                return;
            }
        }

        // Registers and announces the effect only if no earlier branch destroyed it.
        if (_destroyed == false)
        {
            Register();
            if (OnEffectCreated != null)
                OnEffectCreated(this);
        }
    }

    public void Register()
    {
        MoonlighterEffectRegistry.Register(this);
    }

    protected HeroMerchant GetMerchant()
    {
        // Searches this object and then its parents, so the effect must sit in the hero's
        // hierarchy to be treated as a player effect.
        return GetComponentInParent<HeroMerchant>();
    }

    protected Enemy GetEnemy()
    {
        return GetComponentInParent<Enemy>();
    }

    /// <summary>
    /// Resets the effect.
    /// </summary>
    protected virtual void ResetEffect()
    {
        if (OnEffectReset != null)
            OnEffectReset(this);
    }

    protected virtual void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        SpawnParticles();
    }

    protected virtual void ApplyToEnemy(Enemy enemy)
    {
        SpawnParticles();
    }

    protected virtual void RemoveFromHeroMerchant()
    {
    }

    protected virtual void RemoveFromEnemy()
    {
    }

    private void SpawnParticles()
    {
        if (particleSystem)
        {
            // Particles are parented to the effect object, so they are destroyed along with it.
            _particleSystemInstance = base.gameObject.AddChild(particleSystem.gameObject).GetComponent<ParticleSystem>();
            _particleSystemInstance.transform.localPosition = Vector2.up * _yOffset;
            _particleSystemInstance.Play();
        }
    }

    protected void PlaySound()
    {
        if (string.IsNullOrEmpty(soundName))
            return;
        
        // Fades out the previous play of this sound over 0.1 seconds before starting a new one.
        if(result != null)
            result.ActingVariation.FadeOutNow(0.1f);

        result = MasterAudio.PlaySound(soundName);
    }

    public void StopSound()
    {
        if (string.IsNullOrEmpty(soundName))
            return;

        if (result != null)
            result.ActingVariation.FadeOutNow(0.1f);

        // Stops the voice once the 0.1 second fade has had time to finish.
        DOVirtual.DelayedCall(0.1f, () =>
        {
            if (result != null)
                result.ActingVariation.Stop(false,false);
        });
    }

    /// <summary>
    /// Destroy this instance.
    /// </summary>
    public virtual void Destroy()
    {
        // The handler is removed before the _destroyed check, so repeated calls still unsubscribe.
        if (enemyDungeonRoom) {
            enemyDungeonRoom.OnRoomExit -= Destroy;
        }

        if (_destroyed)
            return;

        _destroyed = true;

        RemoveEffect();
        print("Unregistering " + ToString());

        // Unity's overloaded equality makes this true once the native object is gone; in that case
        // unregistering and the events are skipped.
        if (this == null)
            return;

        MoonlighterEffectRegistry.Unregister(this);

        if (OnEffectDestroyed != null)
            OnEffectDestroyed(this);

        if (OnEffectInstanceDestroyed != null)
            OnEffectInstanceDestroyed();

        if(gameObject)
            Destroy(gameObject);
    }

    private void RemoveEffect()
    {
        // Only the hook for the side chosen in InternalInit runs; None runs neither hook.
        if (target == EffectDamageTarget.Player)
        {
            RemoveFromHeroMerchant();
        }

        if (target == EffectDamageTarget.Enemy)
        {
            RemoveFromEnemy();
        }
    }

    /// <summary>
    /// Gets the duration.
    /// </summary>
    /// <returns>The duration.</returns>
    public virtual float GetDuration()
    {
        // Base effects report -1.
        return -1;
    }

    /// <summary>
    /// Handles destruction that bypassed Destroy, such as a parent object being destroyed: the
    /// effect is still removed and unregistered, but no events are raised.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (enemyDungeonRoom) {
            enemyDungeonRoom.OnRoomExit -= Destroy;
        }

        if (_destroyed == false)
        {
            RemoveEffect();
            MoonlighterEffectRegistry.Unregister(this);
        }
    }
}

/// <summary>
/// Asset-backed list of live effects, reached through a lazily found or created instance; lookups
/// scan it in registration order and return the first match.
/// </summary>
public class MoonlighterEffectRegistry : ScriptableObject
{
    [System.Serializable]
    class MoonlighterEffectEntry
    {
        public MoonlighterEffect effect;
    }

    private static MoonlighterEffectRegistry _instance;

    [SerializeField]
    private List<MoonlighterEffectEntry> _reg = new List<MoonlighterEffectEntry>();

    /// <summary>
    /// Reuses a loaded registry object if one exists, otherwise creates one in memory.
    /// </summary>
    private static MoonlighterEffectRegistry Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType<MoonlighterEffectRegistry>();
            }
            if (!_instance)
            {
                _instance = CreateInstance<MoonlighterEffectRegistry>();
            }
            return _instance;
        }
    }

    public static void Register(MoonlighterEffect effect)
    {
        // Prunes entries whose effect was destroyed, then adds the effect only if it is absent, so
        // each effect appears at most once.
        Instance._reg.RemoveAll(x => x.effect == false);
        var entry = Instance._reg.Find(x => x.effect == effect);
        if (entry == null)
        {
            Instance._reg.Add(new MoonlighterEffectEntry { effect = effect });
        }
    }

    public static void Unregister(MoonlighterEffect effect)
    {
        // Also drops any entries whose effect was destroyed.
        Instance._reg.RemoveAll(x => x.effect == effect || x.effect == false);
    }

    public static MoonlighterEffect GetEffect(System.Type effect, MoonlighterEffect.EffectDamageTarget target)
    {
        // Matches the exact runtime type; the generic overloads use is and also match subclasses.
        var entry = Instance._reg.Find(x => x.effect.GetType() == effect && x.effect.target == target);
        return entry == null ? null : entry.effect;
    }

    public static MoonlighterEffect GetEffect<T>(MoonlighterEffect.EffectDamageTarget target)
    {
        var entry = Instance._reg.Find(x => x.effect is T && x.effect.target == target);
        return entry == null ? null : entry.effect;
    }

    public static List<MoonlighterEffect> GetEffects(System.Type effect, MoonlighterEffect.EffectDamageTarget target)
    {
        var entry = Instance._reg.FindAll(x => x.effect.GetType() == effect && x.effect.target == target);
        return entry == null ? null : entry.ConvertAll(x => x.effect);
    }

    public static List<MoonlighterEffect> GetEffects<T>(MoonlighterEffect.EffectDamageTarget target)
    {
        var entry = Instance._reg.FindAll(x => x.effect is T && x.effect.target == target);
        return entry == null ? null : entry.ConvertAll<MoonlighterEffect>(x => x.effect);
    }

    public static MoonlighterEffect GetEffect(System.Type effect)
    {
        var entry = Instance._reg.Find(x => x.effect.GetType() == effect);
        return entry == null? null : entry.effect;
    }

    public static MoonlighterEffect GetEffectByName(string name)
    {
        // Compares the Unity object name, not effectName.
        var entry = Instance._reg.Find(x => x.effect.name == name);
        return entry == null ? null : entry.effect;
    }

    public static T GetEffect<T>() where T : MoonlighterEffect
    {
        var entry = Instance._reg.Find(x => x.effect is T);
        return entry == null ? null : entry.effect as T;
    }

    public static List<MoonlighterEffect> GetEffects(System.Type effect)
    {
        var entry = Instance._reg.FindAll(x => x.effect.GetType() == effect);
        return entry == null ? null : entry.ConvertAll(x => x.effect);
    }

    public static List<MoonlighterEffect> GetEffects(MoonlighterEffect.EffectDamageTarget target)
    {
        var entry = Instance._reg.FindAll(x => x.effect.target == target);
        return entry == null ? null : entry.ConvertAll(x => x.effect);
    }

     public static List<MoonlighterEffect> GetEffects<T>()
    {
        var entry = Instance._reg.FindAll(x => x.effect is T);
        return entry == null ? null : entry.ConvertAll(x => x.effect);
    }

    void OnEnable()
    {
        // Keeps the registry from being unloaded by unused-asset cleanup, so the list of
        // registrations is not lost.
        hideFlags = HideFlags.DontUnloadUnusedAsset;
    }
}
